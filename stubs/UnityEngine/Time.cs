// Stand-in for the Unity engine (UnityEngine.Time): virtual time, advanced by the player loop by a fixed step
// per frame (PlayerLoopHost.FrameStep); timeScale scales time and deltaTime, not realtimeSinceStartup.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup => unscaledTime;
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step; unscaledTime += step;
			deltaTime = step * timeScale; time += deltaTime;
		}
		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; frameCount = 0; timeScale = 1f; }
	}
}
