/*
 * Runs the leaderboard window, which has three tabs: rewards, the player list, and up to four
 * order cards that trade items for leaderboard tokens. The constructor builds pooled row and card
 * scenes once, and SwitchTab then decides which pool is visible, sets the scroll range and refills
 * the rows. The row pools are recycled: ScrollPane turns a scroll value into a first-row offset
 * and draw offsets, and RefillAllItems/FillItem put the matching data into each row. Static state
 * (tab, reward list, player lists, submit flags, me) outlives one instance and is shared with the
 * static callbacks. Update drives the timer, the inertial scroll, the submit-wait redraw and the
 * nickname keyboard.
 */
using System.Collections.Generic;
using UnityEngine;
//using ru.jallarex.isodata;
using System.Linq;

public class LeaderboardDialog : BigDialog
{
	/// <summary>
	/// Vertical offset from the window's top of the first row of the player list.
	/// </summary>
	public static int PLACE_ITEMS_Y = 87;
	public static int ITEMS_ON_SCREEN = 10;
	public static int PRIZE_ITEMS_ON_SCREEN = 3;
	public static int ITEMS_X = 50;
	public static int ITEMS_Y = 87;
	/// <summary>
	/// One step of the player list: row i is drawn at back.y + ITEMS_Y + i * 40.
	/// </summary>
	public static int ITEMS_INTERVAL = 40;	//what should be the offset for each element
	public static int PRIZE_ITEMS_INTERVAL = 120;	//what should be the offset for each element

	/// <summary>
	/// Order cards sit in a 2x2 grid whose cells are ORDERS_W by ORDERS_H, starting at ORDERS_X,
	/// ORDERS_Y inside the window.
	/// </summary>
	public static int ORDERS_X = 52;
	public static int ORDERS_Y = 128;
	public static int ORDERS_W = 268;
	public static int ORDERS_H = 186;

	/// <summary>
	/// Three visible prize rows plus two spare rows, so 5 prize rows are pooled and can cover
	/// partly scrolled rows at both edges.
	/// </summary>
	private static int TOTAL_PRIZE_ITEMS = (LeaderboardDialog.PRIZE_ITEMS_ON_SCREEN + 2);

	/// <summary>
	/// Tab indices also name the buttons and headers: tab n uses button "btn_" + (n + 1) and header
	/// key "LB_HDR_" + n, so prizes are btn_1, top is btn_2 and orders are btn_3.
	/// </summary>
	private const int TAB_TOP = 1;
	private const int TAB_ORDERS = 2;
	private const int TAB_PRIZES = 0;

	private const int TOTAL_ITEMS = 10;
	/// <summary>
	/// Indices of the two reward lists, matching the buttons btn_rew_0 and btn_rew_1.
	/// </summary>
	private const int LIST_RANK_REW = 0;
	private const int LIST_PROGR_REW = 1;

	private const int MIN_NICK_LENGTH = 4;

	public static bool visible = false;
	public static LeaderboardDialog me = null;
	/// <summary>
	/// Static, so a dialog that is opened again starts on the last tab and reward list that were
	/// used.
	/// </summary>
	static int current_tab = TAB_PRIZES;
	static int current_rew_list = LIST_PROGR_REW;

	/// <summary>
	/// Index of the player in local_top_items, set by OnLeaderboardTopReceived; stays -1 until the
	/// player is found there.
	/// </summary>
	static int local_top_offset = -1;

	/// <summary>
	/// wait_for_submit is set while the known score is behind the stored score;
	/// wait_for_submit_switched makes sure the redraw after catching up runs only once.
	/// </summary>
	static bool wait_for_submit = false;
	static bool wait_for_submit_switched = true;

	static GJGUIScene item_prefab = null;
	static GJGUIScene order_prefab = null;
	static GJGUIScene prize_item_prefab = null;

	/// <summary>
	/// Index of the player in top_items, or -1 if the player is not in it.
	/// </summary>
	private int my_pos = -1;
	private bool toSyncronize = true;
	private string input_code = string.Empty;
	protected TouchScreenKeyboard keyboard;
	/// <summary>
	/// Index of the data entry shown in the first pooled row, one value per tab.
	/// </summary>
	int item_offset = 0;
	int prize_item_offset = 0;
	/// <summary>
	/// The inertial scroll position of each list; the pos property picks the one for the current
	/// tab.
	/// </summary>
	GJInertia top_pos = new GJInertia(2.0f);
	GJInertia prize_pos = new GJInertia(2.0f);
	/// <summary>
	/// Every top and prize row is added to this group so that one clip rectangle cuts them to the
	/// list area.
	/// </summary>
	GJGUIScenesGroup all_items = new GJGUIScenesGroup();
	List<GJGUIScene> items = new List<GJGUIScene>();
	List<GJGUIScene> orders_items = new List<GJGUIScene>();
	List<GJGUIScene> prize_items = new List<GJGUIScene>();
	System.Collections.Generic.List<LeadreBordRew> rewards_list = new System.Collections.Generic.List<LeadreBordRew>();
	
	static List<LeaderBoardScore> top_items = new List<LeaderBoardScore>();
	static List<LeaderBoardScore> local_top_items = new List<LeaderBoardScore>();
	
	int update_counter = 0;
	bool waiting = false;
	bool closing = false;

	bool was_dragged = false;
	bool mouse_down = false;
	bool mouse_down_items = false;
	bool just_drawn_me = false;
	Rect items_area;
	Rect click_area;
	Vector2 mouse_down_pos = Vector2.zero;
	GJGUIElement back = null;
	LeaderBoardInfo lbi = null;
	/// <summary>
	/// Last score of the player seen in the list data; Update compares it with the stored score to
	/// detect a submit that has not reached the list yet.
	/// </summary>
	static int cur_score = 0;

