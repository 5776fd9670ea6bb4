/*
 * Shows version rewards from a static queue one dialog at a time. OpenWindow stores the list and
 * builds the first dialog, which displays rew_ver[0]. CloseDone removes that entry, applies its
 * reward drop and, if entries remain, queues OpenWindowNoParam through WindowStacker.
 * OpenWindowNoParam therefore relies on rew_ver having been set by an earlier OpenWindow.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;

public class VersionRewardDialog : BigDialog
{
	static List <OneVersionRewData> rew_ver;
	public static VersionRewardDialog me = null;

	public OneVersionRewData cur_ver_rew;

	public VersionRewardDialog ()
	{
		if (me != null )
			return;
		
		// With no queued rewards the dialog closes without drawing a scene.
		if (rew_ver == null || rew_ver.Count == 0)
		{
			Close();
			return;
		}
		
		GameGUI.HideHUD();

		
		me = this;

		cur_ver_rew = rew_ver[0];

		hide_hud = false;
		
		DrawScene ("quest_complete");
		scene.GetElementByName("iback_1").user_dy = 45;
		scene.GetElementByName("txt").visible = false;

        scene.GetElementByName("header").SetText(GJL.L("VERSION_REWARD_HDR"));
        scene.GetElementByName("ver_n_txt").SetText(GJL.L("VERSION_REWARD", MainGame.VersionToString(cur_ver_rew.ver)));
        scene.GetElementByName("ver_txt").SetText(GJL.L(cur_ver_rew.desc));
        scene.GetElementByName("txt_share").SetText(GJL.L("SHARE"));
        scene.GetElementByName("txt_reward").visible = false;
        scene.GetElementByName("txt_share").SetText(GJL.L("SHARE"));
        scene.GetElementByName("btn_share_fb").visible = scene.GetElementByName("txt_share_fb").visible = false;
		
		cur_ver_rew.rew.DrawOnDialog (scene, false);

		Sound.Play (Sound.SND_OPEN_QUEST_COMPLETE);
		
		InitSharingButtons(false);
		
		scene.UpdatePosition();
		GJGameEngine.is_enabled = true;
    }
	
	public static void OpenWindow (List <OneVersionRewData> vers)
	{		
		rew_ver = vers;
		new VersionRewardDialog ();
	}
	public static void OpenWindowNoParam ()
	{
		new VersionRewardDialog ();
	}
		
	protected override void ShowDone ()
	{
		base.ShowDone ();
		
		// Player quest data is saved once the appear animation finishes.
		MainGame.player.SerializeAndSave (SaveType.QUEST);
    }
	
	public void DoClose ()
	{
		// Skips the close animation and runs the queue step at once.
		CloseDone ();
		
	}

	protected override void CloseDone ()
	{
		// The entry is removed before the drop is processed; cur_ver_rew still holds it, so the
		// reward of the shown version is the one applied.
		if (rew_ver.Count > 0)
			rew_ver.RemoveAt (0);

		if (cur_ver_rew != null && cur_ver_rew.rew != null)
			cur_ver_rew.rew.ProcessDrop ();
		
		me = null;

		base.CloseDone ();
		
		GameGUI.ShowHUD();

		if (rew_ver.Count > 0)
		{
			WindowStacker.OpenWindow (OpenWindowNoParam);
		}
		
	}
}
