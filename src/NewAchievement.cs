/*
 * Announces a completed achievement grade and grants its reward. The objective at index state
 * supplies that reward. The constructor reports the quest objective, closes an open craft window,
 * and draws the "achievement_new" scene with the reward rows. It also adds the reward and records
 * progress and statistics right away, so closing only posts the completion. The static me holds
 * the displayed dialog until CloseDone.
 */
using UnityEngine;

public class NewAchievement : BigDialog
{
	private static bool share_fb = true;
	private static bool share_twitter = true;
    public int ach_id;
    public Quest ac;
	
	public static bool visible = false;
	public static NewAchievement me = null;
	
	bool closing = false;

	public NewAchievement( Quest ach, int state ) : base()
	{
        Debug.Log("NewAchievement: " + ach + ", state: " + state);
		MainGame.player.quests.CheckQuestObjective( QuestObjective.ACT_GET_ACHIVE, ach.description.id );
		// Only one achievement dialog exists at a time. A later one grants its reward, stores
		// progress and posts it, then returns without drawing.
		if ( me != null )
		{
			QuestObjective queued_ao = ach.description.objectives[ state ];
			MainGame.player.AddRes( queued_ao.obj_reward, false );
			MainGame.player.achievment_progress.SetAchievementProgress( ach.id, state, 1.0f );
			AppServer.StatisticsHelper.RegisterGameAttribute(MainGame.player.level, "achievement", ach.id + "", 1, null, 0);
			GJSocial.SilentPostAchievementComplete(ach);
			return;
		}
		ach_id = ach.id;
		ac = ach;
		
		// An open craft window is closed at once through DoCloseImmidiate before this dialog is
		// drawn.
		if(CraftWindow.visible == true)
		{
			if(CraftWindow.me != null)
			{
				CraftWindow.me.DoCloseImmidiate();
			}
		}
		
		QuestObjective ao = ach.description.objectives[ state ];
		me = this;
		DrawScene("achievement_new");

        visible = true;
		scene.GetElementByName("header").SetText(GJL.L("NEW_ACHIEVEMENTS_HDR"));
		scene.GetElementByName("txt").SetText(GJL.L("NEW_ACHIEVEMENTS_GAINED"));
		scene.GetElementByName("txt_reward").SetText(GJL.L("NEW_ACHIEVEMENTS_REWARD"));	
		scene.GetElementByName("txt2").SetText(GJL.L(ach.description.name));
		scene.GetElementByName("ac_icon").SetSprite( ach.description.icon_tid );
		
		
		// Spacing depends on the returned row count and the screen: on retina phones 2 rows give
		// -68 and 3 give -126, otherwise -43 and -93, and one row resets it to 0.
		int rows = ao.obj_reward.DrawOnDialog( scene, false, true );
		if (GlobalPrefs.retina_phone)
		{
			switch (rows)
			{
			case 3:
				scene.GetElementByName("iback_1").spacing_hor = -126;
				break;
			case 2:
				scene.GetElementByName("iback_1").spacing_hor = -68;
				break;
			case 1:
				scene.GetElementByName("iback_1").spacing_hor = 0;
				break;
			}
		}
		else
		{
			switch (rows)
			{
			case 3:
				scene.GetElementByName("iback_1").spacing_hor = -93;
				break;
			case 2:
				scene.GetElementByName("iback_1").spacing_hor = -43;
				break;
			case 1:
				scene.GetElementByName("iback_1").spacing_hor = 0;
				break;
			}
		}
		scene.UpdatePosition();

        InitSharingButtons(false);

		scene.GetElementByName("btn_share").visible = true;
		scene.GetElementByName("txt_share").visible = true;
		scene.GetElementByName("txt_share").SetText(GJL.L("GET_REW"));
		scene.GetElementByName("close").visible = false;
		// Collecting (or the Facebook share) is the only way out, since the close button is
		// hidden.
		scene.AddListener("btn_share", Close);

        InitSharFbButtons(OnFbShare);
		
		// The reward is granted while the dialog opens, not when it closes; Close and the share
		// path only dismiss it.
		MainGame.player.AddRes( ao.obj_reward, false );
		MainGame.player.achievment_progress.SetAchievementProgress( ach.id, state, 1.0f );
		
		Debug.Log("[gpgs] Report achievements: "+ach.description.name+"; id: "+ach.description.gpgs_id);
		
		AppServer.StatisticsHelper.RegisterGameAttribute(MainGame.player.level, "achievement", ach.id + "", 1, null, 0);
		
	}

    public void OnFbShare()
    {
        GJSocial.PostFBStream(GJSocial.FB_POST_NEWACH, ach_id);
        Close();
    }

	public static void OpenWindow( int grade, Quest ach )
	{
		new NewAchievement( ach, grade );
	}
	
	public override void Close()
	{
		closing = true;
		base.Close();
        visible = false;
	}
	
	protected override void CloseDone()
	{
		base.CloseDone();
        // me is this dialog here, because only a drawn instance sets it. Clearing it after the
        // completion post lets the next achievement draw its own dialog.
        GJSocial.SilentPostAchievementComplete(me.ac);
        me = null;
        visible = false;
	}
}
