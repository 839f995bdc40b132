/*
 * Sets this object's scale to touchScale in touch input mode, and otherwise back to the scale
 * captured on first use. OnEnable applies it at once.
 */
using UnityEngine;

public class NGUIResizeOnTouch : MonoBehaviour
{
	public Vector3 touchScale = Vector3.one;
	
	private Vector3 origScale;
	
	private void OnEnable()
	{
		Update();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// A zero scale marks the original as not yet captured.
		if(origScale == Vector3.zero)
		{
			origScale = transform.localScale;
		}
		
		if(ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() == ZalvovexInput.InputMode.Touch)
		{
			transform.localScale = ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() == ZalvovexInput.InputMode.Touch ? touchScale : origScale;
		}
		else
		{
			transform.localScale = origScale;
		}
	}
}
