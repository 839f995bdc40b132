// Stand-in for UnityEngine.Application: scenes registered with Engine, platform, paths, quit, the last URL opened and log callbacks.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform {
		OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor, IPhonePlayer,
		XBOX360, PS3, Android, NaCl, LinuxPlayer, FlashPlayer, MetroPlayerX86, MetroPlayerX64, MetroPlayerARM, WP8Player, BB10Player
	}
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback logCallback;

		/// <summary>
		/// Fixed values here, unlike Unity, which reports the real editor and play state.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }
		public static int loadedLevel { get; internal set; } = -1;
		public static string loadedLevelName { get; internal set; }

		public static void LoadLevel(string name) { LoadLevel(Engine.SceneIndex(name)); }
		public static void LoadLevel(int index) { Engine.loads.Add(new KeyValuePair<int, bool>(index, false)); }
		public static void LoadLevelAdditive(string name) { Engine.loads.Add(new KeyValuePair<int, bool>(Engine.SceneIndex(name), true)); }
		public static bool CanStreamedLevelBeLoaded(string name) { return Engine.SceneIndex(name) >= 0; }

		public static void Quit() { Engine.quit = true; }
		public static string openedURL;
		/// <summary>
		/// Only records and prints the URL; Unity would open it in a browser.
		/// </summary>
		public static void OpenURL(string url) { openedURL = url; Console.WriteLine("OpenURL: " + url); }
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
	}
}
