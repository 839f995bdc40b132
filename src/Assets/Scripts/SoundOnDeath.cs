/*
 * On death, plays the clip at this position from a new object that is destroyed after the clip's
 * length, unless there is no clip or sound is muted.
 */
using UnityEngine;

public class SoundOnDeath : MonoBehaviour
{
	public AudioClip sound;
	public float volume = 1;

	void OnDeath()
	{
		if (sound == null || VolumeManager.Instance.muted)
			return;

		GameObject go = new GameObject("SoundOnDeath");
		go.transform.position = transform.position;
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = sound;
		source.volume = volume;
		source.Play();
		Destroy(go, sound.length);
	}
}