	/// <summary>
	/// The handler is added and the three requests are sent before the me check, so they run even
	/// when another instance is already open and this one returns early.
	/// </summary>
	public LeaderboardDialog() : base() {
		MainGame.player.leaderbords.OnScoreUpdated += UpdateLBDescription;
		
		if (toSyncronize)
		{
			this.SyncronizeTops100();
			this.SyncronizeTopsNear();
			this.SyncronizeScore();
		}
		
		Debug.Log("[LeaderboardDialog]:LeaderboardDialog()");
		if (MainGame.player.leaderbords != null && MainGame.player.leaderbords.cur_leaderbord != null) {
			cur_score = MainGame.player.leaderbords.cur_leaderbord.score;
		}
		// Only one dialog registers as me; a second instance returns here without building its
		// scene.
		if (me!=null) return;
		me = this;
		waiting = false;
		DrawScene("leaderboard", false);

		back = scene.GetElementByName("back");
		PlayerPrefs.SetString("leaderbord_was_not_open", "0");

		if (item_prefab == null) {
			item_prefab = GJGUIEngine.GetSceneByName("leaderboard_row");
		}

		if (order_prefab == null) {
			order_prefab = GJGUIEngine.GetSceneByName("leaderboard_order");
		}

		if(prize_item_prefab == null) {
			prize_item_prefab = GJGUIEngine.GetSceneByName("leaderboard_prize_row");
		}
		// Clicks count only inside the window below the header strip, which is ITEMS_Y high.
		click_area = new Rect(back.x, back.y + ITEMS_Y, back.width, back.height - ITEMS_Y);
		all_items.SetClipRect(new Rect(0.0f, 0.0f, 1.0f, 1.0f));

		// A player who has not joined has nothing to see in the top list or among the orders, so
		// the dialog opens on the prizes tab.
		if (MainGame.player.leaderbords.cur_state == Leaderboards.ST_WAIT_TO_START_LEADERBORD
				|| MainGame.player.leaderbords.cur_leaderbord == null) {
			current_tab = TAB_PRIZES;
		}

		lbi = MainGame.player.leaderbords.GetLiveLeaderbord();
		if(lbi == null) Debug.LogError("GetLiveLeaderbord is null");


		Debug.Log("cur_leaderbord = " + MainGame.player.leaderbords.cur_leaderbord);

		// генерируем заказы при первом входе
		if (MainGame.player.leaderbords.cur_leaderbord != null
			&& MainGame.player.leaderbords.cur_leaderbord.cur_orders.Count == 0)
		{
			// The orders are created the first time the window opens after joining, when the order
			// list is still empty.
			DoRefreshOrders();
		}

		GJGUIScene el;
		// Ten top rows placed 40 apart, e.g. row 3 at back.y + 87 + 120.
		for (int i = 0; i < TOTAL_ITEMS; i++) {
			el = item_prefab.Clone();
			items.Add(el);
			GJGUIEngine.DrawScene(el, back.x + ITEMS_X, back.y + PLACE_ITEMS_Y + i * ITEMS_INTERVAL, 0.5f);
			scene.LinkScene(el);
			all_items.Add(el);
		}

		// Five prize rows placed 120 apart; rows below the clip rectangle stay hidden until the
		// list scrolls.
		for (int i = 0; i < TOTAL_PRIZE_ITEMS; i++) {
			el = prize_item_prefab.Clone();
			prize_items.Add(el);
			GJGUIEngine.DrawScene(el, back.x + ITEMS_X, back.y + ITEMS_Y + i * PRIZE_ITEMS_INTERVAL, 0.5f);
			scene.LinkScene(el);
			all_items.Add(el);
		}

		// Card i goes to column i % 2 and row i / 2: card 0 at (52,128), card 1 at (320,128), card
		// 2 at (52,314), card 3 at (320,314) from the window's corner.
		for (int i = 0; i < 4; i++) {
			el = order_prefab.Clone();
			GJGUIEngine.DrawScene(el,
				back.x + ORDERS_X + ((i % 2) == 0 ? 0 : ORDERS_W),
				back.y + ORDERS_Y + ((i > 1) ? ORDERS_H : 0), 0.5f);
			orders_items.Add(el);
			scene.LinkScene(el);
		}

		// Sets the clip rectangle now and again each time the window moves, so the clip follows
		// the scene.
		OnWindowMoved();
		scene.SetOnPositionChangedListener(OnWindowMoved);
		int nn = GetMyTopScrollPos();
		if(current_tab == TAB_TOP && nn!=-1) {
			top_pos.SetPosImmidiate(nn);
			ScrollPane((int)top_pos.pos);
		} else {
			ScrollPane(0);
		}
		StartAppearAnimation();
		visible = true;

		// Sets the step of each inertia to one row height.
		top_pos.SetQuant(ITEMS_INTERVAL, 6);
		prize_pos.SetQuant(PRIZE_ITEMS_INTERVAL, 6);

		scene.AddListener("btn_1", delegate() {
			SwitchTab(0);
		});
		scene.AddListener("btn_2", delegate() {
			SwitchTab(1);
		});
		scene.AddListener("btn_3", delegate() {
			SwitchTab(2);
		});

		scene.AddListener("btn_take_part", OnMainButttonPressed);

		scene.GetElementByName("btn_1_txt").SetText(GJL.L("LB_HDR_0"));
		scene.GetElementByName("btn_2_txt").SetText(GJL.L("LB_HDR_1"));
		scene.GetElementByName("btn_3_txt").SetText(GJL.L("LB_HDR_2"));
		scene.GetElementByName("th_1").SetText(GJL.L("LBT_N"));
		scene.GetElementByName("th_2").SetText(GJL.L("LBT_NAME"));
		scene.GetElementByName("th_3").SetText(GJL.L("LBT_SCORE"));

		scene.GetElementByName("th_1_local").SetText(GJL.L("LBT_N"));
		scene.GetElementByName("th_2_local").SetText(GJL.L("LBT_NAME"));
		scene.GetElementByName("th_3_local").SetText(GJL.L("LBT_SCORE"));

		scene.GetElementByName("txt_top").SetText(GJL.L("LBT_TOP"));
		scene.GetElementByName("txt_top_local").SetText(GJL.L("LBT_LOC_TOP"));

		scene.AddListener("btn_rew_0", delegate() {
			SwitchPrizesList(0);
		});
		scene.AddListener("btn_rew_1", delegate() {
			SwitchPrizesList(1);
		});
		scene.GetElementByName("btn_rew_0_txt").SetText(GJL.L("LB_RNK_RWDS"));
		scene.GetElementByName("btn_rew_1_txt").SetText(GJL.L("LB_OWN_PRGRS"));


		// Hides orders and the top list first, so SwitchTab starts from a clean state before it
		// shows the current tab.
		SetOrdersVis(false);
		SetTopVis(false);
		SwitchTab(current_tab);

		// если состояние закончилось
		if(!scene.GetElementByName("timer").visible) {
			ShowMainBtn(true);
		}

		MainGame.player.leaderbords.RequestNearTop();
		GameGUI.HideTutorialArrowGUI("social_window_fb_login");
		GameGUI.HideTutorialArrowGUI("social_window_ref_use");

	}

	/// <summary>
	/// Shows or hides the shared waiting indicator; while the scene exists the indicator is moved
	/// to the origin.
	/// </summary>
	private void ShowWaitingCircle(bool b) {
		MainGame.instance.waiting_circle_2.SetActive(b);
		// переместить кружок в центр окна
		if(scene != null)
		{
			GJGUIElement center_el = scene.GetElementByName("back");

			// и теперь переместить в центр
			Vector3 new_position = center_el.go.transform.position;
			MainGame.instance.waiting_circle_2.transform.position = Vector2.zero;
		}
	}

	/// <summary>
	/// Each of the three Syncronize methods does something only when the player has joined: it
	/// first sets the state that the reply is awaited for and then sends the request for the
	/// current leaderboard id. An exception from the request is logged and not thrown on.
	/// </summary>
	void SyncronizeTops100()
	{
		if (MainGame.player.leaderbords.cur_leaderbord != null)
	 {
			MainGame.player.leaderbords.cur_state = Leaderboards.ST_WAIT_TOP_100;
			
			try
			{
				MainGame.RefFactory.GetLeaderTop100(MainGame.player.leaderbords.cur_leaderbord.leader_id);
			} catch (System.Exception ex)
			{
				UnityEngine.Debug.LogWarning("lb is: " + MainGame.player.leaderbords + " Exception: " + ex);
			}
		}
	}
	
	void SyncronizeTopsNear()
	{
		if (MainGame.player.leaderbords.cur_leaderbord != null)
	 {
			MainGame.player.leaderbords.cur_state = Leaderboards.ST_WAIT_NEAR_100;
			
			try
			{
				MainGame.RefFactory.GetLeaderNear100(MainGame.player.leaderbords.cur_leaderbord.leader_id);
			} catch (System.Exception ex)
			{
				UnityEngine.Debug.LogWarning("lb is: " + MainGame.player.leaderbords + " Exception: " + ex);
			}
		}
	}
	
	/// <summary>
	/// Requests the player's own score; the state ST_WAIT_SCORE_CUR_LEADER also hides the score
	/// line in UpdateLBDescription until it changes.
	/// </summary>
	void SyncronizeScore()
	{
		if (MainGame.player.leaderbords.cur_leaderbord != null)
 {
			MainGame.player.leaderbords.cur_state = Leaderboards.ST_WAIT_SCORE_CUR_LEADER;
			
			try
			{
				MainGame.RefFactory.GetLeaderScore(MainGame.player.leaderbords.cur_leaderbord.leader_id, false);
			} catch (System.Exception ex)
			{
				UnityEngine.Debug.LogWarning("lb is: " + MainGame.player.leaderbords + " Exception: " + ex);
			}
			
		}
	}
	
	/// <summary>
	/// Turns the player's index in the top list into a scroll value that puts the player about five
	/// rows down. Example: index 12 gives (12 - 5) * 40 = 280; index 3 gives -80, which becomes 0.
	/// </summary>
	int GetMyTopScrollPos() {
		Debug.Log("[LeaderboardDialog]:GetMyTopScrollPos()");
		int res = 0;
		int index = 0;
		foreach (LeaderBoardScore lbs in top_items) {
			if (lbs.IsMe()) {
				my_pos = index;
			}
			index++;
		}
		res = (my_pos - 5) * ITEMS_INTERVAL;
		if (res < 0) {
			res = 0;
		}
		return res;
	}

