using System;
using System.Collections.Generic;
using System.IO;
using NorteNia.Utilities;
using UnityEngine;

/// <summary>
/// Offers, instead of paying crystals for missing resources, to ask a Facebook friend for them.
/// Shown at most once per REQUEST_PERIOD and only for prices up to MAX_CRI.
/// </summary>
public class FriendBuyRequest
{
	public const int REQUEST_PERIOD = 24 * 3600;
	public const int MAX_CRI = 20;

	public int last_request_time;

	public bool NeedSave()
	{
		return last_request_time != 0;
	}

	public bool CanShowFriendRequest(int cri_price)
	{
		return GJSocial.fb_enabled && cri_price > 0 && cri_price <= MAX_CRI
			&& GJSocial.fb_invitible_friends.friends.Count > 0
			&& GJCommon.current_timestamp - last_request_time >= REQUEST_PERIOD;
	}

	public void ShowFriendRequest(StatCriSpend pay_desc, GameRes res, Action on_enough_func, bool cross_spend_res, Vector2 pos)
	{
		last_request_time = GJCommon.current_timestamp;
		MainGame.player.SetDirty();
		new FriendsBuyRequestDialog(pay_desc, res, on_enough_func, pos);
	}

	public Dictionary<string, object> ToEncode()
	{
		return new Dictionary<string, object> { { "t", last_request_time } };
	}

	public void ToDecode(Dictionary<string, object> table)
	{
		if (table != null) last_request_time = table.GetInt("t");
	}

	public void ToBinary(BinaryWriter writer)
	{
		writer.Write(last_request_time);
	}

	public void FromBinary(BinaryReader reader)
	{
		last_request_time = reader.ReadInt32();
	}

	public void FromGJCode(string s)
	{
		int.TryParse(s, out last_request_time);
	}
}
