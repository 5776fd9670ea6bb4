/*
 * Reports installs, launches, registration and purchases to the AppsFlyer tracker. Init sends the
 * keys and the launch, and registration waits until the player has a unique id. A PlayerPrefs flag
 * limits the registration event to one per install.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's use of the AppsFlyer install tracker.
/// </summary>
public static class GJAppsFlyer
{
	private const string DEV_KEY = "APPSFLYER_DEV_KEY";
	private const string APP_ID = "com.example.game";
	/// <summary>
	/// Only the key's presence is checked; its stored value is never read.
	/// </summary>
	private const string REGISTRATION_KEY = "af_registration";

	public static void Init()
	{
		AppsFlyer.setAppsFlyerKey(DEV_KEY);
		AppsFlyer.setAppID(APP_ID);
		AppsFlyer.trackAppLaunch();
	}

	// Ties the tracker to the player's id and reports the registration once per install.
	public static void StartTrackRegistration()
	{
		if (MainGame.player == null || string.IsNullOrEmpty(MainGame.player.unique_id))
			return;
		AppsFlyer.setCustomerUserID(MainGame.player.unique_id);
		if (PlayerPrefs.HasKey(REGISTRATION_KEY))
			return;
		PlayerPrefs.SetString(REGISTRATION_KEY, "1");
		AppsFlyer.trackRichEvent("af_complete_registration", new Dictionary<string, string> { { "af_registration_method", "device" } });
	}

	public static void Purchase(float price, string currency, string type, string id)
	{
		// Invariant culture keeps the decimal point a dot in any locale, so 4.99 is sent as
		// "4.99", not "4,99".
		AppsFlyer.trackRichEvent("af_purchase", new Dictionary<string, string>
		{
			{ "af_revenue", price.ToString(CultureInfo.InvariantCulture) },
			{ "af_currency", currency },
			{ "af_content_type", type },
			{ "af_content_id", id }
		});
	}

	public static void TrackEvent(string name)
	{
		AppsFlyer.trackRichEvent(name, new Dictionary<string, string>());
	}
}
