using System.Collections;
using System.Collections.Generic;
using Commons;
using UnityEngine;

/// <summary>
/// Store purchases not yet verified by the app server, by order id, kept in PlayerPrefs "saved_purchases"
/// so that a purchase survives a restart; ProcessQueue sends them to BillingManager.Verify again.
/// </summary>
public class SavedPurchase
{
	private const string PREFS_KEY = "saved_purchases";

	private readonly Dictionary<string, SavedPurchaseItem> items = new Dictionary<string, SavedPurchaseItem>();

	public void Load()
	{
		items.Clear();
		var list = new StreamingJsonDecoder().Decode(PlayerPrefs.GetString(PREFS_KEY, "[]")) as ArrayList;
		if (list != null)
			foreach (object o in list)
			{
				var d = o as Dictionary<string, object>;
				if (d == null)
					continue;
				SavedPurchaseItem item = SavedPurchaseItem.FromDictionary(d);
				if (!string.IsNullOrEmpty(item.OrderId))
					items[item.OrderId] = item;
			}
	}

	// Adds or refreshes the order's entry; a record already kept stays when none is given.
	public void Add(string orderId, string signedData, string signature, string productId, SavedPrePurchase preSaved)
	{
		if (string.IsNullOrEmpty(orderId))
			return;
		SavedPurchaseItem item;
		if (!items.TryGetValue(orderId, out item))
			items[orderId] = item = new SavedPurchaseItem { OrderId = orderId };
		item.SignedData = signedData;
		item.Signature = signature;
		item.ProductId = productId;
		if (preSaved != null)
			item.PreSaved = preSaved;
		Save();
	}

	// Takes the order's entry off the queue; null when it is not there.
	public SavedPurchaseItem Remove(string orderId)
	{
		SavedPurchaseItem item;
		if (orderId == null || !items.TryGetValue(orderId, out item))
			return null;
		items.Remove(orderId);
		Save();
		return item;
	}

	// Sends every waiting purchase to verification again.
	public void ProcessQueue()
	{
		foreach (SavedPurchaseItem item in new List<SavedPurchaseItem>(items.Values))
			MainGame.billing.Verify(item.OrderId, item.ProductId, item.SignedData, item.Signature);
	}

	private void Save()
	{
		var list = new List<object>();
		foreach (SavedPurchaseItem item in items.Values)
			list.Add(item.ToDictionary());
		PlayerPrefs.SetString(PREFS_KEY, new StreamingJsonEncoder().Encode(list));
	}
}
