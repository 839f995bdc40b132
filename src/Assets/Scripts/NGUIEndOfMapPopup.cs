/*
 * Shows the end-of-map results. Trigger switches to the EndOfMap menu and starts _ShowPopup. That
 * coroutine clears the three stars, shows the required time and counts the displayed time up to
 * the run's time. It then lights each earned star with displayDelay before each. Update handles
 * the restart and next buttons.
 */
using UnityEngine;
using System.Collections;

public class NGUIEndOfMapPopup : ZalvovexUtils.Singleton <NGUIEndOfMapPopup> {
	// labels
	public UILabel currentTime;
	public UILabel requiredTime;
	
	// stars
	public NGUISelectableButton timeStar;
	public NGUISelectableButton gemStar;
	public NGUISelectableButton deathStar;
	
	public NGUIButtonChecker restartButton;
	public NGUIButtonChecker nextButton;
	
	// general stuff
	public float displayDelay = 0.5f;
	
	public static void Trigger () {
		ZalvovexUtils.Singleton <MenuManager>.Instance.ChangeMenu (MenuManager.Menu.EndOfMap, true, true);
		
		ZalvovexUtils.Singleton <NGUIEndOfMapPopup>.Instance.ShowPopup ();
	}
	
	IEnumerator _ShowPopup () {
		var pt = new PreciseTimer (this, true);
		
		deathStar.SetSelected (false);
		timeStar.SetSelected (false);
		gemStar.SetSelected (false);
		
		requiredTime.text = ZalvovexUtils.FormatTime (ZalvovexUtils.Singleton <TileBase>.Instance.timeForStar);
		currentTime.text = ZalvovexUtils.FormatTime (0f);
		
		float start = ZalvovexTime.realTime;
		// The count-up lasts scoreDisplayCountdownTime; with 2 s and a run of 40 s, the label
		// reads 20 s after 1 s.
		pt.AddGoal (ZalvovexUtils.Singleton <NTDSettings>.Instance.playerSettings.scoreDisplayCountdownTime);
		while (!pt.GoalPassed ()) {
			var ratio = Mathf.InverseLerp (start, start + ZalvovexUtils.Singleton <NTDSettings>.Instance.playerSettings.scoreDisplayCountdownTime, ZalvovexTime.realTime);
			var time = ZalvovexUtils.Singleton <RewardManager>.Instance.CurrentTime () * ratio;
			currentTime.text = ZalvovexUtils.FormatTime (time);
			yield return null;
		}
		// Snaps to the exact final time, since the last frame of the loop can end with a ratio
		// below 1.
		currentTime.text = ZalvovexUtils.FormatTime (ZalvovexUtils.Singleton <RewardManager>.Instance.CurrentTime ());
		
		if (ZalvovexUtils.Singleton <RewardManager>.Instance.StarForNotDying ()) {
			// Stars light in a fixed order (death, time, gem), and the delay is spent only before
			// stars that are earned.
			yield return pt.WaitForSeconds (displayDelay);
			deathStar.SetSelected (true);
		}
		
		if (ZalvovexUtils.Singleton <RewardManager>.Instance.StarForTime ()) {
			yield return pt.WaitForSeconds (displayDelay);
			timeStar.SetSelected (true);
		}
		
		if (ZalvovexUtils.Singleton <RewardManager>.Instance.StarForGemZone ()) {
			yield return pt.WaitForSeconds (displayDelay);
			gemStar.SetSelected (true);
		}
		
		yield return null;
	}
	
	void Update () {
		if (restartButton.PressedOnce ()) {
			ZalvovexUtils.Singleton <MapManager>.Instance.RestartCurrentMap ();
		} else if (nextButton.PressedOnce ()) {
			// On the last map, when an end comic is set, the comic plays and the main menu opens
			// afterwards.
			if (ZalvovexUtils.Singleton <MapManager>.Instance.IsLastMap () && !string.IsNullOrEmpty (ZalvovexUtils.Singleton <MapManager>.Instance.endComic)) {
				NGUIComicStrip.StartComic (ZalvovexUtils.Singleton <MapManager>.Instance.endComic, delegate {
					ZalvovexUtils.Singleton <MenuManager>.Instance.ChangeMenu (MenuManager.Menu.MainMenu, false, true);
				});
			} else if (ZalvovexUtils.Singleton <TileBase>.Instance && !ZalvovexUtils.Singleton <TileBase>.Instance.enabled) {
				ZalvovexUtils.Singleton <MapManager>.Instance.PlayNextMapWithComic ();
			}
		}
	}
	
	public void ShowPopup () {
		StartCoroutine (_ShowPopup ());
	}
}
