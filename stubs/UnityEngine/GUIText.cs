// Stand-in for the Unity engine (UnityEngine.GUIText, UnityEngine.TextAnchor): legacy screen text that keeps its text; nothing is drawn.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public sealed class GUIText : Behaviour
	{
		public string text { get; set; }
	}
}
