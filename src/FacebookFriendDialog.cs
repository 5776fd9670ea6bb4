using UnityEngine;

/// <summary>
/// Base of the dialogs about one Facebook friend: shows the friend's name ("fb_name") and loads
/// the picture into "fb_pic", with the waiting circle up until it arrives.
/// </summary>
public class FacebookFriendDialog : BigDialog
{
	protected WWWIconLoader ldr = null;

	public FacebookFriendDialog (bool use_windows_stacker) : base (use_windows_stacker)
	{
	}

	protected void DrawFBFriend (FacebookFriend friend)
	{
		if (scene == null)
			return;
		scene.GetElementByName ("fb_name").SetText (friend.name);
		GJGUIElement pic = scene.GetElementByName ("fb_pic");
		if (string.IsNullOrEmpty (friend.pic_url))
			return;
		pic.visible = false;
		MainGame.instance.waiting_circle_2.SetActive (true);
		ldr = WWWIconLoader.Create (friend.pic_url, pic, null, 0f);
	}

	/// <summary>Polled by the subclasses' Update: drops the waiting circle once the picture is in.</summary>
	protected void CheckLoaded ()
	{
		if (ldr == null || !ldr.loaded)
			return;
		ldr = null;
		MainGame.instance.waiting_circle_2.SetActive (false);
	}
}
