// Stand-in for the Unity engine (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJNIHelper): there is
// no Java side, so every call does nothing and returns the type's default value; the callers' fallbacks run.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string class_name;
		public AndroidJavaObject(string className, params object[] args) { class_name = className; }
		public void Call(string methodName, params object[] args) { }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) => default;
		public T GetStatic<T>(string fieldName) => default;
		public void Dispose() { }
		public override string ToString() => "AndroidJavaObject " + class_name;
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNIHelper
	{
		public static bool debug { get; set; }
	}
}