	/// <summary>
	/// False only when a joined leaderboard has info that is not yet up to date with the server;
	/// without a joined leaderboard it counts as loaded.
	/// </summary>
	bool IsLeaderboardLoaded() {
		Debug.Log("[LeaderboardDialog]:IsLeaderboardLoaded()");
		if (MainGame.player.leaderbords.cur_leaderbord != null
				&& MainGame.player.leaderbords.cur_leaderbord.leaderbord_info != null
				&& !MainGame.player.leaderbords.cur_leaderbord.leaderbord_info.server_up_to_date) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Called directly with status 0 and as the OnScoreUpdated handler. It rebuilds the description
	/// text and, for status 1 (score accepted) or status 2 (submit failed), ends the submit wait.
	/// The first goes on to the orders tab, the second closes the dialog.
	/// </summary>
	void UpdateLBDescription(int status = 0) {
		Debug.Log("[LeaderboardDialog]:UpdateLBDescription()");
		string str = string.Empty;

		if (MainGame.player.leaderbords.cur_leaderbord != null && MainGame.player.leaderbords.cur_state != Leaderboards.ST_WAIT_TO_START_LEADERBORD && MainGame.player.leaderbords.cur_state != Leaderboards.ST_WAIT_SCORE_CUR_LEADER) {
			// The current score line is added only once a joined leaderboard is neither waiting to
			// start nor waiting for its score.
			str += '\n' + GJL.L("LB_CUR_STATS", MainGame.player.leaderbords.cur_leaderbord.score);
		}
		try
		{
		if(scene != null && lbi != null)
		{

			// Uses the localized "description" entry only when data is loaded and any locale
			// strings exist; otherwise the loading text is shown.
			scene.GetElementByName("descr").SetText(IsLeaderboardLoaded() && lbi.locale_strings.Count > 0?lbi.locale_strings["description"] + str : GJL.L("LB_LOADING"));

			if(status == 1)
			{
				ShowWaitingCircle(false);

				MainGame.player.leaderbords.waitingToSubmitScore = false;
					SwitchTab(TAB_ORDERS);
			}
			else if(status == 2)
			{


				ShowWaitingCircle(false);
				MainGame.player.leaderbords.waitingToSubmitScore = false;

				Debug.LogError("Score SubmitProblem!!! NetworkStatus:" + RefFactory.CurrentNetworkStatus );
				Close();
			}
		}
		}
		catch(System.Exception ex)
		{
			Debug.LogError("NullRefException: scene: " + scene + " lbi: " + lbi + " error: "+ ex);
		}
	}

	/// <summary>
	/// Called every tenth frame from Update and from ShowMainBtn. It shows the time left for the
	/// joined leaderboard, or for the live one if the player has not joined, and on the orders tab
	/// it also counts down each locked card. When no time is left the dialog closes and the
	/// leaderboards are reloaded.
	/// </summary>
	void UpdateTimer() {
		int seconds = 0;
		if (MainGame.player.leaderbords.cur_leaderbord == null)
		{
			if(MainGame.player.leaderbords.GetLiveLeaderbord() == null)
			{
				seconds = 0;
			}
			else
			{
				seconds = MainGame.player.leaderbords.GetLiveLeaderbord()
					.GetSecondsLeft();
			}
		}
		else
		{
			seconds = MainGame.player.leaderbords.cur_leaderbord.leaderbord_info
				.GetSecondsLeft();

			// check orders time
			bool need_new_orders = false;
			if (current_tab == TAB_ORDERS) {
				// An order time of -1 marks a slot with no running lock and is skipped.
				for (int i = 0; i < MainGame.player.leaderbords.cur_leaderbord.cur_order_time.Count; ++i) {
					// check if empty
					if (MainGame.player.leaderbords.cur_leaderbord.cur_order_time[i] == -1) continue;

					int left_sec = MainGame.player.leaderbords.cur_leaderbord.GetLeftTimeForOrder(i);
					if (left_sec <= 0) {
						// renew order
						RefreshOneOrder(i);
						need_new_orders = true;
					}
					else {
						// update timer
						orders_items[i].GetElementByName("lock_txt").SetText(GJL.L("LEADRBOARD_RENEW") + "\n \n" + GameGUI.FormatTime(left_sec));
					}
				}
				// Redraws the tab once after the loop, so several slots that expire together cause
				// only one redraw.
				if (need_new_orders) {
					SwitchTab(current_tab);
				}
			}

		}
		// Zero seconds also covers the case where no live leaderboard exists, which closes the
		// dialog at once.
		if (seconds <= 0) {
			me.Close();
			MainGame.player.leaderbords.OnLeaderBordsLoadFromServer();
			Leaderboards.Every10FramesUpdate();
		} else {
			scene.GetElementByName("timer").SetText(GameGUI.FormatTime(seconds));
		}


	}

	/// <summary>
	/// Either the main button or the timer is visible, never both; the timer text is refreshed
	/// first so that it is current when it is shown.
	/// </summary>
	void ShowMainBtn(bool show) {
		Debug.Log("[LeaderboardDialog]:ShowMainBtn()");
		UpdateTimer();
		scene.GetElementByName("btn_take_part_txt").visible = scene.GetElementByName("btn_take_part").visible = show;
		scene.GetElementByName("timer").visible = !show;
	}

	/// <summary>
	/// Before joining, the button opens the nickname keyboard, at most one at a time. After joining
	/// it pays the refresh price, the sixth GameRes amount, and generates new orders only after
	/// SpendRes has succeeded.
	/// </summary>
	void OnMainButttonPressed() {
		Debug.Log("[LeaderboardDialog]:OnMainButttonPressed()");

		if (MainGame.player.leaderbords.cur_state == Leaderboards.ST_WAIT_TO_START_LEADERBORD
				|| MainGame.player.leaderbords.cur_leaderbord == null) {
			if(keyboard == null) ShowKeyboard();
		}
		else {
				MainGame.player.SpendRes(
					new StatCriSpend("leaderboard_order_refresh_" + MainGame.player.leaderbords.cur_leaderbord.leaderbord_info.id,1),
					new GameRes(0, 0, 0, 0, 0, MainGame.player.leaderbords.cur_leaderbord.leaderbord_info.GetRefreshPrice())
					, OnDoRefreshOrders, null);
		}
	}

	void OnDoRefreshOrders() {
		Debug.Log("[LeaderboardDialog]:OnDoRefreshOrders()");
		DoRefreshOrders();
		SwitchTab(current_tab);
		// обновляем кнопку внизу в рамках таба 2 с заказами, тк там разная цена
		RedrawLeaderboardParticipateButton();
	}

	/// <summary>
	/// Before joining, the button reads "take part" and is always shown. After joining it shows the
	/// refresh price and is visible only on the orders tab and only when the price is not -1.
	/// </summary>
	void RedrawLeaderboardParticipateButton() {
		Debug.Log("[LeaderboardDialog]:RedrawLeaderboardParticipateButton()");
		if (MainGame.player.leaderbords.cur_state == Leaderboards.ST_WAIT_TO_START_LEADERBORD
				|| MainGame.player.leaderbords.cur_leaderbord == null)
		{
			scene.GetElementByName("btn_take_part_txt").SetText(GJL.L("LB_TAKE_PART"));
			ShowMainBtn(true);
		}
		else {

			int price = MainGame.player.leaderbords.cur_leaderbord.leaderbord_info.GetRefreshPrice();
			scene.GetElementByName("btn_take_part_txt").SetText(GJL.L("LB_REFRESH", price));
			ShowMainBtn(current_tab == TAB_ORDERS && price != -1);
		}
	}

	/// <summary>
	/// The local_top block, which shows the rows around the player under the top rows, is hidden
	/// first and shown again only when the player's position is past 9 and they are not first in
	/// the local list.
	/// </summary>
	void SetTopVis(bool v) {
		Debug.Log("[LeaderboardDialog]:SetTopVis()");
		foreach (GJGUIScene item in items) {
			item.visible = v;
		}
		scene.SetGroupVisible("top", v);
		scene.SetGroupVisible("local_top", false);
		if(MainGame.player.leaderbords != null 
			&& MainGame.player.leaderbords.cur_leaderbord != null 
			&& MainGame.player.leaderbords.cur_leaderbord.position > 9
			&& local_top_offset>0) {
			scene.SetGroupVisible("local_top", v);
		}
	}
	
	void SetOrdersVis(bool v) {
		Debug.Log("[LeaderboardDialog]:SetOrdersVis()");

		foreach (GJGUIScene item in orders_items) {
			item.visible = v;
		}
	}

	/// <summary>
	/// Showing prizes also rebuilds the current reward list. The list buttons are shown only after
	/// joining.
	/// </summary>
	void SetPrizesVis(bool v) {
		Debug.Log("[LeaderboardDialog]:SetPrizesVis()");

		foreach (GJGUIScene item in prize_items) {
			item.visible = v;
		}
		SwitchPrizesList(current_rew_list);
		if (MainGame.player.leaderbords.cur_state == Leaderboards.ST_WAIT_TO_START_LEADERBORD
				|| MainGame.player.leaderbords.cur_leaderbord == null) {
			scene.SetGroupVisible("reward_btns", false);
		}
		else {
			scene.SetGroupVisible("reward_btns", v);
		}
	}

	/// <summary>
	/// Scroll inertia for the current tab: the top list has its own, and every other tab uses
	/// prize_pos.
	/// </summary>
	GJInertia pos {
		get {
			if (current_tab == TAB_TOP) {
				return top_pos;
			}
			return prize_pos;
		}
	}

	/// <summary>
	/// Central redraw, called from the buttons, the callbacks and Update. It does nothing but show
	/// a loading header for n == -1 or while a score submit is waiting. Otherwise it swaps the
	/// button sprites, stops the scroll of the tab being left, sets the visibility of each pool,
	/// refills the chosen list and redraws the main button. A tab that needs a joined leaderboard
	/// shows a message in its place.
	/// </summary>
	void SwitchTab(int n) {
		Debug.Log("[LeaderboardDialog]:SwitchTab()");

		UpdateLBDescription();

		scene.SetGroupVisible("top", false);

		if(n == -1 || MainGame.player.leaderbords.waitingToSubmitScore) // очистить вкладки перед тем, как отправить счёт
		{
			Debug.LogWarning("waitingToSubmitScore: " + MainGame.player.leaderbords.waitingToSubmitScore);
			scene.GetElementByName("txt_header").SetText(GJL.L("LB_LOADING_HDR"));
			SetTopVis(false);
			SetPrizesVis(false);
			SetOrdersVis(false);
			return;
		}


		// Entering the top tab from another tab sends new requests. The list is drawn from the
		// data held now, and OnLeaderboardTopReceived redraws it when the reply comes.
		if(n == 1 && current_tab!=1) {
			///в таблицу всегда будет запрашиваться, но не будет ждать ответа от сервера
			SyncronizeTops100();
			SyncronizeTopsNear();
			SyncronizeScore();
		}

		string up_btn_img = "hint_button";
		string down_btn_img = "hint_button_down";

		if (GlobalPrefs.retina_phone) {
			up_btn_img = "i_button_yellow_s_02";
			down_btn_img = "i_button_pink_s_02";
		}

		// Uses the old current_tab, so the button of the tab being left gets its raised sprite
		// back before current_tab changes.
		scene.GetElementByName("btn_" + (current_tab + 1)).SetSprite(up_btn_img);

		// Stops the inertia of the list being left so it does not keep moving in the background.
		if (current_tab == TAB_TOP) {
			top_pos.Kick(0.0f);
		}
		if (current_tab == TAB_PRIZES) {
			prize_pos.Kick(0.0f);
		}



		// On the orders tab the main button is moved down 20 units, below the 2x2 grid of cards.
		if(n==2) {
			scene.GetElementByName("btn_take_part").user_dy = 20;
			scene.UpdatePosition();
		}
		else {
			scene.GetElementByName("btn_take_part").user_dy = 0;
			scene.UpdatePosition();
		}


		current_tab = n;
		scene.GetElementByName("btn_" + (current_tab + 1)).SetSprite(down_btn_img);
		scene.GetElementByName("mid_text").visible = false;
		SetTopVis(n == TAB_TOP);
		SetPrizesVis(n == TAB_PRIZES);
		if (n == TAB_ORDERS && MainGame.player.leaderbords.cur_leaderbord == null) {
			scene.GetElementByName("mid_text").visible = true;
			scene.GetElementByName("mid_text").SetText(GJL.L("LB_NO_ORDERS_FOR_NOOBS"));
			SetOrdersVis(false);
		}
		else if (n == TAB_TOP && MainGame.player.leaderbords.cur_leaderbord == null) {
			scene.GetElementByName("mid_text").visible = true;
			scene.GetElementByName("mid_text").SetText(GJL.L("LB_NO_TOP_FOR_NOOBS"));
			SetTopVis(false);
		}
		else {
			// While the player's new score has not yet appeared in the list data, the top rows
			// stay hidden behind a loading message.
			if(wait_for_submit && current_tab == 1)
			{
				SetTopVis(false);
				scene.GetElementByName("mid_text").visible = true;
				scene.GetElementByName("mid_text").SetText(GJL.L("BANK_LOADING"));
			}

			SetOrdersVis(n == TAB_ORDERS);
			if (n == TAB_PRIZES) {
				// Scroll range in pixels for the rewards. Example: 7 rewards give 120 * (7 - 3) =
				// 480; three or fewer give zero or a negative end.
				prize_pos.SetRangeNoPosChange(0.0f, PRIZE_ITEMS_INTERVAL * (rewards_list.Count - PRIZE_ITEMS_ON_SCREEN));
				RefillAllItems();
			}
			if (n == TAB_ORDERS) {
				FillOrders();
			}
			if (n == TAB_TOP) {
				// Example: 100 players give a range of (100 - 10) * 40 = 3600.
				top_pos.SetRangeNoPosChange(0.0f, (top_items.Count - ITEMS_ON_SCREEN) * ITEMS_INTERVAL);
				RefillAllItems();
			}
		}

		scene.GetElementByName("txt_header").SetText(GJL.L("LB_HDR_" + n));


		RedrawLeaderboardParticipateButton();
		OnWindowMoved();


	}

	/// <summary>
	/// Selects reward list n, swaps the two button sprites and rebuilds rewards_list from
	/// lbi.rewards, then goes back to the first prize row.
	/// </summary>
	void SwitchPrizesList(int n) {
		Debug.Log("[LeaderboardDialog]:SwitchPrizesList()");
		string up_btn_img = "hint_button";
		string down_btn_img = "hint_button_down";
		
		if(GlobalPrefs.retina_phone) {
			up_btn_img = "i_button_yellow_s_02";
			down_btn_img = "i_button_pink_s_02";
		}

		scene.GetElementByName("btn_rew_" + current_rew_list).SetSprite(up_btn_img);
		current_rew_list = n;
		scene.GetElementByName("btn_rew_" + current_rew_list).SetSprite(down_btn_img);


		if(lbi.rewards == null) {
			Debug.LogError("lbi.rewards is null");
			return;
		}
		
		rewards_list.Clear();
		foreach (LeadreBordRew r in lbi.rewards) {
			// && binds tighter than ||, so list 0 takes entries with a place and list 1 takes
			// entries with start_place -1 (score thresholds).
			if (current_rew_list == LIST_RANK_REW && r.start_place != -1 || 
				current_rew_list == LIST_PROGR_REW && r.start_place == -1) {
				rewards_list.Add(r);
			}
		}
		prize_pos.SetRangeNoPosChange(0.0f, PRIZE_ITEMS_INTERVAL * (rewards_list.Count - PRIZE_ITEMS_ON_SCREEN));
		// The pos property depends on the current tab, so both this and prize_pos are reset in
		// case this is called while the top tab is current.
		pos.SetPosImmidiate(0.0f);
		prize_pos.SetPosImmidiate(0.0f);
		ScrollPane(0);
		RefillAllItems();
	}

	/// <summary>
	/// Replaces the order in slot i with a random one from the pool that is not in another slot.
	/// The slot is cleared first, so the order it held may be drawn again. If every pool id is in
	/// use, the slot stays -1 and FillOrders later hides its card.
	/// </summary>
	void RefreshOneOrder(int i) {
		Debug.Log("[LeaderboardDialog]:RefreshOneOrder()");
		// обнуляем счётчик
		MainGame.player.leaderbords.cur_leaderbord.cur_orders[i] = -1;
		MainGame.player.leaderbords.cur_leaderbord.cur_order_time[i] = -1;
		// A working copy of the pool, so that ids found to be in use can be removed without
		// changing lbi.orders.
		List<int> orders_pool_limit = new System.Collections.Generic.List<int>(lbi.orders);
		while(orders_pool_limit.Count > 0){
			int rndid = orders_pool_limit[Random.Range(0, orders_pool_limit.Count)];
			if (MainGame.player.leaderbords.cur_leaderbord.cur_orders.Contains(rndid)) {
				orders_pool_limit.Remove(rndid);
				continue;
			}
			else {
				MainGame.player.leaderbords.cur_leaderbord.cur_orders[i] = rndid;
				break;
			}
		}
	}

	/// <summary>
	/// Picks up to four distinct orders at random from the pool; a pool of two gives two orders.
	/// </summary>
	List<LeaderOrder> GenerateNewRandomListOfOrders() {
		Debug.Log("[LeaderboardDialog]:GenerateNewRandomListOfOrders()");
		List<LeaderOrder> res = new List<LeaderOrder>();
		List<int> orders_pool_limit = new System.Collections.Generic.List<int>(lbi.orders);
		while(orders_pool_limit.Count > 0 && res.Count < 4) {
			LeaderOrder lo = GetLeaderOrderByID(orders_pool_limit[Random.Range(0, orders_pool_limit.Count)]);
			res.Add(lo);
			orders_pool_limit.Remove(lo.id);
		}
		return res;
	}

	/// <summary>
	/// Linear search of the game data by id; an unknown id, including the -1 of an empty slot, is
	/// logged and gives null.
	/// </summary>
	static LeaderOrder GetLeaderOrderByID(int order_id) {
		Debug.Log("[LeaderboardDialog]:GetLeaderOrderByID()");
		foreach (LeaderOrder node in MainGame.game_data.leader_order) {
			if (node.id == order_id) {
				return node;
			}
		}

		Debug.LogError("Leaderboard id=" + order_id + " not found in game balance!"); 
		return null;
	}

	/// <summary>
	/// Fills each of the four cards from the player's order slots. Slots past the size of the pool
	/// are hidden, a lock that has run out is renewed first, and an unknown order hides its card.
	/// </summary>
	void FillOrders() {
		Debug.Log("[LeaderboardDialog]:FillOrders()");


		Debug.LogWarning("FillOrders");
		for (int j = 0; j < 4; j++) {
			GJGUIScene item = orders_items[j];

			if (j >= lbi.orders.Count) {
				item.visible = false;
			}
			else {
				item.visible = true;
				//renew if time expired
				if (MainGame.player.leaderbords.cur_leaderbord.cur_order_time[j] != -1
						&& MainGame.player.leaderbords.cur_leaderbord.GetLeftTimeForOrder(j) < 0) {
					RefreshOneOrder(j);
				}

				// logic begin
				LeaderOrder order = GetLeaderOrderByID(MainGame.player.leaderbords.cur_leaderbord.cur_orders[j]);
				if(order == null) {
					item.visible = false;
					continue;
				}
				GameRes rew = order.rew;
				if (rew == null) {
					Debug.LogError("Order reward is null, order #" + order.id);
					continue;
				}
				DrawOrderItem(j, order);
				// logic end
			}
		}
	}

	/// <summary>
	/// Fills every pooled row of the current list with the data entry at the first-row offset plus
	/// the row's index, e.g. offset 2 makes row 0 show entry 2.
	/// </summary>
	void RefillAllItems() {
		Debug.Log("[LeaderboardDialog]:RefillAllItems()");
		int total = current_tab == TAB_TOP ? TOTAL_ITEMS : TOTAL_PRIZE_ITEMS;
		int offset = current_tab == TAB_TOP ? item_offset : prize_item_offset;
		for (int i = 0; i < total; i++) {
			int real_item = offset + i;
			FillItem(i, real_item);
		}
	}

	#region MOUSE Events
		/// <summary>
		/// Records a press inside the list area. The stored y has the current scroll value taken
		/// away, so that the y of a later move minus it gives the new absolute scroll value.
		/// </summary>
		public void OnMouseDown() {
			Debug.Log("[LeaderboardDialog]:OnMouseDown()");
			if(closing) return;


			Vector2 pos = GJGUIEngine.MousePos();
			if (click_area.Contains(pos)) {
				Debug.LogWarning("Ach Down in area, pos "+this.pos.pos);
				mouse_down = mouse_down_items = true;
				mouse_down_pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y - this.pos.pos);
			}
		}

