/*
 * Keeps one background-music player that survives scene loads, cross-fades between clips and dips
 * the music for one-off sounds. Public calls only set targetVolume to 0 or 1 and raise the shared
 * changingMusic or fadingVolume flags. Update moves the real AudioSource volume toward that target
 * at a fixed rate and pauses or resumes playback at zero. ChangeMusic waits for silence before
 * swapping clips, and both dip coroutines refuse to start while either flag is set. The stopped
 * preference is cached and persisted through PlayerPrefsEnc.
 */
using UnityEngine;
using System.Collections;

public class MusicManager : MonoBehaviour {

    private const string stoppedKey = "MusicManager/stopped";

    private static MusicManager instance;
    /// <summary>
    /// The object is built only once and marked DontDestroyOnLoad, so the same player and clip
    /// carry across scene changes.
    /// </summary>
    public static void CreateInstance() {
        if(instance == null) {
            GameObject toAdd = new GameObject("Music Manager");
            GameObject.DontDestroyOnLoad(toAdd);
            instance = toAdd.AddComponent<MusicManager>();
        }
    }
    public static MusicManager Instance {
        get { 
            if(instance == null) {
                CreateInstance();
            }
            return instance; 
        }
    }

    private AudioSource source;
    private float targetVolume;
    private bool changingMusic;
    private float lastUpdate;
    private bool fadingVolume;
    private AudioClip nextMusic;

    /// <summary>
    /// A value of -1 means the preference has not been read yet; 0 and 1 are the stored values.
    /// </summary>
    private int _stopped = -1;
    public bool stopped {
        get {
            if(_stopped < 0) {
                _stopped = PlayerPrefsEnc.Instance.GetInt(stoppedKey, 0);
            }
            // Also reports stopped while the global mute is on, even when the stored value is 0.
            return _stopped == 1 || ZalvovexUtils.Singleton<VolumeManager>.Instance.muted;
        }
        set {
            int intValue = value ? 1 : 0;
            // Writes and saves only when the value differs from the cache; while the cache is
            // still -1, the first set always writes.
            if(intValue != _stopped) {
                _stopped = intValue;
                PlayerPrefsEnc.Instance.SetInt(stoppedKey, _stopped);
                PlayerPrefsEnc.Instance.Save(false);
            }
            // Turning music on also clears the global mute, because the getter would otherwise
            // keep reporting stopped.
            if(!value && ZalvovexUtils.Singleton<VolumeManager>.Instance.muted) {
                ZalvovexUtils.Singleton<VolumeManager>.Instance.muted = false;
            }
        }
    }

    void OnSaveLoaded() {
        _stopped = -1; // so it re-fetches
    }

    void Awake() {
        source = gameObject.AddComponent<AudioSource>();
        source.loop = true;
        source.playOnAwake = false;
        fadingVolume = false;
        changingMusic = false;
        targetVolume = 0f;
        // Starts silent, so a first clip fades in through Update instead of starting at full
        // volume.
        source.volume = 0f;
    }
    void Update() {
        // The volume moves by 1/musicFadeTimeOnSound per real-time second. With 0.5 s that is 2
        // per second, so rising from 0 to a bgMusicVolume of 0.8 takes 0.4 s.
        float targetTime = 1f / ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.musicFadeTimeOnSound;
        // On the first frame, lastUpdate is set to now, so the first step is zero rather than a
        // jump measured from the start of the clock.
        if(lastUpdate == 0f) {
            lastUpdate = ZalvovexTime.realTime;
        }
        float targetVol = targetVolume;
        if(stopped || ZalvovexUtils.Singleton<VolumeManager>.Instance.muted) {
            targetVol = 0f;
        }
        source.volume = Mathf.MoveTowards(source.volume, targetVol * ZalvovexUtils.Singleton<NTDSettings>.Instance.bgMusicVolume, targetTime * (ZalvovexTime.realTime - lastUpdate));
        if(source.clip != null) {
            // Pausing at zero keeps the play position, so the music resumes where it stopped once
            // the volume rises again.
            if(source.volume <= 0f && source.isPlaying) {
                source.Pause();
            }
            else if(source.volume > 0f && !source.isPlaying) {
                source.Play();
            }
        }
        lastUpdate = ZalvovexTime.realTime;
    }
    public void PlayMusic(AudioClip music) {
        // Asking for the clip that is already assigned does nothing.
        if(music != null && source.clip != music) {
            StartCoroutine(ChangeMusic(music));
        }
    }
    public void PlaySoundInsteadOfMusic(AudioClip clip) {
        StartCoroutine(_PlaySoundInsteadOfMusic(clip));
    }
    IEnumerator _PlaySoundInsteadOfMusic(AudioClip clip) {
        if(clip != null) {
            // While a clip change or another dip is running, the request is dropped entirely and
            // the sound is not played either.
            if(changingMusic || fadingVolume) {
                yield break;
            }
            // When the music is already silent or absent, the sound plays without any dip.
            if(ZalvovexUtils.Singleton<VolumeManager>.Instance.muted || source.clip == null || stopped) {
                NGUITools.PlaySound(clip);
                yield break;
            }
            fadingVolume = true;
            targetVolume = 0f;
            NGUITools.PlaySound(clip);
            PreciseTimer pt = new PreciseTimer(this, true);
            // The first wait covers the fade down. Clips longer than two fade times then wait out
            // the rest, so the music starts rising one fade time before the sound ends. With a 0.5
            // s fade and a 3 s clip, it waits 0.5 s, then 2 s, and starts rising at 2.5 s.
            yield return pt.WaitForSeconds(ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.musicFadeTimeOnSound);
            if(clip.length > ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.musicFadeTimeOnSound * 2f) {
                yield return pt.WaitForSeconds(clip.length - ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.musicFadeTimeOnSound * 2f);
            }
            targetVolume = 1f;
            fadingVolume = false;            
        }
    }
    /// <summary>
    /// Dips the music to silence for the given time and then restores it, with the same guards as
    /// the sound dip.
    /// </summary>
    public void FadeVolume(float time) {
        StartCoroutine(_FadeVolume(time));
    }
    IEnumerator _FadeVolume(float totalTime) {
        if(changingMusic || fadingVolume) {
            yield break;
        }
        if(ZalvovexUtils.Singleton<VolumeManager>.Instance.muted || source.clip == null || stopped) {
            yield break;
        }
        fadingVolume = true;
        targetVolume = 0f;
        PreciseTimer pt = new PreciseTimer(this, true);
        yield return pt.WaitForSeconds(totalTime);
        targetVolume = 1f;
        fadingVolume = false;
    }
    IEnumerator ChangeMusic(AudioClip music) {
        // Stored before the guard, so a request made during a running change replaces the clip
        // that gets swapped in, and the last request wins.
        nextMusic = music;
        if(changingMusic) {
            yield break;
        }
        changingMusic = true;
        targetVolume = 0f;
        // Update lowers the volume; this loop only waits until it reaches zero before assigning
        // the new clip.
        while(source.volume > 0f) {
            yield return null;
        }
        source.clip = nextMusic;
        targetVolume = 1f;
        changingMusic = false;
    }
}
