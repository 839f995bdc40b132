/*
 * Manages directional focus among NGUIButtonChecker components that are in a button group, keeping
 * the focused one in the static activeButton that other scripts read, such as the levels screen,
 * which scrolls toward it. Each frame it drops the focus in touch or no-input mode, or when the
 * focused button stops being usable. If nothing is focused, it picks the highest-priority usable
 * button. Otherwise, once the cooldown has passed, a non-zero movement vector moves focus to the
 * nearest usable button lying roughly in that direction.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Object=UnityEngine.Object;

public class NGUIButtonGroupManager : MonoBehaviour {
	/// <summary>
	/// Largest signed angle between the movement vector and the direction to a candidate for that
	/// candidate to still count as lying in the movement direction.
	/// </summary>
	const float angleTolerance = 45.0f;
	public const ZalvovexInput.GenericKey Key = ZalvovexInput.GenericKey.Nothing;
	public const float minTimeBetweenChanges = 0.30f;
	
	/// <summary>
	/// Static, so the cooldown is shared by every instance and measured on ZalvovexTime.realTime.
	/// </summary>
	public static float lastChangeTime = 0;
	public static NGUIButtonChecker activeButton;
	
	/// <summary>
	/// Clearing the focus makes the next Update choose again by priority.
	/// </summary>
	void OnMenuChange () {
		activeButton = null;
	}
	
	void Update () {
		if (ZalvovexUtils.Singleton <ZalvovexInput>.Instance.GetInputMode () == ZalvovexInput.InputMode.Touch || ZalvovexUtils.Singleton <ZalvovexInput>.Instance.GetInputMode () == ZalvovexInput.InputMode.Nothing) {
			activeButton = null;
			return;
		}
		
		if (activeButton != null) {
			// A focused button that leaves its group or becomes disabled or inactive loses the
			// focus and is replaced below in the same frame.
			if (!activeButton.inButtonGroup ||
				!activeButton.enabled ||
				!activeButton.button.isEnabled ||
				!activeButton.gameObject.activeInHierarchy) {
				activeButton = null;
			}
		}
		
		if (activeButton == null) {
			var possibilities = new ZalvovexList<NGUIButtonChecker> (Object.FindObjectsOfType (typeof (NGUIButtonChecker)) as NGUIButtonChecker[]);
			possibilities.RemoveAll (o => 
				!o.inButtonGroup ||
				!o.button.isEnabled ||
				!o.gameObject.activeInHierarchy ||
				!o.enabled);
				
			// Sorts in descending priorityInGroup, so element 0 is the highest-priority button;
			// ties keep no particular order.
			possibilities.Sort ((o1, o2) => o2.priorityInGroup - o1.priorityInGroup);
			if (possibilities.Count > 0) activeButton = possibilities [0];
		} else if (lastChangeTime + minTimeBetweenChanges < ZalvovexTime.realTime) {
			var movement = ZalvovexUtils.Singleton <ZalvovexInput>.Instance.GetMovementVector ();
			if (movement != Vector2.zero) {
				// The cooldown restarts on any non-zero movement, even when no neighbour is found
				// below.
				lastChangeTime = ZalvovexTime.realTime;
				var possibilities = new ZalvovexList<NGUIButtonChecker> (Object.FindObjectsOfType (typeof (NGUIButtonChecker)) as NGUIButtonChecker[]);
				possibilities.RemoveAll (o => 
					!o.inButtonGroup ||
					!o.button.isEnabled ||
					!o.gameObject.activeInHierarchy ||
					!o.enabled);
				
				possibilities.Remove (activeButton);
				// Positions are the centres of each button's absolute widget bounds, flattened to
				// 2D.
				var curPos = (Vector2) NGUIMath.CalculateAbsoluteWidgetBounds (activeButton.transform).center;
				// Drops candidates whose direction from the current button deviates from the
				// movement vector by more than angleTolerance.
				possibilities.RemoveAll (checker => { 
				    var otherPos = (Vector2) NGUIMath.CalculateAbsoluteWidgetBounds (checker.transform).center;
				    var signAngle = ZalvovexMath.SignedAngleBetween (otherPos - curPos, movement);
				    return Mathf.Abs (signAngle) > angleTolerance;
				});
				
				NGUIButtonChecker closestButton = null;
				for (int i = 0; i < possibilities.Count; i++) {
					// Linear search for the smallest centre distance; on equal distances the
					// earlier candidate is kept.
					if (closestButton == null || Vector2.Distance (curPos, NGUIMath.CalculateAbsoluteWidgetBounds (possibilities [i].transform).center) < Vector2.Distance (curPos, NGUIMath.CalculateAbsoluteWidgetBounds (closestButton.transform).center)) {
						closestButton = possibilities [i];
					}
				}
				
				if (closestButton != null) {
					activeButton = closestButton;
					// Feedback plays only when the focus actually moves.
					NTDSettings.ButtonPressFeedback (true, true);
				}
			}
		}
	}
}
