/*
 * Holds one leaderboard event and moves it between the app server's reply, the player's save and
 * an older text form. Init fills it from a server entry, turns the relative millisecond offsets
 * into absolute timestamps on the client clock and marks it server_up_to_date. The dictionary and
 * BinaryReader constructors read back what ToEncode and ToBinary write, and FromGJCode reads the
 * '|' form. Rewards pass through AddReward on the way in and RewardToStr on the way out. IsLive,
 * IsFinished and GetSecondsLeft compare the stored dates with GJCommon.current_timestamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NorteNia.Utilities;

/// <summary>
/// A leaderboard event. From the app server (/leaderboard/list): {id, sinceStartedMillis, durationMillis, action,
/// target, localizedStrings{}, attributes{minVersion, maxVersion, rewards_id ("places,rewardId;..."),
/// orders_id ("1,2,..."), payGroup ("0,1"; empty: every group), refreshTime, refreshPrice}}.
/// Kept in the player's save in a short form (ToEncode / ToBinary) with rewards as "places,rewardId".
/// </summary>
public class LeaderBoardInfo : AppServer.IValueObject
{
	public int id = -1;
	// What the leaderboard scores (the server's "action") and on which object.
	public string type = string.Empty;
	public int targe_id;
	public int start_date;
	public int end_date;
	public string min_version = string.Empty;
	public string max_version = string.Empty;
	public List<int> orders = new List<int>();
	public List<LeadreBordRew> rewards = new List<LeadreBordRew>();
	public List<int> pay_groups = new List<int>();
	public int free_refresh_period;
	public int refresh_price;
	// May be shown while the network is down.
	public bool show_ofline;
	// Confirmed by the server in this session (not saved).
	public bool server_up_to_date;
	public Dictionary<string, string> locale_strings = new Dictionary<string, string>();
	public List<LeaderBoardScore> top100 = new List<LeaderBoardScore>();
	public List<LeaderBoardScore> local_score = new List<LeaderBoardScore>();

	public LeaderBoardInfo()
	{
	}

	public void Init(Dictionary<string, object> d)
	{
		Dictionary<string, object> attr = d.GetDict("attributes") ?? new Dictionary<string, object>();
		id = d.GetInt("id", -1);
		// The server sends elapsed and total time in milliseconds; e.g. at timestamp 10000,
		// sinceStartedMillis 5000000 and durationMillis 7200000 give start_date 5000 and end_date
		// 12200.
		start_date = (int)(GJCommon.current_timestamp - d.GetLong("sinceStartedMillis") / 1000L);
		end_date = (int)(start_date + d.GetLong("durationMillis") / 1000L);
		type = d.GetString("action", string.Empty);
		targe_id = d.GetInt("target");
		min_version = attr.GetString("minVersion", string.Empty);
		max_version = attr.GetString("maxVersion", string.Empty);
		rewards.Clear();
		// An empty rewards_id splits into one empty string, which AddReward ignores.
		foreach (string s in attr.GetString("rewards_id", string.Empty).Split(';'))
			AddReward(s);
		orders.Clear();
		foreach (string s in attr.GetString("orders_id", string.Empty).Split(','))
			if (s.Length > 0)
				orders.Add(int.Parse(s));
		pay_groups.Clear();
		foreach (string s in attr.GetString("payGroup", string.Empty).Split(','))
			if (s.Length > 0)
				pay_groups.Add(int.Parse(s));
		// No payGroup means every payment group may see the leaderboard.
		if (pay_groups.Count == 0)
			pay_groups.AddRange(PaymentFlag.ALL_FLAGS);
		free_refresh_period = attr.GetInt("refreshTime");
		refresh_price = attr.GetInt("refreshPrice");
		locale_strings = d.GetDictionaryString("localizedStrings");
		show_ofline = false;
		// The loading constructors leave this false, so only an event filled here starts out
		// confirmed.
		server_up_to_date = true;
	}

	// The saved form (ToEncode).
	public LeaderBoardInfo(Dictionary<string, object> t)
	{
		id = t.GetInt("id", -1);
		type = t.GetString("tp", string.Empty);
		targe_id = t.GetInt("tg");
		start_date = t.GetInt("sd");
		end_date = t.GetInt("ed");
		min_version = t.GetString("mnv", string.Empty);
		max_version = t.GetString("mxv", string.Empty);
		// Missing lists come back empty through Ints, not null.
		orders = Ints(t.GetArray("or"));
		pay_groups = Ints(t.GetArray("pg"));
		ArrayList rw = t.GetArray("rw");
		if (rw != null)
			foreach (object s in rw)
				AddReward(s as string);
		free_refresh_period = t.GetInt("frp");
		refresh_price = t.GetInt("rp");
		show_ofline = t.GetInt("so") == 1;
		locale_strings = t.GetDictionaryString("ls");
	}

	/// <summary>
	/// Fields are read in exactly the order ToBinary writes them; changing one side without the
	/// other misreads every field after the change.
	/// </summary>
	public LeaderBoardInfo(BinaryReader r)
	{
		id = r.ReadInt32();
		type = r.ReadString();
		targe_id = r.ReadInt32();
		start_date = r.ReadInt32();
		end_date = r.ReadInt32();
		min_version = r.ReadString();
		max_version = r.ReadString();
		// Each list is preceded by its 16-bit count.
		for (int i = r.ReadInt16(); i > 0; i--)
			orders.Add(r.ReadInt32());
		for (int i = r.ReadInt16(); i > 0; i--)
			AddReward(r.ReadString());
		for (int i = r.ReadInt16(); i > 0; i--)
			pay_groups.Add(r.ReadInt32());
		free_refresh_period = r.ReadInt32();
		refresh_price = r.ReadInt32();
		show_ofline = r.ReadBoolean();
		for (int i = r.ReadInt16(); i > 0; i--)
			locale_strings[r.ReadString()] = r.ReadString();
	}

	public Dictionary<string, object> ToEncode()
	{
		var rw = new List<string>();
		foreach (LeadreBordRew rew in rewards)
			rw.Add(RewardToStr(rew));
		return new Dictionary<string, object>
		{
			{ "id", id }, { "tp", type }, { "tg", targe_id }, { "sd", start_date }, { "ed", end_date },
			{ "mnv", min_version }, { "mxv", max_version }, { "or", orders }, { "rw", rw }, { "pg", pay_groups },
			{ "frp", free_refresh_period }, { "rp", refresh_price }, { "so", show_ofline ? 1 : 0 }, { "ls", locale_strings }
		};
	}

	public void ToBinary(BinaryWriter w)
	{
		w.Write(id);
		// BinaryWriter.Write(string) throws on null, so null strings are saved as empty ones.
		w.Write(type ?? string.Empty);
		w.Write(targe_id);
		w.Write(start_date);
		w.Write(end_date);
		w.Write(min_version ?? string.Empty);
		w.Write(max_version ?? string.Empty);
		w.Write((short)orders.Count);
		foreach (int o in orders)
			w.Write(o);
		w.Write((short)rewards.Count);
		foreach (LeadreBordRew rew in rewards)
			w.Write(RewardToStr(rew));
		w.Write((short)pay_groups.Count);
		foreach (int g in pay_groups)
			w.Write(g);
		w.Write(free_refresh_period);
		w.Write(refresh_price);
		w.Write(show_ofline);
		w.Write((short)locale_strings.Count);
		foreach (KeyValuePair<string, string> kv in locale_strings)
		{
			w.Write(kv.Key);
			w.Write(kv.Value ?? string.Empty);
		}
	}

	// Legacy text save: id|type|target|start|end|orders|rewards|pay groups|refresh period|refresh price|offline,
	// lists joined by '^'.
	public void FromGJCode(string s)
	{
		// At least eleven fields are needed; versions and localized strings are not part of this
		// form and keep their current values.
		string[] f = s.Split('|');
		id = int.Parse(f[0]);
		type = f[1];
		targe_id = int.Parse(f[2]);
		start_date = int.Parse(f[3]);
		end_date = int.Parse(f[4]);
		foreach (string o in f[5].Split('^'))
			if (o.Length > 0)
				orders.Add(int.Parse(o));
		foreach (string rew in f[6].Split('^'))
			AddReward(rew);
		foreach (string g in f[7].Split('^'))
			if (g.Length > 0)
				pay_groups.Add(int.Parse(g));
		free_refresh_period = int.Parse(f[8]);
		refresh_price = int.Parse(f[9]);
		show_ofline = f[10] == "1";
	}

	public bool IsLive()
	{
		int now = GJCommon.current_timestamp;
		// Live from start_date inclusive to end_date exclusive, so IsLive and IsFinished never
		// both hold at the same timestamp.
		return start_date <= now && now < end_date;
	}

	public bool IsFinished()
	{
		return GJCommon.current_timestamp >= end_date;
	}

	public bool PayGroupIsOk()
	{
		return pay_groups.Contains(PaymentFlag.GetCurentFlag());
	}

	// The leaderboard is meant for this application version (empty bounds are open).
	public bool IsValid(string applicationVersion)
	{
		return SpecialOffer.IsVersionIn(applicationVersion, min_version, max_version);
	}

	public int GetSecondsLeft()
	{
		// Turns negative once the event has ended; it is not clamped.
		return end_date - GJCommon.current_timestamp;
	}

	public int GetRefreshPrice()
	{
		return refresh_price;
	}

	private void AddReward(string s)
	{
		if (string.IsNullOrEmpty(s))
			return;
		// A string the parser turns into null is dropped without error.
		LeadreBordRew rew = LeadreBordRew.ParceRewFromStr(s);
		if (rew != null)
			rewards.Add(rew);
	}

	// The "places,rewardId" form LeadreBordRew.ParceRewFromStr reads.
	private static string RewardToStr(LeadreBordRew rew)
	{
		// A score_count of -1 marks a place range; e.g. places 1 to 3 with reward 7 give "1:3,7",
		// while a score threshold of 500 with reward 7 gives "500,7".
		return (rew.score_count == -1 ? rew.start_place + ":" + rew.end_place : rew.score_count.ToString()) + "," + rew.rew.id;
	}

	private static List<int> Ints(ArrayList list)
	{
		var result = new List<int>();
		if (list != null)
			foreach (object o in list)
				result.Add(Convert.ToInt32(o));
		return result;
	}
}
