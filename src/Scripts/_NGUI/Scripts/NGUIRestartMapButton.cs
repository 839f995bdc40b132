/*
 * Restarts the current map when this object's button is pressed.
 */
using UnityEngine;

public class NGUIRestartMapButton : MonoBehaviour
{
	void Update()
	{
		if(GetComponent<NGUIButtonChecker>().PressedOnce())
		{
			ZalvovexUtils.Singleton<MapManager>.Instance.RestartCurrentMap();
		}
	}
}
