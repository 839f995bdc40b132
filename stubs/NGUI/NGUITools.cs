// Stand-in for NGUI's NGUITools (NGUI 2.x): one-shot UI sounds and the active test.
using UnityEngine;

public static class NGUITools {
	static AudioSource mSource;

	public static void PlaySound(AudioClip clip) {
		PlaySound(clip, 1f);
	}

	public static void PlaySound(AudioClip clip, float volume) {
		if (clip == null) return;
		if (mSource == null) mSource = new GameObject("NGUITools sound").AddComponent<AudioSource>();
		mSource.PlayOneShot(clip, volume);
	}

	public static bool GetActive(GameObject go) {
		return go != null && go.activeInHierarchy;
	}
}
