/*
 * Shows a single quest-completion dialog at a time, with the open instance kept in the static me.
 * The constructor builds the scene, draws the quest's rewards and wires both the reward button and
 * the Facebook share to Close, then logs analytics. Once the dialog is shown, the player is saved.
 * CloseDone undoes the reward drawing, clears the static state, restores the HUD and notifies the
 * quest and the script engine.
 */
using System.Collections.Generic;
using UnityEngine;


public class QuestCompleteDialog : BigDialog
{
	/// <summary>
	/// A value of -1 means no script. It is read only while the dialog is being built and is reset
	/// to -1 in CloseDone.
	/// </summary>
	public static int script_to_exec_on_close = -1;

	public static bool is_queued;

	public static QuestCompleteDialog me;

	private QuestDescription quest;

	private HashSet<int> questsToLog = new HashSet<int>
	{
		3108,
		2,
		1139,
		4,
		5,
		3,
		41,
		1135,
		6,
		7,
		8,
		1137,
		1140,
		4213,
		1136,
		1138,
		1193,
		9,
		1142,
		1143,
		1005,
		1009,
		10
	};

	public QuestCompleteDialog(QuestDescription q)
	{
		// While another dialog is open, the constructor does nothing, so the new object never
		// draws anything.
		if (!(me != null))
		{
			GameGUI.HideHUD();
			quest = q;
			me = this;
			base.hide_hud = false;
			DrawScene("quest_complete");
			scene.GetElementByName("iback_1").user_dy = 0;
			scene.GetElementByName("header").SetText(GJL.L("QUEST_COMPLETE_HDR"));
			GJGUIElement gJGUIElement = scene.GetElementByName("ver_n_txt");
			bool visible = false;
			scene.GetElementByName("ver_txt").visible = visible;
			gJGUIElement.visible = visible;
			scene.GetElementByName("txt").SetText(GJL.L("QUEST_DLG_REWARDS", GJL.L("Q_" + q.id + "_NAME")));
			scene.GetElementByName("txt_share").SetText(GJL.L("SHARE"));
			quest.reward.DrawOnDialog(scene);
			Sound.Play(Sound.SND_OPEN_QUEST_COMPLETE);
			InitSharingButtons(false);
			GJGUIElement elementByName = scene.GetElementByName("btn_share");
			visible = true;
			scene.GetElementByName("txt_reward").visible = visible;
			// This chained assignment also makes txt_share and btn_share visible.
			visible = (scene.GetElementByName("txt_share").visible = visible);
			elementByName.visible = visible;
			scene.GetElementByName("txt_share").SetText(GJL.L("GET_REW"));
			scene.GetElementByName("txt_reward").SetText(GJL.L("Q_REWARD"));
			scene.GetElementByName("close").visible = false;
			scene.AddListener("btn_share", delegate
			{
				Close();
			});
			InitSharFbButtons(delegate
			{
				OnFbShare();
			});
			MainGame.CollectAllDrop();
			GJGameEngine.is_enabled = true;
			scene.UpdatePosition();
			// The script listener is attached only if an id was set before the dialog opened.
			if (script_to_exec_on_close != -1)
			{
				AddOnClosedListener(delegate
				{
					GameScriptEngine.ExecuteScriptByID(script_to_exec_on_close);
				});
			}
			if (q.id == 1)
			{
				GJStats.LogTimedEvent("Step05 Tutorial:Quest1_completed");
			}
			if (q.id == 2)
			{
				GJStats.LogTimedEvent("Step2 Gathering:FinishQuest");
			}
			if (q.id == 1037)
			{
				GJStats.LogTimedEvent("Step2 Frontier:FinishQuest");
			}
			// Quest 2 gets both its specific event and this generic one.
			if (questsToLog.Contains(q.id))
			{
				GJStats.LogTimedEvent("quest_done_" + q.id);
			}
		}
	}

	public void OnFbShare()
	{
		GJSocial.PostFBStream(GJSocial.FB_POST_QCOMP, quest.id);
		Close();
	}

	public static void OpenWindow(QuestDescription q)
	{
		new QuestCompleteDialog(q);
	}

	public static void CloseWindowsCanToClose()
	{
		if (QuestDialog.dlg_visible && QuestDialog.me != null)
		{
			QuestDialog.me.DoClose();
			// The flag is set only when a quest dialog was actually closed here. CloseDone clears
			// it.
			is_queued = true;
		}
		if (CollectionsDialog.visible && CollectionsDialog.me != null)
		{
			CollectionsDialog.me.DoClose();
		}
	}

	protected override void ShowDone()
	{
		base.ShowDone();
		MainGame.player.SerializeAndSave();
		GameScriptEngine.TextIDEvent("questcompletewindow");
	}

	protected override void CloseDone()
	{
		quest.reward.RestoreDrawOnDialog(scene);
		GJSocial.SilentPostQuestComplete(quest);
		// me is cleared before the base close so that a later OpenWindow can build a new dialog.
		me = null;
		base.CloseDone();
		QuestBar.Redraw();
		GameGUI.ShowHUD();
		quest.OnQuestCompleteDialogClosed();
		is_queued = false;
		script_to_exec_on_close = -1;
		GameScriptEngine.QuestCompleteClosed();
		// The cross-promotion ad is shown only from player level 20 upward.
		if (MainGame.player.level >= 20)
		{
			VideoOffers.ShowCrossPromoQuestAd();
		}
	}
}
