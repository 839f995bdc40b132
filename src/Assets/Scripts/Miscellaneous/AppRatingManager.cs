using UnityEngine;
using System.Collections;

public class AppRatingManager : ZalvovexUtils.Singleton<AppRatingManager> {
	public void OnSaveLoaded() {
		rateWindowDisplayed.Load();
		rateEnableTime.Load();
	}

	[GameVar("")]
	public string androidMarketURL;
	[GameVar("")]
	public string itunesURL;

	static SavedValue.Bool rateWindowDisplayed = new SavedValue.Bool("AppRatingManager/rateWindowDisplayed", false);
	/// <summary>
	/// -1 means the rate time has not been triggered yet.
	/// </summary>
	static SavedValue.Int rateEnableTime = new SavedValue.Int("AppRatingManager/rateEnableTime", -1);

	[GameVar("")]
	public bool enableRatings = true;

	// in seconds -> we halt some seconds after the rate time is triggered, so it won't be intrusive
	[GameVar("")]
	public int waitBeforeRateDialog = 2;

	// in seconds -> after how much cumulative play time should we display rate the first time?
	[GameVar("")]
	public int minimumGameTimeBeforeRate = 30;

	// if true, after an IAP, we also trigger the try to ask rate sequence
	[GameVar("")]
	public bool rateAfterIAP = true;

	/// <summary>
	/// Two launches are needed. First, enough play time records a trigger time. A later launch, at
	/// least waitBeforeRateDialog seconds after that, shows the dialog, and it is shown only once.
	/// </summary>
	void Start() {
		if (enableRatings && !rateWindowDisplayed) {
			if (rateEnableTime >= 0) {
				if (ZalvovexTime.realWorldUtcTime >= rateEnableTime + waitBeforeRateDialog) {
					StartCoroutine(_DisplayRateWindow());
				}
			}
			else if (PlayerStatisticsManager.totalGameTime >= minimumGameTimeBeforeRate) {
				TriggerRateTime();
			}
		}
	}

	public void TriggerRateTime() {
		rateEnableTime.value = ZalvovexTime.realWorldUtcTime;
	}

	IEnumerator _DisplayRateWindow() {
		// Waits one frame before showing the popup.
		yield return null;
		DisplayRateWindow();
	}

	public void DisplayRateWindow() {
		// Marked as shown before the user answers, so "No" also stops future prompts.
		rateWindowDisplayed.value = true;
		NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor {
			title = "Rate us",
			mainText = "Enjoying the game? Please take a moment to rate it!",
			cancelButton = "No",
			yesButton = "Rate",
			yesHandler = () => {
				MenuManager.Instance.Back();
				OpenRateURL();
			}
		});
	}

	/// <summary>
	/// Only records the trigger time. The dialog still waits for a later Start.
	/// </summary>
	public void OnIAP() {
		if (rateAfterIAP) {
			TriggerRateTime();
		}
	}

	public void OpenRateURL() {
		// iPhone gets itunesURL, and every other platform gets the Android URL.
		Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? itunesURL : androidMarketURL);
	}

	public void DisplayCheatMenu() {
		if (GUILayout.Button("Trigger rate time"))
			TriggerRateTime();
		if (GUILayout.Button("DisplayRateWindow"))
			DisplayRateWindow();
		if (GUILayout.Button("OpenRateURL"))
			OpenRateURL();
	}
}
