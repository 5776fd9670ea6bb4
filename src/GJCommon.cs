using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Clocks, platform flags and small formatting helpers shared by the whole game.
/// Ticks are seconds of play time (Time.realtimeSinceStartup); timestamps are wall-clock UTC seconds.
/// </summary>
public class GJCommon
{
	public const int SECONDS_PER_MINUTE = 60;
	// Digits for short ids: no 0/O and 1/I to keep them readable.
	public const string BASE_READABLE = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

	public static bool PVR_SUPPORTED = false;
	public static bool USE_ETC_TEXTURES = false;
	public static string DEFAULT_SHADER_NAME = "ex2D/Alpha Blended";

	// Tick time of the current frame, refreshed by UpdateTicks.
	public static float ticks_in_seconds = 0f;

	private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static void UpdateTicks()
	{
		ticks_in_seconds = GetTicksInSeconds();
	}

	public static float GetTicksInSeconds()
	{
		return Time.realtimeSinceStartup;
	}

	public static long GetTicksInMilliseconds()
	{
		return (long)(Time.realtimeSinceStartup * 1000.0);
	}

	public static int current_timestamp { get { return GetNowTimestamp(); } }

	public static long current_timestamp_milliseconds { get { return GetNowTimestampInMilliseconds(); } }

	public static int GetNowTimestamp()
	{
		return (int)(DateTime.UtcNow - EPOCH).TotalSeconds;
	}

	public static long GetNowTimestampInMilliseconds()
	{
		return (long)(DateTime.UtcNow - EPOCH).TotalMilliseconds;
	}

	/// <summary>
	/// Local day number (days since 1970), so two consecutive days always differ by 1, also over new year.
	/// </summary>
	public static int GetYearDay()
	{
		return (int)(DateTime.Now.Date - new DateTime(1970, 1, 1)).TotalDays;
	}

	/// <summary>
	/// Groups thousands: 1234567 gives "1,234,567".
	/// </summary>
	public static string FormatInt(int v)
	{
		return v.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The two largest units of the span, e.g. "1d. 5hr", "3hr 20min", "4min 7sec". A day label of "-"
	/// means days are not shown and count as hours.
	/// </summary>
	public static string FormatTime(int secs, string d, string hr, string min, string sec)
	{
		if (secs < 0) secs = 0;
		bool no_days = d == "-";
		int days = no_days ? 0 : secs / 86400;
		int h = (no_days ? secs : secs % 86400) / 3600;
		int m = secs % 3600 / 60;
		int s = secs % 60;
		if (days > 0) return days + d + " " + h + hr;
		if (h > 0) return h + hr + " " + m.ToString("00") + min;
		if (m > 0) return m + min + " " + s.ToString("00") + sec;
		return s + sec;
	}

	/// <summary>
	/// Writes v with the characters of digits as its digits (base = digits.Length).
	/// </summary>
	public static string ToAnyBase(int v, string digits)
	{
		int b = digits.Length;
		long n = Math.Abs((long)v);
		var sb = new StringBuilder();
		do { sb.Insert(0, digits[(int)(n % b)]); n /= b; } while (n > 0);
		if (v < 0) sb.Insert(0, '-');
		return sb.ToString();
	}

	public static string GetDeviceUniqueID()
	{
		if (MainGame.game_data != null && MainGame.game_data.editor_override_device_id && !string.IsNullOrEmpty(MainGame.game_data.editor_override_device_id_id))
			return MainGame.game_data.editor_override_device_id_id;
		return SystemInfo.deviceUniqueIdentifier;
	}

	public static void SendEmail(string to, string subject, string body)
	{
		Application.OpenURL("mailto:" + to + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
	}

	/// <summary>
	/// Covers a width x height area (size) with squares whose sides are taken from sides, biggest first,
	/// row by row from (0,0). Cells no square fits into stay uncovered. Rects are in cells.
	/// </summary>
	public static List<Rect> FillRectWithSquares(List<int> sides, Vector2 size)
	{
		int w = (int)size.x, h = (int)size.y;
		var res = new List<Rect>();
		if (w <= 0 || h <= 0) return res;
		var busy = new bool[w, h];
		var ordered = new List<int>(sides);
		ordered.Sort((a, b) => b.CompareTo(a));
		foreach (int side in ordered)
		{
			if (side <= 0) continue;
			for (int y = 0; y + side <= h; y++)
				for (int x = 0; x + side <= w; x++)
				{
					if (!IsFree(busy, x, y, side)) continue;
					for (int i = 0; i < side; i++)
						for (int j = 0; j < side; j++)
							busy[x + i, y + j] = true;
					res.Add(new Rect(x, y, side, side));
				}
		}
		return res;
	}

	private static bool IsFree(bool[,] busy, int x, int y, int side)
	{
		for (int i = 0; i < side; i++)
			for (int j = 0; j < side; j++)
				if (busy[x + i, y + j]) return false;
		return true;
	}
}
