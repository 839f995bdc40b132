/*
 * Shows the saved volume on the slider and writes each slider change, received here, back to it.
 */
using UnityEngine;

public class NGUIVolumeSlider : MonoBehaviour
{
	UISlider slider;
	
	void OnSliderChange(float val){
		ShmUtils.Singleton<VolumeManager>.Instance.volume = val;
	}
	
	void Awake(){		
		slider = GetComponent<UISlider>();
		
		slider.sliderValue = ShmUtils.Singleton<VolumeManager>.Instance.volume;
		
		slider.eventReceiver = gameObject;
	}
}
