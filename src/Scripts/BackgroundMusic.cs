/*
 * Makes sure a MusicManager exists, then one frame later asks it to play this clip.
 */
using UnityEngine;
using System.Collections;

public class BackgroundMusic : MonoBehaviour {

	public AudioClip music;

	private IEnumerator Start() {
		MusicManager.CreateInstance();

		yield return null;

		MusicManager.Instance.PlayMusic(music);
	}
}
