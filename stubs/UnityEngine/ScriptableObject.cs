// Stand-in for the Unity engine (UnityEngine.ScriptableObject): a data object; CreateInstance, a load or a
// clone sends it Awake and OnEnable.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)NewInstance(type);
			o.Created();
			return o;
		}
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(string className) => CreateInstance(Resources.FindType(className));

		internal void Created() { PlayerLoop.Call(this, "Awake", null); PlayerLoop.Call(this, "OnEnable", null); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
