/*
 * Shows the bank dialog, where the player buys coin and crystal packs using price data from
 * MainGame.prices. The constructor draws the "bank" scene, stores the instance in the static me
 * and starts in a waiting state with purchase buttons hidden. The static InternetChecked must then
 * be called once the network check ends; it forwards to OnInternetChecked, which either fills the
 * packs through DrawBank or closes the dialog and shows an error window. Static flags such as
 * visible, need_show_bank, special_offer_is_on and blink_free_crystals persist between dialog
 * instances, and CloseDone clears me.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BankWindow : BigDialog
{
	/// <summary>
	/// Setting wait_internet_check to true lets the first InternetChecked call draw this window.
	/// Clearing need_show_bank keeps InternetChecked from opening a second bank.
	/// </summary>
	public BankWindow()
	{
		if(FortuneWheel.visible)
			FortuneWheel.me.CloseImmidiate();

		Debug.Log("BankWindow");
		visible = true;
		SideFairyBubble.CloseAny();
		DrawScene("bank");
		me = this;
		
		wait_internet_check = true;
		need_show_bank = false;
		scene.GetElementByName("header").SetText(GJL.L("HDR_BANK"));
		// sp_offer is optional in the scene. Its label is blanked here and filled later by
		// DrawBank.
		if (scene.IsElementPresent("sp_offer"))
		{
		    scene.GetElementByName("txt_sp_offer").SetText(string.Empty);
		}

        GameGUI.HideAllTutorialArrows();
		
		// The dialog opens with all pack buttons hidden and a spinner showing, until
		// OnInternetChecked decides what to display.
		SetBankWaiting();
		GJStats.LogCustomEvent("Bank_Open Monetization");
	}

	/// <summary>
	/// Fills every pack button from MainGame.prices. If the scene is gone, it only marks the dialog
	/// invisible.
	/// </summary>
	public void DrawBank()
	{
		if (scene == null)
		{
			visible = false;
			return;
		}

		Debug.Log("DrawBank init");

		SetLoadingState(false);
		
		scene.GetElementByName("header").SetText(GJL.L("HDR_BANK"));
		// Only non-retina phones have the text of the info panel. On retina phones, ShowBonus uses
		// the sp_offer group instead.
		if (!GlobalPrefs.retina_phone)
		{
			scene.GetElementByName("txt_info_header").SetText(GJL.L("HDR_BANK_OFFER"));
			scene.GetElementByName("txt_info").SetText(GJL.L("HDR_BANK_OFFER_DESCR"));
			scene.GetElementByName("txt_clock").SetText(GJL.L("01:00"));
			scene.GetElementByName("txt_but_buy").SetText(GJL.L("0.99f"));
		}
		scene.GetElementByName("txt_crist").SetText(GJL.L("BANK_CRI"));
		scene.GetElementByName("txt_gold").SetText(GJL.L("BANK_GOLD"));
		scene.GetElementByName("txt_arr_r_1").SetText(GJL.L("BEST_BUY"));
		scene.GetElementByName("txt_arr_r_2").SetText(GJL.L("BEST_BUY"));
		scene.GetElementByName("txt_arr_l_1").SetText(GJL.L("BEST_BUY"));
		
		SetGoldVisible(MainGame.prices.selling_gold);
		// The second right arrow stays hidden even when gold is being sold.
		scene.GetElementByName("txt_arr_r_2").visible = false;
		scene.GetElementByName("arrow_r_2").visible = false;

		// Each call returns a new closure bound to its own product id, so every button buys its
		// own pack and not whatever the loop reaches last.
		Func<string, Action> func = (prodId) => (() => PurchaseProduct(prodId));
		
		// Button i reads entry 4-i, so i=1 uses index 3 and i=4 uses index 0. Each price array
		// needs at least four entries. The shown amount is count minus bonus: for count 120 and
		// bonus 20, the button shows 100 and the bonus label shows 20.
		for(int i = 1; i <= 4; i++)
		{
			int count = MainGame.prices.coin_price[4-i].count;
			int count2 = MainGame.prices.cri_price[4-i].count;
			int num3 = MainGame.prices.cri_price[4-i].bonus;
			int num4 = MainGame.prices.coin_price[4-i].bonus;
			string price = MainGame.prices.coin_price[4 - i].price_str;
			scene.GetElementByName("txt_but_gn_" + i).SetText(price);
			scene.GetElementByName("txt_but_g_" + i).SetText(GJCommon.FormatInt(count - num4));
			scene.AddListener("but_g_" + i, func( MainGame.prices.coin_price[4 - i].prod_id));

			price = MainGame.prices.cri_price[4 - i].price_str;
			scene.GetElementByName("txt_but_crn_" + i).SetText(price);
			scene.GetElementByName("txt_but_cr_" + i).SetText(GJCommon.FormatInt(count2 - num3));
			scene.AddListener("but_cr_" + i, func(MainGame.prices.cri_price[4 - i].prod_id));
			// Only buttons 1–3 have bonus labels. Crystal bonuses go on the left labels and coin
			// bonuses on the right ones.
			if (i < 4)
			{
				scene.GetElementByName("txt_bonus_l_" + i).SetText(GJL.L("BANK_BONUS", new object[]
				{
					num3
				}));
				scene.GetElementByName("txt_bonus_r_" + i).SetText(GJL.L("BANK_BONUS", new object[]
				{
					num4
				}));
			}
		}
		
		if(scene.IsElementPresent("sp_offer"))
		{
			scene.GetElementByName("sp_offer").visible = scene.GetElementByName("txt_sp_offer").visible = true;
			scene.GetElementByName("txt_sp_offer").SetText(GJL.L("FREE_CRYSTALS_BTN"));
			if (scene.IsElementPresent("ic_sp_offer"))
				scene.GetElementByName("ic_sp_offer").visible = true;
			
			scene.AddListener("sp_offer", OnFreeCrystalsClicked);

			// The blink state comes from a static flag, so once the offer is clicked it stays off
			// for later bank openings too.
			scene.GetElementByName("sp_offer").blinking = blink_free_crystals;
			special_offer_is_on = true;
		}
		else
		{
			special_offer_is_on = false;
		}

		RedrawX3();
		HideBBonus();
		
		// This can hide the offer again right after it was shown, if no live bank video offer
		// preset exists.
		if(scene.IsElementPresent("sp_offer"))
			UpdateSpecialOfferVisibility();
	}

	/// <summary>
	/// Puts the dialog back into the waiting state and passes the purchase to billing. The bonus
	/// item id comes from the live bbonus preset that matches this product, or -1 when none
	/// matches.
	/// </summary>
	public void PurchaseProduct(string product_id)
	{
		SetBankWaiting();
		scene.GetElementByName("center_text").SetText(GJL.L("PROCES_PURCHASE"));
		GamePreset bankBonusItem = GamePreset.GetBankBonusItem(MainGame.game_data.GetAllLivePresetOfType(GamePreset.PRESET_TYPE_BBONUS), product_id);
		MainGame.billing.PurchaseProduct(product_id, GamePreset.GetBestBankModifier(product_id), (bankBonusItem != null) ? bankBonusItem.bbonus_item : -1);
	}

	public void RedrawX3()
	{
	}

	/// <summary>
	/// Packs are drawn only when the network is Up and price data has arrived. Otherwise the bank
	/// closes and an internet-problem window opens in its place.
	/// </summary>
	public void OnInternetChecked()
	{
		ShowWaitingCircle(false);
		if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up && MainGame.prices.has_data)
		{
			ShowBonus(MainGame.prices.has_bonus);
			Debug.Log("BankWindow has_data = true");
			DrawBank();
			show_tutorial_arrow_on_special_offer = false;
		}
		else
		{
			Close();
			new SimpleWindow(GJL.L("INTERNET_PROBLEM_HDR"), GJL.L("INTERNET_PROBLEM_BANK_TXT"), string.Empty, null, false, true, null);
		}
	}

	public void SetBankWaiting()
	{
		Debug.Log("SetBankWaiting");
		ShowBonus(false);
		SetLoadingState(true);
		HideDrawX3();
		HideDrawSX3();
		ForceHideBBonus();
		ShowWaitingCircle(true);
	}

	/// <summary>
	/// The spinner is switched on or off even without a scene. When a scene exists, the spinner is
	/// centred horizontally on "back" and placed 50 units below its vertical centre, with the
	/// result scaled by retina_factor. For example, pos (100, 400) with size 600×300 gives (400,
	/// 200) × retina_factor.
	/// </summary>
	private void ShowWaitingCircle(bool b)
	{
		MainGame.instance.waiting_circle_2.SetActive(b);
		if (scene != null) {
			GJGUIElement back = scene.GetElementByName("back");
			Vector3 pos = back.go.transform.position;
			MainGame.instance.waiting_circle_2.transform.position = new Vector2(pos.x + back.width / 2, pos.y - back.height / 2 - 50) * GlobalPrefs.retina_factor;
		}
	}

	/// <summary>
	/// With no window open and need_show_bank set, it queues ShowBankImid, which builds the window
	/// and calls this method again, so that call finds me and draws. With a window open, only the
	/// first call per window takes effect.
	/// </summary>
	public static void InternetChecked()
	{
		if (me == null)
		{
			if (need_show_bank)
			{
				need_show_bank = false;
				WindowStacker.OpenWindow(ShowBankImid);
			}
			return;
		}

		if (me.wait_internet_check)
		{
			me.wait_internet_check = false;
			me.OnInternetChecked();
		}
	}

	/// <summary>
	/// The offer is visible only when a live bank video offer preset exists and price data is
	/// present. act_sp can be hidden here but is never turned on.
	/// </summary>
	private void UpdateSpecialOfferVisibility()
	{
		bool flag = MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_VIDEO_OFFER_BANK) != null && MainGame.prices.has_data;
		scene.GetElementByName("sp_offer").visible = scene.GetElementByName("txt_sp_offer").visible = flag;
		if (scene.IsElementPresent("ic_sp_offer"))
		{
			scene.GetElementByName("ic_sp_offer").visible = flag;
		}
		if(scene.IsElementPresent("act_sp"))
			scene.GetElementByName("act_sp").visible = (flag && scene.GetElementByName("act_sp").visible);
		special_offer_is_on = flag;
	}

	/// <summary>
	/// First hides all eight bonus slots. Then it shows the slot given by each live bbonus preset's
	/// bbonus_num, with its item's icon. Slots 1, 5 and 6 also hide the best-buy arrow and its
	/// label at that position.
	/// </summary>
	public void HideBBonus()
	{
		for(int i = 1; i < 9; i++)
		{
			scene.GetElementByName("bbonus_i_" + i).visible = scene.GetElementByName("bbonus_" + i).visible = false;
		}
		List<GamePreset> allLivePresetOfType = MainGame.game_data.GetAllLivePresetOfType(GamePreset.PRESET_TYPE_BBONUS);
		foreach (GamePreset current in allLivePresetOfType)
		{
			scene.GetElementByName("bbonus_i_" + current.bbonus_num).visible = scene.GetElementByName("bbonus_" + current.bbonus_num).visible = true;
			GameItem item = MainGame.game_data.GetItem(current.bbonus_item);
			scene.GetElementByName("bbonus_i_" + current.bbonus_num).SetSprite(item.icon);
			if (current.bbonus_num == 1)
			{
				scene.GetElementByName("txt_arr_l_1").visible = scene.GetElementByName("arrow_l").visible = false;
			}
			if (current.bbonus_num == 5)
			{
				scene.GetElementByName("txt_arr_r_1").visible = scene.GetElementByName("arrow_r_1").visible = false;
			}
			if (current.bbonus_num == 6)
			{
				scene.GetElementByName("txt_arr_r_2").visible = scene.GetElementByName("arrow_r_2").visible = false;
			}
		}
	}

	/// <summary>
	/// Checks that each slot exists before hiding it, because this runs during SetBankWaiting.
	/// </summary>
	public void ForceHideBBonus()
	{
		for (int i = 1; i < 9; i++)
		{
			if(scene.IsElementPresent("bbonus_" + i))
				scene.GetElementByName("bbonus_" + i).visible = scene.GetElementByName("bbonus_i_" + i).visible = false;
		}
	}

	/// <summary>
	/// Clearing the static blink flag stops the offer from blinking in later bank openings too.
	/// </summary>
	private void OnFreeCrystalsClicked()
	{
		if (scene == null)
		{
			visible = false;
			return;
		}

		blink_free_crystals = false;
		GameGUI.HideTutorialArrowGUI("bank_special_offer");
		scene.GetElementByName("sp_offer").blinking = blink_free_crystals;
		GJStats.LogCustomEvent("Free_Crystals_Event_Open Monetization");
	}

	public void DrawX3(GamePreset preset, GamePreset bot_preset)
	{
	}

	/// <summary>
	/// act_sp is shown only for a non-null preset. HideDrawSX3 passes null to hide it.
	/// </summary>
	public void DrawSX3(GamePreset preset)
	{
		bool flag = preset != null;
		scene.GetElementByName("act_sp").visible = flag;
	}

	public void HideDrawX3()
	{
		DrawX3(null, null);
	}

	public void HideDrawSX3()
	{
		DrawSX3(null);
	}

	/// <summary>
	/// Product data is requested only when product ids are known and the data is neither loaded nor
	/// already loading. Without product ids, it connects to the server. The window is always
	/// created in its waiting state, and drawing waits for InternetChecked.
	/// </summary>
	public static void ShowBank()
	{
		if (MainGame.prices.has_prod_id)
		{
			Debug.Log("ShowBank has_prod_id = " + MainGame.prices.has_prod_id);
			if (!MainGame.prices.has_data && !MainGame.billing.pdata_in_progress)
			{
				MainGame.billing.GetProductData(MainGame.prices);
			}
		}
		else
		{
			MainGame.ConectToServer();
		}
		new BankWindow();
	}

	private static void ShowBankImid()
	{
		ShowBank();
		InternetChecked();
	}

	public static void GetProdInfo()
	{
	}

	/// <summary>
	/// Crystal packs are shown only when not loading. Gold packs are shown only when not loading
	/// and MainGame.prices.selling_gold is set. center_text itself is shown or hidden by
	/// SetCriVisible.
	/// </summary>
	private void SetLoadingState(bool loading)
	{
		if (scene == null)
		{
			visible = false;
			return;
		}

		Debug.Log("SetLoadingState = " + loading);
		SetCriVisible(!loading);
		SetGoldVisible(loading ? false : MainGame.prices.selling_gold);
		if (loading)
		{
			scene.GetElementByName("center_text").SetText(GJL.L("BANK_LOADING"));
		}
	}

	private void SetCriVisible(bool vis)
	{
		if (scene == null) {
			visible = false;
			return;
		}
		scene.GetElementByName("center_text").visible = !vis;
		scene.GetElementByName("txt_crist").visible = vis;
		scene.GetElementByName("crist").visible = vis;
		scene.GetElementByName("arrow_l").visible = vis;
		scene.GetElementByName("txt_arr_l_1").visible = vis;
		for (int i = 1; i <= 4; i++)
		{
			scene.GetElementByName("ic_but_cr_" + i).visible = vis;
			scene.GetElementByName("but_cr_" + i).visible = vis;
			scene.GetElementByName("txt_but_cr_" + i).visible = vis;
			scene.GetElementByName("txt_but_crn_" + i).visible = vis;
			if (i < 4)
			{
				scene.GetElementByName("bonus_l_" + i).visible = vis;
				scene.GetElementByName("txt_bonus_l_" + i).visible = vis;
				scene.GetElementByName("cr_bon_l_" + i).visible = vis;
			}
		}
	}

	private void SetGoldVisible(bool vis)
	{
		if (scene == null)
		{
			visible = false;
			return;
		}

		scene.GetElementByName("txt_gold").visible = vis;
		scene.GetElementByName("gold").visible = vis;
		scene.GetElementByName("arrow_r_1").visible = vis;
		scene.GetElementByName("arrow_r_2").visible = vis;
		scene.GetElementByName("txt_arr_r_1").visible = vis;
		scene.GetElementByName("txt_arr_r_2").visible = vis;
		for (int i = 1; i <= 4; i++)
		{
			scene.GetElementByName("ic_but_g_" + i).visible = vis;
			scene.GetElementByName("but_g_" + i).visible = vis;
			scene.GetElementByName("txt_but_g_" + i).visible = vis;
			scene.GetElementByName("txt_but_gn_" + i).visible = vis;
			if (i < 4)
			{
				scene.GetElementByName("bonus_r_" + i).visible = vis;
				scene.GetElementByName("txt_bonus_r_" + i).visible = vis;
				scene.GetElementByName("coin_bon_r_" + i).visible = vis;
			}
		}
	}

	/// <summary>
	/// On retina phones the flag controls the sp_offer group. On other phones it controls the info
	/// panel.
	/// </summary>
	private void ShowBonus(bool flag)
	{
		Debug.LogWarning("ShowBonus = " + flag);
		if (scene == null)
		{
			visible = false;
			return;
		}

		if (GlobalPrefs.retina_phone)
		{
			GJGUIElement gJGUIElement = scene.GetElementByName("txt_sp_offer");
			bool flag2 = flag;
			scene.GetElementByName("ic_sp_offer").visible = flag2;
			scene.GetElementByName("sp_offer").visible = flag2;
			gJGUIElement.visible = flag2;
			return;
		}
		scene.GetElementByName("info").visible = flag;
		scene.GetElementByName("hook_1").visible = flag;
		scene.GetElementByName("hook_2").visible = flag;
		scene.GetElementByName("info_buy").visible = flag;
		scene.GetElementByName("txt_but_buy").visible = flag;
		scene.GetElementByName("info_ic_clock").visible = flag;
		scene.GetElementByName("txt_clock").visible = flag;
		scene.GetElementByName("txt_info").visible = flag;
		scene.GetElementByName("txt_info_header").visible = flag;
	}

	/// <summary>
	/// Clears visible at once, but Close runs only after the "hide" animation finishes.
	/// </summary>
	private void ClosePressed()
	{
		if (scene == null)
		{
			visible = false;
			return;
		}

		Debug.Log("ClosePressed Bank");
		visible = false;
		scene.PlayAnimationByName("hide", new Action(Close));
		GameGUI.HideTutorialArrowGUI("bank_special_offer");
	}

	/// <summary>
	/// Shows the spinner again if the dialog is still loading, since center_text is visible only
	/// then. If a tutorial arrow was requested, it points at the special offer when that offer is
	/// on and otherwise hides all arrows.
	/// </summary>
	protected override void ShowDone()
	{
		base.ShowDone();
		if (scene.GetElementByName("center_text").visible)
		{
			ShowWaitingCircle(true);
		}

		if (show_tutorial_arrow_on_special_offer)
        {
            if (special_offer_is_on)
            {
                GameGUI.ShowTutorialArrowGUI("bank_special_offer");
            }
            else
            {
                GameGUI.HideAllTutorialArrows();
            }
        }
	}

	public void DoClose()
	{
		Close();
	}

	/// <summary>
	/// Hides the spinner before closing. It reopens the one-time offer dialog if that dialog asked
	/// to stay.
	/// </summary>
	public override void Close()
	{
		ShowWaitingCircle(false);
		base.Close();
		if (OneTimeOfferDialog.do_not_remove)
		{
			OneTimeOfferDialog.ReOpenWindow();
		}
		GameGUI.HideTutorialArrowGUI("bank_special_offer");

	}

	/// <summary>
	/// Clearing me sends later InternetChecked calls down the no-window path.
	/// </summary>
	protected override void CloseDone()
	{
		base.CloseDone();
		me = null;
		visible = false;
		GameGUI.HideTutorialArrowGUI("bank_special_offer");
	}

	/// <summary>
	/// True from construction until the dialog starts hiding or finishes closing.
	/// </summary>
	public static bool visible;

	public static bool show_tutorial_arrow_on_special_offer;

	/// <summary>
	/// When set, InternetChecked opens the bank if no bank window exists.
	/// </summary>
	public static bool need_show_bank;

	public bool wait_purchase = true;

	/// <summary>
	/// Makes sure OnInternetChecked runs at most once per window.
	/// </summary>
	public bool wait_internet_check = true;

	/// <summary>
	/// The open bank instance, or null when none is open.
	/// </summary>
	public static BankWindow me;
	
	/// <summary>
	/// Shared with ShowDone to choose whether the tutorial arrow points at the offer.
	/// </summary>
	public static bool special_offer_is_on = true;

	private static bool blink_free_crystals = true;

	private static Action pb;
}
