/*
 * Plays the required AudioSource when the component starts, and stops it when an OnDeath message
 * arrives.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StartAudioOnStart : MonoBehaviour {

	AudioSource asource;

	void Awake()
	{
		asource = GetComponent<AudioSource>();
	}
	
	// Use this for initialization
	void Start () {
		asource.Play();
	}
	void OnDeath()
	{
		asource.Stop();
	}
}
