/*
 * Keeps the game's master volume in a static cache, loaded lazily from PlayerPrefsEnc, and applies
 * it to AudioListener, pausing all audio when the volume is zero. Every write is clamped to 0–1,
 * snaps anything under muteThreshold to 0, is saved at once and is reapplied.
 */
using UnityEngine;
using System.Collections;

public class VolumeManager : ShmUtils.Singleton<VolumeManager>
{
    private const string SaveKey = "Volume";

    [GameVar(true, "Alapértelmezett hangerő első indításnál")]
    public float defaultVolume = 0.8f;

    [GameVar(true, "Mekkora hangerő alatt némítsa le teljesen a játékot")]
    public float muteThreshold = 0.1f;

    /// <summary>
    /// -1 marks the cache as not yet loaded. OnSaveLoaded sets it back to -1 to force a reload from
    /// the saved value.
    /// </summary>
    private static float _volume = -1;
    private void OnSaveLoaded()
    {
        _volume = -1;
        SetupVolume(volume);
    }
    public bool muted
    {
        get
        {
            return volume <= 0;
        }
        set
        {
            if (value != muted)
            {
                // Unmuting restores defaultVolume rather than the level before muting.
                if (!value)
                {
                    this.volume = defaultVolume;
                }
                else
                {
                    this.volume = 0;
                }
            }
        }
    }

    public float volume
    {
        get
        {
            if (_volume < 0)
            {
                _volume = PlayerPrefsEnc.Instance.GetFloat(SaveKey, defaultVolume);
                _volume = Mathf.Max(_volume, 0);
                _volume = Mathf.Min(_volume, 1);
            }
            return _volume;
        }
        set
        {
            if (_volume != value)
            {
                _volume = value;
                _volume = Mathf.Max(_volume, 0);
                _volume = Mathf.Min(_volume, 1);
                // With muteThreshold 0.1, setting 0.05 stores 0 and setting 1.3 stores 1.
                if (_volume < ShmUtils.Singleton<VolumeManager>.Instance.muteThreshold)
                {
                    _volume = 0;
                }
                PlayerPrefsEnc.Instance.SetFloat(SaveKey, _volume);
                PlayerPrefsEnc.Instance.Save(false);
                SetupVolume(volume);
            }
        }
    }

    IEnumerator Start()
    {
        // The volume is applied one frame after Start begins.
        yield return null;
        SetupVolume(volume);
    }
    public void SetupVolume(float volume)
    {
        AudioListener.volume = volume;
        AudioListener.pause = muted;
    }
}
