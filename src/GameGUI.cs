using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
/**
 * Manager class for all game GUI in main game screen (along with CastleBook.cs and InventoryDialog.cs).
 */
public class GameGUI
{
	public const float APPEAR_SLIDE_ANIMATION_TIME 	= 0.4f;		/// standard time for sliding animations
	public const float APPEAR_ZOOM_ANIMATION_TIME 	= 0.34f;	/// standard time for zoom animations
	public const float APPEAR_ZOOM_OUT_ANIMATION_TIME 	= 0.2f;	/// standard time for zoom out animations
	public const float APPEAR_HINT_ZOOM_ANIMATION_TIME 	= 0.22666667f;	/// standard time for zoom animations of CityObjectHint
	public const float APPEAR_HINT_ZOOM_OUT_ANIMATION_TIME 	= 0.13333334f;	/// standard time for zoom out animations of CityObjectHint
	private const int FREE_CRY_PERIOD = 172800;	/// timespan of initial no-cost crystalls period (2 days)
	private const float HUD_PROGRESSBAR_SCALE = 0.6333333f;

	public static GameShop 		shop;
	public static exSprite		tutorial_arrow_spr;

	public static InventoryDialog inv;
	private static Vector3		pos_cri;
	private static Vector3		pos_shop;
	private static Vector3		pos_soffer;
	private static Vector3		pos_edit;
	private static Vector3		pos_castle;
	private static Vector3		pos_social;
	public static int 			HOMEW_RES_DX = 60;
	public static GameObject	floating_house_grid = null;
	public static GJGUIElement  current_window_close = null;

	public static int 			tutorial_arrow_hud_y_sgn = 1;
	protected static bool		tutorial_arrow_hud = false;
	public static bool			tutorial_arrow_hud_y = true;
	protected static int 		tutorial_arrow_co_id;
	protected static int 		tutorial_arrow_inv_id;
	public static string		tutorial_arrow_tid = string.Empty;
	public static int 			only_build_id = -1;
	public static int			edit_and_rotate_coid = -1;

	protected static GJGUIScene scene_build = null;

	public static bool			hud_visible = true;
	public static bool			hud_really_visible = true;

	private static exSprite 	cinematic_top_spr;
	private static exSprite 	cinematic_bot_spr;
	private static GameObject	cinematic_top_go;
	private static GameObject	cinematic_bot_go;

	public static int 			cinematic_view_value = 0;

	public static bool 			cinematic_animating = false;
	public static bool 			cinematic_fade_animating = false;

	private static GameObject	cur_lb_icon_go;

	private static CityObject	dialog_target;

	/**
	 * Determines if main game heads-up display should be updated after loading gui_scene_main and triggers to act on it.
	 * 
	 * @see OnHUDShown
	 */
	public static bool			redraw_quest_on_show_hud = false;

	public static GJGUIScene	obj_move_s;
	public static GJGUIScene	obj_move_buttons;
	private static bool 		closing_move_panel = false;

	protected static GJGUIScene scene_delete_co = null;
	protected static GJGUIScene scene_confirm = null;
	protected static GJGUIScene scene_expand = null;
	protected static GameObject header_numbers_prefab = null;

	public static GJGUIScene 	scene_main;
	public static GJGUIElement  quest_bar_placeholder;
	public static GJGUIElement 	castle_button, special_offer_counter, leaderbord_counter, kf_button;
	private static exClipping	hud_progressbar_clip_xp;
	private static exClipping	hud_progressbar_clip_nrg;
	public static bool 			close_enabled = true;
	public static bool 			special_offer_shown = false;
	private static bool 		options_visible = false;
	public static int 			last_offer_switch = 0;
	public static int      		last_offer_icon_id = 0;
	private static bool     	special_offer_blink = true;
	public static bool	   		leaderboard_icon_visible;
	public static bool			offer_switch_button_presed = false;
	private static int			lastshown_offer_count;

	private static List<Action> on_hud_shown = new List<Action>();
	private static List<GameObject> anti_gc_go = new List<GameObject>();

	//CAMERA ANIMATION
	private const float CINEMATIC_VIEW_PERCENT = 0.15f;
	private const float CINEMATIC_VIEW_ANIM_DURATION = 1.4f;
	private static int cinematic_easing_type;
	private static bool cinematic_appearing;
	private static bool cinematic_fade_to_black;
	private static float cinematic_anim_start_time;
	public static bool need_call_windowstacker_close_on_cinematic_fade_off = false;

	/**
	 * Initializes main game scene.
	 */
	public static void InitMainScene()
	{
		leaderboard_icon_visible = false;

		scene_main = GJGUIEngine.DrawScene("game_scene", 0.0f, 0.0f);
		quest_bar_placeholder = scene_main.GetElementByName("quest_bar");
		GameGUI.InitHUD();
		
		QuestBar.Redraw();
		scene_main.AddListener("quest_bar", QuestBar.OnClicked);
		scene_main.AddListenerMouseDown("quest_bar", QuestBar.OnMouseDown);

		scene_main.SetOnPositionChangedListener(OnMainInterfaceMoved);

		GameObject tutarr = (GameObject) GameObject.Instantiate (GJIsoEngine.bubble_prefab, new Vector3 (0f, 0f, -20f), Quaternion.Euler (Vector3.zero));
		if (tutarr ==null)
			Debug.LogError ("GJIsoEngine.bubble_prefab couldn't be instantiated!");

		tutorial_arrow_spr = tutarr.GetComponent<exSprite> ();
		exAtlas atlas_arrow = GJGUIEngine.atlas_dict.GetAtlasForSprite (GJIsoCityObject.TUTORIAL_ARROW_NAME);
		tutorial_arrow_spr.SetSprite (atlas_arrow, atlas_arrow.GetIndexByName (GJIsoCityObject.TUTORIAL_ARROW_NAME));
		// The arrow starts hidden until a ShowTutorialArrow* call.
		tutorial_arrow_spr.GetComponent<Renderer> ().enabled = false;
		BlackHole.OnTutorialArrowHide();

		tutarr.layer = GJGUIScene.prefab.layer;

		// Offsets are in base pixels scaled by retina_factor. A z of -0.5 draws the arrow in front
		// of the button.
		pos_soffer = scene_main.GetElementByName("so_icon_1").spr.transform.position+
			new Vector3(-6*GlobalPrefs.retina_factor, -32*GlobalPrefs.retina_factor, -0.5f);
		pos_shop = scene_main.GetElementByName("shop").spr.transform.position+
			new Vector3(86*GlobalPrefs.retina_factor, -47*GlobalPrefs.retina_factor, -0.5f);
		pos_cri = scene_main.GetElementByName("btn_cri").spr.transform.position+
			new Vector3(40*GlobalPrefs.retina_factor, -47*GlobalPrefs.retina_factor, -0.5f);
		pos_edit = scene_main.GetElementByName("edit").spr.transform.position+
			new Vector3(37*GlobalPrefs.retina_factor, -10*GlobalPrefs.retina_factor, -0.5f);
		pos_social = scene_main.GetElementByName("main_2").spr.transform.position+
			new Vector3(37*GlobalPrefs.retina_factor, -10*GlobalPrefs.retina_factor, -0.5f);
		// The castle arrow is centred horizontally and placed 28 scaled pixels below the button.
		pos_castle = scene_main.GetElementByName("castle").spr.transform.position+
			new Vector3((float)(scene_main.GetElementByName("castle").width/2),
		            -scene_main.GetElementByName("castle").height/2-28*GlobalPrefs.retina_factor, -0.5f);
		pos_shop = scene_main.GetElementByName("shop").spr.transform.position+
			new Vector3(86*GlobalPrefs.retina_factor, -47*GlobalPrefs.retina_factor, -0.5f);

		InitCinemanicViewSprites ();

		castle_button = scene_main.GetElementByName ("castle");

		kf_button = scene_main.GetElementByName("main_3");

		// Fly targets sit at this offset from each bar's position.
		Vector2 offset = new Vector2(18, -22);

		// The dictionary is recreated so that repeated initialisation cannot hit duplicate keys on
		// Add.
		DropObject.fly_targets = new Dictionary<int, Vector2> ();

		Vector3 pos = scene_main.GetElementByName("bar_xp").spr.transform.position;
		DropObject.fly_targets.Add(1,  new Vector2(pos.x+offset.x, pos.y+offset.y));
		Vector2 bar_cri;
		if (scene_main.IsElementPresent("bar_money"))
		{
			pos = scene_main.GetElementByName("bar_money").spr.transform.position;
			bar_cri = new Vector2(pos.x+offset.x, pos.y+offset.y);
			pos = scene_main.GetElementByName("bar_cri").spr.transform.position;
			DropObject.fly_targets.Add(2, new Vector2(pos.x+offset.x, pos.y+offset.y));
		}
		else
		{
			pos = scene_main.GetElementByName("bar_cri").spr.transform.position;
			bar_cri = new Vector2(pos.x+offset.x, pos.y+offset.y);
			pos = scene_main.GetElementByName("bar_cri").spr.transform.position;
			// Without a money bar, target 2 is placed 200 units left of the crystal bar.
			DropObject.fly_targets.Add(2, new Vector2(pos.x+offset.x-200, pos.y+offset.y));
		}

		// Targets 3, 8, 9 and 10 share one point. That point is the money bar when it exists,
		// otherwise the crystal bar.
		DropObject.fly_targets.Add(3,  bar_cri);
		DropObject.fly_targets.Add(8,  bar_cri);
		DropObject.fly_targets.Add(9,  bar_cri);
		DropObject.fly_targets.Add(10, bar_cri);

		pos = scene_main.GetElementByName("bar_nrg").spr.transform.position;
		DropObject.fly_targets.Add(4,  new Vector2(pos.x+offset.x, pos.y+offset.y));

		DropObject.fly_targets.Add(78, scene_main.GetElementByName("castle").GetCenterPoint()+new Vector2(0, -100));

		// With the minimalistic HUD, these targets fly to the castle and inventory buttons instead
		// of the resource icons.
		if (MainGame.prefs.minimalistic_hud)
		{
			DropObject.fly_targets.Add(5, scene_main.GetElementByName("castle").GetCenterPoint());
			DropObject.fly_targets.Add(7, scene_main.GetElementByName("castle").GetCenterPoint());
			DropObject.fly_targets.Add(6, scene_main.GetElementByName("castle").GetCenterPoint());
			DropObject.fly_targets.Add(11, scene_main.GetElementByName("castle").GetCenterPoint());
			DropObject.fly_targets.Add(77, scene_main.GetElementByName("inventory").GetCenterPoint());
		}
		else
		{
			DropObject.fly_targets.Add(5,  scene_main.GetElementByName("ingr_1").GetCenterPoint());
			DropObject.fly_targets.Add(7,  scene_main.GetElementByName("ingr_2").GetCenterPoint());
			DropObject.fly_targets.Add(6,  scene_main.GetElementByName("ingr_3").GetCenterPoint());
			DropObject.fly_targets.Add(11, scene_main.GetElementByName("ic_res_storage").GetCenterPoint());
			DropObject.fly_targets.Add(77, scene_main.GetElementByName("ic_right_hc").GetCenterPoint());
		}

		special_offer_counter = scene_main.GetElementByName("so_c_1");
		leaderbord_counter = scene_main.GetElementByName("so_c_2");
		// Marking the offer as shown makes the following ShowSpecialOffer(false) get past the
		// early return. This runs the hide path and refreshes the right icons.
		special_offer_shown = true;
		ShowSpecialOffer(false, null);
		UpdateSpecialOfferCounters ();

		UpdateRightIconsVisibility();
	}

