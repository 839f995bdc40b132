/*
 * Sets the tutorial resource to the target level on the first press that comes more than one
 * second after enabling, then removes itself.
 */
using UnityEngine;

public class ContinueTutorialOnTouch : MonoBehaviour {

	const float minTimeBeforeTouch = 1;

	// the tutorial to continue when this is touched
	public float targetTutorialLevel;

	private float startTime;

	private void OnEnable() {
		startTime = ZalvovexTime.realTime;
	}

	void OnPress(bool pressed) {
    	// For example, if enabled at 3.0 it accepts presses after 4.0.
    	if (pressed && ZalvovexTime.realTime > startTime + minTimeBeforeTouch) {
			NTDSettings.ButtonPressFeedback();
			ResourceManager.Instance.SetResource("tutorial", targetTutorialLevel);
			DestroyImmediate(this);
    	}
    }
}
