// Stand-in for the Unity engine API: Time, driven by FrameLoop's simulated clock.
namespace UnityEngine
{
	public static class Time
	{
		internal static double scaled, unscaled;
		public static float time => (float)scaled;
		public static float realtimeSinceStartup => (float)unscaled;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get; internal set; }
	}
}
