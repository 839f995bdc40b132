// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle) and Gizmos: nothing is drawn; buttons report the clicks given to GUILayout.Click.
using System.Collections.Generic;

namespace UnityEngine {
	public class GUIStyle {
		public int fontSize;
	}

	public class GUISkin : Object {
		public GUIStyle button = new GUIStyle();
		public GUIStyle label = new GUIStyle();
	}

	public static class GUI {
		public static Color color = Color.white;
		public static int depth;
		public static GUISkin skin = new GUISkin();
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public static class GUILayout {
		internal static List<string> clicks = new List<string>();
		// Stand-in only: the next Button with this text returns true, once.
		public static void Click(string label) { clicks.Add(label); }
		public static bool Button(string text) { return clicks.Remove(text); }
		public static void Label(string text) { }
		public static void Space(float pixels) { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void BeginVertical() { }
		public static void EndVertical() { }
	}

	public static class Gizmos {
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
