// Stand-in for the Unity engine (UnityEngine.Debug): each message is one line on stdout ("[Warning] ...",
// "[Error] ...", "[Exception] ..."; newlines shown as " | "), and is passed to Application.logMessageReceived
// when logged on the main thread (the one running frames).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object gate = new object();
		static bool inside;
		internal static int main_thread = -1;
		public static bool isDebugBuild => false;

		public static void Log(object message) => Write(LogType.Log, message, null);
		public static void Log(object message, Object context) => Write(LogType.Log, message, null);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
		public static void LogError(object message) => Write(LogType.Error, message, null);
		public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
		// The stack trace stops where the player loop's reflective call begins, as Unity's stops at the engine.
		public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message,
			string.Join("\n", Array.FindAll((e.StackTrace ?? "").Split('\n'), l => !l.TrimStart().StartsWith("at System.Reflection.") && !l.Contains("UnityEngine.PlayerLoop."))), true);
		public static void LogException(Exception e, Object context) => LogException(e);

		// The printed line of an exception ends with the frame that threw.
		static void Write(LogType type, object message, string stack, bool where = false)
		{
			string text = message == null ? "Null" : message.ToString();
			string tag = type == LogType.Log ? "" : "[" + type + "] ";
			string at = where && stack.Length > 0 ? " (" + stack.Split('\n')[0].Trim() + ")" : "";
			lock (gate) Console.Out.WriteLine(tag + text.Replace("\r\n", "\n").Replace("\n", " | ") + at);
			if (main_thread != -1 && Environment.CurrentManagedThreadId != main_thread) return;
			if (inside) return; // a handler that logs does not re-enter
			inside = true;
			try { Application.RaiseLog(text, stack ?? (type == LogType.Error ? new System.Diagnostics.StackTrace(2, false).ToString() : ""), type); }
			catch (Exception e) { lock (gate) Console.Out.WriteLine("[Exception] in logMessageReceived: " + e.Message); }
			finally { inside = false; }
		}
	}
}
