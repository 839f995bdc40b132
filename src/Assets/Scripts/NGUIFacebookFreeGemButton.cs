/*
 * Shows a button that shares the game on Facebook, optionally rewarding gems. Its label follows
 * the gemsOnFacebookShare setting. The button removes itself when Facebook is unsupported, when
 * the reward is negative, or when a one-time reward has already been claimed. A press opens a
 * chain of popups: a confirm dialog, a message editor, then PostAndHandlePopup, which shows a wait
 * popup and then the share result. With a reward, the cooldown stored in lastShareTime decides
 * whether sharing is offered or the remaining time is shown.
 */
using UnityEngine;

public class NGUIFacebookFreeGemButton : MonoBehaviour {
	NGUIButtonChecker checker;
	/// <summary>
	/// Persisted value compared against ZalvovexTime.realWorldUtcTime, so both use the same clock;
	/// 0 means no successful share has been recorded.
	/// </summary>
	public static SavedValue.Int lastShareTime = new SavedValue.Int ("NGUIFacebookFreeGemButton/lastShareTime", 0);
	
	public void OnSaveLoaded () {
		lastShareTime.Load ();
	}
	
	void Awake () {
		checker = GetComponent <NGUIButtonChecker> ();
		if (!ZalvovexFacebookManager.facebookSupported) {
			Destroy (gameObject);
		}
	}
	
	void Start () {
		Rename ();
	}
	
	/// <summary>
	/// Reward 0 or less reads "Share on Facebook", 1 reads "Get a free #gem!", and any higher n
	/// reads "Get n free #gem!"; it runs every frame, so setting changes show at once.
	/// </summary>
	void Rename () {
		string name = null;
		if (ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare <= 0) {
			name = "Share on Facebook";
		} else if (ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare == 1) {
			name = "Get a free #gem!";
		} else {
			name = "Get " + ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare + " free #gem!";
		}
		checker.GetLabel ().text = name;
	}
	
	void Update () {
		Rename ();
		if (!ZalvovexFacebookManager.facebookSupported) {
			Destroy (gameObject);
			return;
		}
		if (ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare < 0) {
			Destroy (gameObject);
			return;
		}
		// A positive reward with an interval of 0 or less acts as a one-time reward: after any
		// recorded share the button is removed.
		if (ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare > 0 &&
		    ZalvovexUtils.Singleton <NTDSettings>.Instance.facebookShareInterval <= 0 && 
		    lastShareTime > 0) {
			Destroy (gameObject);
			return;
		}
		
		if (checker.PressedOnce ()) {
			ZalvovexAnalytics.GAAction ("FBShare:clicked");
			if (ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare == 0) {
				NGUIPopupMenu.ShowPopup (new NGUIPopupMenu.PopUpDescriptor {
					title = "Share on Facebook",
					mainText = "Share the game on Facebook? Nothing else will be posted.",
					cancelButton = "No",
					cancelHandler = ZalvovexUtils.Singleton <MenuManager>.Instance.Back,
					yesButton = "Yes",
					yesHandler = delegate {
						NGUIPopupMenu.ShowPopup (new NGUIPopupMenu.PopUpDescriptor {
							title = "Edit message",
							inputTextDefault = "type here",
							yesButton = "Post",
							yesHandler = delegate {
								// Leaving the default placeholder text untouched posts with a null
								// message.
								if (NGUIPopupMenu.inputTextResult == "type here") {
									PostAndHandlePopup (null);
								} else {
									PostAndHandlePopup (NGUIPopupMenu.inputTextResult);
								}
							}
						});
					}
				});
			} else {
				// Example: a last share at 1000 with an interval of 86400 makes sharing available
				// again once realWorldUtcTime reaches 87400.
				if (lastShareTime + ZalvovexUtils.Singleton <NTDSettings>.Instance.facebookShareInterval <= ZalvovexTime.realWorldUtcTime) {
					NGUIPopupMenu.ShowPopup (new NGUIPopupMenu.PopUpDescriptor {
						title = "Free #gem",
						mainText = "Share the game on Facebook to get " + ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare + " free #gem? Nothing else will be posted.",
						cancelButton = "No",
						cancelHandler = ZalvovexUtils.Singleton <MenuManager>.Instance.Back,
						yesButton = "Yes",
						yesHandler = delegate {
							NGUIPopupMenu.ShowPopup (new NGUIPopupMenu.PopUpDescriptor {
								title = "Edit message",
								inputTextDefault = "type here",
								yesButton = "Post",
								yesHandler = delegate {
									if (NGUIPopupMenu.inputTextResult == "type here") {
										PostAndHandlePopup (null);
									} else {
										PostAndHandlePopup (NGUIPopupMenu.inputTextResult);
									}
								}
							});
						}
					});
				} else {
					NGUIPopupMenu.ShowPopup (new NGUIPopupMenu.PopUpDescriptor {
						title = "Free #gem", 
						mainText = "Available in " + ZalvovexUtils.FormatTime ((int) lastShareTime + ZalvovexUtils.Singleton <NTDSettings>.Instance.facebookShareInterval - ZalvovexTime.realWorldUtcTime),
						cancelButton = "Ok",
						cancelHandler = ZalvovexUtils.Singleton <MenuManager>.Instance.Back,
					});
				}
			}
		}
	}
	
	void PostAndHandlePopup (string message) {
		NGUIPopupMenu.ShowPopup (new NGUIPopupMenu.PopUpDescriptor {
			title = "Sending",
			mainText = "Please wait..."
		});
		
		// The result popup replaces the wait popup only when ShareGameAd invokes this callback.
		ZalvovexUtils.Singleton <ZalvovexFacebookManager>.Instance.ShareGameAd (delegate (bool success) {
			var popUpDesc = new NGUIPopupMenu.PopUpDescriptor ();
			popUpDesc.title = "Result";
			if (success) {
				if (ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare > 0) {
					popUpDesc.mainText = "Congratulations, you got " + ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare + " #gem!";
					// Gems are granted only on success and only for a positive reward.
					ZalvovexUtils.Singleton <ResourceManager>.Instance.AddResource ("gem", ZalvovexUtils.Singleton <NTDSettings>.Instance.gemsOnFacebookShare, ResourceManager.AdditionSource.extra);
				} else {
					popUpDesc.mainText = "Success. Thank you for helping us!";
				}
				// The time is recorded on every success, even without a reward; a failure leaves
				// it unchanged, so the player can retry at once.
				lastShareTime.value = ZalvovexTime.realWorldUtcTime;
			} else {
				popUpDesc.mainText = "An error occured, please try again later.";	
			}
			popUpDesc.yesButton = "Ok";
			popUpDesc.yesHandler = ZalvovexUtils.Singleton <MenuManager>.Instance.Back;
			NGUIPopupMenu.ShowPopup (popUpDesc);
		}, message);
	}
}
