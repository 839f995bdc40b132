/*
 * Button i of n sets the viewport compensation to i/(n-1); with five buttons this gives 0, 0.25,
 * 0.5, 0.75 and 1.
 */
using UnityEngine;

public class NGUIOverscanArea : MonoBehaviour
{
	public NGUIButtonChecker[] overscanButtons;
	
	void Update()
	{
		for(int i = 0; i < overscanButtons.Length; i++)
		{
			NGUIButtonChecker check = overscanButtons[i];
			
			if(check.PressedOnce())
			{
				float value = (float)i / (float)(overscanButtons.Length - 1);
				ZalvovexUtils.Singleton<AdjustableViewportManager>.Instance.SetCompensation(value);
			}
		}
	}
}
