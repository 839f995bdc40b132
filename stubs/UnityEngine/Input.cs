// Stand-in for UnityEngine.Input: keys, axes, touches and mouse as set by the driver (start/, tests) through the stand-in-only setters.
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Numeric values differ from Unity's KeyCode, where Space is 32; only the names match.
	/// </summary>
	public enum KeyCode {
		None, Space, Escape, UpArrow, DownArrow, RightArrow, LeftArrow, Alpha1, Alpha2, Alpha3, B, C, V, X,
		Joystick1Button0, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5,
		Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9
	}
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input {
		static HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touchList = new Touch[0];
		static bool[] buttons = new bool[3];
		static string[] joysticks = new string[0];

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !lastKeys.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && lastKeys.Contains(key); }
		/// <summary>
		/// An axis never set gives 0 here; Unity throws an ArgumentException for an axis not
		/// defined in the input manager.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
		public static string[] GetJoystickNames() { return joysticks; }

		public static int touchCount { get { return touchList.Length; } }
		public static Touch GetTouch(int index) { return touchList[index]; }

		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButton(int button) { return buttons[button]; }

		// Stand-in only: the driver's hands. Down/Up show on the next frame after a change.
		public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void SetJoysticks(params string[] names) { joysticks = names; }
		public static void SetTouches(params Touch[] touches) { touchList = touches; }
		public static void SetMouse(Vector3 position, int button, bool down) { mousePosition = position; buttons[button] = down; }

		internal static void EndFrame() {
			lastKeys = new HashSet<KeyCode>(keys);
		}
		internal static void Clear() {
			keys.Clear(); lastKeys.Clear(); axes.Clear();
			touchList = new Touch[0];
			joysticks = new string[0];
			buttons = new bool[3];
			mousePosition = Vector3.zero;
		}
	}
}
