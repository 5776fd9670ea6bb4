using System;
using System.Collections.Generic;
using UnityEngine;
using NorteNia.Utilities;

/// <summary>
/// An exclusive offer from the app server (/exclusive/list, /settings/get): {id, sinceStartedMillis,
/// durationMillis (negative: endless), attributes{type, priority, icon, balanceOffer, minVersion, maxVersion,
/// minLevel, maxLevel, triggers ("name,desc" joined by ';')}, products[] (SpecialOfferItem; null keeps an empty slot)}.
/// </summary>
public class SpecialOffer : AppServer.IValueObject
{
	// type bits: shown as the offer icon and dialog, shown in the bank, drawn with full-size art.
	public const int RS_OFFER = 1;
	public const int RS_BANK = 2;
	public const int RS_FULL = 4;

	public int id;
	public int type = RS_OFFER;
	public int priority;
	public int start_date;
	public int end_date;
	public bool endless;
	public int min_level;
	public int max_level;
	public string min_version = string.Empty;
	public string max_version = string.Empty;
	// A sprite name in the game's atlases when balance_offer is set, otherwise the url of a picture.
	public string icon = string.Empty;
	public bool balance_offer;
	public GJAtlasFromWWW icon_img;
	public bool all_loaded;
	public List<GameTrigger> start_triggers = new List<GameTrigger>();
	public List<SpecialOfferItem> products = new List<SpecialOfferItem>();

	// Pictures still being downloaded.
	private readonly List<IconLoad> loading = new List<IconLoad>();

	private class IconLoad
	{
		public string url;
		public WWW www;
		public Action<GJAtlasFromWWW> done;
	}

	public void Init(Dictionary<string, object> d)
	{
		Dictionary<string, object> attr = d.GetDict("attributes") ?? new Dictionary<string, object>();
		id = d.GetInt("id");
		start_date = (int)(GJCommon.current_timestamp - d.GetLong("sinceStartedMillis") / 1000);
		long duration = d.GetLong("durationMillis");
		endless = duration < 0;
		end_date = endless ? start_date : start_date + (int)(duration / 1000);
		type = attr.GetInt("type", RS_OFFER);
		priority = attr.GetInt("priority");
		icon = attr.GetString("icon", string.Empty);
		balance_offer = attr.GetBool("balanceOffer");
		min_version = attr.GetString("minVersion", string.Empty);
		max_version = attr.GetString("maxVersion", string.Empty);
		min_level = attr.GetInt("minLevel");
		max_level = attr.GetInt("maxLevel");
		start_triggers.Clear();
		foreach (string t in attr.GetString("triggers", string.Empty).Split(';'))
			if (t.Length > 0)
				start_triggers.Add(new GameTrigger(t));
		products.Clear();
		var list = d.GetArray("products");
		if (list != null)
			foreach (object o in list)
			{
				var p = o as Dictionary<string, object>;
				SpecialOfferItem item = null;
				if (p != null)
				{
					item = new SpecialOfferItem();
					item.Init(p);
				}
				products.Add(item);
			}
	}

	// The offer is meant for this application version (empty bounds are open).
	public bool IsValid(string applicationVersion)
	{
		return IsVersionIn(applicationVersion, min_version, max_version);
	}

	internal static bool IsVersionIn(string version, string min, string max)
	{
		float v = MainGame.VersionToFloat(version);
		return (min.Length == 0 || v >= MainGame.VersionToFloat(min)) && (max.Length == 0 || v <= MainGame.VersionToFloat(max));
	}

	// Running now, for the player's level, with every start trigger on and a product left to buy.
	public bool IsAvailable()
	{
		int now = GJCommon.current_timestamp;
		if (now < start_date || (!endless && now >= end_date))
			return false;
		int level = MainGame.player.level;
		if ((min_level > 0 && level < min_level) || (max_level > 0 && level > max_level))
			return false;
		foreach (GameTrigger t in start_triggers)
			if (!t.is_on)
				return false;
		foreach (SpecialOfferItem p in products)
			if (p != null && p.use_count < p.total_count)
				return true;
		return false;
	}

	public int GetSecondsLeft()
	{
		return endless ? int.MaxValue : end_date - GJCommon.current_timestamp;
	}

	// Moves the product with the given item id to the front (-1: keep the order).
	public void SetProdToStart(int item_id)
	{
		string key = item_id.ToString();
		int i = products.FindIndex(p => p != null && p.id == key);
		if (i > 0)
		{
			SpecialOfferItem p = products[i];
			products.RemoveAt(i);
			products.Insert(0, p);
		}
	}

	public static SpecialOffer GetSpecialOfferWithBestPriority(List<SpecialOffer> offers)
	{
		SpecialOffer best = null;
		foreach (SpecialOffer o in offers)
			if (best == null || o.priority > best.priority)
				best = o;
		return best;
	}

	// Starts downloading the offer's and its products' pictures; CheckLoaded tells when all are in.
	public void LoadAllIcons()
	{
		loading.Clear();
		all_loaded = false;
		if (!balance_offer && icon.Length > 0)
			Load(icon, a => icon_img = a);
		foreach (SpecialOfferItem p in products)
		{
			if (p == null)
				continue;
			SpecialOfferItem item = p;
			if (!item.icon_in_atlas && item.icon.Length > 0)
				Load(item.icon, a => item.icon_img = a);
			if (item.sale_icon.Length > 0)
				Load(item.sale_icon, a => item.sale_icon_img = a);
		}
		CheckLoaded();
	}

	private void Load(string url, Action<GJAtlasFromWWW> done)
	{
		if (url.IndexOf("://", StringComparison.Ordinal) < 0)
			url = "http://" + url;
		loading.Add(new IconLoad { url = url, www = new WWW(url), done = done });
	}

	// Takes in the finished downloads; a failed one is tried again a minute later.
	public bool CheckLoaded()
	{
		for (int i = loading.Count - 1; i >= 0; i--)
		{
			IconLoad l = loading[i];
			if (l.www == null || !l.www.isDone)
				continue;
			if (l.www.error != null)
			{
				Debug.LogWarning("SpecialOffer " + id + " icon " + l.url + ": " + l.www.error);
				l.www = null;
				GJTimer.AddTimer(60f, () => l.www = new WWW(l.url));
				continue;
			}
			l.done(GJCommons.LoadSpriteFromWWWToAtlas(l.www));
			loading.RemoveAt(i);
		}
		all_loaded = loading.Count == 0;
		return all_loaded;
	}

	public override string ToString()
	{
		return "SpecialOffer{" + id + ", type " + type + ", " + start_date + ".." + end_date + ", " + products.Count + " products}";
	}
}
