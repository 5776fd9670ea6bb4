/*
 * Asks the player whether to keep the local or the remote cloud save, showing the level and XP of
 * each. is_part_2 picks the stage. In the first stage, choosing local uploads the local data and
 * then continues with CloudStorage.DoPart2, and choosing remote saves the remote data and
 * restarts. In the second stage, both choices commit the account link with "mine" or "theirs". The
 * static visible flag stays true from construction until CloseDone.
 */
using System;
using UnityEngine;

public class CloudStorageDialog : BigDialog
{
	/// <summary>
	/// Each side's level is worked out from its XP by the game data.
	/// </summary>
	public CloudStorageDialog(CloudStorageData local_data, CloudStorageData remote_data, bool is_part_2, string message)
	{
		CloudStorageDialog.visible = true;
		Debug.Log("is_part_2 CloudStorageDialog = " + is_part_2 + " Message: " + message);
		this.local = local_data;
		this.remote = remote_data;
		this.part_2 = is_part_2;
		base.DrawScene("storage_dialog");
		this.scene.AddListener("button_local", new Action(this.OnLocalPressed));
		this.scene.AddListener("button_remote", new Action(this.OnRemotePressed));
		this.scene.GetElementByName("txt").SetText(message);
		this.scene.GetElementByName("remote_txt").SetText(GJL.L("TXT_REMOTE_TXT"));
		this.scene.GetElementByName("local_txt").SetText(GJL.L("TXT_LOCAL_TXT"));
		this.scene.GetElementByName("local_cri").SetText(GJL.L("CLOUD_LVL", new object[]
		{
			MainGame.game_data.GetLevelFromXP(local_data.xp)
		}));
		this.scene.GetElementByName("remote_cri").SetText(GJL.L("CLOUD_LVL", new object[]
		{
			MainGame.game_data.GetLevelFromXP(remote_data.xp)
		}));
		this.scene.GetElementByName("local_xp").SetText(local_data.xp + string.Empty);
		this.scene.GetElementByName("remote_xp").SetText(remote_data.xp + string.Empty);
	}

	protected override void CloseDone()
	{
		CloudStorageDialog.visible = false;
		base.CloseDone();
	}

	/// <summary>
	/// Choosing local also clears the deep-link pause and the stored deep link. The remote choice
	/// does not.
	/// </summary>
	private void OnLocalPressed()
	{
		Debug.Log("Part2: " + this.part_2);
		this.Close();
		MainGame.deep_link_pause = false;
		PlayerPrefs.SetString("deep_link", string.Empty);
		if (this.part_2)
		{
			MainGame.RefFactory.LinkCommit(AppServer.LinkCommitResolveMethod.mine, CloudStorage.GetID(CloudStorage.cur_processing_type), CloudStorage.cur_processing_type, CloudStorage.GetToken(CloudStorage.cur_processing_type));
		}
		else
		{
			MainGame.RefFactory.StoragePut(this.local, new Action(CloudStorage.DoPart2));
		}
	}

	private void OnRemotePressed()
	{
		Debug.Log("Part2: " + this.part_2);
		this.Close();
		if (this.part_2)
		{
			MainGame.RefFactory.LinkCommit(AppServer.LinkCommitResolveMethod.theirs, CloudStorage.GetID(CloudStorage.cur_processing_type), CloudStorage.cur_processing_type, CloudStorage.GetToken(CloudStorage.cur_processing_type));
		}
		else
		{
			CloudStorage.SaveAndRestart(this.remote);
		}
	}

	/// <summary>
	/// Shared across instances. Set by the constructor and cleared in CloseDone.
	/// </summary>
	public static bool visible = false;

	private bool part_2;

	private CloudStorageData local;

	private CloudStorageData remote;
}