		/// <summary>
		/// Ends a drag and hands the release to the inertia so that it can carry the scroll on.
		/// </summary>
		public void OnMouseUp() {
			Debug.Log("[LeaderboardDialog]:OnMouseUp()");
			mouse_down_items = mouse_down = false;
			

			was_dragged = false;

			pos.MouseUp();

		}

		/// <summary>
		/// Drags the current list once the pointer has moved at least the move threshold. The y of
		/// diff_vector is used as the new scroll position, e.g. scroll 240, press at y 500 (stored
		/// 260) and move to y 520 give 260. The orders tab does not scroll, and a range whose start
		/// is not below its end ignores the drag.
		/// </summary>
		public void OnMouseMove(float x, float y) {
			Debug.Log("[LeaderboardDialog]:OnMouseMove()");
			if(closing) return;
			if(current_tab == TAB_ORDERS) return;

			Vector2 pos = new Vector2(x, y);
				Vector2 diff_vector = pos - mouse_down_pos;
				

				Vector2 range = this.pos.GetRange();
				if(range.x >= range.y)
					return;

				if (mouse_down_items) {
					if (diff_vector.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD) {
						was_dragged = true;
					}
					if (!was_dragged) {
						return;
					}
					ScrollPane((int)diff_vector.y);
					this.pos.pos = diff_vector.y;
				}
		}
	#endregion

