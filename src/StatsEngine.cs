/*
 * Sends spending statistics and builds analytics event payloads. CriSpendSendStat reads a
 * StatCriSpend. With a classificator it registers the currency spend and, if crystals were paid,
 * one purchase. Without one it emits one purchase per priced non-crystal resource bought.
 * StatEvent records its timestamp at construction and maps its generic slots to named fields, as a
 * dictionary or a JSON string.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using Facebook.Unity;

using UnityEngine;

/// <summary>
/// The constructor used decides the path in CriSpendSendStat: a non-empty cls takes the
/// classificator path, while the GameRes constructors leave classificator empty and take the
/// bought-resources path.
/// </summary>
public class StatCriSpend {
	public string classificator = "";
	public string ga_type = "";
	public GameRes pay_res;
	public GameRes buy_res;
	public int value;

	public StatCriSpend(string cls, int _value) {
		classificator = cls;
		value = _value;
	}

	public StatCriSpend(string ga, string cls, int _value = 1) {
		classificator = cls;
		value = _value;
		ga_type = ga;
	}
	
	public StatCriSpend (string ga, GameRes b_res) {
		buy_res = b_res;
		ga_type = ga;
	}

	public StatCriSpend (GameRes b_res) {
		buy_res = b_res;
	}
}

public class StatsEngine {

	public const int T_FASTEN_BUILDING = 1;
	public const int T_FASTEN_ORDER = 2;
	public const int T_BUY_RESOURSES = 3;
	public const int T_FASTEN_UPGRADING = 4;
	public const int T_SKIP_QUEST_OBJ = 5;
	public const int T_BUY_SHOP = 6;

	public const string URL = "http://collect.stat.example";

	private StatEvent player_info;
	private int session_start_time;
	private WWW www;
	private bool session_opened;
	private List<StatEvent> events = new List<StatEvent>();

	public StatsEngine() {
	} 

	private void onResult(HTTP.Request req) {
		HTTP.Response response = req.response;
		// Success needs status 200 and a body of exactly OK; both outcomes are only logged as
		// warnings, under different tags.
		if (response != null && response.status == 200 && !String.IsNullOrEmpty(response.Text) && response.Text.Equals("OK")) {
			Debug.LogWarning("[StatEngine]: url:" + URL + "/batchResponds with " + (response == null ? "null" : response.status.ToString()));
		} else {
			Debug.LogWarning("[StatEngineFault]: url:" + URL + "/batchResponds with " + (response == null ? "null" : response.status.ToString()));
		}
	}

	public static void OnShopOpened() {
	}

	public static void OnShopClosed() {
	}

	public static void OnRefWindowOpened() {
	}

	public static void OnRefWindowClosed() {
	}

	public static void CriSpendSendStat (StatCriSpend stat)
	{
		if (stat == null)
		{
			return;
		}
		// pay_res is dereferenced on both paths and no constructor assigns it, so it must be set
		// on the record before sending.
		if (stat.classificator != "")
		{
			AppServer.StatisticsHelper.RegisterGameCurrencySpend (MainGame.player.level, stat.classificator, stat.pay_res, 1);
			if (stat.pay_res.cri != 0)
			{
				CriSpend (stat.classificator, stat.pay_res.cri, stat.value, stat.ga_type);
			}
		}
		else if (stat.pay_res.cri != 0 && stat.buy_res != null)
		{
			// Each non-crystal resource with a non-zero crystal price becomes its own CriSpend,
			// and entries priced 0 are skipped. Price and need_amount are cut to int by the casts.
			List<GameResDescription> grd = stat.buy_res.GetResourcesDescription ();
			foreach (GameResDescription grd_ in grd)
			{
				if (grd_.type == GameResDescription.T_CRI)
				{
					continue;
				}
				int cri_price = (int)grd_.buy_need_price;
				if (cri_price == 0)
				{
					continue;
				}
			    CriSpend (grd_.GetStatClassificator (), cri_price, (int)grd_.need_amount, stat.ga_type);
			}
		}
	}

	private static void CriSpend (string classificator, int cri, int value, string ga_type)
	{
		// The Buy attribute is registered even for an empty classificator; only the crystal log is
		// skipped then.
		AppServer.StatisticsHelper.RegisterGameAttribute (MainGame.player.level, "Buy", classificator, value, null, 0);
		if (classificator == "")
		{
			return;
		}
		// Only the first two parts are used: "a_b_c" logs a and b, while "abc" logs abc and none.
		string[] s = classificator.Split ('_');
		if (s.Length > 1)
		{
			GJStats.LogCriSpend (cri, s[0], s[1]);
		}
		else
		{
			GJStats.LogCriSpend (cri, classificator, "none");
		}
	}
}

/// <summary>
/// Analytics event whose int, long, bool and string slots take their meaning from type and are
/// serialized per type.
/// </summary>
public class StatEvent {

	public const int T_GAME_ATTRIBUTE = 0;
	public const int T_LEVEL_STATUS = 1;
	public const int T_PAYMENT_DONE = 2;
	public const int T_PLAYER_INFO = 3;
	public const int T_PLAYER_REGISTERED = 4;
	public const int T_QUEST_STATUS = 5;
	public const int T_SESSION_CLOSED = 6;
	public const int T_SESSION_STARTED = 7;
	public const int T_SOCIAL_INFO = 8;
	public const int T_START_LOADING = 9;
	public const int T_STOP_LOADING = 10;

	public static string NET = "Android";
	public const string APP = "FableKingdom";
	/// <summary>
	/// This array is indexed by type, so its order must match the T_ constants 0 to 10; any other
	/// type throws in ToJSON and ToObject.
	/// </summary>
	public static string[] EVENT_IDS = new string[]{"GAME_ATTRIBUTE", "LEVEL_STATUS", "PAYMENT_DONE", "PLAYER_INFO", "PLAYER_REGISTERED", "QUEST_STATUS", "SESSION_CLOSED", "SESSION_STARTED", "SOCIAL_INFO", "START_LOADING", "STOP_LOADING"};

	private int type;
	private string ps1;
	private string ps2;
	private int pi1;
	private int pi2;
	private int pi3;
	private int pi4;
	private int pi5;
	private long pl1;
	private long pl2;
	private bool pb1;
	private bool pb2;
	private long date;

	/// <summary>
	/// All shorter constructors funnel here, and the timestamp is taken when the event is created,
	/// not when it is sent.
	/// </summary>
	public StatEvent(int type, int int1, int int2, int int3, int int4, int int5, long long1, long long2, bool bool1, bool bool2, string string1, string string2) {
		InitDate();
		this.type = type;
		ps1 = string1;
		ps2 = string2;
		pi1 = int1;
		pi2 = int2;
		pi3 = int3;
		pi4 = int4;
		pi5 = int5;
		pb1 = bool1;
		pb2 = bool2;
		pl1 = long1;
		pl2 = long2;
	}

	public StatEvent(int type, int int1, int int2, int int3) : this(type, int1, int2, int3, 0, 0, 0, 0, false, false, null, null) {
	}

	public StatEvent(int type, int int1, int int2, bool bool1) : this(type, int1, int2, 0, 0, 0, 0, 0, bool1, false, null, null) {
	}

	public StatEvent(int type, int int1, int int2, int int3, int int4, int int5) : this(type, int1, int2, int3, int4, int5, 0, 0, false, false, null, null) {
	}

	public StatEvent(int type, int int1, int int2, string string1, string string2) : this(type, int1, int2, 0, 0, 0, 0, 0, false, false, string1, string2) {
	}

	public StatEvent(int type, bool firstLaunch) : this(type, 0, 0, 0, 0, 0, 0, 0, false, firstLaunch, null, null) {
	}

	public StatEvent(int type, long totalLoadTime) : this(type, 0, 0, 0, 0, 0, totalLoadTime, 0, false, false, null, null) {
	}

	private void InitDate() {
		this.date = GJCommon.current_timestamp_milliseconds;
	}

	/// <summary>
	/// Builds the same fields as ToObject, so a change to one switch must be repeated in the other
	/// to keep both formats equal.
	/// </summary>
	public string ToJSON() {
		var data = new Dictionary<string, System.Object>();
		data["type"] = EVENT_IDS[type];
		data["app"] = APP;
		data["net"] = NET;
		data["date"] = date;
		// Loading events neither carry a login nor read MainGame.player anywhere in serialization.
		if (type != T_START_LOADING && type != T_STOP_LOADING) {
			data["login"] = MainGame.player.unique_id;
		}
		switch(type) {
		case T_GAME_ATTRIBUTE:
			data["attribute"] = ps1;
			data["classificator"] = ps2;
			data["value"] = pi1;
			break;
		case T_LEVEL_STATUS:
			data["level"] = pi1;
			// Coins and crystals are read from the player at serialization time, not stored when
			// the event is made; pi2 is never written.
			data["coins"] = MainGame.player.coins;
			data["crystals"] = MainGame.player.cri;
			data["sessions"] = pi3;
			data["paymentsMade"] = pi4;
			data["paymentsTotal"] = pi5;
			break;
		case T_PAYMENT_DONE:
			data["productId"] = ps1;
			break;
		case T_PLAYER_INFO:
			data["step"] = 0;
			data["level"] = 0;
			data["friends"] = 0;
			data["bucks"] = 0;
			data["bigBucks"] = 0;
			break;
		case T_PLAYER_REGISTERED:
			data["registered"] = true;
			data["refType"] = string.Empty;
			data["refId"] = string.Empty;
			break;
		case T_QUEST_STATUS:
			data["quest"] = ps1;
			data["finished"] = pb1;
			break;
		case T_SESSION_CLOSED:
			data["duration"] = pi1;
			break;
		case T_SESSION_STARTED:
			data["refType"] = ps1;
			data["refId"] = ps2;
			break;
		case T_SOCIAL_INFO:
			data["gender"] = 0;
			data["birthdate"] = 0;
			data["country"] = 0;
			data["city"] = 0;
			data["friends"] = 0;
			break; 
		}
		return new Commons.StreamingJsonEncoder().Encode(data);
	}

	public Dictionary<string, System.Object> ToObject() {
		var data = new Dictionary<string, System.Object>();
		data["type"] = EVENT_IDS[type];
		data["app"] = APP;
		data["net"] = NET;
		data["date"] = date;
		if (type != T_START_LOADING && type != T_STOP_LOADING) {
			data["login"] = MainGame.player.unique_id;
		}
		switch(type) {
		case T_GAME_ATTRIBUTE:
			data["attribute"] = ps1;
			data["classificator"] = ps2;
			data["value"] = pi1;
			break;
		case T_LEVEL_STATUS:
			data["level"] = pi1;
			data["coins"] = MainGame.player.coins;
			data["crystals"] = MainGame.player.cri;
			data["sessions"] = pi3;
			data["paymentsMade"] = pi4;
			data["paymentsTotal"] = pi5;
			break;
		case T_PAYMENT_DONE:
			data["productId"] = ps1;
			break;
		case T_PLAYER_INFO:
			data["step"] = 0;
			data["level"] = 0;
			data["friends"] = 0;
			data["bucks"] = 0;
			data["bigBucks"] = 0;
			break;
		case T_PLAYER_REGISTERED:
			data["registered"] = true;
			data["refType"] = string.Empty;
			data["refId"] = string.Empty;
			break;
		case T_QUEST_STATUS:
			data["quest"] = ps1;
			data["finished"] = pb1;
			break;
		case T_SESSION_CLOSED:
			data["duration"] = pi1;
			break;
		case T_SESSION_STARTED:
			data["refType"] = ps1;
			data["refId"] = ps2;
			break;
		case T_SOCIAL_INFO:
			data["gender"] = 0;
			data["birthdate"] = 0;
			data["country"] = 0;
			data["city"] = 0;
			data["friends"] = 0;
			break; 
		}
		return data;
	}

	/// <summary>
	/// Strips the Android OS prefix and keeps the text before the first slash, then appends the
	/// model: "Android OS 10 / API-29" with model M gives "10 |M". The result is cut to 94
	/// characters and double quotes become single quotes.
	/// </summary>
	private string ComposeDeviceInfo() {
		var result = SystemInfo.operatingSystem;
		if (result.IndexOf("Android OS ") != -1) {
			result = result.Replace("Android OS ", string.Empty).Split('/')[0];
		}
		var temp = result + "|" + SystemInfo.deviceModel;
		if (temp.Length > 94) {
			temp = temp.Substring(0, 94);
		}
		return temp.Replace("\"", "'");
	}

	/// <summary>
	/// Reads the firstLaunch slot set by the (int, bool) constructor: true gives 0, false gives 1.
	/// </summary>
	private int IsFirstLaunch {
		get {
			return pb2 ? 0 : 1;
		}
	}
}
