// Stand-in for the AppsFlyer tracking SDK: records what it is told and answers with defaults (an id made once per run).
using System;
using System.Collections.Generic;

public static class AppsFlyer
{
	static readonly string appsFlyerId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + new Random().Next(100000000, 999999999);
	public static bool trackingStopped, collectAndroidID = true;
	public static string devKey, appId, customerUserId;
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> events = new List<KeyValuePair<string, Dictionary<string, string>>>();

	public static string getAppsFlyerId() { return appsFlyerId; }
	public static void stopTracking(bool stop) { trackingStopped = stop; }
	public static void setCollectAndroidID(bool collect) { collectAndroidID = collect; }
	public static void setAppsFlyerKey(string key) { devKey = key; }
	public static void setAppID(string id) { appId = id; }
	public static void setCustomerUserID(string id) { customerUserId = id; }
	public static void trackAppLaunch() { trackRichEvent("af_app_launch", new Dictionary<string, string>()); }
	/// <summary>
	/// Events only go into the events list here, not to AppsFlyer's servers as with the real SDK.
	/// </summary>
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { if (!trackingStopped) events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues)); }
}