	/// <summary>
	/// Rebuilds the clip rectangle from the window's current world position so that the rows stay
	/// cut to the list area after the window moves.
	/// </summary>
	void OnWindowMoved() {
		if(back.go!=null)
		{
			Debug.Log("[LeaderboardDialog]:OnWindowMoved()");
			float item_int = current_tab == TAB_TOP ? ITEMS_INTERVAL : PRIZE_ITEMS_INTERVAL;
			float items_on_screen = current_tab == TAB_TOP ? LeaderboardDialog.ITEMS_ON_SCREEN : LeaderboardDialog.PRIZE_ITEMS_ON_SCREEN;
			items_on_screen = LeaderboardDialog.ITEMS_ON_SCREEN;
			item_int = ITEMS_INTERVAL;
			float y_add = (current_tab == TAB_TOP) ? ITEMS_INTERVAL : 0;
			if (current_tab == TAB_TOP) {
				//Могушее сломаться место!!!
				items_area = new Rect(-GlobalPrefs.screen_width / 2, back.go.transform.position.y - ITEMS_Y - y_add, GlobalPrefs.screen_width, items_on_screen * item_int - 10 - y_add);
			}
			else {
				items_area = new Rect(-GlobalPrefs.screen_width / 2, back.go.transform.position.y - ITEMS_Y - y_add, GlobalPrefs.screen_width, items_on_screen * item_int - 10 - y_add);
			}
			all_items.ChangeClipRect(items_area);
		}
	}

