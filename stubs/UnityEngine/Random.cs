// Stand-in for the Unity engine (UnityEngine.Random): static pseudo-random numbers; int Range excludes max, float Range includes it.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }
		public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);
		public static float Range(float min, float max) => min + (max - min) * value;
		// max exclusive; for min > max the range runs (max, min], as Unity does
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			return min < max ? rng.Next(min, max) : max + 1 + (int)(rng.NextDouble() * (min - max));
		}
	}
}
