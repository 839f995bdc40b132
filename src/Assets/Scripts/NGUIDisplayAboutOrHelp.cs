/*
 * Each frame its sibling NGUIButtonChecker reports a single press, it opens the about window, or
 * the help window when about is false.
 */
using UnityEngine;

[RequireComponent (typeof (NGUIButtonChecker))]
public class NGUIDisplayAboutOrHelp : MonoBehaviour {
	public bool about = true;
	NGUIButtonChecker checker;
	
	void Awake () {
		checker = GetComponent<NGUIButtonChecker> ();
	}
	
	void Update () {
		if (checker.PressedOnce ()) {
			if (about) {
				ZalvovexUtils.Singleton <AboutAndHelpManager>.Instance.DisplayAboutWindow ();
			} else {
				ZalvovexUtils.Singleton <AboutAndHelpManager>.Instance.DisplayHelpWindow ();
			}
		}
	}
}