	/// <summary>
	/// Turns scroll value yy into the first data entry shown and a pixel shift for the pooled rows
	/// of the current list. Example on prizes: yy 250 gives offset floor(250 / 120) = 2 and shift
	/// 250 - 240 = 10, so row n is drawn at back.y + 87 - 10 + n * 120. Rows are refilled only when
	/// the offset changes.
	/// </summary>
	void ScrollPane(int yy) {
		Debug.Log("[LeaderboardDialog]:ScrollPane()");
		if (current_tab == TAB_TOP) {
			yy = GlobalPrefs.retina_phone ? 0 : 0;
		}
		int n = 0;
		int offs = current_tab == TAB_TOP ? item_offset : prize_item_offset;
		float item_int = current_tab == TAB_TOP ? ITEMS_INTERVAL : PRIZE_ITEMS_INTERVAL;
		int new_item_offset = (int)Mathf.Floor(yy * 1f / item_int);
		if (current_tab == TAB_TOP) {
			item_offset = new_item_offset;
		} else {
			prize_item_offset = new_item_offset;
		}
		// A negative scroll would give a negative offset, so both offsets are held at 0 or more.
		if (item_offset < 0) {
			item_offset = 0;
		}
		if (prize_item_offset < 0) {
			prize_item_offset = 0;
		}
		int add_yy = (int)(yy - ((current_tab == TAB_TOP) ? item_offset : prize_item_offset) * item_int);
		// On the top tab the rows start one interval lower than on the prizes tab.
		if (current_tab == TAB_TOP) {
			n++;
		}

		foreach (GJGUIScene item in (current_tab == TAB_TOP) ? items : prize_items) {
			item.draw_offset_y = (int)(back.y + ITEMS_Y - add_yy + n * item_int);
			n++;
			item.UpdatePosition();
		}
		scene.UpdatePosition();
		if (new_item_offset != offs) {
			RefillAllItems();
			offs = new_item_offset;
		}
	}

	/// <summary>
	/// Removes the score handler and ends any submit wait before closing. closing stops the mouse
	/// handlers from acting during the close animation.
	/// </summary>
	public override void Close() {
		MainGame.player.leaderbords.OnScoreUpdated -= UpdateLBDescription;
		MainGame.player.leaderbords.waitingToSubmitScore = false;
		Debug.Log("[LeaderboardDialog]:Close()");
		ShowWaitingCircle(false);
		closing = true;
		base.Close();
		visible = false;
		GameGUI.HideAllTutorialArrows();
		MainGame.ShowWaitingCircle(false);
	}

	/// <summary>
	/// Fills pooled row n with data entry real_n of the current tab, or hides it when real_n is
	/// past the end of the data. Prize rows show the icon, the place or score range and a done mark
	/// for score rewards that have been received. Top rows show the player list, with the local
	/// block in place when the player is ranked outside the first ten.
	/// </summary>
	public void FillItem(int n, int real_n) {
		Debug.Log("[LeaderboardDialog]:FillItem()");
		Debug.Log("---------w " + wait_for_submit + " sw " + wait_for_submit_switched);
		if (lbi.rewards == null) {
			Debug.LogError("lbi.rewards is null");
			return;
		}

		GJGUIScene item = current_tab == TAB_TOP ? items[n] : prize_items[n];
		switch (current_tab) {
		case TAB_PRIZES:
			if (real_n >= rewards_list.Count) {
				Debug.Log("Set  " + real_n + " to invis");
				item.visible = false;
				return;
			}
			item.visible = true;
			LeadreBordRew r = rewards_list[real_n];

			if(r.rew == null) {
				Debug.LogWarning("r.rew is null!");
				return;
			}

			GJGUIElement icon = item.GetElementByName("icon");
			// Swaps the icon sprite out of and back into the clipping group, so that the new
			// sprite is cut to the list area too.
			if (all_items.exclipping != null) {
				all_items.RemoveSpriteFromClipping(icon.spr);
			}
			icon.SetSprite(r.rew.rew_icon);
			if (all_items.exclipping != null) {
				all_items.AddSpriteToClipping(icon.spr);
			}
			GJGUIElement done = item.GetElementByName("done");
			bool done_vis = false;
			item.GetElementByName("done_txt").visible = done_vis;
			done.visible = done_vis;

			// start_place -1 marks a score reward, start equal to end marks one place, and
			// anything else marks a range of places.
			if (r.start_place == -1) {
				
				item.GetElementByName("txt_desc").SetText(GJL.L("LB_SCORE", r.score_count));
				if (MainGame.player.leaderbords.cur_leaderbord != null
						&& MainGame.player.leaderbords.cur_leaderbord.revard_you_get.Contains(r.rew.id)) {

						GJGUIElement done1 = item.GetElementByName("done");
						done_vis = true;
						item.GetElementByName("done_txt").visible = done_vis;
						done1.visible = done_vis;
				}
			}
			else if (r.start_place == r.end_place) {
				item.GetElementByName("txt_desc").SetText(GJL.L("LB_PRIZE_PLACE", r.start_place));
			}
			else {
				item.GetElementByName("txt_desc").SetText(GJL.L("LB_PRIZE_PLACES", r.start_place + " - " + r.end_place));
			}


			// With no reward text, the header uses the name of the first resource of the reward.
			if(r.rew.rew_txt == string.Empty) {
				item.GetElementByName("txt_header").SetText(GJL.L(r.rew.rew.GetResourcesDescription()[0].name));
			}
			else {
				item.GetElementByName("txt_header").SetText(GJL.L(r.rew.rew_txt));
			}



			break;
		case TAB_TOP:
			if (real_n >= top_items.Count) {
				item.visible = false;
				return;
			}
			item.visible = true;
			LeaderBoardScore lbs = top_items[real_n];
			item.GetElementByName("nickname").SetText(lbs.name);
			item.GetElementByName("pos").SetText(lbs.position + string.Empty);
			item.GetElementByName("score").SetText(lbs.score + string.Empty);
			if (lbs.IsMe()) {
				// The player's row refreshes cur_score, which is how Update finds out that a new
				// score has reached the list.
				cur_score = lbs.score;
			}
			item.GetElementByName("back").spr.color = lbs.IsMe() ? new Color(1.1f, 1.1f, 1.1f, 1.0f) : new Color(0.9f, 0.9f, 0.9f, 1.0f);

			Debug.Log("Leaderboard player local pos: " + local_top_offset);
			Debug.Log("Leaderboard player pos: " + MainGame.player.leaderbords.cur_leaderbord.position);
			// When the player is past place 9, rows 4 and 5 and every row past 8 are hidden, and
			// rows 6 to 8 show local_top_items[real_n - 7 + local_top_offset]. Example: offset 3
			// puts local entries 2, 3 and 4 in rows 6, 7 and 8, so the player is in row 7.
			if(MainGame.player.leaderbords.cur_leaderbord.position > 9
				&& local_top_offset != -1) {

				if(real_n==5 ||
					real_n==4 || //доп разделяющие строки
					real_n>8 || //скролл
					real_n-5-2+local_top_offset >= local_top_items.Count) item.visible = false;
				if(real_n>5 && local_top_offset > 0 && real_n-5-2+local_top_offset < local_top_items.Count) {
					lbs = local_top_items[real_n-5-2+local_top_offset];
					item.GetElementByName("nickname").SetText(lbs.name);
					item.GetElementByName("pos").SetText(lbs.position + string.Empty);
					item.GetElementByName("score").SetText(lbs.score + string.Empty);
					if (lbs.IsMe()) {
						cur_score = lbs.score;
					}
					item.GetElementByName("back").spr.color = lbs.IsMe()
						? new Color(1.1f, 1.1f, 1.1f, 1.0f)
							: new Color(0.9f, 0.9f, 0.9f, 1.0f);
				}
			}

			// While a submit is waiting, every top row is hidden after it has been filled.
			if(wait_for_submit) // если нет результата - выключить отображение
			{
				item.visible = false;
				return;
			}

			break;
		}
	}


