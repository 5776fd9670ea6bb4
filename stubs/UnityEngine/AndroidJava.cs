// Stand-in for the Unity engine (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJNIHelper): there is
// no Java side, so every call does nothing and returns the type's default value (or what the host or a test put in
// answers for "class.method", e.g. the link the app was launched with); the callers' fallbacks run. Static calls are
// recorded in calls ("class.method(args)").
// One Java side is stood in for: the support widget's web view plug-in (GGSupportPlugin, SupportWebView below).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string class_name;
		public AndroidJavaObject(string className, params object[] args) { class_name = className; }
		public void Call(string methodName, params object[] args) { if (class_name.EndsWith(".GGSupportPlugin")) SupportWebView.Call(methodName, args); }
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

	// The support widget's web view (the GGSupport plug-in's Java side): init names the GameObject it answers; loadURL
	// loads the page through the proxy setting (WWW, on a coroutine of that GameObject) and sends it CallOnLoaded with
	// the URL, or "URL$|$error" when the load failed; setVisibility shows or hides the view.
	internal static class SupportWebView
	{
		static string go_name;

		internal static void Call(string method, object[] args)
		{
			switch (method)
			{
				case "init": go_name = (string)args[0]; break;
				case "loadURL":
					GameObject go = GameObject.Find(go_name);
					go?.GetComponent<MonoBehaviour>()?.StartCoroutine(Load(go, (string)args[0]));
					break;
				case "setVisibility": Debug.Log("[GGSupport web view] " + ((bool)args[0] ? "shown" : "hidden")); break;
			}
		}

		static IEnumerator Load(GameObject go, string url)
		{
			var www = new WWW(url);
			yield return www;
			go.SendMessage("CallOnLoaded", www.error == null ? url : url + "$|$" + www.error);
		}
	}

	public static class AndroidJNIHelper
	{
		public static bool debug { get; set; }
	}
}
