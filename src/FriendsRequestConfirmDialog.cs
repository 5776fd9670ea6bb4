/*
 * Shows an incoming Facebook request from a known friend with accept and cancel buttons. Accepting
 * calls Accept and then Close. CloseDone declines the request if it was not accepted, clears the
 * single instance and calls FBRequest.ProcessIncomingRequests.
 */
using UnityEngine;
using System.Timers;

public class FriendsRequestConfirmDialog : FacebookFriendDialog {
	
	public static FriendsRequestConfirmDialog me = null;

	private bool accept_pressed = false;
	
	private FBRequest req;
	private FacebookFriend friend_from;

	private static bool visible;

	
	public FriendsRequestConfirmDialog(FBRequest request) : base(true)
	{
		if(me!=null)
		{
			Debug.Log("can't show 2nd dialog");
			return;
		}
		
		req = request;
		// An unknown sender ends construction before me is set, so no scene opens.
		FacebookFriend fff = FacebookFriends.FindFriendByID(req.sender_id);
		
		if(fff == null)
		{
			Debug.LogWarning("No FB friend found!");
			return;
		}
		
		friend_from = fff;
		
		me = this;
		visible = true;
		
		DrawScene("friend_request_confirm");
		
		scene.GetElementByName("header").SetText(GJL.L("FR_REQ_HDR"));
		scene.GetElementByName("txt1").SetText(GJL.L("FR_REQ_TXT"));
		scene.GetElementByName("txt_invite").SetText(GJL.L("FR_REQ_BTN"));
		scene.GetElementByName("txt_close").SetText(GJL.L("CANCEL"));
		
		scene.AddListener("btn_invite", DoAccept);
		
		DrawFBFriend(fff);
	}
	
	public static void OpenFriendsRequestConfirmDialog(FBRequest request)
	{
		new FriendsRequestConfirmDialog(request);
	}
	
	private void DoAccept()
	{
		Debug.Log("DoAccept");
		accept_pressed = true;
		req.Accept(MainGame.player);
		Close();
	}
	
	
	protected override void CloseDone()
	{
		base.CloseDone();
		
		me = null;
		
		if(ldr != null)
		{
			ldr.KillMe();
		}
		ldr = null;

		visible = false;
		
		MainGame.instance.waiting_circle_2.SetActive(false);
		
		// Every close without pressing accept counts as a decline.
		if(!accept_pressed)
			req.Decline();
		
		FBRequest.ProcessIncomingRequests();
	}

	
	public static void Update()
	{
		if(!visible)return;
		if(me == null)return;
		
		me.CheckLoaded();
		
	}
}
