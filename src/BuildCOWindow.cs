/*
 * Shows a window listing up to three requirements for finishing a city object's build phase. Each
 * unmet requirement gets a button to buy it for a price or, for friend slots, to request a friend.
 * The constructor draws the "build_co" scene, sets its texts, calls Redraw and wires the three
 * donate buttons. Redraw recomputes every slot from the resource descriptions and is re-run after
 * each successful donation. The build button spends the phase price, and OnBuild then starts the
 * build phase and closes. The static me points at the open window and is cleared as soon as
 * closing starts.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class BuildCOWindow
{
	#region Data
	private GameRes res;
	private CityObject co;

	/// <summary>
	/// Null after CloseImmidiate; methods that touch it guard on this.
	/// </summary>
	private GJGUIScene scene = null;

	private List<int> donate_prices;

	/// <summary>
	/// Descriptions from the last Redraw. Slot n maps to reslist[n - 1] in ShowInfo and
	/// OnDonateButtonClicked.
	/// </summary>
	private List<GameResDescription> reslist;
	#endregion

	public BuildCOWindow(CityObject co, GameRes gameres)
	{
		this.co = co;
		me = this;
		res = gameres;

		scene = GJGUIEngine.DrawScene("build_co", 0, 0, 1);
		BigDialog.cur_scene = scene;

		scene.AddListener("close", OnClosePressed, true);
		scene.AddListener("build", OnBuildClick);

		scene.GetElementByName("txt_header").SetText(GJL.L(co.data.all_name));
		scene.GetElementByName("btn_txt").SetText(GJL.L(co.data.all_finish_build_locale));
		if (co.data.all_build_title == string.Empty) {
			scene.GetElementByName("sub_txt").SetText(GJL.L("BUILD_CO_REQUIRED"));
		} else {
			scene.GetElementByName("sub_txt").SetText(GJL.L(co.data.all_build_title));
		}

		// On retina phones the buy_ labels are never touched, here or in Redraw.
		if (!GlobalPrefs.retina_phone) {
			scene.GetElementByName("buy_1").SetText(GJL.L("BUY"));
			scene.GetElementByName("buy_2").SetText(GJL.L("BUY"));
			scene.GetElementByName("buy_3").SetText(GJL.L("BUY"));
		}

		Redraw();

		// These are wired once with constant slot numbers, so they read the reslist from the
		// latest Redraw at click time.
		scene.AddListener("dbtn_1", () => OnDonateButtonClicked(1));
		scene.AddListener("dbtn_2", () => OnDonateButtonClicked(2));
		scene.AddListener("dbtn_3", () => OnDonateButtonClicked(3));

		GameScriptEngine.OpenedBuildCOWindow(co.id);

		scene.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP, 0.4f);
		Sound.Play(Sound.SND_OPEN_DIALOG);
	}

	public void DoClose()
	{
		OnClose();
	}

	private void Redraw()
	{
		donate_prices = new List<int>();

		reslist = res.GetResourcesDescription();
		int num = 0;

		CityObjectPhase phase;
		// While the object is changing phase, requirements come from the next phase instead of the
		// current one.
		if (co.IsObjectInChangingPhase()) {
			phase = co.GetNextBuildPhase();
		} else {
			phase = co.GetCurBuildPhase();
		}

		if (phase != null) {
			phase.AddFriendToResDescription(reslist);
		} else {
			Debug.LogError("блджадж");
		}

		// The factories copy the slot number into their own parameter. Lambdas capturing num
		// directly would all see its final value after the loop.
		Func<int, int, Action> add_on_friend_icon_click = (nn, tt) => { return () => RequestFrind(nn, tt); };
		Func<int, Action> add_on_item_info_icon_click = (nn) => { return () => ShowInfo(nn); };

		foreach (GameResDescription item in reslist)
		{
			// Reaching a fourth item increments num and then breaks, so at most three slots are
			// filled.
			num++;
			if (num > 3)
				break;

			bool isEnough;

			if (item.type == GameResDescription.T_FRIENDS) {
				// Friend slot n is met when at least n friends are approved. For example, with 2
				// approved friends slot 3 is unmet and icon_3 requests a friend.
				isEnough = num <= co.approved_friends.count;

				if (!isEnough) {
					int type = 1;
					if (phase != null) {
						// The friend type comes from the phase list entry num - 1 when it exists,
						// otherwise it is 1. In RequestFrind, type 2 means a mascot request.
						if (phase.all_friend_build_list.Count >= num) {
							type = phase.all_friend_build_list[num - 1].friend_type;
						}
					}

					scene.AddListener("icon_" + num, add_on_friend_icon_click(num, type));
				}
			} else {
				isEnough = MainGame.player.IsEnoughRes(item.ToGameRes());
			}

			bool res_need_visible = !isEnough;

			if (item.type != GameResDescription.T_ITEM) {
				scene.GetElementByName("info_" + num).visible = false;
			} else {
				// Items priced at zero never show buy controls, even when missing.
				if (item.buy_need_price == 0)
					res_need_visible = false;

				scene.AddListener("info_" + num, add_on_item_info_icon_click(num));
				scene.AddListener("icon_" + num, add_on_item_info_icon_click(num));
			}

			// Prices are rounded up for display, so 12.2 shows as 13.
			scene.GetElementByName("pr_" + num).SetText(Mathf.Ceil(item.buy_need_price) + "");
			if (!GlobalPrefs.retina_phone) {
				scene.GetElementByName("buy_" + num).visible = res_need_visible;
			}

			scene.GetElementByName("pr_" + num).visible = res_need_visible;
			scene.GetElementByName("ok_dbtn_" + num).visible = isEnough;
			scene.GetElementByName("dbtn_" + num).visible = res_need_visible;
		}

		// Shifts iback_1 so the visible backgrounds stay centred: -113 for three slots, -57 for
		// two and 0 for one.
		switch (num) {
			case 3:
				scene.GetElementByName("iback_1").spacing_hor = -113;
				scene.GetElementByName("iback_2").visible = true;
				scene.GetElementByName("iback_3").visible = true;
				break;
			case 2:
				scene.GetElementByName("iback_1").spacing_hor = -57;
				scene.GetElementByName("iback_2").visible = true;
				scene.GetElementByName("iback_3").visible = false;
				scene.GetElementByName("info_3").visible = false;
				break;
			case 1:
				scene.GetElementByName("iback_1").spacing_hor = 0;
				scene.GetElementByName("iback_2").visible = false;
				scene.GetElementByName("info_2").visible = false;
				scene.GetElementByName("iback_3").visible = false;
				scene.GetElementByName("info_3").visible = false;
				break;
		}

		// Hides the buttons of slots beyond the filled count.
		for (int i = num + 1; i <= 3; i++) {
			GJGUIElement ok_button = scene.GetElementByName("ok_dbtn_" + i);
			bool hide_visibility = false;
			scene.GetElementByName("dbtn_" + i).visible = hide_visibility;
			ok_button.visible = hide_visibility;

			if (!GlobalPrefs.retina_phone) {
				scene.GetElementByName("buy_" + i).visible = false;
			}
		}

		// Price text and crystal icon show only where a donate button is visible and the ok mark
		// is not. Unused slots therefore stay hidden because their dbtn was hidden above.
		for (int i = 1; i <= 3; i++) {
			GJGUIElement crystal = scene.GetElementByName("cristal_" + i);
			bool not_have_res = scene.GetElementByName("dbtn_" + i).visible && !scene.GetElementByName("ok_dbtn_" + i).visible;
			scene.GetElementByName("pr_" + i).visible = not_have_res;
			crystal.visible = not_have_res;
		}

		// On retina the spacing is recomputed from the count returned by DrawOnDialog, replacing
		// the value set by the switch above.
		int cnt = res.DrawOnDialog(scene, true, true, 3, co);

		if (GlobalPrefs.retina_phone) {
			switch (cnt) {	
				case 3:
					scene.GetElementByName("iback_1").spacing_hor = -130;
					break;
				case 2:
					scene.GetElementByName("iback_1").spacing_hor = -65;
					break;
				case 1:
					scene.GetElementByName("iback_1").spacing_hor = 0;
					break;
			}
		}

		GJGUIElement txt = scene.GetElementByName("timer_txt");
		bool hide_vis = false;
		scene.GetElementByName("timer_time").visible = hide_vis;
		txt.visible = hide_vis;

		GJGUIElement btn = scene.GetElementByName("btn_txt");
		// Build controls appear only when the player holds every requirement in reslist.
		bool show_btn = MainGame.player.IsEnoughRes(reslist, co);

		scene.GetElementByName("build").visible = show_btn;
		btn.visible = show_btn;

		scene.UpdatePosition();
	}

	/// <summary>
	/// Closes this window when the item's hint call returns true.
	/// </summary>
	private void ShowInfo(int n) {
		GameResDescription item = reslist[n - 1];
		if (MainGame.game_data.GetItem(item.item_id).ShowHintCO()) {
			OnClose();
		}
	}

	private void OnDonateButtonClicked(int n)
	{
		GameResDescription item = reslist[n - 1];
		// The slot's buy price, cast to int, becomes the last component of the GameRes price.
		GameRes buyres = new GameRes(0, 0, 0, 0 ,0, (int)item.buy_need_price);

		// On success, friend slots add a mascot friend and other slots grant the need_more amount.
		if (item.type == GameResDescription.T_FRIENDS) {
			MainGame.player.SpendRes(new StatCriSpend(item.ToGameRes(item.need_more)), buyres, OnFriendDonate);
		} else {
			MainGame.player.SpendRes(new StatCriSpend(item.ToGameRes(item.need_more)), buyres, () => OnDonate(item.ToGameRes(item.need_more)));
		}
	}

	private void RequestFrind(int n, int type)
	{
		var mascot = (type == 2);
		if (mascot) {
			GJSocial.RequestFriends(true, 1, co);
		} else {
			GJSocial.RequestFriends(false, 1, co);
		}
	}

	/// <summary>
	/// The argument is cast with as; the resources are added and the slots are redrawn.
	/// </summary>
	private void OnDonate(object obj)
	{
		GameRes gr = obj as GameRes;
		MainGame.player.AddRes(gr, true, true);
		Redraw();
	}

	/// <summary>
	/// Marks the object's collection dirty after adding the mascot friend so the new friend is
	/// picked up, then redraws.
	/// </summary>
	private void OnFriendDonate()
	{
		co.approved_friends.AddFriend("maskot");
		co.SetObjectTypeCollectionDirty();
		Redraw();
	}

	/// <summary>
	/// The price comes from the next phase while waiting_for_swap_sprites. The progress bar and
	/// bubble reset run right after SpendRes returns, independently of OnBuild.
	/// </summary>
	private void OnBuildClick()
	{
		if (co.waiting_for_swap_sprites) {
			MainGame.player.SpendRes(new StatCriSpend("finishbuild_" + co.data.all_id, 1), co.GetNextBuildPhase().price, OnBuild);
		} else {
			MainGame.player.SpendRes(new StatCriSpend("finishbuild_" + co.data.all_id, 1), co.GetCurBuildPhase().price, OnBuild);
		}

		GameGUI.HideAllTutorialArrows();

		ProgressBar pb = ProgressBar.Create(co, 1.2f);
		pb.SetBuildingIcon();

		co.SetBubble(string.Empty);
	}

	/// <summary>
	/// Linked requests and friend lists are cleared before the new build phase starts.
	/// </summary>
	private void OnBuild()
	{
		MainGame.player.GetCurrentMap().RemRequestLinkedCo(co);

		co.RemUsingFr();
		co.approved_friends.friends_id.Clear();
		co.approved_friends.requests_id.Clear();

		co.StartBuildPhase();
		OnClose();
	}

	/// <summary>
	/// Final step of closing. The guard keeps a second call from touching a removed scene.
	/// </summary>
	public void CloseImmidiate()
	{
		if (scene == null) {
			return;
		}
		scene.GetElementByName("iback_1").spacing_hor = -113;

		scene.Update();
		GJGUIEngine.RemoveScene(scene);
		scene = null;
		GJGUIEngine.UnsetModal();
	}

	/// <summary>
	/// Ignores the press while GameGUI.close_enabled is false.
	/// </summary>
	private void OnClosePressed()
	{
		if (GameGUI.close_enabled == false) {
			return;
		}
		OnClose();
	}

	/// <summary>
	/// me is cleared before the disappear animation, and CloseImmidiate runs when it ends.
	/// </summary>
	public void OnClose()
	{
		if (scene == null) {
			return;
		}

		me = null;
		scene.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, 0.4f, CloseImmidiate);
		Sound.Play(Sound.SND_CLOSE_DIALOG);
	}

	public static BuildCOWindow me = null;
}
