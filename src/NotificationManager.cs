/*
 * Shows short text notifications as bars that slide down from above a panel, stack in arrival
 * order, and slide back up once they expire. DisplayNotification takes a pooled bar and a pooled
 * Notification record and appends it to the list. Update re-targets each bar's TweenPosition every
 * frame from its list index. It despawns bars that have finished leaving and returns their records
 * to the pools.
 */
using System.Collections.Generic;
using static ShmUtils;
using UnityEngine;

public class NotificationManager : Singleton<NotificationManager> {

	private class Notification {
		public GameObject bar;
		public float startTime;
		/// <summary>
		/// Starts at infinity so it can never equal a real target. The first Update therefore
		/// always starts a tween.
		/// </summary>
		public float lastY = Mathf.Infinity;
	}

	private List<Notification> notifications = new List<Notification>();

	public void DisplayNotification(string text) {
		var bar = ZalvovexPool.Spawn(notificationBar.gameObject);
		bar.layer = panel.layer;
		bar.transform.parent = panel.transform;
		bar.transform.localPosition = Vector3.zero;
		bar.transform.localRotation = Quaternion.identity;
		bar.transform.localScale = Vector3.one;
		// Parks the bar one bar height above slot 0, the same spot expired bars leave to, so it
		// slides down into place.
		bar.transform.localPosition = new Vector3(bar.transform.localPosition.x, notificationBarHeight, bar.transform.localPosition.z);
		var noti = ZalvovexObjectPool<Notification>.Get();
		noti.bar = bar;
		noti.startTime = ZalvovexTime.time;
		noti.lastY = Mathf.Infinity;
		// The tween is added or reused but disabled, so it does nothing until Update sets its
		// target.
		if (!bar.GetComponent<TweenPosition>()) {
			bar.AddComponent<TweenPosition>().enabled = false;
		} else {
			bar.GetComponent<TweenPosition>().enabled = false;
		}
		notifications.Add(noti);

		// Takes the first UILabel, inactive children included; a bar with no label makes the index
		// throw.
		var label = bar.GetComponentsInChildren<UILabel>(true)[0];
		label.text = text;
	}
		
	public GameObject panel;
	public GameObject notificationBar;
	[GameVar(false, "")] public float notificationBarHeight = 100;
	[GameVar(false, "")] public float tweenDuration = 1;
	[GameVar(false, "")] public float fullDisplayDuration = 3;
		

	void Update() {
		if (notifications.Count > 0) {
			var toRemove = ZalvovexObjectPool<HashSet<Notification>>.Get();
			for (int i = 0; i < notifications.Count; i++) {
				var notification = notifications[i];
				// Slot i sits i bar heights below the top. With a height of 100, three bars aim
				// for 0, -100 and -200; when one is removed, those below move up a slot.
				float yPos = -i * notificationBarHeight;
				var ratio = ZalvovexMath.GetTimeRatio(notification.startTime, fullDisplayDuration);
				if (ratio > 1) {
					yPos = notificationBarHeight;
					// Removal waits until the bar's local y exactly equals the exit height, so the
					// upward slide finishes first.
					if (notification.bar.transform.localPosition.y == yPos) {
						ZalvovexPool.Despawn(notification.bar);
						notification.bar = null;
						toRemove.Add(notification);
					}
				}
				// Re-tweening only when the target changes stops every frame from restarting the
				// slide from the bar's current position.
				if (yPos != notification.lastY) {
					var tween = notification.bar.GetComponent<TweenPosition>();
					tween.enabled = true;
					tween.to = Vector3.up * yPos;
					tween.duration = tweenDuration;
					tween.from = tween.position;
					tween.Reset();
					tween.Play(true);
					notification.lastY = yPos;
				}
			}
			// Removal runs after the loop so list indices stay valid while iterating.
			foreach (var noti in toRemove) {
				notifications.Remove(noti);
				ZalvovexObjectPool<Notification>.Put(noti);
			}
			ZalvovexCollectionPool<HashSet<Notification>, Notification>.Put(toRemove);
		}
	}
}