	private static void InitCinemanicViewSprites()
	{
		cinematic_top_spr = MainGame.instance.cinematic_top;
		// The bars start hidden, one unit beyond the top and bottom screen edges. The bottom bar
		// copies the top bar's scale.
		cinematic_top_spr.transform.position = new Vector3 (0, GlobalPrefs.screen_height/2 + 1, 0);
		cinematic_top_spr.GetComponent<Renderer> ().enabled = false;
		cinematic_top_spr.scale = new Vector2 ((GlobalPrefs.screen_width + 40)/cinematic_top_spr.width * 1.1f, (GlobalPrefs.screen_height + 40)/cinematic_top_spr.height*1.4f);

		cinematic_bot_spr = MainGame.instance.cinematic_bot;
		cinematic_bot_spr.transform.position = new Vector3 (0, -GlobalPrefs.screen_height/2 -1, 0);
		cinematic_bot_spr.GetComponent<Renderer> ().enabled = false;
		cinematic_bot_spr.scale = cinematic_top_spr.scale;
	}

	private static void SetDialogTarget(CityObject target)
	{
		dialog_target = target;
	}

	/**
	 * Checks if cinematic view is currently on.
	 * 
	 * @returns 	true if cinematic (black/wide) view is active, false if not.
	 */
	public static bool IsCinematicOn()
	{
		// Only the bottom bar is checked. A fade also enables the bottom bar, so it counts as
		// cinematic while shown.
		if (cinematic_bot_spr.GetComponent<Renderer> ().enabled)
			return true;
		return false;
	}

	/**
	 * Updates position of main game heads-up display.
	 */
	private static void OnMainInterfaceMoved()
	{
		QuestBar.OnEveryFrameUpdatePosition();
	}

	/**
	 * Initializes heads-up display (upper-left corner progress bars with experience and crystalls).
	 */
	protected static void InitHUD()
	{
		hud_progressbar_clip_nrg = InitHUDProgressBar("bar_nrg");
		hud_progressbar_clip_xp  = InitHUDProgressBar("bar_xp");
	}

	/**
	 * Shows smart menu for selected object (used on right click).
	 */
	public static void ShowObjModifyMenu()
	{
		// Calling this while the menu is open closes it instead.
		if (obj_move_s!=null)
		{
			OnMovePanelClosePressed();
			return;
		}
		
		if (MainGame.building_object!=null)
			MainGame.instance.CancelBuilding();
		
		closing_move_panel = false;
		
		GJGUIEngine.DrawScene("move_menu",0,0,1);
		
		HideTutorialArrowGUI("edit_and_rotate");
		
		obj_move_s = GJGUIEngine.GetSceneByName("move_menu");
		
		obj_move_s.GetElementByName("inv").visible = true;
		obj_move_s.GetElementByName("close").visible = true;

		obj_move_s.GetElementByName("move").SetSprite("icon_move");
		obj_move_s.GetElementByName("remove").SetSprite("icon_bulldozer");

		// A missing preference is stored as 1, so the button starts in the enabled state.
		if (PlayerPrefs.HasKey("zzzOrbEnabled")){
			int zzzState = PlayerPrefs.GetInt("zzzOrbEnabled");
			SetSleepBubbleSprite(zzzState);
		} else {
			PlayerPrefs.SetInt("zzzOrbEnabled", 1);
			SetSleepBubbleSprite(1);
		}

		HideHUD();
		
		obj_move_s.SetSingleInteractionMode(string.Empty);
		
		// The rotate tutorial arrow waits until the appear animation ends.
		if (edit_and_rotate_coid != -1)
		{
			obj_move_s.PlayAnimationByName("appear", ShowTutuorialArrowOnRotateButton);
		}
		else 
			obj_move_s.PlayAnimationByName("appear");
		
		obj_move_s.AddListener("remove", OnDelObjectPressed);
		obj_move_s.AddListener("move",  OnMoveObjectPressed);
		obj_move_s.AddListener("inv",  OnInvObjectPressed);
		obj_move_s.AddListener("close",  OnMovePanelClosePressed, true);
		obj_move_s.AddListener("zzzOrbEnabled",  OnzzzOrbEnabledPressed);
		
		// The menu always opens in placing mode.
		OnMoveObjectPressed();
	}

	private static void ShowTutuorialArrowOnRotateButton()
	{
		CityObject co = ShowTutorialArrowOnCOID( edit_and_rotate_coid );

		if (co!=null)
			co.ScrollMapToMe();
	}

	/**
	 * Adds callback to be called when heads-up display is shown again to proper place.
	 * 
	 * @param 	f 	Callback to be called (delegate).
	 */
	public static void AddOnShowHUDListener(System.Action f)
	{
		// Runs the callback at once only when the show animation has finished. Otherwise it waits
		// for OnHUDShown.
		if (hud_really_visible)
			f();
		else
			on_hud_shown.Add(f);
	}

	private static void OnHUDShown()
	{
		// If HideHUD ran while the show animation played, the queued listeners stay queued for the
		// next completed show.
		if (!hud_visible) return;

		// This is set before the listeners run. A listener that calls AddOnShowHUDListener then
		// runs at once instead of being appended to the list being iterated.
		hud_really_visible = true;

		Debug.Log("Showing HUD. Listeners on_hud_shown: "+on_hud_shown.Count);

		for (int i=0; i<on_hud_shown.Count; i++)
		{
			Action action = on_hud_shown[i];
		
			action();
		}

		//redraw HUD with quest info when it was closed earlier

		if (redraw_quest_on_show_hud)
		{
			QuestBar.Redraw();
			redraw_quest_on_show_hud = false;
		}


		// Cleared only after every listener has run, so each queued listener fires exactly once.
		on_hud_shown.Clear();

		GameScriptEngine.TextIDEvent("hud");
		
		UpdateSpecialOfferVisibility();
	}

	/**
	 * Shows heads-up display with animation.
	 */
	public static void ShowHUD()
	{
		Debug.Log("Show hud");
		if (!hud_visible)
		{
			hud_visible = true;
			scene_main.PlayAnimationByName("show", OnHUDShown);

		}
		
		UpdateSpecialOfferVisibility();
	}

	/**
	 * Hides heads-up display with animation.
	 */
	public static void HideHUD()
	{
		if (hud_visible)
		{
			if (scene_main==null)
			{
				Debug.LogError("HideHUD scene_main error is null");
				return;
			}
			scene_main.PlayAnimationByName("hide", OnHUDHidden);
			hud_visible = false;
			// hud_really_visible drops at the start of the hide animation, so listeners added
			// during the animation are queued.
			hud_really_visible = false;
		}
	}
	
	private static void OnHUDHidden()
	{
		hud_really_visible = false;
	}

