// Stand-in for UnityEngine.Debug and UnityException: logs to the console (and to Application's log callback); draws nothing.
using System;

namespace UnityEngine {
	public class UnityException : Exception {
		public UnityException(string message) : base(message) { }
	}

	public static class Debug {
		static void Write(LogType type, object message) {
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			// The callback gets an empty stack trace here; Unity passes the real one.
			Application.logCallback?.Invoke(text, "", type);
		}
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}
}
