using System.Collections.Generic;
using UnityEngine;
using NorteNia.Utilities;

/// <summary>
/// One product of an exclusive offer (SpecialOffer.products), read from the server's entry:
/// {id, productId, name, description, icon, iconInAtlas, saleIcon, customType, price, totalCount, useCount,
/// daily, gaEventId, reward: GameRes table (c, w, f, a, o, x, cr, it)}.
/// </summary>
public class SpecialOfferItem
{
	public const int CT_STORE = 0;
	public const int CT_ADS = 1;
	public const int CT_CRI = 2;
	public const int CT_COINS = 3;

	// Set once an offer holds a video-ad product (trigger TR_VIDEO_OFFER).
	public static bool add_video_offer;

	public string id;
	// The store's product id the item is bought with.
	public string offer_id = string.Empty;
	public string name = string.Empty;
	public string description = string.Empty;
	public string icon = string.Empty;
	public bool icon_in_atlas;
	public GJAtlasFromWWW icon_img;
	public string sale_icon = string.Empty;
	public GJAtlasFromWWW sale_icon_img;
	// How the item is paid: CT_STORE (real money), CT_ADS (watch a video), CT_CRI, CT_COINS.
	public int custom_type;
	public int price;
	public int use_count;
	public int total_count = 1;
	public bool IsDaily;
	public string ga_event_id = string.Empty;
	public GameRes reward = new GameRes();

	public int type
	{
		get { return custom_type; }
	}

	public void Init(Dictionary<string, object> d)
	{
		id = d.GetString("id");
		offer_id = d.GetString("productId", string.Empty);
		name = d.GetString("name", string.Empty);
		description = d.GetString("description", string.Empty);
		icon = d.GetString("icon", string.Empty);
		icon_in_atlas = d.GetBool("iconInAtlas");
		sale_icon = d.GetString("saleIcon", string.Empty);
		custom_type = d.GetInt("customType");
		price = d.GetInt("price");
		total_count = d.GetInt("totalCount", 1);
		use_count = d.GetInt("useCount");
		IsDaily = d.GetBool("daily");
		ga_event_id = d.GetString("gaEventId", string.Empty);
		Dictionary<string, object> rew = d.GetDict("reward");
		if (rew != null)
			reward = new GameRes(rew);
		if (custom_type == CT_ADS)
			add_video_offer = true;
	}

	public void GiveReward()
	{
		GiveReward(MainGame.player);
	}

	public void GiveReward(Player player)
	{
		player.AddRes(reward, false);
	}

	// A daily item is handed out by the server once a day (OfferUseTask) and used up on the spot.
	public void GiveDailyReward()
	{
		GiveReward();
		use_count++;
	}

	// Answer of the server's /offer/buy: the offer icons follow the item's new use count.
	public static void OnBuyOffer(SpecialOfferItem item)
	{
		Debug.Log("SpecialOfferItem bought: " + item.id);
		GameGUI.UpdateSpecialOfferVisibility();
	}

	public override string ToString()
	{
		return "SpecialOfferItem{" + id + ", " + offer_id + ", " + name + ", type " + custom_type + ", price " + price + ", " + use_count + "/" + total_count + "}";
	}
}
