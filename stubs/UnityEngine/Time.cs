// Stand-in for UnityEngine.Time: simulated time advanced by the Engine's frame step.
namespace UnityEngine {
	public static class Time {
		internal static float levelStart;
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static float timeSinceLevelLoad { get { return time - levelStart; } }
	}
}
