/*
 * Shows one quest in a dialog: its name, description, optional timer, up to three objective rows
 * and an optional reward row, plus a rotating wheel of quest icons for switching between the
 * quests in QuestBar.icons. The constructor builds the scene, clones three rows, wires the seven
 * wheel slots and fills everything through FillQuestWithCur and FillDialogWithQuest. Each frame
 * the static Update forwards to the single open instance in me, which moves the inertial ring and
 * refills the dialog for the centred quest once the ring stops. Objective buttons go to
 * OnDonateQuestObjective or OnHelpQuestObjective, and a non-negative qfind blocks most input.
 * Subclasses hook in through the virtual methods.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class QuestDialog: BigDialog
{
	/// <summary>
	/// Row layout relative to the "back" element: row i is drawn at y = back.y + 300 + 123 * i and
	/// x = back.x + 185 plus GetItemsXOffset.
	/// </summary>
	public static int ITEMS_Y = 300;
    public static int ITEM_HEIGHT = 123;
    public static int ITEMS_X = 185;
    /// <summary>
    /// Set in the constructor and cleared in CloseDone; me is the one live instance that the static
    /// Update drives, and a second constructor call returns early while it is set.
    /// </summary>
    public static bool dlg_visible;
	public static QuestDialog me;
	
	/// <summary>
	/// Wheel slot count, matching the scene elements qi_1..qi_7 and qii_1..qii_7; slot index 3 is
	/// the centre that marks the selected quest.
	/// </summary>
	const int QUEST_ICONS = 7;
	/// <summary>
	/// Ring position units per quest, also the quant of ring_pos; quest n is centred when the
	/// position is 84 * (n - 3).
	/// </summary>
	const int RING_POS_STEP = 84;
	
	/// <summary>
	/// Radians between neighbouring slots and the divisor that turns ring position into rotation:
	/// one step of 84 units rotates by 84 / 133.33 = 0.63, exactly one slot.
	/// </summary>
	const float RING_POS_ANGLE = 0.63f;
	const float RING_POS_SPEED = 133.33333f;
	
	/// <summary>
	/// Sentinel that never equals a real shift, so the first RedrawQuestIconsOnRing always redraws.
	/// </summary>
	int cur_ring_shift = -99999;
	int cur_quest_n;
	/// <summary>
	/// -1 is normal mode; any other value comes from SetQFindMode and blocks donate, icon clicks
	/// and Close, while letting help through only for that objective index.
	/// </summary>
	int qfind = -1;

    /// <summary>
    /// Per-row timestamp of the last donate press, used to drop repeat presses within 2 seconds;
    /// rebuilt on every fill, which resets it.
    /// </summary>
    int[] donate_timers;

    /// <summary>
    /// True only while the constructor runs, so the first fill does not play the wheel click.
    /// </summary>
    bool initing = true;
    /// <summary>
    /// Mirrors the bottom button's visibility; while it is shown, automatic completion in
    /// FillDialogWithQuest and ShowDone is skipped.
    /// </summary>
    bool bottom_button = false;
    bool was_dragged = false;
	
	/// <summary>
	/// Drag state: mouse_down_ring is set by a press inside qi_ring_rect, and waiting_for_stop asks
	/// OnUpdate to refill once the ring's speed reaches zero.
	/// </summary>
	bool mouse_down_ring = false;
	bool waiting_for_stop = false;
	Rect qi_ring_rect;
	/// <summary>
	/// Press point minus the ring position at press time, so that setting pos to the pointer offset
	/// keeps the ring under the pointer.
	/// </summary>
	Vector2 mouse_down_ring_pos;
	/// <summary>
	/// Inertial wheel position; SetQuant, SetRangeAndPos, KickToPos and MouseUp configure it, and
	/// OnUpdate advances it each frame.
	/// </summary>
	GJInertia ring_pos = new GJInertia(0.8f);

    GJGUIElement txt_q_descr;
    List<GJGUIScene> items = new List<GJGUIScene>();
    List<GJGUIElement> qi_ring = new List<GJGUIElement>();
    List<GJGUIElement> qii_ring = new List<GJGUIElement>();
	
	/// <summary>
	/// Static seconds timestamp of the last once-per-second timer refresh in OnUpdate.
	/// </summary>
	static int last_update_time = 0;
	static int searching_minievent_id;
    /// <summary>
    /// Static flag that a tutorial arrow was placed on a donate button; the next fill or Close
    /// hides all arrows and clears it, and ShowDone uses it to reveal the arrow.
    /// </summary>
    static bool arrow_at_donate_button;
    
	/// <summary>
	/// Row prefab looked up once and cached across dialog instances; each row is a Clone of it.
	/// </summary>
	static GJGUIScene item_scene_prefab;

    /// <summary>
    /// When false, the wheel slots are hidden and every ring method returns early; OnConstructed
    /// runs before the slots are wired, so an override can change it in time.
    /// </summary>
    protected bool use_quest_wheel = true;

    protected QuestIcon quest_icon;

    /// <summary>
    /// Quest ids that log a timed start event the first time the constructor sees them; the value
    /// flips to true after logging, so each id logs once per dialog instance.
    /// </summary>
    Dictionary<int, bool> questsToLog = new Dictionary<int, bool>() {
        { 3108, false },
        {    2, false },
        { 1139, false },
        {    4, false },
        {    5, false },
        {    3, false },
        {   41, false },
        { 1135, false },
        {    6, false },
        {    7, false },
        {    8, false },
        { 1137, false },
        { 1140, false },
        { 4213, false },
        { 1136, false },
        { 1138, false },
        { 1193, false },
        {    9, false },
        { 1142, false },
        { 1143, false },
        { 1005, false },
        { 1009, false },
        {   10, false },
    };

    /// <summary>
    /// Builds the dialog unless one is already open, in which case this object is left unbuilt and
    /// me keeps the existing instance.
    /// </summary>
    public QuestDialog(QuestIcon qi)
	{		
		if (me != null)
			return;

        if (VersionRewardDialog.me != null)
			VersionRewardDialog.me.DoClose();

        GameGUI.HideTutorialArrowGUI("quest");

        quest_icon = qi;
		
		me = this;

        bottom_button = false;
		        
		qfind = -1;
		
		dlg_visible = true;
		
		// The scene must exist before any GetElementByName or AddListener below.
		DrawScene ("quest", false);
		
		OnConstructed();

		scene.AddListener("btn_bottom", OnBottomButtonPressed);

        int x1 = (int)scene.GetElementByName("back").x + ITEMS_X;
        int y1 = (int)scene.GetElementByName("back").y + ITEMS_Y;

		scene.GetElementByName("txt_timer").visible = false;
		ring_pos.SetQuant(RING_POS_STEP);
		
		if (item_scene_prefab == null)
			item_scene_prefab = GJGUIEngine.GetSceneByName("quest_obj");
		
        txt_q_descr = scene.GetElementByName("txt_q_descr");

		// Exactly three rows are always made; FillDialogWithQuest hides the unused ones and may
		// reuse the third for the reward.
		for (int i = 0; i < 3; i++)
		{
			GJGUIScene item_scene = item_scene_prefab.Clone();
			items.Add(item_scene);
			GJGUIEngine.DrawScene(item_scene, x1+GetItemsXOffset(), ITEM_HEIGHT * i + y1, 0.5f);
			scene.LinkScene(item_scene);
		}
		
		// Factory that gives each listener its own copy of the slot index instead of sharing the
		// loop variable.
		Func<int, Action> act = (int ii) =>
		{
			return () =>
			{
				OnIconClicked(ii);
			};
		};
		
		for (int i = 1; i <= QUEST_ICONS; i++)
		{
			GJGUIElement q = scene.GetElementByName("qi_" + i);
			qi_ring.Add(q);
			qii_ring.Add(scene.GetElementByName("qii_" + i));
            qii_ring[qii_ring.Count-1].visible = qi_ring[qi_ring.Count-1].visible = use_quest_wheel;
			
			// The slot background and its icon both report the 0-based slot index 0..6 to
			// OnIconClicked.
			scene.AddListener("qii_" + i, act(i-1));
			scene.AddListener("qi_" + i, act(i-1));
		}
		
		GJGUIElement ring = scene.GetElementByName("ring");
		
		// Hit area for starting a wheel drag, tested in OnMouseDown against the GUI mouse
		// position.
		qi_ring_rect = new Rect(ring.x, ring.y, ring.width, ring.height); 
		
		FillQuestWithCur();

		QuestIconTag.HideAll();
		
		StartAppearAnimation();
		
        Sound.Play(Sound.SND_OPEN_QUEST_DIALOG);

        ShowBottomButton(false, string.Empty);

        GameGUI.HideTutorialArrowGUI("social_window_fb_login");
        GameGUI.HideTutorialArrowGUI("social_window_ref_use");
        // From here on, fills play the wheel click.
        initing = false;

        // quest reads quest_icon.quest, which FillQuestWithCur may have switched, so this logs for
        // the quest actually shown.
        if (questsToLog.ContainsKey(quest.id) && questsToLog[quest.id] == false) {
            GJStats.LogTimedEvent("quest_start_" + quest.id.ToString());
            questsToLog[quest.id] = true;
        }
    }
    
	/// <summary>
	/// Sets visibility first, then the label; the label lookup assumes txt_btn_bottom exists.
	/// </summary>
	protected void ShowBottomButton(bool show, string txt)
	{
		ShowBottomButton(show);
        scene.GetElementByName("txt_btn_bottom").SetText(txt);
    }
	/// <summary>
	/// Elements missing from the scene are skipped, but bottom_button always records the requested
	/// state.
	/// </summary>
	protected void ShowBottomButton(bool show)
	{
		if (scene == null)
            return;

        if (scene.IsElementPresent("btn_bottom"))
        {
            scene.GetElementByName("btn_bottom").visible = show;
        }

        if (scene.IsElementPresent("txt_btn_bottom"))
        {
            scene.GetElementByName("txt_btn_bottom").visible = show;
        }
		
        bottom_button = show;
    }

    /// <summary>
    /// Subclass hook registered on btn_bottom in the constructor.
    /// </summary>
    protected virtual void OnBottomButtonPressed()
    {
    }

    /// <summary>
    /// Extra horizontal shift that subclasses can add to every row.
    /// </summary>
    protected virtual float GetItemsXOffset()
	{
		return 0;
	}

    /// <summary>
    /// Looks up the constructor's icon in QuestBar.icons; if it is absent, IndexOf gives -1 and the
    /// range check ignores the fill.
    /// </summary>
    protected virtual void FillQuestWithCur()
    {
        FillDialogWithQuest(QuestBar.icons.IndexOf(quest_icon));
    }
	/// <summary>
	/// Runs right after DrawScene and before rows, listeners and the first fill.
	/// </summary>
	protected virtual void OnConstructed()
	{
		
	}

    protected void FillDialogWithQuest(int q_num)
    {
        FillDialogWithQuest(q_num, true);
    }
    /// <summary>
    /// Out-of-range indexes are ignored; otherwise this sets cur_quest_n, which the ring position
    /// is derived from, and the icon whose quest is shown.
    /// </summary>
    protected void FillDialogWithQuest(int q_num, bool do_redraw)
    {
        if (q_num >= QuestBar.icons.Count || q_num < 0)
        {
            return;
        }
        cur_quest_n = q_num;
        quest_icon = QuestBar.icons[q_num];
        FillDialogWithQuest(do_redraw);
    }


    /// <summary>
    /// Refills the current quest_icon without changing the selection.
    /// </summary>
    public void FillDialogWithQuest()
    { 
        FillDialogWithQuest(true);
    }

    /// <summary>
    /// Returns silently if the scene lacks the timer or second description element; timer quests
    /// get the time left and a trailing newline on the description.
    /// </summary>
    protected void UpdateQuestDescr()
    {
        if (scene == null || scene.GetElementByName("txt_timer") == null || scene.GetElementByName("txt_q_descr_2") == null)
            return;

        var descr = GJL.L("Q_" + quest.description.id + "_TXT");
        if (quest.description.timer_type != 0)
        {
            scene.GetElementByName("txt_timer").SetText(GJL.L("QUEST_DESCR_TIME_LEFT", GameGUI.FormatTime(quest.time_left)));
            scene.GetElementByName("txt_timer").visible = true;
            descr += "\n";
        }
        else
            scene.GetElementByName("txt_timer").visible = false;

        scene.GetElementByName("txt_q_descr_2").SetText(descr);
    }

    /// <summary>
    /// Rebuilds all quest content, rows and wheel from quest_icon; a null quest or description logs
    /// and leaves the old content.
    /// </summary>
    protected void FillDialogWithQuest(bool do_redraw)
    {        
		if (scene == null)
		{
            Debug.LogError("scene FillDialogWithQuest is null! It is impossble!");
			return;
		}
		
		if(scene.IsElementPresent("txt_header"))
        	scene.GetElementByName("txt_header").SetText(GJL.L("QUEST_HDR"));

        if (quest_icon.quest == null || quest_icon.quest.description == null) 
        {
            Debug.LogError("q FillDialogWithQuest or description is null, q #" + (quest_icon.quest != null ? quest_icon.quest.id.ToString() : "null"));
            return;
        }

        txt_q_descr.SetText(GJL.L("Q_" + quest_icon.quest.description.id + "_NAME"));
        UpdateQuestDescr();

        if (use_quest_wheel) {
            // Range lets quest 0 and quest Count-1 reach centre slot 3; for example cur_quest_n 5
            // with 10 quests gives the range -252..504 and the position 168.
            ring_pos.SetRangeAndPos(RING_POS_STEP * -3, RING_POS_STEP * (QuestBar.icons.Count - 4), RING_POS_STEP * (cur_quest_n - 3));
        }

        // Clears any arrow from the previous quest; the objective loop may place a new one.
        if (arrow_at_donate_button)
        {
            arrow_at_donate_button = false;
            GameGUI.HideAllTutorialArrows();
        }

        if (quest.id == 2)
            GJStats.LogTimedEvent("Step1 Gathering:OpenQuest");
        if (quest.id == 1037)
            GJStats.LogTimedEvent("Step1 Frontier:OpenQuest");

        String i_ = GlobalPrefs.retina_phone ? "i_" : String.Empty;

        int qi = 0;
        // Binds a row index to a row handler, as the constructor's factory does for slots.
        Func<int, Action<int>, Action> act_args_maker =
            (int ii, Action<int> act) =>
        {
            return () =>
            {
                act(ii);
            };
        };

        donate_timers = new int[quest.description.objectives.Count];

        // Objectives map to rows by position, so a quest needs at most three objectives.
        foreach (QuestObjective qo in quest.description.objectives)
		{
			GJGUIScene item_scene = items[qi];
            donate_timers[qi] = 0;


            item_scene.visible = true;
            item_scene.SetGroupVisible("quest", true);
            item_scene.SetGroupVisible("reward", false);

            Debug.Log("qo.type = " + qo.type);

            bool quest_done = quest_icon.quest.IsQuestObjectiveDone(qo);
			item_scene.GetElementByName("text").SetText(GJL.L("Q_" + quest_icon.quest.description.id + "_O_" + qi));
            item_scene.GetElementByName("txt_donate").SetText(GJL.L("PURCHASE_Q") + "\n" + GJL.CHAR_CRI + " " + qo.price.cri);
            item_scene.GetElementByName("done").visible = quest_done;
			item_scene.GetElementByName("info").visible = !quest_done;
            item_scene.GetElementByName("back_2").visible = quest_done;
            item_scene.GetElementByName("back").visible = true;
            // By default the donate button is shown only for an unfinished objective with a
            // nonzero crystal price; the type checks below can override this.
            bool can_donate = !quest_done;
            if (qo.price.cri == 0) {
                can_donate = false;
            }
            item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = can_donate;
            // Spend rule: the button always shows; it is lit and blinking once progress reaches
            // count and grey otherwise, and a missing progress entry counts as 0.
            if ((qo.special_rule == 1) && (!quest_done)) {
                bool can_spend_to_complete = qo.GetCurrentProgress(qi < quest.progress.Count ? quest.progress[qi] : 0) >= qo.count;
                item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = true;
                if (can_spend_to_complete) {
                    item_scene.GetElementByName("btn_donate").SetSprite(i_ + "quest_button");
                    item_scene.GetElementByName("btn_donate").blinking = true ;
                } else {
                    item_scene.GetElementByName("btn_donate").SetSprite(i_ + "quest_button_grey");
                    item_scene.GetElementByName("btn_donate").blinking = false;
                }
                item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_SPEND"));
            }
            item_scene.UpdatePosition();

            // Type-specific labels and visibility follow, and later checks override earlier ones.
            if (qo.type == 50)
                item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_RATE_US"));
            // Type 87 always shows its button, lit only while a video ad is available;
            // special_rule chooses the label.
            if (qo.type == 87) {
                item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = true;
                if (qo.special_rule == 0) {
                    if (VideoOffers.GetAvailableAd() != null) {
                        item_scene.GetElementByName("btn_donate").SetSprite(i_ + "quest_button");
                        item_scene.GetElementByName("btn_donate").blinking = true;
                    } else {
                        item_scene.GetElementByName("btn_donate").SetSprite(i_ + "quest_button_grey");
                        item_scene.GetElementByName("btn_donate").blinking = false;
                    }
                    item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_FORWARD"));
                } else {
                    if (VideoOffers.GetAvailableAd() != null) {
                        item_scene.GetElementByName("btn_donate").SetSprite(i_ + "quest_button");
                        item_scene.GetElementByName("btn_donate").blinking = true;
                    } else {
                        item_scene.GetElementByName("btn_donate").SetSprite(i_ + "quest_button_grey");
                        item_scene.GetElementByName("btn_donate").blinking = false;
                    }
                    item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_SEE_VOFFER"));
                }
            }
            if (qo.type == 56)
                item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_FACEBOOK_GROUP"));

            if (qo.type == 88)
                item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_GO_INSTAGRAM"));
            
            if (qo.type == 58)
                item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_FACEBOOK_POST"));
            
            if (qo.type == 54)
            {
                item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = true;
                item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_FACEBOOK_LOGIN"));
            }
            if (qo.type == 79 && !quest_done)
            {
                item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = true;
                item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_LOGIN_INSTAGRAM"));
            }
            if (qo.type == 80)
            {
                // Type 80 is offered only once a token exists.
                if (GJInstagram.instagram_token == string.Empty)
                    item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = false;
                else
                {
                    item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = true;
                    item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_FOLOW_INSTAGRAM"));
                }
            }
            // These action types hide the price text and crystal icon where the row has them.
            if ((qo.type == 77) && (GJSocial.fb_id != string.Empty))
            {
                item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = true;

                if(item_scene.IsElementPresent("txt_donate_price"))
                    item_scene.GetElementByName("txt_donate_price").visible = false;

                if (item_scene.IsElementPresent("ic_cri"))
                    item_scene.GetElementByName("ic_cri").visible = false;

                item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_FB_FRIENDS_INV"));
            }
            if (qo.type == 53)
            {
                item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = true;
                if (item_scene.IsElementPresent("txt_donate_price"))
                    item_scene.GetElementByName("txt_donate_price").visible = false;

                if (item_scene.IsElementPresent("ic_cri"))
                    item_scene.GetElementByName("ic_cri").visible = false;

                item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_INVREF_USE"));
            }
            if ((qo.type == 89) || (qo.type == 90))
            {
                item_scene.GetElementByName("btn_donate").visible = item_scene.GetElementByName("txt_donate").visible = true;
                if (item_scene.IsElementPresent("txt_donate_price"))
                    item_scene.GetElementByName("txt_donate_price").visible = false;

                if (item_scene.IsElementPresent("ic_cri"))
                    item_scene.GetElementByName("ic_cri").visible = false;
                if (qo.type == 89)
                    item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_GET_INCOME"));
                else
                    item_scene.GetElementByName("txt_donate").SetText(GJL.L("Q_GET_INCOME_2"));
            }




            // Pads progress so that index qi is valid for the read below.
            if (quest.progress.Count <= qi)
            {
                Debug.LogError("Quest progress didn't have item! Trying to add...");
                quest.progress.Add(0);
            }

            // A finished objective always shows count/count, whatever its stored progress.
            int progress = qo.GetCurrentProgress(quest.progress[qi]);
			if (quest_done)
				progress = qo.count;

            item_scene.GetElementByName("txt_counter").SetText(GJCommon.FormatInt(progress) + "/" + GJCommon.FormatInt(qo.count));
			SetQuestIcon(item_scene.GetElementByName("icon"), qo.GetIconName());

            // Any of the subtype bits 1, 8 or 16 makes the info button blink.
            if (((quest.description.subtype & (1 + 8 + 16)) != 0))
            {
                item_scene.GetElementByName("info").blinking = true;
            }
            else
            {
                item_scene.GetElementByName("info").SetBlinkingOff();
            }
			
			// Only unfinished rows get listeners; the info button is hidden when the first hint
			// has type -1.
			if (!quest_done)
			{
                item_scene.AddListener("btn_donate", act_args_maker(qi, OnDonateQuestObjective));
                item_scene.AddListener("info", act_args_maker(qi, OnHelpQuestObjective));
                item_scene.AddListener("icon", act_args_maker(qi, OnHelpQuestObjective));

                bool enable_tip = true;
                if (qo.hints.Count > 0 && qo.hints[0].hint_type == -1)
                    enable_tip = false;

                item_scene.GetElementByName("info").visible = enable_tip;
            }

            // For these link-style objectives a tutorial arrow is placed just above the donate
            // button and pointed at it, at angle -180; before the dialog is shown its renderer is
            // hidden until ShowDone.
            if ((qo.type == 50) || (qo.type == 88) || (qo.type == 54) || (qo.type == 53) || (qo.type == 56) || (qo.type == 58) || (qo.type == 79 && GJInstagram.instagram_token == string.Empty) || (qo.type == 80 && GJInstagram.instagram_token != string.Empty))
            {
                if (!quest_done)
                {
                    GJGUIElement btn_donate = item_scene.GetElementByName("btn_donate");
                    GameGUI.ShowTutorialArrowGUI(Mathf.Round(btn_donate.spr.transform.position.x + btn_donate.width / 2) + "," + Mathf.Round(btn_donate.spr.transform.position.y - btn_donate.height) + ",-180");
                    arrow_at_donate_button = true;
                    if (!dialog_shown)
                        GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = false; // is open on load of quests dialog
                }
            }
			qi++;
		}
		
		// Hides rows beyond the last objective.
		for (int i = qi; i <= 2; i++)
			items[i].visible = false;
		
		// is_main 3 turns the third row into a reward display, overriding any objective there;
		// DrawOnDialog's result picks the icon offset: 1 gives 90 or 75, 2 gives 55 or 45, 3 gives
		// 0, the larger value under the minimalistic HUD.
		if (quest.description.is_main == 3)
		{
			GJGUIScene item_scene = items[2];
            item_scene.visible = true;
            item_scene.SetGroupVisible("quest", false);
            item_scene.SetGroupVisible("reward", true);
            int ric = quest.description.reward.DrawOnDialog(item_scene);
            switch (ric)
            {
                case 1:
                    if (MainGame.prefs.minimalistic_hud)
                        item_scene.GetElementByName("icon_1").user_dx = 90;
                    else  
                        item_scene.GetElementByName("icon_1").user_dx = 75;
                    break;

                case 2:
                    if (MainGame.prefs.minimalistic_hud)
                        item_scene.GetElementByName("icon_1").user_dx = 55;
                    else
                        item_scene.GetElementByName("icon_1").user_dx = 45;
                    break;
                case 3:
                    item_scene.GetElementByName("icon_1").user_dx = 0;
                    break;
            }

            item_scene.GetElementByName("back_2").visible = false;
            item_scene.GetElementByName("back").visible = false;
			item_scene.GetElementByName("rew_title").SetText(GJL.L("Q_REWARD"));
			
			for (int i = 1; i < 4; i++)
			{
				item_scene.GetElementByName("name_" + i).visible = false;
				item_scene.GetElementByName("iback_" + i).visible = false;
			}

			item_scene.GetElementByName("icon_1").user_dx = item_scene.GetElementByName("icon_1").user_dx;
			item_scene.UpdatePosition();
		}		
		
		// Drag refills pass do_redraw false because OnMouseMove has already redrawn the ring.
		if (use_quest_wheel && do_redraw)
        {
			RedrawQuestIconsRing();
			if (!initing)
				Sound.PlayWheelClick();
		}

		string icon_name;
		// -1 and -2 map to fixed sprites; other values are zero-padded to two digits, so 7 becomes
		// maskot_window02_07 and 12 becomes maskot_window02_12.
		switch (quest_icon.quest.description.maskot)
		{
			case -1: icon_name = "castle_upgrade_icon"; break;
			case -2: icon_name = "expansion_main_icon"; break;
			default: icon_name = quest_icon.quest.description.maskot + string.Empty; 
				if (icon_name.Length < 2) icon_name = "0" + icon_name;
				icon_name = "maskot_window02_" + icon_name; break;
		}

        scene.GetElementByName("maskot").SetSprite(icon_name);

        // Manually completed quests show the bottom button only while CheckQuest passes.
        if (quest.is_manually_complete_quest)
        {
            ShowBottomButton(quest.CheckQuest(MainGame.player));
        }

        // Automatic completion needs the dialog to be shown; for the constructor's fill, ShowDone
        // makes the attempt instead.
        if (!bottom_button && dialog_shown)
        {
            TryToCompleteQuest(false);
        }

        // Refreshes the description again after any completion attempt above.
        UpdateQuestDescr();
    }
	
    /// <summary>
    /// Sprites named with the qi_ prefix draw unshifted; all others are offset by (9, -9) times the
    /// retina factor.
    /// </summary>
    public static void SetQuestIcon(GJGUIElement el, string spr_name)
    {
        el.SetSprite(spr_name);
        el.spr.offset = spr_name.IndexOf("qi_") == 0 ? Vector2.zero : new Vector2(9, -9) * GlobalPrefs.retina_factor;
    }
    public static void SetQuestIconSpr(exSprite s, string spr_name)
    {
        GJGUIEngine.atlas_dict.SetSprite(s, spr_name);
        s.offset = spr_name.IndexOf("qi_") == 0 ? Vector2.zero : new Vector2(9, -9) * GlobalPrefs.retina_factor;
    }

    /// <summary>
    /// Index 0..2 into the three rows built by the constructor.
    /// </summary>
    public GJGUIScene GetItem(int i)
    {
        return items[i];
    }

    /// <summary>
    /// Ignored in qfind mode, and a second press on the same row within 2 seconds is dropped.
    /// Link-style types close the dialog and hand off; the default donates or spends, then refills
    /// the same quest and calls Refresh.
    /// </summary>
    private void OnDonateQuestObjective(int n)
    {
		if (qfind != -1)
			return;

        // With a press at timestamp 100, a press at 101 (difference 1) is dropped and one at 102
        // goes through.
        if (GJCommon.current_timestamp - donate_timers[n] < 2)
        {
            return;
        }

        donate_timers[n] = GJCommon.current_timestamp;

		switch (quest.description.objectives[n].type)
		{
		case 50:
			Close();
			WindowStacker.OpenWindow(RateUs.ShowRateUsNull);		
			break;
		case 56:
			MainGame.player.quests.DelayQuestObjective(QuestObjective.ACT_FACEBOOK_GROUP);
			Close();
			Application.OpenURL("https://www.facebook.com/examplegamepage");			
			break;
		// Type 71 does nothing.
		case 71:
			break;		
            case 89:
            case 90:
                // Schedules an income list request 10 seconds later, then opens the objective's
                // url, or a default address containing the player's unique id when url is empty.
                GJTimer.AddTimer(10f, MainGame.RefFactory.RequestIncomeList);
                Close();
                if (quest.description.objectives[n].url == string.Empty)
                    Application.OpenURL("http://prizes.example/?mobId=айди&appId=YOUR_APP_ID".Replace("айди", MainGame.player.unique_id));
                else
 			        Application.OpenURL(quest.description.objectives[n].url);
                break;
            case 88:
                MainGame.player.quests.DelayQuestObjective(QuestObjective.ACT_GO_INSTAGRAM);
                Close();
			    Application.OpenURL("https://instagram.com/examplegamepage");			
                break;
            case 58:
                Close();
                GJTimer.AddTimer(30.0f, GJSocial.FBPostQuestCheck);
                GJSocial.PostFBQuest(quest.id);
                break;
            case 77:
                Close();
                GJSocial.InviteFriends();
                break;
            case 79:
                Close();
                GJInstagram.check_login = true;
                GJInstagram.Login();
                break;
            case 80:
                Close();
                GJInstagram.Save();
                GJInstagram.FollowIG();
                break;
            case 87:
                // special_rule 0 opens the first available special offer only when an ad exists
                // and special offers may show; other rules play any available ad.
                if (quest.description.objectives[n].special_rule == 0)
                {
                    if (VideoOffers.GetAvailableAd() != null && GameGUI.CanShowSpecialOffer())
                    {
                        var offers = GameData.GetAvailableSpecialOffers(1);
                        Close();
                        new SpecialOfferDialog(offers[0], -777);
                    }
                }
                else
                {
                    if (VideoOffers.GetAvailableAd() != null)
                    {
                        Close();
                        VideoOffers.ShowAnyAd();
                    }
                }
                break;
            case 54:
				Close();
                GameGUI.ShowTutorialArrowGUI("social_window_fb_login");
                break;
            case 53:
                Close();
                GameGUI.ShowTutorialArrowGUI("social_window_ref_use");
                break;
            // Ordinary objectives: the spend rule completes with earned progress, otherwise the
            // objective is donated. Normal quests refill by index, others by the current icon.
            default:
                if (quest.description.objectives[n].special_rule == 1)
                {
                    quest.SpendObjective(n);
                }
                else
                {
                    quest.DonateObjective(n);
                }
                if (quest.is_normal)
                {
                    FillDialogWithQuest(cur_quest_n);
                }
                else
                {
                    FillDialogWithQuest();
                }
				Refresh();				
			break;
		}
    }

	/// <summary>
	/// Predicates over city objects, for use as filters by other code.
	/// </summary>
	static bool CheckForOnlyCharmedCOs(CityObject co)
	{
		return co.is_charmed;
	}
	
	static bool CheckForOnlyUnlockedCOs(CityObject co)
	{
		return co.IsObjectAvailable();
	}
	
	static bool CheckForCOsWithMinievent(CityObject co)
	{
		// Matches a house whose minievent is ready and has the id held in searching_minievent_id;
		// co must be a COPopHouse.
		return (co as COPopHouse).mini_event_ready && (co as COPopHouse).cur_minievent.id == searching_minievent_id;
	}
	
	static bool CheckForOnlyNotFinishedCOs(CityObject co)
	{
		return !co.is_build_ready;
	}

    public static bool CheckForOnlyFinishedCOs(CityObject co)
    {
        return co.is_build_ready;
    }

    /// <summary>
    /// In qfind mode only objective qfind passes. qfind is cleared before Close, which would
    /// otherwise refuse, and then QFind help starts and the script event qfind_1..qfind_3 fires.
    /// </summary>
    private void OnHelpQuestObjective(int n)
	{
		if (qfind != -1 && qfind != n) 
			return;

        qfind = -1;

        QuestObjective qO = quest.description.objectives[n];
			
		Close();
			
		QFind.OnHelp(qO, qO.hints, qO.target_id);

        GameScriptEngine.TextIDEvent("qfind_" + (n + 1));
    }
	
	/// <summary>
	/// Slot i shows quest i + floor(pos / 84); slots outside the quest list get the close-tab
	/// sprite and a hidden icon. Skips work while the shift is unchanged. For example pos 168 gives
	/// shift 2, so centre slot 3 shows quest 5, and pos -10 gives shift -1.
	/// </summary>
	private void RedrawQuestIconsOnRing()
	{
		if (!use_quest_wheel) return;

		int round_shift = (int)Mathf.Floor(ring_pos.pos / RING_POS_STEP);
		
		if (cur_ring_shift == round_shift) return;
		
		for (int i = 0; i < QUEST_ICONS; i++)
		{ 
			qi_ring[i].visible = true;
			qii_ring[i].visible = true;
			
			int n = i + round_shift;
			
			if (n < 0 || n >= QuestBar.icons.Count)
			{
				qii_ring[i].visible = false;
				qi_ring[i].SetSprite(GlobalPrefs.retina_phone ? "i_tab_close" : "button_tab_close");
                continue;
            }

            qii_ring[i].visible = true;
            qi_ring[i].SetSprite("hud_icon_quest");
			SetQuestIcon(qii_ring[i], QuestBar.icons[n].quest.description.GetQuestIconName());
		}
		
		cur_ring_shift = round_shift;
	}
	
	/// <summary>
	/// sp is the ring position relative to three steps before the current shift, in the range
	/// 252..336. Each slot sits at angle 3.1 - i * 0.63 + sp / 133.33 on a circle of radius 162.5,
	/// moved 28 units left.
	/// </summary>
	private void RedrawQuestIconsRing()
	{
		if (!use_quest_wheel) return;

		RedrawQuestIconsOnRing();
		
		int i = 0;
		
		float sp = ring_pos.pos - (cur_ring_shift - 3) * RING_POS_STEP;
		
		foreach (GJGUIElement el in qi_ring)
		{
			el.spacing_hor = Mathf.Cos(3.1f - i * RING_POS_ANGLE + sp / RING_POS_SPEED) * 325f / 2 - 190 + 162;
			el.spacing_vert = Mathf.Sin(3.1f - i * RING_POS_ANGLE + sp / RING_POS_SPEED) * 325f / 2;
			i++;
		}

		scene.UpdatePosition();
	}

    /// <summary>
    /// Static per-frame entry point; it does nothing when no dialog is open.
    /// </summary>
    public static void Update()
    {
        if (me == null)
            return;

        me.OnUpdate();
    }

    /// <summary>
    /// While the ring is not held, advances the inertia and plays the wheel sound during movement.
    /// Once per second, timer quests close if their lifetime is over and otherwise refresh the time
    /// left.
    /// </summary>
    public void OnUpdate()
    {
        if (!mouse_down_ring)
        {
            bool change = ring_pos.Update();

            if (change)
            {
                RedrawQuestIconsRing();
				Sound.PlayWheelSound();
			}
			else
			{
				Sound.StopWheelSound();
			}
			
			if (ring_pos.speed == 0 && waiting_for_stop)
			{
				waiting_for_stop = false;
				// Centred quest index from the position: pos 168 gives 2 + 3 = 5.
				FillDialogWithQuest((int)Mathf.Round(ring_pos.pos * 1.0f/RING_POS_STEP) + 3);
			}
		}

        if (GJCommon.current_timestamp - last_update_time >= 1)
        {
            last_update_time = GJCommon.current_timestamp;

            if (quest.description.timer_type != 0)
            {
                if (!quest.IsQuestLifeTimeOk())
                {
                    DoClose();
                }
                else
                {
                    scene.GetElementByName("txt_timer").visible = true;
                    UpdateQuestDescr();
                }
            }
            else
                scene.GetElementByName("txt_timer").visible = false;
        }
    }
	
	/// <summary>
	/// Coordinates are scaled by the retina factor like the anchor. Nothing moves until the pointer
	/// leaves the threshold; the position then follows the vertical offset, and a refill without
	/// ring redraw happens when the shift changes.
	/// </summary>
	public void OnMouseMove(float x, float y)
	{
		Vector2 p = new Vector2(x, y) / GlobalPrefs.retina_factor;

        Vector2 dp = p - mouse_down_ring_pos;

        if (mouse_down_ring && use_quest_wheel)
		{
            if (dp.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD)
            {
                was_dragged = true;
            }

			if (!was_dragged)
				return;
			
			if (ring_pos.pos == dp.y)
				return;
			
			waiting_for_stop = true;
			
			ring_pos.pos = dp.y;
			
			int rsb = cur_ring_shift;

			RedrawQuestIconsRing();
			
			if (rsb != cur_ring_shift)
				FillDialogWithQuest((int)Mathf.Round(ring_pos.pos * 1.0f/RING_POS_STEP) + 3, false);

			Sound.PlayWheelSound();
		}
	}
	
	/// <summary>
	/// Ends the drag and hands the position back to the inertia.
	/// </summary>
	public void OnMouseUp()
	{
        mouse_down_ring = was_dragged = false;
        ring_pos.MouseUp();
	}

	/// <summary>
	/// Starts a drag only for presses inside the ring area; the anchor is taken from raw input
	/// coordinates.
	/// </summary>
	public void OnMouseDown()
	{
		Vector2 mp = GJGUIEngine.MousePos();
		
		if (qi_ring_rect.Contains(mp) && use_quest_wheel)
		{
            was_dragged = false;
			mouse_down_ring = true;
			mouse_down_ring_pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y) / GlobalPrefs.retina_factor - new Vector2(0, ring_pos.pos);
		}
	}

    /// <summary>
    /// Finishes closing directly, without Close's qfind and arrow handling.
    /// </summary>
    public void CloseImmidiate()
    {
        CloseDone();
    }

    /// <summary>
    /// Clearing me allows a new dialog to be constructed and stops the static Update.
    /// </summary>
    protected override void CloseDone()
    {
        base.CloseDone();
        me = null;
        dlg_visible = false;
    }

    /// <summary>
    /// Runs after the dialog has appeared: fires the script event, reveals an arrow hidden during
    /// the fill, and tries automatic completion.
    /// </summary>
    protected override void ShowDone()
    {
        base.ShowDone();

        GameScriptEngine.TextIDEvent("quest");

        if (arrow_at_donate_button)
        {
            GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = true; // is open on load of quests dialog
            BlackHole.OnTutorialArrowShown();
        }

        if (!bottom_button)
        {
            TryToCompleteQuest(false);
        }
    }
	
	/// <summary>
	/// Moves the ring to the quest shown in slot n: target position 84 * (n + shift - 3) centres
	/// quest n + shift.
	/// </summary>
	private void OnIconClicked(int n)
	{
		if (qfind != -1)
			return;
		
		ring_pos.KickToPos(RING_POS_STEP * (n + cur_ring_shift - 3));
		waiting_for_stop = true;
	}
	
	public void DoClose()
	{
		Close();
	}

    /// <summary>
    /// Refused in qfind mode; otherwise hides any donate arrow, closes and notifies the script
    /// engine.
    /// </summary>
    public override void Close()
	{
        if (qfind != -1)
            return;

        if (arrow_at_donate_button)
        {
            arrow_at_donate_button = false;
            GameGUI.HideAllTutorialArrows();
        }

        base.Close();

        GameScriptEngine.QuestClosed();
    }

    /// <summary>
    /// Passing -1 restores normal mode.
    /// </summary>
    public void SetQFindMode(int qn)
	{
        qfind = qn;
	}

    protected bool TryToCompleteQuest()
    {
        return TryToCompleteQuest(true);
    }

	/// <summary>
	/// If CheckQuest passes, the quest is removed and completed; manually completed quests also
	/// report ACT_FINISH_QUEST when do_trigger is set. Returns whether completion happened.
	/// </summary>
	protected bool TryToCompleteQuest(bool do_trigger)
	{
        Debug.Log("TryToCompleteQuest finished = " + quest.is_finished);
		if (quest.CheckQuest(MainGame.player))
		{
            MainGame.player.quests.ProcessRemoveQuestAndComplete(quest);
            Debug.Log("----------------!!!!-------------------ACT_FINISH_QUEST id = " + quest.description.id);

			if (do_trigger && quest.is_manually_complete_quest)
                MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_FINISH_QUEST, quest.description.id);
            return true;
		}	
		return false;
	}
	
	/// <summary>
	/// Subclass hook called after a donation refill.
	/// </summary>
	protected virtual void Refresh()
	{
		
	}
    /// <summary>
    /// The quest of the selected icon; every fill and handler reads it through this property.
    /// </summary>
    protected Quest quest
    {
        get
        {
            return quest_icon.quest;
        }
    }
}
