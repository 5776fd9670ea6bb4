// Stand-in for the Unity engine (UnityEngine.Screen): the screen size the host sets (default 1280x720) of a phone.
namespace UnityEngine
{
	public static class Screen
	{
		internal static int w = 1280, h = 720;
		public static int width => w;
		public static int height => h;
		public static float dpi => 320f;  // a 720p phone
		public static int sleepTimeout { get; set; }
	}
}
