/*
 * Shows the level-up dialog, draws the income for the level just reached, and grants that income
 * when the dialog closes. The constructor sets visible and calls the virtual DoInit, which fills
 * the "level_up" scene, stores the level's income in res, reports stats and runs CommonInit.
 * CommonInit adds fireworks, sound and the buttons. Both the collect button and the Facebook share
 * path end in Close, which adds res to the player's resources.
 */
using UnityEngine;

public class LevelUpDialog : BigDialog
{
	public static bool visible = false;
    
	private GameRes res;

	public LevelUpDialog() : base()
	{
		visible = true;
		DoInit();
	}

	/// <summary>
	/// Virtual so a subclass can fill the scene differently; an override must still set res,
	/// because Close adds it to the player.
	/// </summary>
	protected virtual void DoInit()
	{
		DrawScene( "level_up" );
		scene.GetElementByName("txt_1").SetText( GJL.L( "LVL_UP_HDR" ) );
		scene.GetElementByName("level").SetText( GJL.L( "LVL_UP_LEVEL" ) );
		scene.GetElementByName("numb_level").SetText( MainGame.player.level.ToString() );
		scene.GetElementByName("txt_2").SetText( GJL.L( "LVL_UP_MAIN_TEXT" ) );
		
		// Income is read from the entry two below the current level: level 5 uses levels[3], while
		// levels 1 and 2 both use levels[0].
		int id = MainGame.player.level - 2;	
		if ( id<0 ) id = 0;
		
		res = MainGame.game_data.levels[ id ].levelup_income;
		int rows = res.DrawOnDialog( scene, false, true);
		// Retina phones narrow the reward row spacing by 57 per extra row, so 2 rows give -57;
		// other row counts keep the scene's spacing.
		if (GlobalPrefs.retina_phone)
		{
			switch (rows)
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
		CommonInit();

        GJStats.LogNewLevel(MainGame.player.level);

        MainGame.RefFactory.SendStateReport();
        MainGame.RefFactory.SendLevelStatus();
        MainGame.RefFactory.GetSpecialOffersInfo();
		
		scene.GetElementByName( "picture" ).SetSprite( "lvl_1" );

		if (MainGame.player.level == 3)
		{
			GameGUI.scene_main.GetElementByName("main_2").blinking = true;
		}
	}
	
	protected void CommonInit()
	{
		GJGameEngine.is_enabled = true;
		LevelUpFireworks();

		Sound.Play(Sound.SND_LEVEL_UP);
				
		InitSharingButtons(false);

		// The share button is relabelled to collect the reward and the close button is hidden, so
		// collecting (or the Facebook share) is the only way to close.
		scene.GetElementByName("btn_share").visible = true;
		scene.GetElementByName("txt_share").visible = true;
		scene.GetElementByName("txt_share").SetText(GJL.L("GET_REW"));
		scene.GetElementByName("close").visible = false;
		scene.AddListener("btn_share", Close);

        InitSharFbButtons(OnFbShare);
	}

    public virtual void OnFbShare()
    {
        GJSocial.PostFBStream(GJSocial.FB_POST_LVLUP, MainGame.player.level);
        Close();
    }

	public static void OpenWindow()
	{
		new LevelUpDialog();
	}

	protected override void ShowDone()
	{
		base.ShowDone();
		MainGame.player.SerializeAndSave (SaveType.Initial_Save);
	}
	
	/// <summary>
	/// Plays one burst now and two more through engine timers at 1 and 2 seconds.
	/// </summary>
	public static void LevelUpFireworks( )
	{
		Particles.LevelUpFireworks();
		GJGameEngine._me.AddTimer( 1.0f, null, Particles.LevelUpFireworks );
		GJGameEngine._me.AddTimer( 2.0f, null, Particles.LevelUpFireworks );
	}
	
	public override void Close()
	{
		base.Close();
		Particles.KillTempParticles();
		MainGame.player.AddRes( res, false );
		visible = false;
        GJSocial.SilentPostLevelUp(MainGame.player.level);
	}
}
