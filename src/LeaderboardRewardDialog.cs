/*
 * Shows a reward dialog for a leaderboard result and pays that reward when the dialog closes. The
 * constructor looks up the reward into the static res unless one is already held. It then fills
 * the "level_up" scene with either the player's position or score, draws the reward rows, and
 * plays fireworks and a sound. Close adds res.rew.rew to the player's resources, clears res so the
 * next dialog looks it up again, and clears local leaderboard data once that leaderboard is
 * finished. The static visible flag stays true from a successful draw until Close.
 */
using UnityEngine;

public class LeaderboardRewardDialog : BigDialog
{
    public static bool visible = false;

    private PlayerLeaderbordsInfo leaderboard;

    /// <summary>
    /// Static, so a reward stored here before construction is reused instead of looked up; Close
    /// sets it back to null.
    /// </summary>
    public static LeadreBordRew res = null;
    
	public LeaderboardRewardDialog( PlayerLeaderbordsInfo leaderboard ) : base()
	{
		Debug.Log( leaderboard );
		if ( res == null )
		{
			res = MainGame.player.leaderbords.GetCurPosReward( leaderboard );
		}
		// With no reward the dialog closes before anything is drawn, and the leaderboard field
		// stays unset, so Close skips the leaderboard cleanup.
		if ( res == null)
		{
			Debug.Log( "Close" );
			Close();
			return;
		}
		
		this.leaderboard = leaderboard;
		
		visible = true;
        DrawScene( "level_up" );
		scene.GetElementByName("txt_1").SetText( GJL.L( "LEADER_REW_HDR" ) );
		
		// A score_count of -1 marks a position reward: the position is shown and reported to the
		// quest objective. Any other value shows the score instead.
		if ( res.score_count == -1 )
		{
            MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_TAKEPLACE_LEADER, leaderboard.position);

			scene.GetElementByName("level").SetText( GJL.L( "LEADER_REW_POSITION" ));
			scene.GetElementByName("numb_level").SetText( leaderboard.position.ToString() );
		}
		else
		{
			scene.GetElementByName("level").SetText( GJL.L( "LEADER_REW_SCORE" ));
			scene.GetElementByName("numb_level").SetText( leaderboard.score.ToString() );
		}
	
		scene.GetElementByName("txt_2").SetText( GJL.L( "LEADER_REW_MAIN_TEXT" ));
		scene.GetElementByName("txt_share").SetText( GJL.L( "SHARE" ));
        if (scene.GetElementByName("btn_share_fb") != null)
        {
            scene.GetElementByName("btn_share_fb").visible = false;
        }
        if (scene.GetElementByName("txt_share_fb") != null)
        {
            scene.GetElementByName("txt_share_fb").visible = false;
        }

        if (res.rew == null)
        {
            ValneLinLogger.LogWarning(this, "res.rew is null!");
        }
        else
        {
            ValneLinLogger.LogWarning(this, "res.rew id", res.rew.id.ToString());
        }
        if (res.rew.rew == null)
        {
            ValneLinLogger.LogWarning(this, "res.rew.rew is null!");
        }
        
        // DrawOnDialog returns the number of reward rows drawn. On retina phones the horizontal
        // spacing of "iback_1" drops by 57 for each row past the first, so 3 rows give -114; other
        // row counts keep the scene's spacing.
        int rows = res.rew.rew.DrawOnDialog( scene, false, true );
        if ( GlobalPrefs.retina_phone )
		{
			switch ( rows )
			{
				case 3:
					scene.GetElementByName("iback_1").spacing_hor = -114;
					break;
				case 2:
					scene.GetElementByName("iback_1").spacing_hor = -57;
					break;
				case 1:
					scene.GetElementByName("iback_1").spacing_hor = 0;
					break;
			}
		}

		GJGameEngine.is_enabled = true;
        LevelUpDialog.LevelUpFireworks( );

        Sound.Play( Sound.SND_LEVEL_UP );

        InitSharingButtons(false);
		
		scene.GetElementByName( "picture" ).SetSprite( "lvl_1" );
	}

	public static void OpenWindow( PlayerLeaderbordsInfo leaderboard )
	{
		new LeaderboardRewardDialog(leaderboard);
	}

	protected override void ShowDone()
	{
		base.ShowDone();
		MainGame.player.SerializeAndSave (SaveType.State_Save);
	}
	
	public override void Close()
	{
		base.Close();
		Particles.KillTempParticles();
		// The reward is paid only here, when the dialog closes; clearing res right after stops a
		// second Close from paying it again.
		if ( res != null )
		{
			MainGame.player.AddRes( res.rew.rew, false );
		}
		res = null;
		
        if (leaderboard!=null && leaderboard.leaderbord_info.IsFinished())
        {
            MainGame.player.leaderbords.ClearLoacalLeaderbords(leaderboard);
        }
		
		visible = false;
	}
}
