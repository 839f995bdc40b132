/*
 * Shows popup windows for paged about text and for cycling help tips, and hands random tips to
 * other code. Start drops the tips that don't fit the current input mode, so every index into
 * helpTips refers to the filtered list.
 */
using UnityEngine;
using System.Collections.Generic;

public class AboutAndHelpManager : ZalvovexUtils.Singleton<AboutAndHelpManager> {
	[System.Serializable]
	public class HelpTip {
		public string text;
		public bool touchOnly, keyOnly;
	}

	[Multiline]
	public List<string> aboutTexts;

	int currentAboutText;
	public List<HelpTip> helpTips;
	public List<string> tipPrefixes;

	int currentTip;

	void Start() {
		var isTouch = ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() == ZalvovexInput.InputMode.Touch;
		// A touchOnly tip is removed unless input is touch, and a keyOnly tip is removed when it
		// is; a tip with both flags is always removed.
		helpTips.RemoveAll(o => {
			if (o.touchOnly && !isTouch)
				return true;
			if (o.keyOnly && isTouch)
				return true;
			return false;
		});
	}

	public void DisplayAboutWindow() {
		NGUIPopupMenu.PopUpDescriptor desc = new NGUIPopupMenu.PopUpDescriptor();

		desc.title = "About";
		// "#version" becomes the game version and build platform, and literal backslash-n
		// sequences become real line breaks.
		desc.mainText = aboutTexts[currentAboutText].Replace("#version", NTDSettings.gameVersion.ToString() + "-" + ZalvovexAnalytics.GetBuildPlatform()).Replace("\\n", "\n");
		desc.cancelButton = "Back";

		// Next appears only before the last page; it closes this popup with Back and reopens the
		// window one page on, while Back resets to the first page.
		if (currentAboutText < aboutTexts.Count - 1) {
			desc.yesButton = "Next";
			desc.yesHandler = () => {
				currentAboutText = (currentAboutText + 1) % aboutTexts.Count;
				ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
				DisplayAboutWindow();
			};
		}

		desc.cancelHandler = () => {
			currentAboutText = 0;
			ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
		};

		NGUIPopupMenu.ShowPopup(desc);
	}

	public void DisplayHelpWindow() {
		NGUIPopupMenu.PopUpDescriptor desc = new NGUIPopupMenu.PopUpDescriptor();

		desc.title = "Help";
		// Clamps the kept index into range because Start can shrink the list.
		currentTip = Mathf.Max(currentTip, 0);
		currentTip = Mathf.Min(currentTip, helpTips.Count - 1);
		desc.mainText = GetTip(currentTip);
		desc.cancelButton = "Back";
		desc.yesButton = "Next tip";

		desc.yesHandler = () => {
			currentTip = (currentTip + 1) % helpTips.Count;
			ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
			DisplayHelpWindow();
		};

		NGUIPopupMenu.ShowPopup(desc);
	}

	public string GetTip(int i) {
		// A random prefix is picked on every call, so the same tip can get a different lead-in.
		return tipPrefixes[Random.Range(0, tipPrefixes.Count)] + " " + helpTips[i].text;
	}

	public string GetRandomTip() {
		return GetTip(Random.Range(0, helpTips.Count));
	}
}
