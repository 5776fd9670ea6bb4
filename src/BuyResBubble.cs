/*
 * Offers to buy resources the player lacks. If the needed set contains an item with zero cost, it
 * shows only that item with a cannot-be-bought header. Otherwise it shows the needed icons, the
 * total price and a buy button. Buying spends the price with BuyRes as the callback, and the
 * bubble closes right away. BuyRes adds the bought resources over the cap and then retries the
 * original spend of res_needed with buy_desc, on_buy_func and need_spend_res.
 */
using System;
using UnityEngine;

/// <summary>
/// Покупка ресурсов: запрос для покупки нужного количества ресурсов
/// </summary>
public class BuyResBubble : SideFairyBubble {
	public bool need_spend_res;
	public Action on_buy_func;
	public Vector2 pos_popup;

	public GameRes res_to_buy;
	public GameRes res_needed;
	public GameRes price;
	public StatCriSpend buy_desc;

	/// <summary>
	/// The base bubble is created with empty texts; its contents are filled in below.
	/// </summary>
	public BuyResBubble(StatCriSpend buy_d, GameRes res, Action listener, bool n_spend_res, Vector2 pos) : base(string.Empty, string.Empty, string.Empty, null, false) {
		Debug.Log("new BuyResBubble: " + res);

		res_needed = res;
		need_spend_res = n_spend_res;
		buy_desc = buy_d;
		on_buy_func = listener;
		pos_popup = pos;

		GameResDescription zero_cost = res_needed.ResHasZeroCostItem();
		if (zero_cost != null) {
			ShowBuyResContents(false);
			scene.GetElementByName("b_head_txt").visible = true;
			scene.GetElementByName("b_head_txt").SetText(GJL.L("ITEM_CANT_BE_BOUGHT"));

			GameRes r = zero_cost.ToGameRes();
			int cnt = r.DrawNeedLargeIconDialog(scene, "b_res_");
			r.DrawOnItemInfo(scene, CloseAny);

			// Shifts the first icon by remaining slots times 35: one icon gives 140, four give 35.
			scene.GetElementByName("b_res_i_1").user_dx = (4 - (cnt - 1 )) * 35;
			scene.GetElementByName("b_res_i_1").user_dy = 20;
		}
		else {
			ShowBuyResContents(true);
			scene.GetElementByName("b_head_txt").SetText(GJL.L("NOT_ENOUGH_RES"));
			scene.GetElementByName("b_res_btn_txt").SetText(GJL.L("BUY"));

			if (GJL.GetLocaleCode() == "en") {
            	scene.GetElementByName("b_res_btn_txt").user_dx = -25;
			}

			scene.UpdatePosition();

			int cnt = res.DrawNeedLargeIconDialog(scene, "b_res_");
			res.DrawOnItemInfo(scene, CloseAny, true);

			scene.GetElementByName("b_res_i_1").user_dx = (4 - (cnt - 1 )) * 35;
			scene.GetElementByName("b_res_i_1").user_dy = 0;
			scene.UpdatePosition();

			// price and res_to_buy are set only in this branch, which is also the only place the
			// buy listener is wired.
			price = res_needed.GetTotalBuyingPrice();
			res_to_buy = res_needed.GetNeededRes();

			scene.AddListener("b_res_btn", OnBuyRes, true);
			scene.GetElementByName("b_res_cri_txt").SetText(price.cri + "");
		}
			
		// Clicks outside the bubble and the back button both close it.
		scene.AddLeftoverListener(OnClosePressed);
		scene.AddListener("back", OnClosePressed);
	}

	private void OnBuyRes() {
		StorOk();
	}

	private void StorOk()	{
		MainGame.player.SpendRes(new StatCriSpend("CrystalsSpent", res_to_buy), price, BuyRes, pos_popup);

		AppServer.StatisticsHelper.RegisterGameCurrencySpend(MainGame.player.level , "BuyResources_" + res_to_buy, price, 1);

		OnClosePressed();
	}

	private void BuyRes()
	{
		MainGame.player.AddResOverCap(res_to_buy, true);
		// Retries the original spend now that the missing resources have been added.
		MainGame.player.SpendRes(buy_desc, res_needed, on_buy_func, need_spend_res);
	}
}
