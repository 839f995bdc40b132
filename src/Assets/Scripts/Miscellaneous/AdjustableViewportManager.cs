/*
 * Turns a saved overscan compensation between 0 and 1 into a viewport scale, from 1 at 0 down to
 * minSize at 1; 0.5 with minSize 0.8 gives 0.9. SetCompensation clamps the value, stores it and
 * applies it.
 */
using UnityEngine;

public class AdjustableViewportManager : ZalvovexUtils.Singleton<AdjustableViewportManager> {
	[System.NonSerialized]
	public Vector2 viewportSize = Vector2.one;
	[GameVar("")]
	public float minSize = 0.8f;

	static SavedValue.Float overscanComp = new SavedValue.Float("AdjustableViewportManager/overscanComp", 0);

	public void OnSaveLoaded() {
		overscanComp.Load();
	}

	void SetSizeFromCompensation() {
		viewportSize = Mathf.Lerp(1f, minSize, overscanComp) * Vector2.one;
	}

	void Start() {
		SetSizeFromCompensation();
	}

	public void SetCompensation(float comp) {
		comp = Mathf.Clamp01(comp);
		overscanComp.value = comp;
		SetSizeFromCompensation();
	}
}