	/// <summary>
	/// Uses the country's flag sprite when it exists, and the "flag_Kingdom" sprite otherwise.
	/// </summary>
	void SetFlag(string f_name, GJGUIScene item) {
		Debug.Log("[LeaderboardDialog]:SetFlag()");
		string spr = string.Empty;
		if (LeaderBoardScore.HasFlag(f_name)) {
			spr = "flag_" + f_name;
		}
		else {
			spr = "flag_Kingdom";
		}
		item.GetElementByName("flag").SetSprite(spr);
	}

	/// <summary>
	/// Draws card i. It checks the order and its price and reward lists, shows the first item of
	/// the price with the player's count, the token reward and a lock with a countdown, and sets
	/// the card's buttons. Any missing part hides the card.
	/// </summary>
	void DrawOrderItem(int i, LeaderOrder order) {
		Debug.Log("[LeaderboardDialog]:DrawOrderItem()");
		GJGUIScene item = orders_items[i];
		item.GetElementByName("txt_income").SetText(GJL.L("INCOME"));
		item.GetElementByName("txt_name").SetText(GJL.L("LDR_ORDER_BTN"));
		item.AddListener("button", delegate() {
			OnOrderClicked(i);
		});


		if (order == null) {
			item.visible = false;
			Debug.LogError("Order is null!");
			return;
		}
		if (order.price == null) {
			item.visible = false;
			Debug.LogError("Order.price is null!");
			return;
		}
		if (order.rew == null) {
			item.visible = false;
			Debug.LogError("Order.rew is null!");
			return;
		}
		if (order.rew.items == null) {
			item.visible = false;
			Debug.LogError("Order.rew.items is null!");
			return;
		}
		if (order.price.items == null) {
			item.visible = false;
			Debug.LogError("Order.price.items is null!");
			return;
		}

		int time_requested = MainGame.player.leaderbords.cur_leaderbord.cur_order_time[i];
		// The card is free when the time since the slot's timestamp is at least the free refresh
		// period. A slot with -1 counts as current_timestamp + 1 and is free unless the period is
		// larger.
		bool lock_free_span = (GJCommon.current_timestamp - time_requested >= MainGame.player.leaderbords.cur_leaderbord.leaderbord_info.free_refresh_period);

		int item_id = order.price.items[0].item.id;
		GameItem item_node = MainGame.game_data.GetItem(item_id);
		if(item_node == null) {
			Debug.LogError("Leaderboard order item id=" + item_id + " not found in game balance!");
			item.visible = false;
			return;
		}

		if (item.IsElementPresent("info")) {
			item.AddListener("info", delegate() {
				ShowItemInfo(item_id, Close);
			});
		}

		if (item.IsElementPresent("icon")) {
			item.AddListener("icon", delegate() {
				ShowItemInfo(item_id, Close);
			});
		}

		string spr = GlobalPrefs.retina_phone ? "i_button_green_s_02" : "button_green_s_02";
		string spr1 = GlobalPrefs.retina_phone ? "i_button_gray_s_02" : "button_gray_s_02";

		if(item.IsElementPresent("button"))
		{
			// Green when the player has the price, gray otherwise.
			item.GetElementByName("button").SetSprite(MainGame.player.IsEnoughRes(order.price)
																							? spr
																							: spr1);
		}


		item.GetElementByName("icon").SetSprite(item_node.icon);

		item.GetElementByName("txt_header").SetText(GJL.L(item_node.name));
		item.GetElementByName("item_count").SetText(MainGame.player.resources.GetItemsCount(item_id) + "/" + order.price.items[0].count);

		item.GetElementByName("txt_inc1").SetText(GJL.CHAR_LB_TOKEN + " " + order.rew_tokens);



		// A locked card shows the countdown and hides its name and button, so it cannot be
		// fulfilled until the lock runs out.
		item.SetGroupVisible("g_lock", !lock_free_span);
		if (!lock_free_span) {
			item.GetElementByName("lock_txt").SetText(GJL.L("LEADRBOARD_RENEW") + "\n \n" + GameGUI.FormatTime(MainGame.player.leaderbords.cur_leaderbord.GetLeftTimeForOrder(i)));
		}
		item.GetElementByName("el_10").visible = !lock_free_span;
		item.GetElementByName("lock_txt").visible = !lock_free_span;
		item.GetElementByName("txt_name").visible = lock_free_span;
		item.GetElementByName("button").visible = lock_free_span;
	}



	/// <summary>
	/// Runs the close callback before showing the item info, so the leaderboard is closed when the
	/// info window opens.
	/// </summary>
	static void ShowItemInfo(int item_id, System.Action on_close) {
		Debug.Log("[LeaderboardDialog]:ShowItemInfo()");
		on_close();
		GameRes.ShowInfo(item_id, null);
	}

	/// <summary>
	/// Pays the price of the order in slot i; the exchange goes on only once SpendRes has
	/// succeeded.
	/// </summary>
	void OnOrderClicked(int i) {
		Debug.Log("[LeaderboardDialog]:OnOrderClicked()");
		Debug.Log("Order clicked: " + i);
		LeaderOrder order = GetLeaderOrderByID(MainGame.player.leaderbords.cur_leaderbord.cur_orders[i]);
		MainGame.player.SpendRes(new StatCriSpend("leaderboard_order_" + order.id, 1), order.price,
			delegate() {
				OnOrderExchangePressed(i);
			}, null);
	}

	/// <summary>
	/// Credits the order's tokens, marks the quest objective and starts the submit wait. SwitchTab
	/// then shows the loading state until OnScoreUpdated reports status 1 or 2.
	/// </summary>
	void OnOrderExchangePressed(int i) {
		Debug.Log("[LeaderboardDialog]:OnOrderExchangePressed()");
		Debug.Log("OnOrderExchangePressed: " + i);
		LeaderOrder order = GetLeaderOrderByID(MainGame.player.leaderbords.cur_leaderbord.cur_orders[i]);

		MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_MAKEORDER_LEADER, order.id);

		MainGame.player.leaderbords.AddScore(order.rew_tokens, order, i);
			ShowWaitingCircle(true);

			MainGame.player.leaderbords.waitingToSubmitScore = true;

