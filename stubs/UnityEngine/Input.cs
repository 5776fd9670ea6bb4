// Stand-in for the Unity engine (UnityEngine.Input): the mouse and keys the host feeds through PlayerLoopHost;
// "Fire1" is the left button; touches (a pinch) as the host sets them for each frame. While touches are down the first
// one is the mouse, as Unity makes it on a phone: the pointer at it, the left button held until the last one lifts.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static Vector3 mouse;
		internal static bool left_next, left, left_prev;
		internal static readonly HashSet<KeyCode> keys_next = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();
		internal static Touch[] touches_next = new Touch[0], touches = new Touch[0];

		internal static void BeginFrame()
		{
			keys.Clear(); keys.UnionWith(keys_next); keys_next.Clear();
			touches = touches_next;
			if (touches.Length > 0) mouse = touches[0].position;
			left_prev = left; left = touches.Length > 0 ? System.Array.Exists(touches, t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled) : left_next;
		}
		internal static void Reset() { mouse = Vector3.zero; left_next = left = left_prev = false; keys.Clear(); keys_next.Clear(); touches_next = touches = new Touch[0]; }

		public static Vector3 mousePosition => mouse;
		public static bool GetMouseButton(int button) => button == 0 && left;
		public static bool GetMouseButtonDown(int button) => button == 0 && left && !left_prev;
		public static bool GetMouseButtonUp(int button) => button == 0 && !left && left_prev;
		public static bool GetButton(string name) => name == "Fire1" && left;
		// A key pressed by the host is down for one frame.
		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => index >= 0 && index < touches.Length ? touches[index] : throw new System.ArgumentException("Index out of bounds.");
	}
}
