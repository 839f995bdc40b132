/*
 * Drives a UISlider from a player resource. The name is resolved to its identifier at Start, and
 * each frame the value is the amount divided by the type's max, so 30 of 120 gives 0.25.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class NGUIPlayerResourceProgressBar : MonoBehaviour {
	
	[ResourcePopup.PopUp]
	public string resource;
	
	private UISlider slider;
	private int resCode;
	
	// Use this for initialization
	void Start ()
	{
		ResourceManager.ResourceType type = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType(resource);
		resCode = type.identifier;
		slider = GetComponent<UISlider>();
	}
	
	// Update is called once per frame
	void Update () {
		slider.enabled = !ZalvovexTime.paused;
		slider.sliderValue = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(resCode) / ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType(resCode).max;
	}
}
