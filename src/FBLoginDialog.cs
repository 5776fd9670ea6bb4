using System;
using UnityEngine;

/// <summary>
/// Offers to connect Facebook (scene "fb_connect"): "login" starts the SDK and its login
/// (GJSocial.InitializeFBSDK), "close" declines. It is offered at most once per SHOW_PERIOD.
/// </summary>
public class FBLoginDialog : BigDialog
{
	const int SHOW_PERIOD = 86400; // seconds between two offers
	const string PREF_KEY = "fb_login_dlg_time";
	private static bool shown_this_session = false;

	public static void OpenWindow ()
	{
		new FBLoginDialog ();
	}

	/// <summary>True when the offer has not been shown for SHOW_PERIOD seconds.</summary>
	public static bool IsOnlyTimeOk ()
	{
		return GJCommon.current_timestamp - PlayerPrefs.GetInt (PREF_KEY, 0) >= SHOW_PERIOD;
	}

	/// <summary>The time check, and not offered yet in this session.</summary>
	public static bool IsShowTimeOk ()
	{
		return !shown_this_session && IsOnlyTimeOk ();
	}

	public FBLoginDialog ()
	{
		shown_this_session = true;
		PlayerPrefs.SetInt (PREF_KEY, GJCommon.current_timestamp);
		DrawScene ("fb_connect");
		scene.AddListener ("login", OnLogin);
		scene.GetElementByName ("txt_header").SetText (GJL.L ("FB_LOGIN_HDR"));
		scene.GetElementByName ("txt").SetText (GJL.L ("FB_LOGIN_TXT"));
		scene.GetElementByName ("txt_login").SetText (GJL.L ("FB_LOGIN_BTN"));
	}

	private void OnLogin ()
	{
		Close ();
		GJSocial.InitializeFBSDK ();
	}
}
