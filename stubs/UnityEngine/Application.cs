// Stand-in for the Unity engine (UnityEngine.Application, RuntimePlatform, SystemLanguage, LogType): the device is an Android
// phone; persistentDataPath has a public setter for the host (not in Unity); OpenURL and Quit are recorded in
// PlayerLoopHost.OpenedUrls / QuitRequested.
// OpenURL also opens the page as the device's browser would (a GET through the proxy setting, following redirects)
// and logs the final status beside the URL.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
		internal static void ResetCallbacks() => logMessageReceived = null;

		static string data_path = Path.Combine(AppContext.BaseDirectory, "persistent");
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(data_path); return data_path; }
			set { data_path = value; PlayerPrefs.Reset(); }
		}
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static void OpenURL(string url) { PlayerLoopHost.OpenedUrls.Add(url); Debug.Log("Application.OpenURL " + url + " -> " + WWW.Browse(url)); }
		public static void Quit() { PlayerLoopHost.QuitRequested = true; }
	}
}
