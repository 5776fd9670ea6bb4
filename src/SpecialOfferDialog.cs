/*
 * Shows a special offer as a row of product cards in a dialog that scrolls sideways, and sends
 * each card's button to the matching purchase path: watch an ad, spend crystals, spend coins, or
 * buy through store billing. The static OpenWindow overloads start a price-data request or a
 * server connection, then build the dialog. The constructor filters the offer's products, clones
 * one card scene per remaining product and wires its buttons. ScrollPane then lays the cards out
 * along a sine curve. Mouse handlers and the static Update move the shared GJInertia position.
 * Static fields hold the single open instance and let the static purchase callbacks reach it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class SpecialOfferDialog : BigDialog
{
	/// <summary>
	/// Screen origin for the first card; each later card is placed ITEMS_INTERVAL further along x.
	/// </summary>
	public static int ITEMS_X;
	public static int ITEMS_Y;
	public static int ITEMS_INTERVAL = 495;

	/// <summary>
	/// Static state shared with the static callbacks; me is the single open dialog and stays
	/// non-null until CloseDone clears it.
	/// </summary>
	public static bool visible;
	public static bool called_from_bank;
	public static SpecialOfferDialog me;

	private bool redraw_bank = true;
	private int orders_count;
	private bool was_dragged;

	private bool mouse_down;
	private bool mouse_down_items;
	private bool closing;
	private Vector2 mouse_down_pos;
	/// <summary>
	/// Holds the pane's horizontal scroll offset; ScrollPane turns it into card positions, and
	/// Update moves it while no drag is active.
	/// </summary>
	private GJInertia pos = new GJInertia(2);

	public static string default_soffer_id = string.Empty;

	/// <summary>
	/// Cloned card scenes kept index-aligned with _offer.products, null entries included, because
	/// SetWaitingState looks up the product by the same index.
	/// </summary>
	List<GJGUIScene> items = new List<GJGUIScene>();

	static bool scrolling_allowed = true;

	SpecialOffer _offer;

	/// <summary>
	/// Id of the most recently constructed offer, read by the static DoSpecailProductOffer.
	/// </summary>
	static int offer_id;
	private bool reopen_bank = false;

	static GJGUIScene item_prefab;

	public SpecialOfferDialog(SpecialOffer offer, int obj_id)
	{
		// Only one instance at a time: a second construction returns before drawing anything.
		if (me != null)
			return;

		// An offer with a non-empty icon cannot open until all its icons are loaded.
		if (!offer.all_loaded && offer.icon != string.Empty)
		{
			Debug.LogWarning("Can't open SpecialOfferDialog - icons not loaded yet");
			return;
		}

		called_from_bank = false;

		me = this;

		if (item_prefab == null)
			item_prefab = GJGUIEngine.GetSceneByName("special_offer_item");

		DrawScene("special_offer");

		GameGUI.HideTutorialArrowGUI("soffer");

		bool download = false;

		// A pending default_soffer_id overrides obj_id once and is then cleared, so later openings
		// use their own obj_id.
		if (default_soffer_id != string.Empty)
		{
			obj_id = int.Parse(default_soffer_id);
			default_soffer_id = string.Empty;
		}

		_offer = offer;

		if (offer.products.Count > 0)
		{
			switch (offer.id)
			{
				case 119:
					GJStats.LogCustomEvent("Special Monetization novice_pack pack_open:regular");
					break;
				case 120:
					GJStats.LogCustomEvent("Special Monetization novice_pack pack_open:limited");
					break;
				case 121:
					GJStats.LogCustomEvent("Special Monetization Elders_pack pack_open");
					break;
			}
		}
		else
		{
			GJStats.LogCustomEvent("House_Event_Open Monetization");
		}

		offer.SetProdToStart(obj_id);
		offer_id = offer.id;



		// Removes named-empty or used-up products in place, advancing i only when nothing was
		// removed. Null entries are kept as placeholders so the remaining cards keep their slots.
		for (var i = 0; i < offer.products.Count; )
		{
			var sop = offer.products[i];

			if (sop != null)
			{
				if (sop.name == string.Empty || sop.use_count >= sop.total_count)
				{
					offer.products.RemoveAt(i);
				}
				else
					i++;
			}
			else
				i++;
		}

		// A three-slot list with nulls at both ends collapses to its single middle product.
		// CloseDone repeats the same collapse.
		if (offer.products.Count == 3 && offer.products[0] == null && offer.products[2] == null)
		{
			offer.products.RemoveAt(2);
			offer.products.RemoveAt(0);
		}


		orders_count = offer.products.Count;

		int total_orders = offer.products.Count;

		Func<SpecialOfferItem, Action<SpecialOfferItem>, Action> items_events_creator = (sp, act) => { return () => { act(sp); }; };
		Func<SpecialOfferItem, GJGUIScene, Action<SpecialOfferItem, GJGUIScene>, Action> buy_events_creator = (sp, it, act) => { return () => { act(sp, it); }; };

		// Every product left after the filter, null included, gets one cloned card, so items[i]
		// matches products[i]; null slots are drawn but hidden to preserve spacing.
		for (var i = 0; i < offer.products.Count; i++)
		{
			var sp = offer.products[i];

			if (sp != null && (sp.name == string.Empty || sp.use_count >= sp.total_count))
			{
				total_orders--;
				continue;

			}

			GJGUIScene it = item_prefab.Clone();
			items.Add(it);

			scene.LinkScene(it);

			GJGUIEngine.DrawScene(it, ITEMS_X + i * ITEMS_INTERVAL, ITEMS_Y, 0.5f);

			if (sp == null)
			{
				it.visible = false;
				continue;
			}

			it.GetElementByName("txt_header").SetText(GJL.L(sp.name));
			it.GetElementByName("txt_main").SetText(GJL.L(sp.description));
			var el_icon = it.GetElementByName("icon2");
			el_icon.visible = false;
			if (sp.icon_in_atlas)
			{
				it.GetElementByName("icon").SetSprite(sp.icon);
			}
			else
			{
				it.GetElementByName("icon").SetSpriteFromAtlas(sp.icon_img);
				if (sp.sale_icon_img != null)
				{
					el_icon.visible = true;
					el_icon.SetSpriteFromAtlas(sp.sale_icon_img);
				}
			}

			if (GlobalPrefs.retina_factor < 2) // if not x2
			{
				if (GlobalPrefs.retina_phone)
					it.GetElementByName("icon").scale_xy = 0.9f;
				else
					it.GetElementByName("icon").scale_xy = 0.5f;
			}
			else
				it.GetElementByName("icon").user_dy = 25;

			// Shifts the icon left by half its scaled width in retina units, then right by 32
			// scaled units. For example, width 200, scale_x 0.5, factor 1: -round(50)/1 + 16 =
			// -34.
			it.GetElementByName("icon").user_dx = (int)(-Mathf.Round(it.GetElementByName("icon").spr.width * it.GetElementByName("icon").scale_x / 2) / GlobalPrefs.retina_factor + 32 * it.GetElementByName("icon").scale_x);

			ResetIconScale(it);

			it.AddListener("close", ItemClosePressed);

			// Each custom_type gets its own price label and button handler; temp_id 77 marks the
			// cards whose i_cri icon SetWaitingState must show again afterwards.
			if (sp.custom_type == 1)  // ads
			{
				it.GetElementByName("price").SetText(GJL.L("COFFER_BE_BTN"));
				it.AddListener("button", items_events_creator(sp, ShowAd));

				if (it.IsElementPresent("i_cri"))
				{
					it.GetElementByName("i_cri").visible = false;
					it.temp_id = 0;
				}
			}
			else if (sp.custom_type == 2)
			{
				it.temp_id = 77; // for casue not to show price crystall and pice
				it.GetElementByName("price").SetText(sp.price + string.Empty);

				if (it.IsElementPresent("i_cri"))
				{
					it.GetElementByName("i_cri").visible = true;
					it.GetElementByName("i_cri").SetSprite("orders_icon_cristal");
					it.GetElementByName("price").user_dx += 5;
				}
				it.AddListener("button", items_events_creator(sp, ProcessCriPriceOffer));
			}
			else if (sp.custom_type == 3)
			{
				it.GetElementByName("price").SetText(sp.price + string.Empty);
				it.temp_id = 77; // for casue not to show price crystall and pice

				if (it.IsElementPresent("i_cri"))
				{
					it.GetElementByName("i_cri").visible = true;
					it.GetElementByName("i_cri").SetSprite("orders_coin");

					// Pushes the price text further right as the coin amount gains digits: 15 for
					// 10000 and up, 10 for 1000 and up, 5 otherwise.
					if (sp.price >= 10000)
						it.GetElementByName("price").user_dx += 15;
					else if (sp.price >= 1000)
						it.GetElementByName("price").user_dx += 10;
					else
						it.GetElementByName("price").user_dx += 5;
				}
				it.AddListener("button", items_events_creator(sp, ProcessCoinPriceOffer));

			}
			else
			{
				if (it.IsElementPresent("i_cri"))
				{
					it.GetElementByName("i_cri").visible = false;
					it.temp_id = 0;
				}

				// Store-bought cards show this placeholder, and their button gets a listener only
				// when a price for sp.offer_id is found, so without price data the button does
				// nothing.
				it.GetElementByName("price").SetText("$ ?.??");

				if (MainGame.prices.has_data || MainGame.prices.has_old_data || download)
				{
					AtomDonatePrice pr = MainGame.prices.GetProd(sp.offer_id);
					if (pr != null)
					{
						it.GetElementByName("price").SetText(BankWindowNew.FixPriceString(pr.price_str));
						it.AddListener("button", buy_events_creator(sp, it, DoSpecailProductOffer));
					}
					else
					{
						Debug.Log("SpecialOfferDialog no price fo offer_id = " + sp.offer_id);
					}
				}
				else
				{
					Debug.Log("No SpecialOfferDialog server data");
				}
			}
		}

		Sound.Play(Sound.SND_OPEN_PAPER_DIALOG);

		// ScrollPane returns at once while scrolling_allowed is false, so this call only places
		// the cards if scrolling is already allowed.
		ScrollPane(0);

		scrolling_allowed = visible = true;

		// Quantum set to the card spacing, so scroll positions relate to whole cards.
		pos.SetQuant(ITEMS_INTERVAL);
		Debug.LogWarning("Total offers = " + total_orders);

		if (total_orders == 0)
		{
			pos.SetRangeAndPos(0, 0);
			pos.SetPosImmidiate(0);
		}
		else
		{
			scrolling_allowed = true;
			pos.SetPosImmidiate(0);

			// One card sits at 0 and two cards are centred at -247 (half an interval). Three or
			// more get a range from -495*(n-1) to 0 and start at -495, putting the second card in
			// the centre slot.
			if (total_orders < 3)
			{
				if (total_orders == 1)
					pos.SetPosImmidiate(0);
				if (total_orders == 2)
					pos.SetPosImmidiate(-.5f * ITEMS_INTERVAL);
			}
			else
			{
				pos.SetRangeAndPos(-ITEMS_INTERVAL * (me.orders_count - 1), 0);
				pos.SetPosImmidiate(-ITEMS_INTERVAL);
			}

			ScrollPane((int)pos.pos);

			// Scrolling is disabled only after the ScrollPane call above, because ScrollPane
			// ignores calls while it is off; layouts with fewer than three cards stay fixed.
			if (total_orders < 3)
				scrolling_allowed = false;
		}


		StartAppearAnimation();

		GameGUI.HideTutorialArrowGUI("social_window_fb_login");
		GameGUI.HideTutorialArrowGUI("social_window_ref_use");


		GJStats.LogCustomEvent("Sale_Event_Open Monetization");

		// The open statistic carries the first product's id only when that slot is non-null and
		// has an id.
		if (offer.products.Count > 0 && offer.products[0] != null && !string.IsNullOrEmpty(offer.products[0].id))
			AppServer.StatisticsHelper.RegisterCutomMessage("OFFER_POPUP_OPEN", new Dictionary<string, object>() { { "offerId", offer.products[0].id } });
	}

	/// <summary>
	/// Sets the icon's scale to the current retina factor.
	/// </summary>
	public static void ResetIconScale(GJGUIScene scene)
	{
		var el_icon = scene.GetElementByName("icon");

		el_icon.scale = GlobalPrefs.retina_factor; ;
	}

	/// <summary>
	/// Counts a use of the ad item before showing any available ad, then closes the dialog.
	/// </summary>
	public void ShowAd(SpecialOfferItem of)
	{
		of.use_count++;

		VideoOffers.ShowAnyAd();

		Close();
	}

	/// <summary>
	/// Starts a store purchase: shows the waiting state on the card, records the item as the
	/// purchased special offer unless offer_id is -1, saves its id under "last_offer", then asks
	/// billing for the product.
	/// </summary>
	public static void DoSpecailProductOffer(SpecialOfferItem s_i, object itm)
	{
		if (!string.IsNullOrEmpty(s_i.id))
			AppServer.StatisticsHelper.RegisterCutomMessage("OFFER_POPUP_BUY_CLICK", new Dictionary<string, object>() { { "offerId", s_i.id } });
		SetWaitingState(true, itm);

		if (offer_id != -1)
		{
			AtomDonatePrice.purchased_special_offer = s_i;
		}
		else
		{
			AtomDonatePrice.purchased_special_offer = null;
		}

		Debug.Log("Save to last_offer id = " + s_i.id + " offer_id = " + s_i.offer_id);
		PlayerPrefs.SetString("last_offer", s_i.id);

		MainGame.billing.PurchaseProduct(s_i.offer_id, s_i);
	}

	public static void SetWaitingState(bool state, object itm)
	{
		if (me == null)
			return;

		// Scrolling is turned off for both true and false states.
		scrolling_allowed = false;
		ShowWaitingCircle(state, itm);

		for (var i = 0; i < me.items.Count; i++)
		{
			var it_scene = me.items[i];

			if (me._offer.products[i] == null)
				continue;

			// While waiting, the button, price and currency icon are hidden on every non-null
			// card; on restore only cards marked temp_id 77 show i_cri again.
			it_scene.SetItemsVisible(new string[] { "button", "price" }, !state);
			if (state)
			{
				it_scene.GetElementByName("i_cri").visible = false;
			}
			else
			{
				if (it_scene.temp_id == 77) // puce crystals
					it_scene.GetElementByName("i_cri").visible = true;
			}
		}
	}

	/// <summary>
	/// itm must be a GJGUIScene with a "button" element; the circle is moved to that button's
	/// centre, taking y as decreasing downward from the button's position.
	/// </summary>
	private static void ShowWaitingCircle(bool b, object itm)
	{
		MainGame.instance.waiting_circle_2.SetActive(b);
		if (itm != null)
		{
			var scene = itm as GJGUIScene;
			var el_but = scene.GetElementByName("button");
			var but_pos = el_but.go.transform.position;
			MainGame.instance.waiting_circle_2.transform.position = new Vector2(but_pos.x + el_but.width / 2, but_pos.y - el_but.height / 2);
		}
	}

	public static void OpenCurrentOffer()
	{
		GameGUI.OnSpecialOfferPressed();

		SpecialOffer offer = MainGame.game_data.GetCurrentSpecialOffer();

		if (offer == null)
			return;

		// Offers of type 3 open the crystal bank instead of this dialog.
		if (offer.type == 3)
			BankWindowNew.ShowCriBank();
		else
			OpenWindow(offer);
	}

	/// <summary>
	/// Opens the first available offer whose id matches, with item_id chosen as the starting
	/// product; it logs an error if no such offer exists.
	/// </summary>
	public static void OpenSpecificOffer(int offer_id, int item_id)
	{
		GameGUI.OnSpecialOfferPressed();

		SpecialOffer offer = null;
		for (var i = 0; i < MainGame.game_data.offers.Count; i++)
		{
			if (MainGame.game_data.offers[i].IsAvailable() && MainGame.game_data.offers[i].id == offer_id)
			{
				offer = MainGame.game_data.offers[i];
				break;
			}
		}

		if (offer == null)
		{
			Debug.LogError("Offer id " + offer_id + " not found!");
			return;
		}

		OpenWindow(offer, item_id);
	}

	/// <summary>
	/// Spends offer_item.price as the sixth resource of GameRes; only on a successful spend does
	/// the callback grant the item.
	/// </summary>
	private static void ProcessCriPriceOffer(SpecialOfferItem offer_item)
	{
		MainGame.player.SpendRes(new StatCriSpend("specialoffer_" + offer_item.id, 1), new GameRes(0, 0, 0, 0, 0, offer_item.price), delegate ()
			{
				OnProcessCriPriceOffer(offer_item);
			});
	}
	/// <summary>
	/// Same flow as the crystal path, but the price goes into the first resource slot of the
	/// four-argument GameRes.
	/// </summary>
	private static void ProcessCoinPriceOffer(SpecialOfferItem offer_item)
	{
		MainGame.player.SpendRes(new StatCriSpend("specialoffer_" + offer_item.id, 1), new GameRes(offer_item.price, 0, 0, 0), delegate ()
		{
			OnProcessCriPriceOffer(offer_item);
		});
	}

	/// <summary>
	/// Shared success path for both currency purchases: closes any open dialog, grants the reward,
	/// counts the use, and reports the purchase to the server when the item has an id.
	/// </summary>
	static void OnProcessCriPriceOffer(SpecialOfferItem offer_item)
	{
		if (me != null)
			me.Close();

		offer_item.GiveReward();
		offer_item.use_count++;

		if (offer_item.id != null)
			MainGame.RefFactory.BuyOffer(offer_item, SpecialOfferItem.OnBuyOffer);
	}

	public static void OpenWindow(SpecialOffer offer)
	{
		// Known product ids with no data and no request in flight trigger a price-data request;
		// without product ids the game connects to the server instead. The dialog is built either
		// way.
		if (MainGame.prices.has_prod_id)
		{
			Debug.Log("OpenWindow has_prod_id = " + MainGame.prices.has_prod_id);
			if (!MainGame.prices.has_data && !MainGame.billing.pdata_in_progress)
				MainGame.billing.GetProductData(MainGame.prices);
		}
		else
			MainGame.ConectToServer();

		new SpecialOfferDialog(offer, -1);
	}
	public static void OpenWindow(SpecialOffer offer, int obj_id)
	{
		if (MainGame.prices.has_prod_id)
		{
			Debug.Log("OpenWindow has_prod_id = " + MainGame.prices.has_prod_id);
			if (!MainGame.prices.has_data && !MainGame.billing.pdata_in_progress)
				MainGame.billing.GetProductData(MainGame.prices);
		}
		else
			MainGame.ConectToServer();

		new SpecialOfferDialog(offer, obj_id);
	}

	public void OnMouseDown()
	{
		if (closing)
			return;

		mouse_down = mouse_down_items = true;
		// Stores the mouse x minus the current offset, so during a drag the x delta equals the new
		// absolute pane offset. For example, offset -495 and mouse 600 give 1095; moving to 500
		// gives -595.
		mouse_down_pos = new Vector2(Input.mousePosition.x - pos.pos, Input.mousePosition.y);
	}

	public void OnMouseUp()
	{
		mouse_down_items = mouse_down = false;

		was_dragged = false;
		pos.MouseUp();
	}

	public void OnMouseMove(float x, float y)
	{
		if (closing || !scrolling_allowed)
			return;

		Vector2 pos = new Vector2(x, y);

		Vector2 screen_delta = pos - mouse_down_pos;

		if (mouse_down_items)
		{
			// Once the delta reaches the move threshold, was_dragged stays set until mouse up, and
			// from then on every move sets the pane offset directly.
			if (screen_delta.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD)
				was_dragged = true;

			if (!was_dragged)
				return;
			ScrollPane((int)screen_delta.x);
			// Writing the inertia position keeps it in step with the dragged pane so Update
			// continues from here after release.
			this.pos.pos = screen_delta.x;
		}
	}

	/// <summary>
	/// Static per-frame step: while the dialog is visible, scrollable and not being dragged, it
	/// advances the inertia and redraws when Update reports a change.
	/// </summary>
	public static void Update()
	{
		if (!visible || me == null || !scrolling_allowed)
			return;

		if (!me.mouse_down_items && me.pos.Update())
		{
			me.ScrollPane((int)me.pos.pos);
		}
	}

	void ScrollPane(int xx)
	{
		if (!scrolling_allowed)
			return;

		Debug.Log(xx);

		int i = 0;
		foreach (GJGUIScene sc in items)
		{
			// Simplifies to i*ITEMS_INTERVAL + xx. The y offset is 120 - 95*cos(x/300): 25 at x=0
			// and about 128 at x=±495, so the card at the pane's centre sits apart from its
			// neighbours.
			sc.draw_offset_x = (int)(((i + 1.5f) * ITEMS_INTERVAL) + xx - 1.5f * ITEMS_INTERVAL);
			sc.draw_offset_y = (int)Mathf.Round(Mathf.Sin(sc.draw_offset_x / 300.0f - Mathf.PI / 2) * 95) + 120;

			// The -20 x shift is applied after y is computed, so it does not affect the curve.
			sc.draw_offset_x -= 20;

			i++;
			sc.UpdatePosition();
		}
		scene.UpdatePosition();
	}

	protected void ItemClosePressed()
	{
		// The flag makes CloseDone reopen the bank after the close animation.
		if (called_from_bank)
		{
			reopen_bank = true;
		}

		Close();
	}

	// по кнопке Close
	public override void Close()
	{
		// Set first so mouse input is ignored during the close animation; the waiting circle is
		// also hidden in case a purchase left it showing.
		closing = true;

		base.Close();

		ShowWaitingCircle(false, null);
		visible = false;
	}

	// по CloseDone закрывающейся анимации
	protected override void CloseDone()
	{
		base.CloseDone();

		// Clearing me at the end lets a new SpecialOfferDialog be constructed again.
		SpecialOffer offer = me._offer;
		if (offer != null)
		{
			if (offer.products.Count == 3 && offer.products[0] == null && offer.products[2] == null)
			{
				offer.products.RemoveAt(2);
				offer.products.RemoveAt(0);
			}
		}

		me = null;
		visible = false;

		if (reopen_bank)
		{
			BankWindowNew.ShowBank();
		}
		GameGUI.UpdateRightIconsVisibility();
	}
}
