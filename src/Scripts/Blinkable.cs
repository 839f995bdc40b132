/*
 * Flashes the object by repeatedly adding a short-lived tint through ColorModifier until the blink
 * end time passes.
 */
using System;
using UnityEngine;
using System.Collections;

public class Blinkable : RareUpdateable {

	public struct BlinkData {
		public bool good;
		public float time;
	}

	public const float blinkInterval = .1f;
	/// <summary>
	/// Shared by all instances: the period is 0.2 s while each tint lasts 0.1 s, which gives on-off
	/// flashing.
	/// </summary>
	private static YieldInstruction blinkWait = new WaitForSeconds(blinkInterval * 2);
	private const string BlinkCoroutineName = "BlinkCoroutine";

	public Color blinkGoodMultiplier = Color.blue;
	public Color blinkBadMultiplier = Color.red;

	private float blinkTime;
	private bool blinking;

	private void Start() {
		// No blink end is pending.
		blinkTime = (float)Double.NegativeInfinity;
		blinking = false;
	}

	public void Blink(BlinkData data) {
		// The end time is extended, never shortened: at time 5 with data.time 1 it becomes 6, and
		// a later call at 5.5 with 0.2 keeps it at 6.
		blinkTime = Mathf.Max(ZalvovexTime.time + data.time, blinkTime);

		// While already blinking only the end time moves, so the first call's good flag decides
		// the color.
		if (!blinking && currentUpdateMode == UpdateMode.Normal) {
			// Started by name so that OnDeath can stop it by name.
			StartCoroutine(BlinkCoroutineName, data.good);
		}
	}

	private IEnumerator BlinkCoroutine(bool good) {
		var color = good ? blinkGoodMultiplier : blinkBadMultiplier;
		blinking = true;

		while (ZalvovexTime.time < blinkTime) {
			// add the color
			ColorModifier.AddColor(gameObject, color, ZalvovexTime.time + blinkInterval);

			yield return blinkWait;
		}

		blinking = false;
	}

	private void OnDeath() {
		if (blinking) {
			StopCoroutine(BlinkCoroutineName);
			blinking = false;
		}
	}
}
