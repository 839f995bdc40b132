using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Enables you to have floating text in the game.
/// </summary>
public class NGUIFloatingTextManager : ZalvovexUtils.Singleton<NGUIFloatingTextManager>{
	public GameObject floatingTextPrefab;
	public float tweenTime = 1.5f;
	public float tweenUpPos = 30f;
	
	/// <summary>
	/// When several messages are placed at the same time in the queue,
	/// this determines the time after which to display them.
	/// </summary>
	public float timeBetweenMessages = 0.5f;
	
	YieldInstruction sleepInstr;
	
	/// <summary>
	/// Queued messages are shown one at a time, spaced timeBetweenMessages apart.
	/// </summary>
	Queue <string> messages = new Queue <string> ();
	bool coroutineStarted;
	
	/// <summary>
	/// Creates floating text in the center of the screen.
	/// </summary>
	/// <param name="text">Text to create a float text out of.</param>
	public void CreateFloatingText (string text) {
		messages.Enqueue (text);
	}
	
	void Awake () {
		// tweenTime is read only here, so later changes do not alter how long a floater lives.
		sleepInstr = new WaitForSeconds (tweenTime);
		StopAllCoroutines ();
		coroutineStarted = false;
	}
	void OnDisable () {
		StopAllCoroutines ();
		// Clearing the flag lets Update restart the loop on re-enable. Queued messages are kept.
		coroutineStarted = false;
	}
	
	IEnumerator DoFloat () {
		coroutineStarted = true;
		var timeBetween = new WaitForSeconds (timeBetweenMessages);
		while (true) {
			while (messages.Count == 0 || ZalvovexTime.paused) yield return null;
			var text = messages.Dequeue ();
			StartCoroutine (DisplayText (text));
			yield return timeBetween;
		}
	}
	IEnumerator DisplayText (string text) {
		var floater = ZalvovexPool.Spawn (floatingTextPrefab);
		floater.transform.parent = transform;
		floater.transform.localPosition = Vector3.zero;
		floater.transform.localScale = floatingTextPrefab.transform.localScale;
		floater.GetComponent <UILabel> ().text = text;
		
		// Fades from 1 to 0 while moving tweenUpPos upward, then returns to the pool after
		// tweenTime.
		var tween1 = TweenAlpha.Begin (floater, tweenTime, 0);
		tween1.from = 1;
		TweenPosition.Begin (floater, tweenTime, new Vector3 (0, tweenUpPos, 0));
		yield return sleepInstr;
		
		ZalvovexPool.Despawn (floater);
	}
	
	void Update () {
		// DoFloat sets the flag before its first yield, so only one loop is started.
		if (!coroutineStarted) {
			StartCoroutine (DoFloat ());
		}
	}
}
