/*
 * Forwards analytics events to the social SDK's event log and to AppsFlyer, and sets push tags for
 * paid status, level and tutorial. Every logging method first calls IsStatsDisabled, which turns
 * logging off on the test server and updates session_length as a side effect. Push tags set before
 * that check are sent even on the test server.
 */
using UnityEngine;
using System.Security;
using System.Collections.Generic;
using SimpleJSON;
using System;
using MiniJSON;

public class GJStats
{
	private static int session_length = 0;
	
	public GJStats()
	{
	}
	
	static bool IsStatsDisabled(){
		session_length = GJCommon.GetNowTimestamp() - MainGame.start_session_time;
		if(MainGame.cfg != null && MainGame.cfg.test_server){
			Debug.Log("Log: disabled because of a test server");
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Rounds to two decimals, e.g. "4.999" gives 499.9, which rounds to 500 and then becomes 5.00.
	/// </summary>
	public static float PriceToFloat(string s){
		float price = float.Parse(s);
		return Mathf.Round(price * 100) / 100;
	}
		
	public static void LogPurchase(string gross, string currency, string type, string id){
		LogPurchase(gross, currency, type, id, string.Empty);
	}

	public static void LogPurchase(string gross, string currency, string type, string id, string offer_id)
	{
		GJPushNotifications.SetTag("paid_user", 1);
		if(IsStatsDisabled()) return;
		// An empty price or currency ends the call before any event is logged, though the
		// paid_user tag has already been set.
		if(gross == string.Empty || currency == string.Empty) {
			Debug.LogWarning("GJStats.Purchase gross = " + gross + ", curr = " + currency);
			return;
		}

		float price = PriceToFloat(gross);
		
		Debug.Log("GJStats.LogPurchase currency = " + currency + " net = "+price);
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("fb_currency", currency);
		parameters.Add("fb_content_type", type);
		parameters.Add("fb_content_id", id);
		parameters.Add("fb_num_items", 1);
		GJSocial.LogEvent("fb_mobile_purchase", price, parameters);
		
		GJAppsFlyer.Purchase(price, currency, type, id);
	}

	public static void LogCriSpend(double value,string type, string content_id){
		if(IsStatsDisabled()) return;

		if (MainGame.player.tutorial_active) return;
	}

	/// <summary>
	/// The level tag is set before the disabled check, and the event sends the level as a string.
	/// </summary>
	public static void LogNewLevel(int new_level){
		GJPushNotifications.SetTag("level", new_level);
		
		if(IsStatsDisabled()) return;
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("fb_level", new_level+"");
		GJSocial.LogEvent("fb_mobile_level_achieved", 0, parameters);
	}
	
	public static void LogTutorial(){
		Debug.Log("Log: LogTutorial");
		
		GJPushNotifications.SetTag("tutorial", 1);
		
		if(IsStatsDisabled()) return;
		MainGame.RefFactory.SendLevelStatus();
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("fb_success", "1");
		parameters.Add("fb_content_id", string.Empty);
		GJSocial.LogEvent("fb_mobile_tutorial_completion", 0, null);
		GJAppsFlyer.TrackEvent("tutorial");
	}

	public static void LogCustomEvent(string event_id){
		if(IsStatsDisabled()) return;
	}

	/// <summary>
	/// A social id that isn't numeric only produces a warning.
	/// </summary>
	public static void LogFacebookEvent(string id){
		if(IsStatsDisabled()) return;
		float val = 0f;
		if(!float.TryParse(GJSocial.fb_id, out val)){
			Debug.LogWarning("Couldn't parse FB id: "+GJSocial.fb_id);
		}
	}

	public static void LogLaunch(){
		if(IsStatsDisabled()) return;
		// launch_counter is kept as a string in the player's storage and goes up by one per call.
		int launch_counter = MainGame.player.unistorage.GetIntValueOrDefault("launch_counter", 0) + 1;
		MainGame.player.unistorage.SetValue("launch_counter", launch_counter + string.Empty);
		// Only the first ten sessions get a name, with a two-digit suffix: session 3 gives
		// "General:Session:03" and session 10 gives "General:Session:10".
		if(MainGame.player.session_count <= 10) {
			if (MainGame.player.session_count == 10)
				LogCustomEvent("General:Session:" + MainGame.player.session_count);
			else
			LogCustomEvent("General:Session:0" + MainGame.player.session_count);
		}
	}

	public static void LogTimedEvent(string event_id){
		if(IsStatsDisabled()) return;
		SDKManager.amplitudeSDK.LogEvent(event_id, null, false);
	}

	public static void LogPackPurchaseCount(){
		if(IsStatsDisabled()) return;
		// Uses the same string-stored counter pattern as launch_counter.
		int ct = MainGame.player.unistorage.GetIntValueOrDefault("packs_purchased", 0) + 1;
		MainGame.player.unistorage.SetValue("packs_purchased", ct + string.Empty);
	}

	public static void GADesignEvent(string id){
	}
	public static void GADesignEvent(string id, float v){
		Debug.Log("GJStats.GADesignEvent: id = " + id + ", v = "+v);
	}
	
	public static void GABusinessEvent(string id, string currency, float net, string cart, string item_type){
		if(id.IndexOf(":") != -1) {
			Debug.LogError("GJStats.GABusinessEvent can't contain : sign!");
		}
	}

	public static void GAResourceEvent(string id, string currency, float amount, string item_type, bool is_sink){
	}
}
