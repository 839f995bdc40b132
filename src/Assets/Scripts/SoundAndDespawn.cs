/*
 * Plays sound once through an AudioController, adding one if absent, then returns the object to
 * ZalvovexPool after the clip's length.
 */
using System.Collections;
using UnityEngine;

public class SoundAndDespawn : MonoBehaviour
{
	public AudioClip sound;
	
	AudioController controller;

	void Awake()
	{
		controller = GetComponent<AudioController>();
		if( controller == null )
			controller = gameObject.AddComponent<AudioController>();
	}
	
	void Start()
	{
		StartCoroutine( PlayAndDespawn() );
	}
	
	IEnumerator PlayAndDespawn() 
	{
		// Delays playback by one frame after Start.
		yield return null;
	
		controller.PlayOnce( sound );

		yield return new WaitForSeconds(sound.length);
		
		ZalvovexPool.Despawn( this.gameObject );
	}
}