			UpdateLBDescription(0);
			SwitchTab(current_tab);
	}

	// обновить данные
	// отдать callback
	public static void OnLeaderboardTopReceived() {
		Debug.Log("[LeaderboardDialog]:OnLeaderboardTopReceived()");

		// These assignments take the lists held by the leaderboard info as they are, so later
		// changes to those lists show up here.
		local_top_items = MainGame.player.leaderbords.cur_leaderbord.leaderbord_info.local_score;
		top_items = MainGame.player.leaderbords.cur_leaderbord.leaderbord_info.top100;

		if(local_top_items.Count > 0) {
			Debug.Log("Leaderboard player pos: " + MainGame.player.leaderbords.cur_leaderbord.position);
			for(int i = 0; i<local_top_items.Count; i++)
			{
				if(local_top_items[i].IsMe()) {
					local_top_offset = i;
					break;
				}
			}
			Debug.Log("local_top_offset pos: " + local_top_offset);
		}

		if(me == null) return;
		me.OnTop100Redraw();
	}

	/// <summary>
	/// Redraws only while the top tab is shown; other tabs read the new data when they switch to
	/// it.
	/// </summary>
	protected void OnTop100Redraw() {
		Debug.Log("[LeaderboardDialog]:OnTop100Redraw()");
		if(current_tab != TAB_TOP) return;
		SwitchTab(current_tab);

	}

	/// <summary>
	/// Clears me once the close animation has ended, so a new dialog can register itself, and
	/// destroys the group of pooled rows.
	/// </summary>
	protected override void CloseDone () {
		Debug.Log("[LeaderboardDialog]:CloseDone()");
		base.CloseDone();
		me = null;
		visible = false;
		all_items.Destroy();
	}

	public static void OnScoreSubmitted() {
		Debug.Log("[LeaderboardDialog]:OnScoreSubmitted()");
		MainGame.player.leaderbords.RequestNearTop();
	}

	/// <summary>
	/// Replaces every order slot with up to four new random orders, each with time -1 meaning no
	/// lock. The two lists stay index-aligned.
	/// </summary>
	void DoRefreshOrders() {
		Debug.Log("[LeaderboardDialog]:DoRefreshOrders()");

		MainGame.player.leaderbords.cur_leaderbord.cur_orders.Clear();
		MainGame.player.leaderbords.cur_leaderbord.cur_order_time.Clear();
		List<LeaderOrder> new_orders = GenerateNewRandomListOfOrders();
		for (int i = 0; i < new_orders.Count; i++) {
			MainGame.player.leaderbords.cur_leaderbord.cur_orders.Add(new_orders[i].id);
			MainGame.player.leaderbords.cur_leaderbord.cur_order_time.Add(-1);
		}
	}

	/// <summary>
	/// After the appear animation it either shows the loading state or scrolls the top list to the
	/// player. When another tab is current it switches to the top tab to set the scroll and then
	/// switches back, so the top list is already placed later.
	/// </summary>
	protected override void ShowDone() {
		Debug.Log("[LeaderboardDialog]:ShowDone()");
		base.ShowDone();
		
		// очищаем вкладки перед последующим обновлением
		if(waiting)
		{
			SwitchTab(-1);
			MainGame.ShowWaitingCircle(true);
		}
		else
		{
			int nx=GetMyTopScrollPos();
			if(current_tab!=TAB_TOP) {
				int c_t=current_tab;
				SwitchTab(TAB_TOP);
				if(nx!=-1) {
					top_pos.SetPosImmidiate(nx);
					ScrollPane((int)top_pos.pos);
				}
				SwitchTab(c_t);
			}
			if(current_tab==TAB_TOP && nx!=-1) {
				top_pos.SetPosImmidiate(nx);
				ScrollPane((int)top_pos.pos);
			}	
		}
	}
	
	/// <summary>
	/// Opens the system keyboard with the current input; UpdateInputString polls it every frame.
	/// </summary>
	protected void ShowKeyboard() {
		Debug.Log("[LeaderboardDialog]:ShowKeyboard()");
		keyboard = TouchScreenKeyboard.Open(input_code, TouchScreenKeyboardType.Default, false, false, false, false);
		
		Debug.Log("Showing keyboard = "+keyboard);
	}
	
	/// <summary>
	/// True only when every character is a Latin letter, a digit, an underscore, a hyphen or a
	/// space. An empty string passes, and the length rule in OnKeyboardOK catches it.
	/// </summary>
	public static bool CheckNickname(string s) {
		Debug.Log("[LeaderboardDialog]:CheckNickname()");
		string allowed_letters = "qazxswedcvfrtgbnhyujmkiolpQAZXSWEDCVFRTGBNHYUJMKIOLP1234567890_- ";
		for (int i = 0; i < s.Length; i++) {
			if (allowed_letters.IndexOf(s[i]) == -1)
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Checks the nickname and joins the leaderboard with it. On an error it shows a window whose
	/// callback opens the leaderboard again. Example: "ab" fails the four-character minimum and
	/// "Ann!" fails the character check.
	/// </summary>
	protected void OnKeyboardOK() {
		
		try
		{
			Debug.Log("[LeaderboardDialog]:OnKeyboardOK()");
			if (!CheckNickname(input_code))
			{
				new SimpleWindow(GJL.L("LB_NICKERR_HDR"), GJL.L("LB_NICKERR_TXT"), GJL.L("OK"), null, false, false, delegate() {
					GameGUI.ShowLeaderboard();
				});
				return;
			}
			
			if (input_code.Length < MIN_NICK_LENGTH) {
				new SimpleWindow(GJL.L("LB_NICKERR_HDR"), GJL.L("LB_NICKERR_TXT_LEN", MIN_NICK_LENGTH), GJL.L("OK"), null, false, false, delegate() {
					GameGUI.ShowLeaderboard();
				});
				return;
			}
			
			// Joining is followed at once by the first set of orders and a request for the rows
			// near the player.
			MainGame.player.leaderbords.StartLeaderbord(lbi, input_code);
			DoRefreshOrders();
			MainGame.player.leaderbords.RequestNearTop();
			
			RedrawLeaderboardParticipateButton();
			
			SwitchTab(current_tab);
		} catch(System.Exception ex)
		{
			Debug.LogWarning("Error: " + ex + " MainGame.player.leaderbords: " + MainGame.player.leaderbords + " Input_code: " + input_code);
		}
	}
	
	/// <summary>
	/// Keeps the last non-empty keyboard text. When the keyboard is done it is cleared before
	/// OnKeyboardOK runs, and a keyboard that is no longer active is cleared without a submit.
	/// </summary>
	protected void UpdateInputString() {
		try
		{
			if (keyboard != null) {
				
				Debug.Log("[LeaderboardDialog]:UpdateInputString()");
				if (!string.IsNullOrEmpty(keyboard.text)) {
					input_code = keyboard.text;
				}
				if (keyboard.done) {
					keyboard = null;
					OnKeyboardOK();
				}
				if (keyboard != null && !keyboard.active) {
					keyboard = null;
				}
			}
		} catch(System.Exception ex)
		{
			Debug.LogWarning("keyboard: "  + keyboard + " Error: " + ex);
		}
	}

	/// <summary>
	/// Closes the dialog and shows a connection warning unless the network is up and prices have
	/// loaded.
	/// </summary>
	public void IsInternetAvalible()
	{

		if(RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up && MainGame.prices.has_data)
		{
				Debug.Log("");
		}
		else
		{
			Debug.LogWarning("internet_connevtion_ok = " + RefFactory.CurrentNetworkStatus);
			Close();
			new SimpleWindow(GJL.L("INTERNET_PROBLEM_HDR"), GJL.L("INTERNET_PROBLEM_SOCIAL_TXT"),
			                                          string.Empty, null, false, true, null);
		}
	}

	/// <summary>
	/// Per-frame work that runs only while the dialog is visible: the submit-wait check, the timer
	/// every tenth frame, the inertia scroll when no drag is active, the end of the initial load,
	/// and the polling of the nickname keyboard.
	/// </summary>
	public void Update() {
		if (!visible) {
			return;
		}

		if(MainGame.player.leaderbords.cur_leaderbord != null )
		{
			// A stored score above the last listed one means the submit has not reached the list
			// yet. When they match again, the tab is redrawn once to show the rows.
			if(cur_score < MainGame.player.leaderbords.cur_leaderbord.score)
			{
				wait_for_submit = true;
				wait_for_submit_switched = false;
			}
			else if(!wait_for_submit_switched)
			{
				wait_for_submit = false;
				wait_for_submit_switched = true;
				SwitchTab(current_tab);
			}
		}

		// TOTAL_ITEMS is 10, so the timer is refreshed on every tenth frame.
		if(++update_counter % TOTAL_ITEMS == 0)
			UpdateTimer();

		if(me!=null && me.mouse_down_items==false && me.pos.Update()) {
			me.ScrollPane((int)me.pos.pos);
		}

	
		// While waiting for the load, each frame checks the data and moves to the prizes tab once
		// it is up to date.
		if(waiting)
		{
			Debug.Log("IsLeaderboardLoaded?");
			if(IsLeaderboardLoaded())
			{
				Debug.Log("IsLeaderboardLoaded");
				Debug.Log("Switch to prizes");
				MainGame.ShowWaitingCircle(false);
				SwitchTab(TAB_PRIZES);
				waiting = false;
			}
		}

		
		UpdateInputString();


	}
	
	/// <summary>
	/// Switches to the orders tab only if it is not already shown, which avoids a redundant full
	/// redraw.
	/// </summary>
	public void OpenOrdersTab() {
		Debug.Log("[LeaderboardDialog]:OpenOrdersTab()");
		if(current_tab != TAB_ORDERS)
		{
			SwitchTab(TAB_ORDERS);
		}
	}
}
