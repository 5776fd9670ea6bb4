/*
 * Offers the player a purchase in exchange for inviting one random invitable Facebook friend. The
 * constructor picks that friend and stores the spend request. It also disables interaction with
 * other scenes and turns off global dimming; CloseDone restores both. ProcessRew grants the
 * missing resources and spends the full cost through the stored callback; the static Update polls
 * CheckLoaded.
 */
using UnityEngine;
using System;
using System.Timers;

public class FriendsBuyRequestDialog : FacebookFriendDialog {
	/// <summary>
	/// Id of the chosen friend; ProcessRew buys only while it is non-empty, and CloseDone resets
	/// it.
	/// </summary>
	public static string requested_friend = string.Empty;

	public Vector2 pos_popup;
	
	public GameRes res_to_buy;
	public GameRes res_needed;
	public Action on_buy_func;
	
	public StatCriSpend buy_desc;

	private static bool visible;

	public static FriendsBuyRequestDialog me;
	private bool prev_global_dim_square;
	
	public FriendsBuyRequestDialog(StatCriSpend buy_d, GameRes res, Action listener, Vector2 pos) : base(false)
	{
		if(me!=null)
		{
			Debug.Log("can't show 2nd dialog");
			return;
		}
		
		// With no friend to invite, the constructor returns before setting me, so no scene is
		// drawn.
		FacebookFriend my_friend = GJSocial.fb_invitible_friends.GetARandomFriend();
		
		if(my_friend==null)
		{
			Debug.LogWarning("No FB friend found!");
			return;
		}
		
		requested_friend = my_friend.id;
		
		me = this;
		visible = true;

		res_needed = res;
		buy_desc = buy_d;
		on_buy_func = listener;
		pos_popup = pos;
		
		// The missing part of res_needed as computed by GetNeededRes; it is granted before
		// SpendRes so the full amount can be spent.
		res_to_buy = res_needed.GetNeededRes();

		using_windows_stacker = false;
		default_z = -7;
		GJGUIEngine.SetAllOnscreenScenesInteraction (false);

		// Saved so CloseDone can restore it.
		prev_global_dim_square = GJGUIScene.global_dim_square;

		GJGUIScene.global_dim_square = false;

		DrawScene("friend_buy_req");
	
		scene.GetElementByName("header").SetText(GJL.L("FR_INV_HDR"));
		scene.GetElementByName("txt1").SetText(GJL.L("FR_INV_TXT"));
		scene.GetElementByName("txt2").SetText(GJL.L("FR_INV_TXT2"));
		scene.GetElementByName("txt_invite").SetText(GJL.L("FR_INV_BTN"));
		scene.GetElementByName("txt_close").SetText(GJL.L("CANCEL"));
		
		scene.AddListener("btn_invite", DoInvite);
		
		res_to_buy.DrawOnDialog(scene, false);
		
		DrawFBFriend(my_friend);
	}
	
	private void DoInvite()
	{
		Debug.Log("DoInvite");
		GJSocial.InviteOneFriend(requested_friend);
	}
	
	
	protected override void CloseDone()
	{
		base.CloseDone();

		GJGUIScene.global_dim_square = prev_global_dim_square;

		me = null;
		requested_friend = string.Empty;
		GJGUIEngine.SetAllOnscreenScenesInteraction (true);


		if(ldr != null)
		{
			ldr.KillMe();
		}
		ldr = null;

		visible = false;
		
		MainGame.instance.waiting_circle_2.SetActive(false);
		
	}

	public void ProcessRew()
	{
		if(requested_friend != string.Empty)
			BuyRes ();

		Close ();
	}
	
	public void CancelRew()
	{
		Close ();
	}
	
	public static void Update()
	{
		if(!visible)return;
		if(me == null)return;
		
		me.CheckLoaded();
		
	}

	private void BuyRes()
	{
		MainGame.player.AddResOverCap(res_to_buy);
		MainGame.player.SpendRes(buy_desc, res_needed, on_buy_func, true);
	}

}
