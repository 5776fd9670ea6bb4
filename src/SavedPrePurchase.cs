/*
 * Keeps, per store product id, a record of what a purchase was started for, in a static table
 * mirrored into PlayerPrefs as JSON. Load must run first to refill that table and the ignored
 * order ids from prefs. Each Create overload builds one record and Put stores it, then Save
 * rewrites both prefs keys. The explicit conversion and FromDictionary are the two halves of the
 * JSON form, which SavedPurchaseItem also uses.
 */
using System.Collections.Generic;
using Commons;
using UnityEngine;
using NorteNia.Utilities;

/// <summary>
/// What a store purchase was started for (a one-time-offer quest, an exclusive offer item, a bank bonus),
/// kept by product id in PlayerPrefs "pre_purchases" until BillingManager.Verify takes it.
/// </summary>
public class SavedPrePurchase
{
	private const string PREFS_KEY = "pre_purchases";
	private const string IGNORED_KEY = "ignored_orders";

	private static readonly Dictionary<string, SavedPrePurchase> saved = new Dictionary<string, SavedPrePurchase>();

	// Orders the server refused as bad; they are never verified again.
	public static readonly HashSet<string> IgnoredOrderIds = new HashSet<string>();

	public string ProductId;
	public int QuestId;
	public string SpecialOfferId;
	/// <summary>
	/// Stays 1 when a stored record lacks "modifier", since FromDictionary reads it with default 1.
	/// </summary>
	public int Modifier = 1;
	public int BonusItemId;

	public static void Load()
	{
		saved.Clear();
		IgnoredOrderIds.Clear();
		// Entries whose value is not a table are skipped; with no prefs key the "{}" default
		// decodes to an empty table.
		var table = new StreamingJsonDecoder().Decode(PlayerPrefs.GetString(PREFS_KEY, "{}")) as Dictionary<string, object>;
		if (table != null)
			foreach (KeyValuePair<string, object> kv in table)
			{
				var d = kv.Value as Dictionary<string, object>;
				if (d != null)
					saved[kv.Key] = FromDictionary(d);
			}
		var ignored = new StreamingJsonDecoder().Decode(PlayerPrefs.GetString(IGNORED_KEY, "[]")) as System.Collections.ArrayList;
		if (ignored != null)
			foreach (object o in ignored)
				IgnoredOrderIds.Add(o as string);
	}

	public static void Create(string productId, Quest quest)
	{
		// A null quest is stored as QuestId 0.
		Put(new SavedPrePurchase { ProductId = productId, QuestId = quest != null ? quest.id : 0 });
	}

	public static void Create(string productId, SpecialOfferItem item)
	{
		Put(new SavedPrePurchase { ProductId = productId, SpecialOfferId = item != null ? item.id : null });
	}

	public static void Create(string productId, int modifier, int bonusItemId)
	{
		Put(new SavedPrePurchase { ProductId = productId, Modifier = modifier, BonusItemId = bonusItemId });
	}

	// The record of the product's purchase, taken off the list; null when there is none.
	public static SavedPrePurchase GetAndRemove(string productId)
	{
		SavedPrePurchase p;
		if (productId == null || !saved.TryGetValue(productId, out p))
			return null;
		saved.Remove(productId);
		// Written at once, so a record handed out is not found again after a restart.
		Save();
		return p;
	}

	public static explicit operator Dictionary<string, object>(SavedPrePurchase p)
	{
		return new Dictionary<string, object>
		{
			{ "productId", p.ProductId }, { "questId", p.QuestId }, { "offerId", p.SpecialOfferId },
			{ "modifier", p.Modifier }, { "bonusItemId", p.BonusItemId }
		};
	}

	public static SavedPrePurchase FromDictionary(Dictionary<string, object> d)
	{
		return new SavedPrePurchase
		{
			ProductId = d.GetString("productId"),
			QuestId = d.GetInt("questId"),
			SpecialOfferId = d.GetString("offerId"),
			Modifier = d.GetInt("modifier", 1),
			BonusItemId = d.GetInt("bonusItemId")
		};
	}

	private static void Put(SavedPrePurchase p)
	{
		// Keyed by product id only: a second start for the same product replaces the first record.
		saved[p.ProductId] = p;
		Save();
	}

	private static void Save()
	{
		var table = new Dictionary<string, object>();
		foreach (KeyValuePair<string, SavedPrePurchase> kv in saved)
			table[kv.Key] = (Dictionary<string, object>)kv.Value;
		var encoder = new StreamingJsonEncoder();
		PlayerPrefs.SetString(PREFS_KEY, encoder.Encode(table));
		// Ids added to IgnoredOrderIds reach prefs only here, on the next Put or GetAndRemove.
		PlayerPrefs.SetString(IGNORED_KEY, encoder.Encode(IgnoredOrderIds));
	}
}