	/**
	 * Closes all object manipulating panels (house move menu, decoration move menu, decoration inventory and decoration build mode) if any of them is active.
	 */
	public static void CancelAllManipulation()
	{
		if (MainGame.IfGlobalStateIs(MainGame.GSTATE_MAP_EDITING)
		    || MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_DELETING)
		    || MainGame.IfGlobalStateIs(MainGame.GSTATE_MAP_EDITING)
		    )
		{
			OnMovePanelClosePressed();
		}
		else if (MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_BUILDING_ROAD))
		{
			OnRoadPanelClosePressed();
		}
	}

	/**
	 * Callback for clicking on close house move menu button.
	 */
	protected static void OnMovePanelClosePressed()
	{
		// Blocks a second close while the remove animation plays. OnMovePanelDisappeared clears
		// the flag.
		if (closing_move_panel || obj_move_s == null) return;
		closing_move_panel = true;

		if (MainGame.building_object!=null)
			MainGame.instance.CancelBuilding();

		MainGame.SetGlobalState(MainGame.GSTATE_MAIN);

		MainGame.old_building_position = new Vector3(-777.77f, 0, 0); // to prevent partial BD from file state

		obj_move_s.PlayAnimationByName("remove", OnMovePanelDisappeared);

		GameGUI.ShowHUD();
	}
	
	/**
	 * Callback for clicking on z's folowing button (house should or shouldn't move).
	 */
	protected static void OnzzzOrbEnabledPressed()
	{
		if (PlayerPrefs.HasKey("zzzOrbEnabled")){
			int prevSleepBubbleState = PlayerPrefs.GetInt("zzzOrbEnabled");
			int newSleepBubbleState = (prevSleepBubbleState == 1) ? 0 : 1;
			PlayerPrefs.SetInt("zzzOrbEnabled", newSleepBubbleState);
			SetSleepBubbleSprite(newSleepBubbleState);
		} else {
			// A missing key counts as previously enabled, matching the default of 1 used when the
			// menu opens.
			PlayerPrefs.SetInt("zzzOrbEnabled", 0);
			SetSleepBubbleSprite(0);
		}
	}

	private static void SetSleepBubbleSprite(int isSleepBubbleEnabled){
		if(isSleepBubbleEnabled == 0)
		{
			obj_move_s.GetElementByName("zzzOrbEnabled").SetSprite("icon_sleep_button_off");
		}
		else
		{
			obj_move_s.GetElementByName("zzzOrbEnabled").SetSprite("icon_sleep_button");
		}
	}

	/**
	 * Callback for clicking on close house move menu (while placing road) button.
	 */
	protected static void OnRoadPanelClosePressed()
	{
		if (closing_move_panel || obj_move_s == null) return;
		closing_move_panel = true;

		MainGame.SetGlobalState(MainGame.GSTATE_MAIN);

		obj_move_s.PlayAnimationByName("remove", OnMovePanelDisappeared);

		GameGUI.ShowHUD();
	}

	private static void MoveObjectsMenuResetButtons()
	{
		obj_move_s.GetElementByName("remove").SetSprite("icon_bulldozer");
		obj_move_s.GetElementByName("move").SetSprite("icon_move");
		obj_move_s.GetElementByName("inv").SetSprite("icon_inventory");

		if (MainGame.building_object!=null)
		{
			RemoveObjectManipulationInterface();
			MainGame.player.CancelObjectForBuild();
			BuildGrid.Hide();
		}
	}

	/**
	 * Callback for clicking on replace decoration button on decoration move menu (put decoration away).
	 */
	protected static void OnDelObjectPressed()
	{
		Debug.Log("<color=\"#bd2e86\">OnDelObjectPressed</color>");

		MoveObjectsMenuResetButtons();
		MainGame.SetGlobalState(MainGame.GSTATE_OBJ_DELETING);

		obj_move_s.GetElementByName("remove").SetSprite("icon_bulldozer_off");
	}
	
	/**
	 * Callback for clicking on inventory button on decoration move menu (show inventory).
	 */
	protected static void OnInvObjectPressed()
	{
		MoveObjectsMenuResetButtons();
		MainGame.SetGlobalState(MainGame.GSTATE_OBJ_TO_INVENTORY);

		obj_move_s.GetElementByName("inv").SetSprite("icon_inventory_off");
	}

	/**
	 * Callback for clicking on move decoration button on decoration move menu (begin placement).
	 */
	protected static void OnMoveObjectPressed()
	{
		Debug.Log("<color=\"#bd2e86\">OnMoveObjectPressed</color>");

		MainGame.SetGlobalState(MainGame.GSTATE_MAP_EDITING);
		
		MoveObjectsMenuResetButtons();
		
		obj_move_s.GetElementByName("move").SetSprite("icon_move_off");
	}
	
	/**
	 * Shows content expansion/playlevel dialog (for player-driven and quest-driven expansions).
	 * 
	 * @param 	co 	City object that launched the dialog (should belong to same map as currently shown in gamescreen and have expansion component).
	 */
	public static void ShowExpansionDialog(COExpansion co)
	{
		if (scene_expand!=null) return;

		GJGUIEngine.CheckModal();
		
		Quest exp = null;
		// If several quests unlock this expansion, the last one in the list wins. Quests without a
		// description are skipped.
		foreach (Quest q in MainGame.player.quests.quests){
			if (q.description==null) continue;
			if (q.description.unlock_exp_id == co.expansion_id) exp = q;
		}
		
		if (exp == null)
		{
			new SimpleWindow(GJL.L("HDR_EXPAND_NOT_AVAIL"), GJL.L("TXT_EXPAND_NOT_AVAIL_"+co.expansion_id), string.Empty, null);
			return;
		}
			
		new ExpansionQuestDialog(exp);
	}

	private static void CloseExpansionDialogDone()
	{
		if (scene_expand==null) return;
		
		GJGUIEngine.RemoveScene(scene_expand);
		scene_expand = null;
		dialog_target = null;
		GJGUIEngine.UnsetModal();
	}

	private static void CloseExpansionDialog()
	{
		if (scene_expand==null) return;
		
		scene_expand.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, 0.4f, CloseExpansionDialogDone);
	}
	
	/**
	 * Callback for clicking on storage button. Shows page 5 of castle book.
	 */
	public static void ShowStorage()
	{
		new CastleBook();
	}

	/**
	 * Callback for clicking on achivements button. Shows achievements dialog.
	 */
	public static void ShowAch()
	{
		new Achievements();
	}

	/**
	 * Callback for clicking on collections button. Shows first collections dialog.
	 */
	public static void ShowCollections()
	{
		CollectionsDialog.qfind_arrow_at_collection = -1;
		new CollectionsDialog();
	}

	/**
	 * Callback for clicking on fortune wheel button. Shows fortune wheel dialog (if level is high enough).
	 */
	public static void ShowFortuneWheel()
	{
		// The wheel opens from level 7. Below that the HUD is hidden while the notice shows and
		// restored when it closes.
		if (MainGame.player.level > 6)
			new FortuneWheel();
		else
		{
			HideHUD();
			new SimpleWindow(GJL.L("HDR_FW_SOON"), GJL.L("TXT_FW_SOON"), string.Empty, null, false, false, FWCloseCallback);
		}
	}
	
	private static void FWCloseCallback()
	{
		ShowHUD();
	}

	/**
	 * Callback for clicking on shop button. Shows shop window.
	 */
	public static void ShowShop()
	{
		if (shop!=null)
			return;

		GJGUIEngine.CheckModal();
		
		// The shop is given the arrow's item id only while the HUD arrow is shown.
		shop = new GameShop( tutorial_arrow_hud ? tutorial_arrow_co_id : -1 );
	}

	/**
	 * Callback for clicking on buy food button. Shows shop and highlights food category.
	 */
	public static void OnBuyFoodPressed()
	{
		if (shop!=null) return;

		GJGUIEngine.CheckModal();
		
		// The arrow is set before the shop opens so ShowShop passes the item id to it.
		GameGUI.ShowTutorialArrowShop(10026);
		
		GameGUI.ShowShop();
	}

	/**
	 * Opens deletion confirmation dialog and sets its listeners.
	 * 
	 * @param 	city_obj 	Clicked decoration.
	 */
	public static void ShowDeleteCODialog(CityObject city_obj)
	{
		scene_delete_co = GJGUIEngine.DrawScene("delete_co_dlg",0,0,1);
		scene_delete_co.AddListener("button",OnDeleteCO);
		scene_delete_co.AddListener("button_no",OnDeleteCOClose);
		scene_delete_co.AddListener("close",OnDeleteCOClose);
		
		scene_delete_co.GetElementByName("header").SetText(GJL.L("HDR_DEL_CO"));
		scene_delete_co.GetElementByName("text").SetText(GJL.L("TEXT_DEL_CO"));
		scene_delete_co.GetElementByName("txt_button").SetText(GJL.L("DEL_YES"));
		scene_delete_co.GetElementByName("txt_button_no").SetText(GJL.L("DEL_NO"));
		scene_delete_co.GetElementByName("saving_text").visible = false;
		
		GJGUIEngine.SetModal(OnDeleteCOCloseDone);
		
		scene_delete_co.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP, 0.4f);
	}

	/**
	 * Opens generic yes/no dialog with given texts and listeners.
	 * 
	 * @param 	header 		Dialog header text.
	 * @param 	message 	Dialog body text.
	 * @param 	yesButton 	Confirming button text.
	 * @param 	noButton 	Declining button text.
	 * @param 	yesFunction 	Callback for confirming button clicked (may be null).
	 * @param 	noFunction 	Callback for declining or close button clicked (may be null).
	 */
	public static void ShowYesNoDialog(string header, string message, string yesButton, string noButton, Action yesFunction, Action noFunction)
	{
		scene_delete_co = GJGUIEngine.DrawScene("delete_co_dlg",0,0,1);
		scene_delete_co.GetElementByName("saving_text").visible = false;

		// A null callback leaves its button with no listener from this method.
		if (yesFunction!=null)
			scene_delete_co.AddListener("button",yesFunction);

		if (noFunction!=null)
		{
			scene_delete_co.AddListener("button_no",noFunction);
			scene_delete_co.AddListener("close",noFunction);
		}

		scene_delete_co.GetElementByName("header").SetText(header);
		scene_delete_co.GetElementByName("text").SetText(message);
		scene_delete_co.GetElementByName("txt_button").SetText(yesButton);
		scene_delete_co.GetElementByName("txt_button_no").SetText(noButton);

		GJGUIEngine.SetModal(OnDeleteCOCloseDone);

		scene_delete_co.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP, 0.4f);
	}

	/**
	 * Shows dialog window for approving/declining purchase of object for crystalls.
	 * 
	 * @param 	on_func 	Callback for confirming button clicked.
	 * @param 	on_cancel 	Callback for cancel button clicked.
	 */
	public static void ShowSpendCriConfirm(Action on_func, Action on_cansel)
	{
		scene_confirm = GJGUIEngine.DrawScene("delete_co_dlg", 0, 0, -5);
		scene_confirm.GetElementByName("saving_text").visible = false;

		// on_func must not be null. Passing false keeps build mode after confirming, while the
		// cancel paths also cancel building.
		scene_confirm.AddListener("button", () => { on_func(); OnConirmCriClose(false); });
		scene_confirm.AddListener("button_no", () => { if (on_cansel!=null) on_cansel(); OnConirmCriClose(); });
		scene_confirm.AddListener("close", () => { if (on_cansel!=null) on_cansel(); OnConirmCriClose(); });

		scene_confirm.GetElementByName("header").SetText(GJL.L("CRI_CHECK_HDR"));
		scene_confirm.GetElementByName("text").SetText(GJL.L("CRI_CHECK_TXT"));
		scene_confirm.GetElementByName("txt_button").SetText(GJL.L("YES"));
		scene_confirm.GetElementByName("txt_button_no").SetText(GJL.L("NO"));

		scene_confirm.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP, 0.4f);
	}

	/**
	 * Callback for clicking on confirm button of deletion dialog. Processes sell income and removes the object from the map.
	 */
	private static void OnDeleteCO()
	{
		// Sell income is processed while the object is still on the map.
		MainGame.building_object.GetCurBuildPhase().all_sell_drop_income.ProcessDrop(MainGame.building_object);

		// The type is read before removal, for the population check below.
		int co_type = MainGame.building_object.co_type;

		if (MainGame.building_object.co_type == CityObject.T_DECOR)
		{
			// Drops one link to this decoration on each of the four object maps.
			MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration, MainGame.player.GetCurrentMap().map_house, -1);
			MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration, MainGame.player.GetCurrentMap().map_farm, -1);
			MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration, MainGame.player.GetCurrentMap().map_product, -1);
			MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration, MainGame.player.GetCurrentMap().map_pophouse, -1);
		}

		MainGame.player.GetCurrentMap().RemoveObject(MainGame.building_object);

		if (co_type==CityObject.T_POPHOUSE)
		{
			MainGame.player.RecalcPopulation();
			
			WalkingChars.Recalc();
		}
		
		// Must run before OnDeleteCOClose, which clears MainGame.building_object.
		MainGame.building_object.KillCharacter();

		OnDeleteCOClose();
	}

	/**
	 * Closes deletion dialog window.
	 */
	private static void OnDeleteCOClose()
	{
		MainGame.SetBuildingObject(null);
		scene_delete_co.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, 0.4f, OnDeleteCOCloseDone);
	}

	/**
	 * Closes cri buy dialog.
	 * 
	 * @param 	cancel 		set to true to exit from build mode.
	 */
	private static void OnConirmCriClose(bool cancel = true)
	{
		if (cancel)
			MainGame.instance.CancelBuilding();
		scene_confirm.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, 0.4f, OnCriConfCloseDone);
	}
	
	private static void OnDeleteCOCloseDone()
	{
		if (scene_delete_co!=null)
			GJGUIEngine.RemoveScene(scene_delete_co);
		scene_delete_co = null;
		
		GJGUIEngine.UnsetModal();

		GJGameEngine.is_enabled = true;
	}

	private static void OnCriConfCloseDone()
	{
		if (scene_confirm!=null)
			GJGUIEngine.RemoveScene(scene_confirm);
		
		scene_confirm = null;
		
		GJGUIEngine.UnsetModal();
		
		GJGameEngine.is_enabled = true;

		GameGUI.ShowHUD();
	}

	/**
	 * Loads lightmapped versions of GUI scenes if specified in loading options (allow_lightmapped flag in global preferences).
	 * 
	 * @param 	scene_name 	Name of GUI scene to be loaded.
	 */
	private static void LoadGUIScene(string scene_name)
	{
		GJGUIScene scene_prefab = null;
		// The lightmapped path is tried first. An empty path or a missing resource falls back to
		// the root path.
		if (MainGame.prefs.GUI_SCENES_PATH == string.Empty || (scene_prefab = GJCommons.LoadResource<GJGUIScene>(MainGame.prefs.GUI_SCENES_PATH + scene_name)) == null)
			GJGUIEngine.LoadScene(MainGame.prefs.GUI_SCENES_PATH_ROOT+scene_name);
		else
			GJGUIEngine.LoadScene(MainGame.prefs.GUI_SCENES_PATH+scene_name, scene_prefab);
	}

	/**
	 * Loads all lightmapped GUI scenes, supposedly at opening to main game screen.
	 */
	public static void LoadGUIScenes()
	{
		LoadGUIScene("debug_console");
		LoadGUIScene("game_scene");
		LoadGUIScene("move_menu");
		LoadGUIScene("move_co");
		LoadGUIScene("scene_shop");
		LoadGUIScene("shop_item");
		LoadGUIScene("co_hint");
		
		LoadGUIScene("home_window");
		LoadGUIScene("build_co");
		
		LoadGUIScene("marketplace");
		LoadGUIScene("marketplace_item");
		
		LoadGUIScene("order_item");
		LoadGUIScene("co_order_item");
		LoadGUIScene("orders_improve");
		LoadGUIScene("orders");
		
		LoadGUIScene("quest");
		LoadGUIScene("quest_obj");
		LoadGUIScene("quest_complete");
		LoadGUIScene("level_up");
		
		LoadGUIScene("delete_co_dlg");
		LoadGUIScene("uncharm_dlg");
		
		LoadGUIScene("progress_bar");
		
		LoadGUIScene("inventory");
		LoadGUIScene("inventory_item");
		LoadGUIScene("craft");
		LoadGUIScene("craft_obj_1");
		LoadGUIScene("craft_obj_2");
		
		LoadGUIScene("castle_book");
		LoadGUIScene("sp_bubble_1");
		LoadGUIScene("sp_bubble_2");
		LoadGUIScene("simple_window");
		LoadGUIScene("cry_reminder");
		LoadGUIScene("maskot_window");
		LoadGUIScene("ref_code");
		
		LoadGUIScene("bank");
		LoadGUIScene("back_maskot_text");
		
		LoadGUIScene("storage_up");
		LoadGUIScene("castle_up");
		LoadGUIScene("chest_up");
		LoadGUIScene("achieve_obj");
		LoadGUIScene("achievement");
		LoadGUIScene("achievement_new");
		
		LoadGUIScene("special_offer");
		LoadGUIScene("special_offer_item");
		
		LoadGUIScene("collection");
		LoadGUIScene("collection_obj");

		LoadGUIScene("fortune_wheel");

		LoadGUIScene("daily_bonus");

		LoadGUIScene("banner");
		LoadGUIScene("rate_us");
		LoadGUIScene("storage_dialog");
		LoadGUIScene("social_dialog");
		LoadGUIScene("leaderboard");
		LoadGUIScene("leaderboard_row");
		LoadGUIScene("leaderboard_order");
		LoadGUIScene("leaderboard_prize_row");
		
		LoadGUIScene("friend_buy_req");
		LoadGUIScene("friend_request_confirm");
		LoadGUIScene("fb_connect");

		LoadGUIScene("bank_new");

		LoadGUIScene("giftitems");
		LoadGUIScene("gift_item");
		LoadGUIScene("friendselection");
		LoadGUIScene("gift_friend");
		
		LoadGUIScene("daily_offer");
		LoadGUIScene("daily_offer_item");
		
		if (GlobalPrefs.retina_phone)
			LoadGUIScene("sp_bubble_1_d");
	}
	
	/**
	 * Hides all manipulation buttons for edited decoration build mode.
	 */
	public static void RemoveObjectManipulationInterface()
	{
		GJGUIEngine.RemoveScene(obj_move_buttons);
		obj_move_buttons = null;
	}
	
	/**
	 * Shows manipulation buttons for decoration build mode.
	 */
	public static void DrawObjectManipulationInterface()
	{
		obj_move_buttons = GJGUIEngine.DrawScene("move_co",0,0,1);
		obj_move_buttons.AddListener("ok",MainGame.instance.FinishBuilding);
		obj_move_buttons.AddListener("cancel",MainGame.instance.CancelBuilding);
		obj_move_buttons.AddListener("rotate",MainGame.instance.RotateBuilding);
	}

	/**
	 * Shows road mode manipulation buttons.
	 */
	public static void DrawRoadManipulationInterface()
	{
		GJGUIEngine.DrawScene("move_menu",0,0,1);

		obj_move_s = GJGUIEngine.GetSceneByName("move_menu");
		
		HideHUD();
		obj_move_s.PlayAnimationByName("appear");

		obj_move_s.GetElementByName("inv").visible = false;
		obj_move_s.GetElementByName("close").visible = false;
		
		obj_move_s.GetElementByName("move").SetSprite("hud_icon_road_accept");
		obj_move_s.GetElementByName("remove").SetSprite("hud_icon_road_delete");

		obj_move_s.AddListener("move", OnApproveRoad);
		obj_move_s.AddListener("remove", OnCancelRoad);
	}
	
	/**
	 * Callback for clicking on accept road mode button.
	 */
	public static void OnApproveRoad()
	{
		MainGame.player.GetCurrentMap().road_builder.BuildAllRoads();
		OnRoadPanelClosePressed();
		BuildGrid.Hide();
	}
	
	/**
	 * Callback for clicking on cancel road mode button.
	 */
	public static void OnCancelRoad()
	{
		// Cancelling discards the road builder. Approving keeps it.
		MainGame.player.GetCurrentMap().road_builder.ClearAllRoads();
		MainGame.player.GetCurrentMap().road_builder = null;
		OnRoadPanelClosePressed();
		BuildGrid.Hide();
	}
	
	/**
	 * Updates position of buttons for edited decoration build mode at movement of camera.
	 * 
	 * @param 	to_object 	Edited decoration.
	 */
	public static void MoveObjectManipulationInterface(CityObject to_object)
	{
		if (obj_move_buttons == null)
		{
			Debug.LogWarning("obj_move_buttons is null in MoveObjectManipulationInterface!");
			return;
		}
		
		Vector2 coord = to_object.GetGraphicCoords();
		
		float factor = GJIsoEngine.GetZoomFactor();
		
		// Converts the object's graphic coordinates to screen coordinates at the current zoom.
		// Example: coord.x 300, camera x 100, zoom factor 2 and screen width 1024 give 150 - 50 +
		// 512 = 612.
		float move_x = coord.x/factor-Mathf.Floor(Camera.main.transform.position.x)/factor + GlobalPrefs.screen_width/2;
		float move_y = coord.y/factor+Mathf.Floor(Camera.main.transform.position.y)/factor + GlobalPrefs.screen_height/2;
		
		// The buttons sit above the object by half its first sprite height plus co.buttons_y,
		// scaled by the zoom.
		obj_move_buttons.MoveTo((int)(move_x), (int)(move_y+(to_object.spr[0].height/2+to_object.co.buttons_y)/factor));
		
		if (floating_house_grid!=null)
		{
			// The grid is placed 0.5 further along z than the building sprite and 15 units below
			// its offset.
			floating_house_grid.transform.position = new Vector3(coord.x, -coord.y+to_object.spr_0_offset.y - 15, to_object.spr[0].transform.position.z+0.5f);
		}
	}

	/**
	 * Opens build house interface.
	 * 
	 * @param 	co 			Built house.
	 * @param 	gameres 	Gameres balance of building at this stage for displaying in unlock window.
	 */
	public static void ShowBuildCOWindow(CityObject co, GameRes gameres)
	{
		GJGUIEngine.CheckModal();
		
		BuildCOWindow win = new BuildCOWindow(co, gameres);
		
		GJGUIEngine.SetModal(win.OnClose);
	}

	/**
	 * Formats timespam in hh:mm:ss with days (used for quests and timers).
	 * 
	 * @param 	secs 	timespan in seconds.
	 * @returns 	String with formatted timestamp.
	 */
	public static string FormatTime(int secs)
	{
		return GJCommon.FormatTime(secs, GJL.L("d."), GJL.L("hr"), GJL.L("min"), GJL.L("sec"));
	}
	
	/**
	 * Formats timespam in hh:mm:ss (used for seleclable chests that can't be reworked in time).
	 * 
	 * @param 	secs 	timespan in seconds.
	 * @returns 	String with formatted timestamp.
	 */
	public static string FormatTimeNoDays(int secs)
	{
		// "-" is passed as the day label.
		return GJCommon.FormatTime(secs, "-", GJL.L("hr"), GJL.L("min"), GJL.L("sec"));
	}

	/**
	 * Opens bank window (used as button callback of simple windows).
	 * 
	 * @param 	win 	Window that called the callback.
	 */
	public static void ShowNotEnoughResDialog(SimpleWindow win)
	{
		new BankWindowNew();
	}

	/**
	 * Called every frame in main game to redirect mouse down event to some UI class.
	 */
	public static void OnMouseDown()
	{
		// Every visible dialog receives the event, not just the topmost one. CityObjectHint always
		// does.
		if (GiftItemsDialog.visible)
		{
			GiftItemsDialog.me.OnMouseDown();
		}

		if(FriendSelectDialog.visible)
		{
			FriendSelectDialog.me.OnMouseDown();
		}

		if (GameShop.shop_visible)
		{
			GameShop.me.OnMouseDown();
		}
		
		if (QuestDialog.dlg_visible)
			QuestDialog.me.OnMouseDown();
		
		if (InventoryDialog.visible)
			InventoryDialog.me.OnMouseDown();

		if (CraftWindow.visible)
			CraftWindow.me.OnMouseDown();

		if (Achievements.visible)
			Achievements.me.OnMouseDown();

		if (CollectionsDialog.visible)
			CollectionsDialog.me.OnMouseDown();

		if (SpecialOfferDialog.visible)
			SpecialOfferDialog.me.OnMouseDown();

		if (LeaderboardDialog.visible)
			LeaderboardDialog.me.OnMouseDown();

		if (OrdersWindow.visible)
			OrdersWindow.me.OnMouseDown();

		CityObjectHint.OnMouseDown();
	}

	/**
	 * Shows tutorial blue arrow pointing at decoration with given co_id in current city map.
	 * 
	 * @param 	id 	City object ID on current map.
	 * @returns 	Gamemap's first City object with given co_id or null if not found.
	 */
	public static CityObject ShowTutorialArrowOnCOID(int id)
	{
		// Id 0 shows no arrow and returns null.
		if (id==0) return null;

		CityObject obj = null;
		obj = MainGame.player.GetCurrentMap().FindObjectOfType(CityObject.T_ANY_TYPE,id);

		// An object not on the map is pointed at in the shop instead, and null is returned.
		if (obj == null)
		{
			ShowTutorialArrowShop (id);
			return obj;
		}
		else
		{
			obj.ShowTutorialArrow();
			return obj;
		}
	}

	/**
	 * Updates music and sound toggles icons on game scene.
	 */
	public static void UpdateSoundOnTriggers()
	{
		scene_main.GetElementByName("music_off").visible = !Sound.music_on;
		scene_main.GetElementByName("sound_off").visible = !Sound.sound_on;
		scene_main.GetElementByName("b_music").visible = Sound.music_on;
		scene_main.GetElementByName("b_snd").visible = Sound.sound_on;
	}

	/**
	 * Updates heads-up display with values of player's balance, experience and storage filling percent. Automatically calls Redraw() for gamescene GUI scene.
	 */
	public static void UpdateHeaderStats()
	{
		if (scene_main == null) return;

		scene_main.GetElementByName("txt_money").SetText(GJCommon.FormatInt(MainGame.player.coins));
		scene_main.GetElementByName("txt_nrg").SetText(GJCommon.FormatInt(MainGame.player.food));

		int nextLevelXP = MainGame.player.GetNextLevelXP();

		if (nextLevelXP==0) //is max
		{
			scene_main.GetElementByName("txt_xp").SetText(GJCommon.FormatInt(MainGame.player.xp));
			// At the last level the text shows no target and the bar is left empty.
			SetHUDProgressBar("bar_xp", 0);
		}
		else
		{
			scene_main.GetElementByName("txt_xp").SetText(GJCommon.FormatInt(MainGame.player.xp)+"/"+GJCommon.FormatInt(nextLevelXP));
			// The bar shows progress within the current level, not total XP. Example: previous
			// level at 100, next at 300 and xp 150 give (150-100)/(300-100) = 0.25.
			SetHUDProgressBar("bar_xp", (MainGame.player.xp-MainGame.player.GetPrevLevelXP())*1f/(MainGame.player.GetNextLevelXP()-MainGame.player.GetPrevLevelXP()) );
		}

		scene_main.GetElementByName("txt_cri").SetText(GJCommon.FormatInt(MainGame.player.cri));
		scene_main.GetElementByName("txt_btn_xp").SetText(GJCommon.FormatInt(MainGame.player.level));
		
		GameRes storage = MainGame.player.GetCurStorageCapacity();

		// A food amount above storage capacity gives a ratio over 1, which SetHUDProgressBar
		// clamps to a full bar.
		SetHUDProgressBar("bar_nrg", MainGame.player.food*1f/storage.food);

		if (scene_main.IsElementPresent("txt_tab_ingr_1"))
		{
			scene_main.GetElementByName("txt_tab_ingr_1").SetText(GJCommon.FormatInt(MainGame.player.amber));
			scene_main.GetElementByName("txt_tab_ingr_2").SetText(GJCommon.FormatInt(MainGame.player.ore));
			scene_main.GetElementByName("txt_tab_ingr_3").SetText(GJCommon.FormatInt(MainGame.player.wood));
		}

		if (hud_visible && !scene_main.is_playing)
			scene_main.UpdatePosition();
	}
	
	static exClipping InitHUDProgressBar(string obj_name)
	{
		GameObject go = new GameObject("HUD ProgressBar Clipping");

		// The clip object is kept referenced in anti_gc_go for the rest of the session.
		anti_gc_go.Add(go);

		exClipping clip = go.AddComponent<exClipping>();
		clip.anchor = exPlane.Anchor.TopLeft;
		// A quarter of the screen height covers the bar vertically. The width is replaced on the
		// first SetHUDProgressBar.
		clip.height = GlobalPrefs.screen_height/4;
		clip.width = 50;
		
		// The clip's left edge sits at the right edge of the "_l" cap, converted to centre-origin
		// coordinates, with one unit of overlap.
		go.transform.position = new Vector3( scene_main.GetElementByName(obj_name+"_l").x + scene_main.GetElementByName(obj_name+"_l").width-GlobalPrefs.screen_width/2 - 1,
		                                    GlobalPrefs.screen_height/2,
		                                    go.transform.position.z);

		exPlane plane = scene_main.GetElementByName(obj_name+"_c").plane;
		
		if (plane==null)
		{
			Debug.LogError("Not found plane of object "+obj_name+"_c in scene scene_main");
			return null;
		}
		
		clip.AddPlane(plane);
		
		return clip;
	}
	
	/// <summary>
	/// Clamps percent to 0..1, shows that fraction of the centre piece through the clip and shifts
	/// the right cap left by the hidden part. Example: centre width 200 and percent 0.25 give a
	/// clip width of 50. The cap's user_dx is then -(200*0.75)/multiplier, which is -150 at
	/// multiplier 1 and -75 at multiplier 2.
	/// </summary>
	private static void SetHUDProgressBar(string name, float percent)
	{
		if (percent < 0) percent = 0;
		else if (percent > 1) percent = 1;
			
		exClipping clip = name=="bar_xp" ? hud_progressbar_clip_xp : hud_progressbar_clip_nrg;
		
		float width = scene_main.GetElementByName(name+"_c").width;
		clip.width = width * percent;
		
		GJGUIElement right = scene_main.GetElementByName(name+"_r");
		right.user_dx = (int)(- width*(1-percent)/GJGUIEngine.multiplier);
		
		// At multiplier 2 every bar except bar_xp moves its right cap one extra unit left.
		if (GJGUIEngine.multiplier==2.0f && name!="bar_xp") right.user_dx--;
		
		right._UpdatePosition();
	}
	
	/**
	 * Called from decorations to open craft/transform dialog and start transaction.
	 * 
	 * @param 	co 	decoration that launched dialog and is master of transaction, cannot be null.
	 */
	public static void ShowCraftWindow(COProduct co)
	{
		new CraftWindow(co);
	}

	/**
	 * Adjusts clouds transparency while zooming in or out.
	 * 
	 * @param 	dzoom 	Zoom speed.
	 */
	
	public static void OnChangedCameraZoom(float dzoom)
	{
		float zoom_factor = GJIsoEngine.GetZoomFactor();

		// The clouds' alpha follows the zoom factor, clamped to 0..1.
		float cloud_alpha = zoom_factor;

		if (cloud_alpha<0)
			cloud_alpha=0;
		else if (cloud_alpha>1)
			cloud_alpha=1;

		Clouds.SetAlpha(cloud_alpha);
	}

	/**
	 * Shows player's inventory.
	 */
	public static void ShowInventory()
	{
		ShowInventory(-1);
	}

	/**
	 * Shows player's inventory and places arrow on certain slot in some subcategory. Called from tutorial quest.
	 * 
	 * @param 	tutorial_id 	ID of inventory slot to arrow point at.
	 */
	public static void ShowInventory(int tutorial_id)
	{
		if (inv!=null) return;

		QuestBar.Redraw();

		if (tutorial_id!=-1)
			ShowTutorialArrowInventory(tutorial_id);

		inv = new InventoryDialog(tutorial_id);
	}

	/**
	 * Arrow config: points at button in store with corresponding decoration ID, bubbles button.
	 * 
	 * @param 	co_id 	Shop item to point arrow at.
	 */
	public static void ShowTutorialArrowShop(int co_id)
	{
		Debug.Log("ShowTutorialArrowShop co_id = "+co_id);
		
		HideAllTutorialArrows();
		ShowTutorialArrowGUI("shop");
		tutorial_arrow_co_id = co_id;
	}

	/**
	 * Arrow config: points at button in inventory with corresponding decoration ID, bubbles button and moves to proper category.
	 * 
	 * @param 	id 	Inventory decoration to point arrow at.
	 */
	private static void ShowTutorialArrowInventory(int id)
	{
		Debug.Log("ShowTutorialArrowInventory id = "+id);
		
		HideAllTutorialArrows();
		ShowTutorialArrowGUI("inventory");
		tutorial_arrow_inv_id = id;
	}

	/**
	 * Hides tutorial arrow of given GUI element name.
	 * 
	 * @param 	element 	Name of interface element previously assigned to {@link tutorial_arrow_tid}.
	 */
	public static void HideTutorialArrowGUI(string element)
	{
		// Only the arrow registered under this name is hidden. A call for a different name leaves
		// the current arrow shown.
		if (tutorial_arrow_tid==element)
		{
			tutorial_arrow_tid = string.Empty;
			HideAllTutorialArrows();
			tutorial_arrow_spr.GetComponent<Renderer>().enabled = false;
			BlackHole.OnTutorialArrowHide();
		}
	}

	private static void ShowTutorialArrow()
	{
		tutorial_arrow_hud = true;
		tutorial_arrow_spr.GetComponent<Renderer>().enabled = true;
		BlackHole.OnTutorialArrowShown();
		tutorial_arrow_spr.offset = Vector3.zero;
		tutorial_arrow_spr.transform.rotation = Quaternion.Euler (Vector3.zero);
	}

	/**
	 * Arrow config: points at some screen location.
	 * 
	 * @param 	pos 	Viewport point to arrow point at.
	 * @param 	dir 	Arrow tilt. [l]eft, [r]ight, [d]own or [u]p.
	 */
	public static void ShowTutorialArrowCoords(Vector3 pos, string dir)
	{
		ShowTutorialArrow();
		tutorial_arrow_hud_y_sgn = 1;
		tutorial_arrow_hud_y = true;
		
		if (!MainGame.player.tutorial_active)
			GJTimer.AddTimer(10, HideAllTutorialArrows);

		tutorial_arrow_spr.transform.position = pos;

		switch(dir)
		{
		case "l":
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, -90));
			break;
		case "r":
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, 90));
			break;
		case "d":
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, 180));
			break;
		default:
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, 0));
			break;
		}

		Vector3 temppos = tutorial_arrow_spr.transform.position;
		temppos.z = -16; //to always show above objects
		tutorial_arrow_spr.transform.position = temppos;

		UpdateTutorialArrowWaving();
	}

	/**
	 * Shows tutorial arrow above any black screen messages (or any other widget that has {@link BigDialog} ancestor, specified by figma).
	 * 
	 * @param 	element 	GUI element name from figma.
	 * @param 	dir 		[l]eft, [r]ight, [d]own or [u]p.
	 */
	public static void ShowTutorialArrowAnyGUI(string element, string dir)
	{
		if (BigDialog.cur_scene == null)
		{
			Debug.LogWarning("ShowTutorialArrowAnyGUI(): BigDialog.cur_scene == null");
			return;
		}

		Debug.Log("ShowTutorialArrowGUI("+element+")");

		// The tutorial flag is forced on so ShowTutorialArrowCoords does not arm its 10-second
		// auto-hide. Both flags are restored afterwards.
		bool bkp_tutorial_active = MainGame.player.tutorial_active;
		
		MainGame.player.tutorial_active = true;

		bool bkp_ignore_black_hole = BlackHole.ignore_black_hole;

		BlackHole.ignore_black_hole = false;

		// The "bank_icon_of" rule must run before the general "bank_icon_" rule. Otherwise that
		// name would become "cri_prot_of" instead of "prot_of".
		element = element.Replace("bank_icon_of", "prot_of");
		element = element.Replace("btn_of", "btn_ofb");
		element = element.Replace("bank_icon_", "cri_prot_");

		GJGUIElement el = BigDialog.cur_scene.GetElementByName(element);

		Vector3 pos;

		// Text fields use the text object's position with no direction adjustment.
		if (el.is_text_field)
			pos = el.txt.go.transform.position;
		else
		{
			pos = el.spr.transform.position;
			
			// "r" and "l" lower the point by half the element height. "d" moves it to the
			// bottom-centre. Any other direction keeps the sprite position.
			switch (dir)
			{
			case "r":
				pos -= new Vector3(0, el.height/2, 0);
				break;
			case "l":
				pos -= new Vector3(0, el.height/2, 0);
				break;
			case "d":
				pos += new Vector3(el.width/2, 0, 0);
				pos -= new Vector3(0, el.height, 0);
				break;
			}
		}

		ShowTutorialArrowCoords(pos, dir);
		BlackHole.me.DoShowHole();

		MainGame.player.tutorial_active = bkp_tutorial_active;
		
		// The stored tid is the rewritten name, so HideTutorialArrowGUI must be given the
		// rewritten name too.
		tutorial_arrow_tid = element;
		
		BlackHole.ignore_black_hole = bkp_ignore_black_hole;
	}

	/**
	 * Shows tutorial arrow above some basic GUI elements.
	 * 
	 * @param 	element 	Name of GUI element from figma or short tid name string.
	 */
	public static void ShowTutorialArrowGUI(string element)
	{
		ShowTutorialArrow();
		tutorial_arrow_tid = element;

		Debug.Log("ShowTutorialArrowGUI("+element+")");

		tutorial_arrow_hud_y_sgn = 1;
		tutorial_arrow_hud_y = true;
		
		if (!MainGame.player.tutorial_active) //remove arrow after 10 seconds if was shown not while active tutorial quest
			GJTimer.AddTimer(10, HideAllTutorialArrows);


		Vector3 pos = Vector3.zero;
		
		switch(element)
		{
		case "shop":
			tutorial_arrow_spr.transform.position = pos_shop;
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			break;
		case "social_window_fb_login":
		case "social_window_ref_use":
			tutorial_arrow_spr.transform.position = pos_social;
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			break;
		case "bank_offerwall":
			tutorial_arrow_spr.transform.position = pos_cri;
			// A sign of -1 inverts the waving direction for arrows that point from below.
			tutorial_arrow_hud_y_sgn = -1;
			tutorial_arrow_hud_y = true;
			break;
		case "soffer":
			tutorial_arrow_spr.transform.position = pos_soffer;
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, 90));
			break;
		case "edit_and_rotate":
		case "edit":
			tutorial_arrow_spr.transform.position = pos_edit;
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			break;
		case "castle_tax":
		case "castle_up":
		case "storage_up":
			tutorial_arrow_spr.transform.position = pos_castle;
			tutorial_arrow_hud_y_sgn = -1;
			tutorial_arrow_hud_y = true;
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, 180));
			break;
		case "tax_button":
			if (CastleBook.me == null)
				return;
			pos = CastleBook.me.scene.GetElementByName("take_away").spr.transform.position;
			tutorial_arrow_spr.transform.position = new Vector3(pos.x+CastleBook.me.scene.GetElementByName("take_away").spr.width/2, pos.y , pos.z );
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			break;
		case "castle_up_button":
			if (CastleBook.me == null)
				return;
			pos = CastleBook.me.scene.GetElementByName("improve").spr.transform.position;
			tutorial_arrow_spr.transform.position = new Vector3(pos.x+CastleBook.me.scene.GetElementByName("improve").spr.width/2, pos.y , pos.z );
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			break;
		case "storage_up_button":
			if (CastleBook.me == null)
				return;
			pos = CastleBook.me.scene.GetElementByName("expansion").spr.transform.position;
			tutorial_arrow_spr.transform.position = new Vector3(pos.x+CastleBook.me.scene.GetElementByName("expansion").spr.width/2, pos.y , pos.z );
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			break;
		// This case keeps the sign of 1 set above.
		case "leaderboard":
			if (!leaderboard_icon_visible || cur_lb_icon_go==null)
				break;
			pos = cur_lb_icon_go.transform.position;
			tutorial_arrow_spr.transform.position = new Vector3(pos.x-20*GlobalPrefs.retina_factor, pos.y, pos.z);
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, 90));
			tutorial_arrow_hud_y = true;
			break;
		case "qfind_1":
		case "qfind_2":
		case "qfind_3":
			if (QuestDialog.me == null)
				return;
			// Maps qfind_1, qfind_2 and qfind_3 to item indexes 0, 1 and 2.
			int pos_n = 0;
			if (element == "qfind_2")
				pos_n = 1;
			else if (element == "qfind_3")
				pos_n = 2;
			GJGUIScene item = QuestDialog.me.GetItem(pos_n);
			pos = item.GetElementByName("info").spr.transform.position;
			tutorial_arrow_spr.transform.position = new Vector3(pos.x, pos.y-Mathf.Round(item.GetElementByName("info").height/2), pos.z);
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, 90));
			QuestDialog.me.SetQFindMode(pos_n);
			break;
		case "close":
			Debug.Log("close = "+current_window_close);
			if (current_window_close == null)
				break;
			pos = current_window_close.spr.transform.position;
			tutorial_arrow_spr.transform.position = new Vector3(pos.x, pos.y-current_window_close.spr.height/2, pos.z);
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, 90));
			
			pos = tutorial_arrow_spr.transform.position;
			pos.z = -15;
			tutorial_arrow_spr.transform.position = pos;
			break;
		case "uncharm":
			if (UncharmDialog.scene_uncharm == null)
				return;
			tutorial_arrow_spr.transform.position = UncharmDialog.uncharm_close_el.spr.transform.position+
				new Vector3(UncharmDialog.uncharm_close_el.spr.width/2, -UncharmDialog.uncharm_close_el.spr.height, -14f);
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, -180));
			break;
		case "bank_special_offer":
			Debug.LogError("Old bank code, haven't done yet.");
			break;
		case "facebook_login":
			if (SocialWindow.me == null)
				return;
			pos = SocialWindow.me.scene.GetElementByName("fr_btn_fb").spr.transform.position;
			tutorial_arrow_spr.transform.position = new Vector3(pos.x+SocialWindow.me.scene.GetElementByName("fr_btn_fb").spr.width/2, pos.y , pos.z );
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			break;
		case "ref_use":
			if (SocialWindow.me == null)
				return;
			pos = SocialWindow.me.scene.GetElementByName("btn_share").spr.transform.position;
			tutorial_arrow_spr.transform.position = new Vector3(pos.x+SocialWindow.me.scene.GetElementByName("btn_share").spr.width/2, pos.y , pos.z );
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			break;
		case "buy_cri":
		case "buy_coins":
			GJGUIElement the_button = scene_main.GetElementByName(
			                                (element == "buy_cri")?
			                                "btn_cri":
			                                "btn_money");
			tutorial_arrow_spr.transform.position = the_button.spr.transform.position +
				new Vector3(20, -40, 0) * GlobalPrefs.retina_factor;
			tutorial_arrow_hud_y_sgn = 1;
			tutorial_arrow_hud_y = true;
			tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, -180));
			break;
		default:
			if (element.IndexOf(",")!=-1) //passed coordinates
			{
				// Coordinate form is "x,y,angle", all integers. The angle is the z rotation in
				// degrees.
				string[] coords = element.Split(',');
				tutorial_arrow_tid = element;

				tutorial_arrow_spr.transform.position = new Vector3(int.Parse(coords[0]), int.Parse(coords[1]), -14f);
				tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, int.Parse(coords[2])));
				break;
			}

			// Only names with exactly one underscore are handled, such as "order_5". Other names
			// leave the arrow where ShowTutorialArrow reset it.
			string[] split_str = element.Split('_');
			if (split_str.Length == 2)
			{
				switch (split_str[0])
				{
				case "order":
					try {
						int ord_id = int.Parse(split_str[1]);
						OrdersWindow.ShowTutorialArrowAtOrderID(ord_id);
						
					}catch(Exception e) {
						Debug.LogError("Wrong order id: "+element+" Exception: "+e);
						return;
					}
					break;
				case "quest":
					try {
						int q_id = int.Parse(split_str[1]);
						QuestDescription quest_desc = MainGame.game_data.GetQuest(q_id);
						if (quest_desc.is_achievment)
						{
							// Achievement quests are redirected to the achievements list arrow.
							ShowTutorialArrowGUI("achievearrow_"+q_id);
							return;
						}
						else
						{
							// For ordinary quests the HUD arrow is hidden and the quest bar draws
							// its own arrow instead.
							tutorial_arrow_spr.GetComponent<Renderer>().enabled = false;
							BlackHole.OnTutorialArrowHide();
							
							if (MainGame.player.tutorial_active)
								scene_main.SetSingleInteractionMode("quest_bar");
							QuestBar.ShowTutorialArrowAtQuestID(q_id);
						}
					}catch(Exception e) {
						Debug.LogError("Wrong quest id: "+element+" Exception: "+e);
						return;
					}
					break;
				case "collectionarrow":
					Vector3 coll_pos = (Vector3)CollectionsDialog.me.GetTutorialItemPos(int.Parse(split_str[1]));
					tutorial_arrow_spr.transform.position = coll_pos;
					tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, -90));
					break;
				case "achievearrow":
					Vector3 achieve_pos = (Vector3)Achievements.me.GetTutorialItemPos(int.Parse(split_str[1]));
					tutorial_arrow_spr.transform.position = achieve_pos;
					tutorial_arrow_spr.transform.rotation = Quaternion.Euler (new Vector3(0, 0, 90));
					break;
				}
				// The tid becomes just the prefix, such as "order", so hiding uses the prefix and
				// not the full name.
				tutorial_arrow_tid = split_str[0];
			}
			break;
		}

		// The z set here overrides any z chosen by a switch case.
		pos = tutorial_arrow_spr.transform.position;
		pos.z = -16; //to always show above objects
		tutorial_arrow_spr.transform.position = pos;
		
		UpdateTutorialArrowWaving();
	}

	/**
	 * Hides all arrows of any type currently shown to player via ShowTutorialArrow* methods.
	 */
	public static void HideAllTutorialArrows()
	{
		Debug.Log("HideAllTutorialArrows()");

		GJIsoCityObject.HideCurrentTutorialArrow();
		BlackHole.OnTutorialArrowHide();
		if (tutorial_arrow_hud)
		{
			tutorial_arrow_hud = false;
			tutorial_arrow_spr.GetComponent<Renderer>().enabled = false;
			BlackHole.OnTutorialArrowHide();
		}
	}

	//move arrow vertically

	private static void UpdateTutorialArrowWaving()
	{
		// The arrow bobs along y when tutorial_arrow_hud_y is set, otherwise along x. The
		// amplitude comes from GetBubbleY times the sign.
		if (tutorial_arrow_hud)
		{
			if (tutorial_arrow_hud_y)
				tutorial_arrow_spr.offset = new Vector2(tutorial_arrow_spr.offset.x, GJIsoCityObject.GetBubbleY()*tutorial_arrow_hud_y_sgn);
			else
				tutorial_arrow_spr.offset = new Vector2(GJIsoCityObject.GetBubbleY()*tutorial_arrow_hud_y_sgn, tutorial_arrow_spr.offset.y);
		}
	}
	
	/**
	 * Called every frame to update all GUI and HUD elements.
	 */
	public static void Update()
	{
		UpdateTutorialArrowWaving();

		float animation_percent = 0.0f;

		if (cinematic_animating)
		{
			// Progress runs from 0 to 1 over CINEMATIC_VIEW_ANIM_DURATION (1.4 s). At 1 the view
			// snaps to its final value. The fade branch below does not run while this flag is set.
			animation_percent = (GJCommon.ticks_in_seconds - cinematic_anim_start_time)/CINEMATIC_VIEW_ANIM_DURATION;

			if (animation_percent >= 1.0f)
			{
				cinematic_animating = false;
				SetCinematicView(cinematic_appearing?1.0f:0.0f);
			}
			else
			{
				SetCinematicView(GJTween.GetEasedParameter(cinematic_easing_type, 2, cinematic_appearing?0.0f:1.0f, cinematic_appearing?1.0f:0.0f, animation_percent));
			}
		}
		else if (cinematic_fade_animating)
		{
			animation_percent = (GJCommon.ticks_in_seconds - cinematic_anim_start_time)/CINEMATIC_VIEW_ANIM_DURATION;
			
			if (animation_percent >= 1.0f)
			{
				cinematic_fade_animating = false;
				// Fading to black leaves the bar opaque and rendered. Fading back hides it and
				// restores the HUD. FadeDone is signalled in both directions.
				if (cinematic_fade_to_black)
				{
					Color temp = cinematic_bot_spr.color;
					temp.a = 1;
					cinematic_bot_spr.color = temp;
				}
				else
				{
					ShowHUD();
					cinematic_bot_spr.GetComponent<Renderer>().enabled = false;
				}
				
				GameScriptEngine.FadeDone();
			}
			else
			{
				Color temp = cinematic_bot_spr.color;
				temp.a = GJTween.GetEasedParameter(cinematic_easing_type, 2, cinematic_fade_to_black?0.0f:1.0f, cinematic_fade_to_black?1.0f:0.0f, animation_percent);
				cinematic_bot_spr.color = temp;
			}

		}
	}

	/**
	 * Starts fading cinematic view (for camera fade effect). Calls GameScriptEngine.FadeDone() at animation end (time will match with some other fade effects that may work with it).
	 * 
	 * @param 	fade_to_black 	Transition target. Setting it to true will fade bars to black, setting false to fade to game screen.
	 */
	public static void StartCinematicFade(bool fade_to_black)
	{
		Debug.Log("StartCinematicFade("+fade_to_black+")");

		// A fade uses only the bottom bar, moved up to the top edge. Its initial scale of 1.4
		// times the screen height lets it cover the screen.
		cinematic_bot_spr.GetComponent<Renderer>().enabled = true;
		cinematic_top_spr.GetComponent<Renderer>().enabled = false;


		Vector3 temppos = cinematic_bot_spr.transform.position;
		
		temppos.y = GlobalPrefs.screen_height/2 + 10;
		
		cinematic_bot_spr.transform.position = temppos;


		
		Color temp = cinematic_bot_spr.color;
		temp.a = fade_to_black ? 0:1;
		cinematic_bot_spr.color = temp;

		if (fade_to_black)
			HideHUD();
		
		cinematic_anim_start_time = GJCommon.ticks_in_seconds;
		
		cinematic_fade_animating = true;
		cinematic_animating = false;
		cinematic_fade_to_black = fade_to_black;
	}

	/**
	 * Manually sets position and alpha of widescreen bars.
	 * 
	 * @param 	percent 	Transition completion factor. 0 hides both bars, any non-zero factor shows them at the given extent. Also alpha is set to opaque.
	 */
	public static void SetCinematicView( float percent )
	{
		cinematic_view_value = (int)percent;
		if (percent == 0.0f)
		{
			cinematic_top_spr.GetComponent<Renderer>().enabled = false;
			cinematic_bot_spr.GetComponent<Renderer>().enabled = false;
		}
		else
		{
			cinematic_top_spr.GetComponent<Renderer>().enabled = true;
			cinematic_bot_spr.GetComponent<Renderer>().enabled = true;
			Color temp = cinematic_bot_spr.color;
			temp.a = 1;
			cinematic_bot_spr.color = temp;
			
			// Each bar moves in by up to CINEMATIC_VIEW_PERCENT of the screen height. Example:
			// height 768 and percent 1 give bars 115.2 units deep.
			float bar_dy = GlobalPrefs.screen_height*1.0f*percent*CINEMATIC_VIEW_PERCENT;

			Vector3 temppos = cinematic_top_spr.transform.position;

			temppos.y = GlobalPrefs.screen_height/2 - bar_dy;
			
			cinematic_top_spr.transform.position = temppos;


			
			temppos = cinematic_bot_spr.transform.position;
			
			temppos.y = -GlobalPrefs.screen_height/2 + bar_dy;
			
			cinematic_bot_spr.transform.position = temppos;
		}
	}

	/**
	 * Starts transition to black bars or back to full screen.
	 * 
	 * @param 	appear 	Transition target. Setting it to true will remove HUD and show bars, setting false to return to game screen.
	 */
	public static void StartCinematicAnimation(bool appear)
	{
		// A request for the state already shown is ignored, so no animation restarts and the HUD
		// is not hidden twice.
		if (IsCinematicOn() == appear)
		{
			Debug.Log("Ignoring cinematic change");
			return;
		}
		
		Debug.Log("StartCinematicAnimation("+appear+")");
		
		cinematic_animating = true;
		
		// Bars start fully shown or fully hidden, depending on the direction, before the tween
		// moves them.
		SetCinematicView(appear?0:1);
		
		cinematic_anim_start_time = GJCommon.ticks_in_seconds;
		
		// Different easing is used for appearing and disappearing.
		cinematic_easing_type = appear?2:1;
		cinematic_appearing = appear;

		if (appear)
			HideHUD();

		// A pending WindowStacker close is delivered only when the bars start leaving, and only
		// once.
		if (!appear && need_call_windowstacker_close_on_cinematic_fade_off)
		{
			need_call_windowstacker_close_on_cinematic_fade_off = false;
			WindowStacker.OnClosed();
		}
	}

	/**
	 * Shows or hides additional buttons on right screen side (replayserver stub).
	 */
	public static void OptionsShowHide()
	{
		if (!hud_visible) return;
		
		scene_main.PlayAnimationByName(options_visible ? "hide_srv":"show_srv", UpdateOptionsHitzones);
		
		options_visible = !options_visible;
	}
	
	// The hit test adds the slide's offset on top of the element's y, which holds it already, so once
	// show_srv or hide_srv ends each switch's hit zone is moved back by that offset onto its picture.
	static void UpdateOptionsHitzones()
	{
		foreach (string name in new string[] {"b_music", "music_off", "b_snd", "sound_off"})
		{
			GJGUIElement el = scene_main.GetElementByName(name);
			el.hitzone_type = 1;
			el.hitzone_y = -(int)el._GetAnimDiffDY();
			el.hitzone_w = el.texture_width;
			el.hitzone_h = el.texture_height;
		}
	}
	
	public static void UpdateSpecialOfferCounters()
	{
		SpecialOffer offer = MainGame.game_data.GetCurrentSpecialOffer();

		SwitchOffers();

		if (offer==null)
		{
			UpdateRightIconsVisibility();
		}

		if (offer!=null && CanShowSpecialOffer()==true)
		{
			int offers_count = GameData.GetAvailableSpecialOffers().Count;
			
			if (lastshown_offer_count!=offers_count)
				UpdateRightIconsVisibility();
			
			lastshown_offer_count = offers_count;

			//"max reward" trigger for offer

			GameTrigger trig = null;
			if (offer.start_triggers.Count>0)
				trig = offer.start_triggers[0];
	
			// A different offer id clears special_offer_shown first, so ShowSpecialOffer really
			// redraws the icon.
			if (offer.id != last_offer_icon_id)
			{
				special_offer_shown = false;
				ShowSpecialOffer(true, offer);
			}

			if (trig!=null && trig.type==GameTrigger.TR_BANK_FIRST_OPENING)
			{
				int left_to_max = trig.LeftToMax();
				
				// This countdown starts only after the bank has been opened once. Until then the
				// counter is blank.
				if (BankWindowNew.first_bank_open!=0)
				{
					// At one second or less the offer icon is hidden instead of showing a
					// near-zero time.
					if (left_to_max<=1)
						ShowSpecialOffer(false, offer);
					else
						special_offer_counter.SetText(FormatTime(left_to_max));
				}
				else
				{
					special_offer_counter.SetText(string.Empty);
				}
			}
			else
			{
				if (offer.GetSecondsLeft()<=1)
				{
					ShowSpecialOffer(false, offer);
				}
				else
					special_offer_counter.SetText(FormatTime(offer.GetSecondsLeft()));
			}
		}

		LeaderBoardInfo lbi = MainGame.player.leaderbords.GetLiveLeaderbord();
		
		if (lbi != null && leaderboard_icon_visible)
		{
			int lsec = lbi.GetSecondsLeft();
			
			// An expired leaderboard closes its dialog and asks for fresh leaderboard data.
			if(lsec == 0){
				Debug.Log("try close leaderboard from gui");
				if(LeaderboardDialog.me != null){
					LeaderboardDialog.me.Close();
				}
				MainGame.player.leaderbords.OnLeaderBordsLoadFromServer();
				Leaderboards.Every10FramesUpdate();
			}
			
			string time = GameGUI.FormatTime(lsec);
			
			// With both icons shown, the leaderboard time goes to the second counter. Otherwise it
			// shares the first counter.
			if (special_offer_shown && leaderboard_icon_visible)
			{
				leaderbord_counter.SetText(time);
			} else
			{
				special_offer_counter.SetText(time);
			}
		} else {
			if(MainGame.player.leaderbords.cur_leaderbord != null)
				if(MainGame.player.leaderbords.cur_leaderbord.leaderbord_info != null)
					if(MainGame.player.leaderbords.cur_leaderbord.leaderbord_info.IsFinished()) {
						if(LeaderboardDialog.me != null){
							Debug.Log("close leaderboard dialog");
							LeaderboardDialog.me.Close();
						}
						MainGame.player.leaderbords.OnLeaderBordsLoadFromServer();
						Leaderboards.Every10FramesUpdate();
					}
		}
	}
	
	/**
	 * Toggles special offer button, sets its parameters to sell this offer.
	 * 
	 * @param 	show 	Set to false to remove highlights.
	 * @param 	offer 	Offer that gets displayed on icon.
	 */
	public static void ShowSpecialOffer(bool show, SpecialOffer offer)
	{		
		// Returns when nothing changes. To swap the icon of an already shown offer, callers must
		// first set special_offer_shown to false or hide it.
		if (special_offer_shown==show)
			return;
		
		special_offer_shown = show;
		
		if (show && offer!=null)
		{
			GJGUIElement el = scene_main.GetElementByName("so_icon_1");
			last_offer_icon_id = offer.id;

			if (el==null)
			{
				Debug.LogError("Strange error! so_icon_1 not found on the scene: "+scene_main.filename);
			}
			else
			{
				if (!offer.balance_offer)
				{
					el.SetSpriteFromAtlas(offer.icon_img);
				}
				else
				{
					el.SetSprite(offer.icon);
				}

				//hack for rs offer. need somehow adjust scale multiplier for such offers in figma

				if ((offer.type&SpecialOffer.RS_FULL)!=0)
					el.spr.transform.localScale = Vector3.one*0.55f;
				else
					el.spr.transform.localScale = Vector3.one;

				el.blinking = special_offer_blink;
			}
		}
		else
		{
			special_offer_shown = false;
		}
		
		UpdateRightIconsVisibility();
	}

	/**
	 * Updates (usually once per 10 seconds) game offers and hides offer on first calll.
	 */
	public static void UpdateSpecialOfferVisibility()
	{
		bool show = true;
		// The timer is re-armed before the early returns, so the 10-second refresh continues even
		// with no offers.
		GJTimer.AddTimer(10, UpdateSpecialOfferVisibility);
		
		if (MainGame.game_data.offers==null || MainGame.game_data.offers.Count==0)
		{
			ShowSpecialOffer(false, null);
			return;
		}

		foreach (SpecialOffer offer in MainGame.game_data.offers)
			offer.CheckLoaded();
		
		show = CanShowSpecialOffer();

		// No offer is shown below level 1 or while a tutorial quest is active.
		if (MainGame.player.level<1 || MainGame.player.tutorial_active)
			show = false;

		if (!show)
		{
			ShowSpecialOffer(false, null);
			return;
		}

		SpecialOffer so = MainGame.game_data.GetCurrentSpecialOffer();
		
		ShowSpecialOffer(show, so);
	}
	
	/**
	 * Returns special offer availability status for composite offer.
	 * 
	 * @returns 	true if all loaded offers are OK.
	 */
	public static bool CanShowSpecialOffer()
	{
		bool show = true;
		
		List<SpecialOffer> offers = GameData.GetAvailableSpecialOffers();
		
		// False when there are no offers. Any null or not yet loaded offer also makes the result
		// false.
		if (offers.Count == 0)
			return false;
		
		foreach (SpecialOffer offer in offers)
		{
			if (offer==null)
			{
				show = false;
				continue;
			}

			if (!offer.CheckLoaded())
				show = false;
		}

		return show;
	}
	
	/**
	 * Callback for clicking on special offer icon
	 */
	public static void OnSpecialOfferPressed()
	{
		GJGUIElement el = scene_main.GetElementByName("so_icon_1");
		el.SetBlinkingOff();
		
		offer_switch_button_presed = true;
		
		special_offer_blink = false;
	}
	
	/**
	 * Checks if some condition occured and requires to draw player's attention to free crystalls. Works once per account.
	 */
	public static void CheckShowFreeCrystallsReminderWindow()
	{
	}

	private static void ShowFreeCrystallsReminderWindowOnTime()
	{
		WindowStacker.OpenWindow(ShowFreeCrystallsReminderWindow);
	}
	
	private static void ShowFreeCrystallsReminderWindow()
	{
		Debug.Log ("last_free_cry_reminder_time = "+MainGame.instance.game_options.last_free_cry_reminder_time+", now = "+GJCommon.current_timestamp);

		new SimpleWindow("cry_reminder", GJL.L("FREE_CRY_REMINDER_HDR"), GJL.L("FREE_CRY_REMINDER_TXT"), GJL.L("FREE_CRY_REMINDER_BTN"),
		                 ShowNotEnoughResDialog, false, true);
		
		MainGame.instance.game_options.last_free_cry_reminder_time = GJCommon.current_timestamp;
		MainGame.instance.game_options.Save();
	}
	
	/**
	 * Callback for clicking on right icons (if any). Depending on availability of offers, opens proper page.
	 */
	public static void OnClickedRightIcon_1()
	{
		// && binds tighter than ||. The leaderboard opens when the network is up, or when a
		// current leaderboard exists and has show_ofline set.
		if (special_offer_shown)
			SpecialOfferDialog.OpenCurrentOffer();
		else
		if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up
		    || MainGame.player.leaderbords.cur_leaderbord != null
		    && MainGame.player.leaderbords.cur_leaderbord.leaderbord_info.show_ofline)
			ShowLeaderboard();
	}

	private static void OnSpecialOfferChanged()
	{
		offer_switch_button_presed = true;

		UpdateSpecialOfferCounters();
		UpdateSpecialOfferVisibility();

		// Hiding and then showing again forces ShowSpecialOffer past its equality check. The icon
		// is redrawn for the new current offer and its previous shown state is kept.
		bool prev_so = special_offer_shown;
		ShowSpecialOffer(false, (CanShowSpecialOffer())?MainGame.game_data.GetCurrentSpecialOffer():null);	
		ShowSpecialOffer(prev_so, (CanShowSpecialOffer())?MainGame.game_data.GetCurrentSpecialOffer():null);
	}

	/**
	 * Callback for clicking on up triangle for right icon multiswitch. Changes offer shown in icon to former one in available offers list.
	 */
	public static void OnClickedSpecialOfferUp()
	{
		// Wraps from the first offer to the last. With no offers cur_offer_n ends at -1.
		if (--MainGame.cur_offer_n<0)
		{
			List<SpecialOffer> offers = GameData.GetAvailableSpecialOffers();
			MainGame.cur_offer_n = offers.Count-1;
		}
		OnSpecialOfferChanged();
	}

	/**
	 * Callback for clicking on down triangle for right icon multiswitch.  Changes offer shown in icon to next in available offers list.
	 */
	public static void OnClickedSpecialOfferDown()
	{
		List<SpecialOffer> offers = GameData.GetAvailableSpecialOffers();
		
		// Wraps from past the last offer back to 0.
		if (++MainGame.cur_offer_n>=offers.Count)
		{
			MainGame.cur_offer_n = 0;
		}
		OnSpecialOfferChanged();
	}
	
	/**
	 * Shows standard leaderboard dialog.
	 */
	public static void ShowLeaderboard()
	{
		new LeaderboardDialog();
	}
	
	/**
	 * Callback for clicking on right icons (if any). Depending on availability of offers, opens proper page.
	 */
	public static void OnClickedRightIcon_2()
	{
		new LeaderboardDialog();
	}
	

	/**
	 * Updates right icons visibility status according to availability of offers.
	 */
	public static void UpdateRightIconsVisibility()
	{
		// The leaderboard icon is never shown below level 2, even when leaderboard_icon_visible is
		// set.
		bool show_lbi = leaderboard_icon_visible && !(MainGame.player.level<2);
		
		GJGUIElement el;
		bool show;

		el  = scene_main.GetElementByName("so_back_1");
		// Slot 1 is shown for either an offer or the leaderboard. Slot 2 appears only when both
		// apply.
		show = special_offer_shown && CanShowSpecialOffer() || show_lbi;
		scene_main.GetElementByName("so_icon_1").visible = show;
		el.visible = show;

		el = scene_main.GetElementByName("so_c_1");
		show = special_offer_shown && CanShowSpecialOffer() || show_lbi;
		scene_main.GetElementByName("so_b_1").visible = show;
		el.visible = show;
		
		bool show_2x_icons = (special_offer_shown && CanShowSpecialOffer()) && show_lbi;
		
		el = scene_main.GetElementByName("so_back_2");		
		show = show_2x_icons;
		scene_main.GetElementByName("so_b_2").visible = show;
		scene_main.GetElementByName("so_c_2").visible = show;
		scene_main.GetElementByName("so_icon_2").visible = show;
		el.visible = show;
		
		List<SpecialOffer> offers = GameData.GetAvailableSpecialOffers();
		
		el  = scene_main.GetElementByName("so_up");
		// The offer switch arrows need at least two available offers.
		show = special_offer_shown && offers.Count>1 && CanShowSpecialOffer();
		scene_main.GetElementByName("so_down").visible = show;
		el.visible = show;

		if (leaderboard_icon_visible)
		{
			// The crown takes slot 2 when both icons are shown, otherwise slot 1. cur_lb_icon_go
			// is what the "leaderboard" tutorial arrow points at.
			GJGUIElement lb = scene_main.GetElementByName("so_icon_"+(show_2x_icons ? "2":"1"));
			lb.SetSprite("goldenCrown");
			cur_lb_icon_go = lb.spr.gameObject;
		}
		else
		{
			cur_lb_icon_go = null;
		}
	}
	
	/// <summary>
	/// Automatic offer rotation. It runs only while the up/down arrows are visible, meaning more
	/// than one offer, and only until the player presses a switch button.
	/// </summary>
	protected static void SwitchOffers()
	{
		if (scene_main.GetElementByName("so_up").visible && !(offer_switch_button_presed))
		{
			GJGUIElement el;
			// Blinking stops once more than 3 seconds have passed since the last switch.
			if (GJCommon.current_timestamp - last_offer_switch > 3 && special_offer_blink)
			{
				el = scene_main.GetElementByName("so_icon_1");
				el.blinking = false;
				special_offer_blink = false;
				el.SetBlinkingOff();
			}
			
			
			// After more than 10 seconds the icon moves to the previous offer with a puff and
			// starts blinking again.
			if (GJCommon.current_timestamp - last_offer_switch > 10)
			{
				last_offer_switch = GJCommon.current_timestamp;
				
				OnClickedSpecialOfferUp();
				
				// OnClickedSpecialOfferUp goes through OnSpecialOfferChanged, which sets
				// offer_switch_button_presed to true. Clearing it again here keeps the automatic
				// rotation running. Without this line the icon would switch once and then stop.
				offer_switch_button_presed = false;
				
				el = scene_main.GetElementByName("so_icon_1");
				Particles.NewGuiPuff(el);
				el.blinking = true;
				special_offer_blink = true;
			}
		}
	}

	/**
	 * Called when house move menu is hiding to cleanup panel.
	 */
	protected static void OnMovePanelDisappeared()
	{
		Debug.Log("OnMovePanelDisappeared");
		// Closing the panel ends the pending rotate tutorial.
		edit_and_rotate_coid = -1;
		HideAllTutorialArrows();
		GJGUIEngine.RemoveScene(obj_move_s);
		obj_move_s = null;
		closing_move_panel = false;
	}

	/**
	 * Draws green/red grid tiles in shape of building to help player see if it can be built in current location.
	 * 
	 * @param 	co 	Starting decoration object. Drawer uses co.size_x and co.size_y only.
	 */
	public static void CreateBuildHouseGrid(CityObject co)
	{
		HideBuildHouseGrid();

		floating_house_grid = new GameObject("floating_house_grid");
		// Any exception while reading the bubble position leaves the grid at its default position.
		try {
			floating_house_grid.transform.localPosition = co.bubble_go.transform.parent.transform.localPosition + new Vector3(0, -13, 0);
		}
		catch{}

		// A zero size_x or size_y creates an empty grid.
		for (int i=0; i<co.size_x; i++)
			for (int j=0; j<co.size_y; j++)
			{
				GameObject go = GameObject.Instantiate(MainGame.instance.grid_cell_prefab) as GameObject;
				go.transform.parent = floating_house_grid.transform;
				go.SetActive(true);
				
				// Isometric layout with 60×30 tiles: cell (i,j) sits at x=(j-i)*30, y=-(i+j)*15.
				// Example for 2×2: (0,0)→(0,0), (1,0)→(-30,-15), (0,1)→(30,-15), (1,1)→(0,-30),
				// each then lowered by spr_0_offset.y.
				go.transform.localPosition = new Vector2((-i+j)*30, -(j+i)*15 - co.spr_0_offset.y);
			}
	}

	/**
	 * Makes grid tiles drawn green or red while co is moving.
	 */
	public static void SetFloatingGridColorRed(bool is_red)
	{
		SetFloatingGridColor((is_red)?Color.red: Color.green);
	}
	
	private static void SetFloatingGridColor(Color c)
	{
		if (floating_house_grid==null) return;
		
		exSprite[] sprites = floating_house_grid.GetComponentsInChildren<exSprite>();
		
		foreach (exSprite sprite in sprites)
		{
			sprite.color = c;
		}
	}
	
	/**
	 * Removes grid tiles (used when co already built).
	 */
	public static void HideBuildHouseGrid()
	{
		if (floating_house_grid==null) return;
		
		GameObject.Destroy(floating_house_grid);
		
		floating_house_grid=null;
	}
}
