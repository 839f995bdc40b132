/*
 * Holds a device speed that a cheat GUI shows and sets, with one button for each Speed enum value.
 */
using UnityEngine;

public class DeviceSpeedManager : ShmUtils.Singleton<DeviceSpeedManager> {
	public enum Speed {
		Normal,
		slow
	}

	public Speed speed = Speed.Normal;

	public void OnCheatGUI() {
		GUILayout.Label("Device speed: " + speed);
		foreach (Speed s in System.Enum.GetValues(typeof(Speed))) {
			if (GUILayout.Button(s.ToString())) speed = s;
		}
	}
}
