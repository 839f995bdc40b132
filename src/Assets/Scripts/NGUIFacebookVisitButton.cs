/*
 * Removes its GameObject when Facebook is unsupported, checked in Awake and every frame; otherwise
 * a single press on its button opens the like URL.
 */
using UnityEngine;

public class NGUIFacebookVisitButton : MonoBehaviour {
	NGUIButtonChecker checker;
	
	void Awake () {
		checker = GetComponent <NGUIButtonChecker> ();
		if (!ZalvovexFacebookManager.facebookSupported) {
			Destroy (gameObject);
		}
	}
	
	void Update () {
		if (!ZalvovexFacebookManager.facebookSupported) {
			Destroy (gameObject);
			return;
		}
		if (checker.PressedOnce ()) {
			ZalvovexUtils.Singleton <ZalvovexFacebookManager>.Instance.OpenLikeURL ();
		}
	}
}
