// Stand-in for NGUI's UISlider (NGUI 2.x): keeps its value (0..1) and sends OnSliderChange to its receiver when it changes.
using UnityEngine;

public class UISlider : MonoBehaviour {
	public GameObject eventReceiver;
	float mValue = 1f;

	public float sliderValue {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			if (eventReceiver != null) eventReceiver.SendMessage("OnSliderChange", mValue, SendMessageOptions.DontRequireReceiver);
		}
	}
}
