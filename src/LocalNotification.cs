/*
 * Wraps static calls to a native Android notification class through Unity's AndroidJavaClass,
 * creating a new proxy for each call.
 */
using System;
using UnityEngine;

/// <summary>
/// Schedules and removes the device's local notifications through the native notification helper.
/// </summary>
public static class LocalNotification
{
	private const string MANAGER = "com.valnelin.utils.NotificationManager";

	public static void SendNotification(int id, TimeSpan delay, string title, string message, Color32 bgColor)
	{
		// Packs the color as ARGB in one int; e.g. a 255, r 0, g 128, b 255 give 0xFF0080FF.
		int color = bgColor.a << 24 | bgColor.r << 16 | bgColor.g << 8 | bgColor.b;
		Call("setNotification", id, (long)delay.TotalMilliseconds, title, message, color);
	}

	public static void CancelNotification(int id)
	{
		Call("cancelNotification", id);
	}

	public static void ClearNotifications()
	{
		Call("clearNotifications");
	}

	private static void Call(string method, params object[] args)
	{
		new AndroidJavaClass(MANAGER).CallStatic(method, args);
	}
}
