/*
 * Plays a unit's sounds. Awake builds child AudioSources for movement, a constant sound and
 * speech, and event messages such as OnAttack or OnDeath choose a speech clip. SetVolume is the
 * single switch that sets volume and also starts or stops a source, so volume 0 means stopped.
 * Start plays the spawn clip and holds the constant sound back until that clip ends, while
 * RareUpdate silences or resumes the sources from the update mode, pause, mute and death state.
 * The event handlers share lastBubbleType so that the same speech event is not repeated twice in a
 * row.
 */
using UnityEngine;
using System.Collections;

public class AudioController : RareUpdateable {

	public AudioClip movementSound;
	private AudioSource movementSource;

	public AudioClip constantSound;
	private AudioSource constantSource;

	private AudioSource speechSource;
	private SpeechBubble.BubbleType lastBubbleType;

	public AudioClip spawnSound;
	public AudioClip enemyDetectSound;
	public AudioClip attackSound;
	public AudioClip tookDamageSound;
	/// <summary>
	/// Time of the last damage sound; together with tookDamageTimeout it rate-limits OnTookDamage.
	/// </summary>
	private float tookDamageTime;
	public AudioClip attackStopSound;
	public AudioClip deathSound;

	[GameVar]
	public float volume = 1;
	[GameVar]
	public float minDistance = 1;
	[GameVar]
	public float maxDistance = 10;
	[GameVar]
	public bool loopConstantSound = true;
	[GameVar]
	public float tookDamageTimeout = 2;

	private void OnDetectEnemy() {
		// The same event as last time plays nothing: two OnDetectEnemy calls in a row play once,
		// but an OnAttack in between lets the next one play again.
		if (lastBubbleType != SpeechBubble.BubbleType.EnemyDetect) {
			lastBubbleType = SpeechBubble.BubbleType.EnemyDetect;
			PlaySpeech(enemyDetectSound);
		}
	}

	private void OnAttack() {
		if (lastBubbleType != SpeechBubble.BubbleType.Attack) {
			lastBubbleType = SpeechBubble.BubbleType.Attack;
			PlaySpeech(attackSound);
		}
	}

	private void OnTookDamage() {
		// This event is rate-limited by time rather than deduplicated: with a timeout of 2 and the
		// last sound at 10, the next one plays only once time passes 12.
		if (tookDamageTimeout + tookDamageTime < ZalvovexTime.time) {
			tookDamageTime = ZalvovexTime.time;
			lastBubbleType = SpeechBubble.BubbleType.Damaged;
			PlaySpeech(tookDamageSound);
		}
	}

	private void OnAttackStop() {
		if (lastBubbleType != SpeechBubble.BubbleType.AttackStop) {
			lastBubbleType = SpeechBubble.BubbleType.AttackStop;
			PlaySpeech(attackStopSound);
		}
	}

	private void OnDeath() {
		// Death always plays, with no repeat check.
		lastBubbleType = SpeechBubble.BubbleType.Death;
		PlaySpeech(deathSound);
	}

	private void PlaySpeech(AudioClip clip) {
		// Nothing plays outside Normal mode, when there is no clip, or while muted; the clip is
		// started through SetVolume.
		if (currentUpdateMode == UpdateMode.Normal &&
			clip != null && !VolumeManager.Instance.muted) {
			speechSource.clip = clip;
			SetVolume(volume, speechSource);
		}
	}

	private static void SetVolume(float vol, AudioSource source) {
		if (source == null) {
			return;
		}

		if (source.volume != vol) {
			source.volume = vol;
		}

		// A zero or negative volume stops the source; a positive volume starts it only when it is
		// not already playing.
		if (vol <= 0) {
			source.Stop();
		} else if (!source.isPlaying) {
			source.Play();
		}
	}

	private AudioSource CreateSource(string name, AudioClip clip) {
		GameObject newGO = new GameObject();
		newGO.transform.parent = transform;
		newGO.transform.localPosition = Vector3.zero;
		newGO.transform.localRotation = Quaternion.identity;
		newGO.transform.localScale = Vector3.one;
		newGO.name = name;

		// Sources loop by default and never play on awake, so nothing sounds until SetVolume runs;
		// volume fades linearly between minDistance and maxDistance, with no doppler.
		AudioSource source = newGO.AddComponent<AudioSource>();
		source.loop = true;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.minDistance = minDistance;
		source.maxDistance = maxDistance;
		source.playOnAwake = false;
		source.clip = clip;
		source.dopplerLevel = 0;

		return source;
	}

	public void SetMovementSound(AudioClip sound) {
		// movementSource exists only when movementSound was assigned at Awake.
		movementSource.clip = sound;
	}

	private void Awake() {
		if (movementSound) {
			movementSource = CreateSource("Movement audio", movementSound);
		}
	
		if (constantSound) {
			constantSource = CreateSource("Constant audio", constantSound);
			constantSource.loop = loopConstantSound;
		}

		// The speech source always exists and plays one clip at a time, without looping.
		speechSource = CreateSource("Speech", null);
		speechSource.loop = false;
	}

	/// <summary>
	/// Unlike the event handlers, this does not change lastBubbleType.
	/// </summary>
	public void PlayOnce(AudioClip clip) {
		if (clip != null && currentUpdateMode == UpdateMode.Normal) {
			PlaySpeech(clip);
		}
	}

	private void Start() {
		// reset last bubble type
		lastBubbleType = SpeechBubble.BubbleType.Death;

		// Movement and speech start silent; RareUpdate turns movement on once the unit moves.
		SetVolume(0, movementSource);
		SetVolume(0, speechSource);

		PlaySpeech(spawnSound);

		// When the spawn clip actually plays, PlayConstant delays the constant sound by its
		// length; otherwise the constant sound starts at once.
		if (spawnSound && !VolumeManager.Instance.muted) {
			StartCoroutine(PlayConstant());
		} else {
			SetVolume(volume, constantSource);
		}
	}

	private IEnumerator PlayConstant() {
		SetVolume(0, constantSource);

		// For example, a 1.5 s spawn clip keeps the constant sound silent for 1.5 s.
		yield return new WaitForSeconds(spawnSound.length);

		SetVolume(volume, constantSource);
	}

	protected override void RareUpdate() {
		if (currentUpdateMode == UpdateMode.NotActive
			|| ZalvovexTime.paused || dead || VolumeManager.Instance.muted) {
			SetVolume(0, movementSource);
			SetVolume(0, constantSource);

			// Death alone leaves speech running so the death clip can finish; inactivity, pause
			// and mute silence speech as well.
			if (currentUpdateMode == UpdateMode.NotActive || ZalvovexTime.paused ||
				VolumeManager.Instance.muted) {
				SetVolume(0, speechSource);
			}
		} else {
			if (movementSource != null && hitable != null) {
				// Movement audio plays only while averageMovementVelocity is non-zero.
				SetVolume(hitable.averageMovementVelocity.sqrMagnitude > 0 ? volume : 0, movementSource);
			}

			// A non-looping constant sound is left alone once it has finished.
			if (constantSource && constantSource.loop) {
				SetVolume(volume, constantSource);
			}
		}
	}
}
