// Stand-in for the Unity engine (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJNIHelper): there is
// no Java side, so every call does nothing and returns the type's default value (or what the host or a test put in
// answers for "class.method", e.g. the link the app was launched with); the callers' fallbacks run. Static calls are
// recorded in calls ("class.method(args)").
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string class_name;
		public AndroidJavaObject(string className, params object[] args) { class_name = className; }
		public void Call(string methodName, params object[] args) { }
		public static readonly List<string> calls = new List<string>();
		public static readonly Dictionary<string, object> answers = new Dictionary<string, object>();
		public void CallStatic(string methodName, params object[] args) { lock (calls) calls.Add(class_name + "." + methodName + "(" + string.Join(",", args) + ")"); }
		public T CallStatic<T>(string methodName, params object[] args)
		{
			CallStatic(methodName, args);
			return answers.TryGetValue(class_name + "." + methodName, out object v) ? (T)v : default;
		}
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
