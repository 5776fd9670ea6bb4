using System;
using UnityEngine;

/// <summary>
/// Offers to connect Facebook (scene "fb_connect"): "login" starts the SDK and its login
/// (GJSocial.InitializeFBSDK), "close" declines. It is offered at most once per SHOW_PERIOD, and so is the
/// social window once connected (GJSocial.DoFBActivity).
/// </summary>
public class FBLoginDialog : BigDialog
{
	const int SHOW_PERIOD = 86400; // seconds between two offers
	const string PREF_KEY = "fb_login_dlg_time";
	private static bool shown_this_session = false;

	// Several Facebook activities in a row each queue the offer: it shows once, and the stacker goes on.
	public static void OpenWindow ()
	{
		if (shown_this_session) {
			WindowStacker.OnClosed ();
			return;
		}
		new FBLoginDialog ();
	}

	static bool PeriodOver ()
	{
		return GJCommon.current_timestamp - PlayerPrefs.GetInt (PREF_KEY, 0) >= SHOW_PERIOD;
	}

	/// <summary>
	/// Connected: the social window is offered at most once per SHOW_PERIOD, not over an open one. A true
	/// answer takes the offer, as the caller queues the window at once.
	/// </summary>
	public static bool IsOnlyTimeOk ()
	{
		if (SocialWindow.me != null || !PeriodOver ())
			return false;
		PlayerPrefs.SetInt (PREF_KEY, GJCommon.current_timestamp);
		return true;
	}

	/// <summary>Not connected: the connect offer, once a session and at most once per SHOW_PERIOD.</summary>
	public static bool IsShowTimeOk ()
	{
		return !shown_this_session && PeriodOver ();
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
