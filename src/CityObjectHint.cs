/*
 * Shows one popup hint for a tapped city object, placed at the object's screen position, and
 * connects its buttons to the object's fasten, upgrade or mini-event actions. The open hint is
 * held in static fields (scene, cur_co, me, hiding_hint, using_minievent), so building a new hint
 * first removes the old one. The constructor picks the "co_hint" timer/upgrade layout or the
 * "home_window" mini-event layout, fills it by object type, and sets a crystal fasten price in
 * cri, with -777 meaning free and -888 meaning no fasten button. Hide plays a zoom-out and then
 * calls HideImmidiate, which clears all the hint state. While GameScript.win_only is "co_hint_btn"
 * (the tutorial step), closing and switching are blocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CityObjectHint
{
	public CityObjectHint(CityObject co)
		: this(co, true)
	{
	}

	/// <summary>
	/// Builds and shows the hint for co. If show_minievent_if_possible is false, a ready populated
	/// house gets the upgrade or timer layout even when it has a mini event; SwitchHintToUpgrade
	/// relies on this.
	/// </summary>
	public CityObjectHint(CityObject co, bool show_minievent_if_possible)
	{
		// was_shown marks that an existing hint is being replaced. The replacement then sets its
		// dim alpha to 0.5 and updates at once.
		bool was_shown = false;
		if (CityObjectHint.scene != null)
		{
			CityObjectHint.HideImmidiate();
			was_shown = true;
		}
		Sound.Play(Sound.SND_OPEN_PAPER_DIALOG);
		// Cleared so that Hide works on the new hint even if an earlier zoom-out was still
		// running.
		CityObjectHint.hiding_hint = false;
		CityObjectHint.cur_co = co;
		CityObjectHint.me = this;
		COPopHouse copophouse = co as COPopHouse;
		// The object's graphic coords are shifted by half the screen, then the floored camera
		// offset is subtracted on x and added on y. Example: a 1024x768 screen, graphic (100, 50)
		// and camera (30.7, -20.2) give v = (612, 434) and v2 = (582, 413).
		Vector2 v = co.GetGraphicCoords() + new Vector2((float)(GlobalPrefs.screen_width / 2), (float)(GlobalPrefs.screen_height / 2));
		Vector2 v2 = new Vector2(v.x - Mathf.Floor(Camera.main.transform.position.x), v.y + Mathf.Floor(Camera.main.transform.position.y));
		CityObjectHint.using_minievent = false;
		// A ready populated house uses "home_window" unless uncharm is in progress, or an upgrade
		// is possible while no mini event exists or mini events are suppressed. Every other object
		// uses "co_hint".
		if (copophouse != null && copophouse.is_build_ready)
		{
			if ((copophouse.IsUpgradePossible() && (!copophouse.mini_event_generated || !show_minievent_if_possible)) || CityObjectHint.cur_co.uncharm_processing)
			{
				CityObjectHint.scene = GJGUIEngine.DrawScene("co_hint", v2.x, v2.y, 1f);
				// Starts in timer mode. The upgrade branch later switches to upgrade mode when it
				// applies.
				this.SwitchHintType(false);
				if (GlobalPrefs.retina_phone)
				{
					CityObjectHint.scene.GetElementByName("icon").user_dx = 0;
					CityObjectHint.scene.GetElementByName("icon").user_dy = 0;
				}
			}
			else
			{
				CityObjectHint.scene = GJGUIEngine.DrawScene("home_window", v2.x, v2.y, 1f);
				CityObjectHint.using_minievent = true;
				// The item icon stays hidden until a mini event that needs an item turns it on.
				CityObjectHint.scene.GetElementByName("item_icon").visible = false;
			}
		}
		else
		{
			CityObjectHint.scene = GJGUIEngine.DrawScene("co_hint", v2.x, v2.y, 1f);
			this.SwitchHintType(false);
			// Non-house objects and unfinished houses never show the lock overlay.
			this.LockHint(false, null);
			if (GlobalPrefs.retina_phone)
			{
				CityObjectHint.scene.GetElementByName("icon").user_dx = 0;
				CityObjectHint.scene.GetElementByName("icon").user_dy = 0;
			}
		}
		CityObjectHint.scene.AnimateFX(GJGUIScene.FX_ZOOM_IN, 0.226666662f);
		if (was_shown)
		{
			CityObjectHint.scene.constant_animate_dim_alpha = 0.5f;
			CityObjectHint.scene.Update();
		}
		if (!CityObjectHint.using_minievent)
		{
			// "upgrade_back" starts hidden and is shown again only for a house that is upgrading.
			CityObjectHint.scene.GetElementByName("upgrade_back").visible = false;
		}
		// Centres the hint on the anchor point, then clamps only the right and bottom edges.
		// Example: a width of 300 and v2.x = 900 give 750; 750 + 300 >= 1024, so x becomes 724.
		Rect bounds = CityObjectHint.scene.GetBounds();
		v2 -= new Vector2(bounds.width / 2f, bounds.height / 2f);
		if (v2.x + bounds.width >= (float)GlobalPrefs.screen_width)
		{
			v2.x = (float)GlobalPrefs.screen_width - bounds.width;
		}
		if (v2.y + bounds.height >= (float)GlobalPrefs.screen_height)
		{
			v2.y = (float)GlobalPrefs.screen_height - bounds.height;
		}
		CityObjectHint.scene.MoveTo((int)v2.x, (int)v2.y);
		CityObjectHint.scene.SetMovingMode();
		CityObjectHint.scene.AddListener("close", new Action(CityObjectHint.Hide), true);
		if (!CityObjectHint.using_minievent)
		{
			// btn_action defaults to co.Fasten. The mini-event and upgrade branches below
			// overwrite it.
			CityObjectHint.scene.AddListener("btn_fasten", new Action(this.OnBtnFastenPressed));
			this.btn_action = new Action(co.Fasten);
			CityObjectHint.scene.AddListener("btn_ad_fasten", new Action(this.OnBtnAdFastenPressed));
			// With no video ad available, the ad button gets a gray sprite. Retina phones use the
			// "i_" sprite prefix.
			if (VideoOffers.GetAvailableAd() == null)
			{
				string text = (!GlobalPrefs.retina_phone) ? string.Empty : "i_";
				CityObjectHint.scene.GetElementByName("btn_ad_fasten").SetSprite(text + "button_gray_s_02");
			}
			this.btn_ad_action = new Action(co.AdFasten);
		}
		CityObjectHint.scene.is_moving_gui = true;
		// text2 is the description text, cri is the price or a sentinel, flag marks that the mini
		// event needs an item, and flag2 marks that fastening by ad is offered.
		string text2 = string.Empty;
		int cri = 0;
		CityObjectHint.scene.GetElementByName("txt_name").SetText(GJL.L(co.data.GetShopData().all_name));
		CityObjectHint.scene.SetGroupVisible("g_item", false);
		bool flag = false;
		bool flag2 = false;
		// Uncharm takes priority over the per-type branches. The price is scaled from the uncharm
		// crystal cost by the time left, and a price of zero becomes -888 so that no fasten button
		// is shown.
		if (CityObjectHint.cur_co.uncharm_processing)
		{
			GJGUIEngine.AddAutoupdate(CityObjectHint.scene.GetElementByName("txt_time_left"), new Func<string>(CityObjectHint.cur_co.UncharmTimeLeft));
			this.LockHint(false, null);
			this.SetHouseIcon(CityObjectHint.cur_co.data);
			cri = CityObject.GetScaleFastPrise(new GameRes(0, 0, 0, 0, 0, CityObjectHint.cur_co.UncharmFastCri()), CityObjectHint.cur_co.UncharmTimeLeftInt(), CityObjectHint.cur_co.UncharmTotalTime()).cri;
			if (cri == 0)
			{
				cri = -888;
			}
		}
		else
		{
			COHouse cohouse = co as COHouse;
			if (cohouse != null)
			{
				if (cohouse.is_build_ready)
				{
					// The same rule recurs in every branch: free fastening gives -777, a hidden
					// fast button gives -888, and otherwise the price is scaled by time left and
					// the ad option is checked.
					if (cohouse.CanFastFree())
					{
						cri = -777;
					}
					else if (!cohouse.ShowFastBtn())
					{
						cri = -888;
					}
					else
					{
						flag2 = cohouse.CanFastenWithAd();
						cri = CityObject.GetScaleFastPrise(cohouse.GetCurBuildPhase().house_rent_fasten, cohouse.GetRentLeftTime(), cohouse.GetCurBuildPhase().house_rent_time).cri;
					}
					// If the localized result still contains the "HINT_INCOME_" prefix, there is
					// no text for this house id and the generic "HINT_INCOME" is used.
					text2 = GJL.L("HINT_INCOME_" + cohouse.id);
					if (text2.IndexOf("HINT_INCOME_") != -1)
					{
						text2 = GJL.L("HINT_INCOME");
					}
					// Hint icons whose name contains "coi_" are drawn as shop icons through
					// SetHouseIcon. Any other name is set straight from the atlas.
					if (cohouse.data.all_hint_icon.IndexOf("coi_") == -1)
					{
						CityObjectHint.scene.GetElementByName("icon").SetSprite(cohouse.data.all_hint_icon, GJGUIEngine.atlas_dict);
					}
					else
					{
						this.SetHouseIcon(cohouse.data);
					}
				}
				else
				{
					if (cohouse.CanFastFree())
					{
						cri = -777;
					}
					else if (!cohouse.ShowFastBtn())
					{
						cri = -888;
					}
					else
					{
						flag2 = cohouse.CanFastenWithAd();
						cri = CityObject.GetScaleFastPrise(cohouse.GetCurBuildPhase().fasten_price, cohouse.GetBuildLeftTime(), cohouse.phase_build_time).cri;
					}
					text2 = GJL.L(cohouse.data.all_build_locale);
					this.SetHouseIcon(cohouse.data);
				}
				// The remaining-time label is refreshed from the house's own listener for as long
				// as the scene lives.
				GJGUIEngine.AddAutoupdate(CityObjectHint.scene.GetElementByName("txt_time_left"), new Func<string>(cohouse.AutoUpdateTimeHintListener));
			}
			if (copophouse != null)
			{
				if (copophouse.is_build_ready)
				{
					// Mini-event layout. Before the event is ready it shows a countdown to it;
					// once ready it shows the event's needs, its lifetime and a help button.
					if (copophouse.mini_event_generated && show_minievent_if_possible)
					{
						if (!copophouse.mini_event_ready)
						{
							CityObjectHint.scene.SetItemsVisible(new string[]
							{
								"txt_left"
							}, true);
							CityObjectHint.scene.GetElementByName("txt_left").SetText(GJL.L("MEVENT_TIME_LEFT"));
							CityObjectHint.scene.SetItemsVisible(new string[]
							{
								"coin_1",
								"txt_coin_1",
								"coin_2",
								"txt_coin_2",
								"txt_btn",
								"btn_help",
								"item_n"
							}, false);
							CityObjectHint.scene.GetElementByName("txt_main").SetText(GJL.L("MEVENT_WILL_BE_SOON"));
							GJGUIEngine.AddAutoupdate(CityObjectHint.scene.GetElementByName("txt_main_2"), new Func<string>(copophouse.AutoUpdateTimeHintMinieventListener));
						}
						else
						{
							// The help button goes through OnBtnFastenPressed, with btn_action set
							// to ProcessMiniEvent just below.
							CityObjectHint.scene.AddListener("btn_help", new Action(this.OnBtnFastenPressed));
							GJGUIEngine.AddAutoupdate(CityObjectHint.scene.GetElementByName("txt_main_2"), new Func<string>(copophouse.AutoUpdateTimeHintMinieventLifeListener));
							CityObjectHint.scene.GetElementByName("icon").SetSprite(copophouse.cur_minievent.icon);
							CityObjectHint.scene.GetElementByName("txt_btn").SetText(GJL.L("MEVENT_HELP_BTN"));
							CityObjectHint.scene.GetElementByName("txt_left").SetText(GJL.L("MEVENT_LIFE_LEFT"));
							CityObjectHint.scene.GetElementByName("txt_main").SetText(GJL.L(copophouse.cur_minievent.txt));
							this.btn_action = new Action(copophouse.ProcessMiniEvent);
							List<GameResDescription> resourcesDescription = copophouse.cur_minievent.need.GetResourcesDescription();
							Debug.LogWarning("Has minievent");
							// With one requirement, coin_1 is offset by HOMEW_RES_DX, the second
							// coin is hidden, and flag records whether it is an item. With two,
							// both coins show. Any other count is only logged, and the layout
							// keeps its current visibility.
							switch (resourcesDescription.Count)
							{
							case 1:
								flag = (resourcesDescription[0].type == GameResDescription.T_ITEM);
								CityObjectHint.scene.GetElementByName("coin_1").user_dx = GameGUI.HOMEW_RES_DX;
								CityObjectHint.scene.GetElementByName("txt_coin_2").visible = false;
								CityObjectHint.scene.GetElementByName("coin_2").visible = false;
								break;
							case 2:
								CityObjectHint.scene.GetElementByName("coin_1").user_dx = 0;
								CityObjectHint.scene.GetElementByName("txt_coin_2").visible = true;
								CityObjectHint.scene.GetElementByName("coin_2").visible = true;
								break;
							default:
								Debug.LogError(string.Concat(new object[]
								{
									"Strange resource count (",
									resourcesDescription.Count,
									") for mini event id #",
									copophouse.cur_minievent.id
								}));
								break;
							}
							if (resourcesDescription.Count > 0)
							{
								// An item requirement replaces the coin pair with the item group:
								// its need_amount and large icon.
								if (flag)
								{
									CityObjectHint.scene.SetGroupVisible("g_item", true);
									CityObjectHint.scene.GetElementByName("item_icon").visible = true;
									CityObjectHint.scene.GetElementByName("item_n").visible = true;
									CityObjectHint.scene.SetItemsVisible(new string[]
									{
										"coin_1",
										"txt_coin_1"
									}, false);
									CityObjectHint.scene.GetElementByName("item_n").SetText(string.Empty + resourcesDescription[0].need_amount);
									CityObjectHint.scene.GetElementByName("item_icon").SetSprite(resourcesDescription[0].GetLargeIconName(), GJGUIEngine.atlas_dict);
								}
								else
								{
									CityObjectHint.scene.GetElementByName("icon").visible = true;
									CityObjectHint.scene.GetElementByName("coin_1").SetSprite(resourcesDescription[0].GetShopIconName(), GJGUIEngine.atlas_dict);
									CityObjectHint.scene.GetElementByName("txt_coin_1").SetText(string.Empty + resourcesDescription[0].need_amount);
									// The amount text is coloured by SetTextEnoughColor against
									// the required resource.
									CityObjectHint.scene.SetTextEnoughColor("txt_coin_1", resourcesDescription[0].ToGameRes());
								}
								if (resourcesDescription.Count > 1)
								{
									CityObjectHint.scene.GetElementByName("coin_2").SetSprite(resourcesDescription[1].GetShopIconName(), GJGUIEngine.atlas_dict);
									CityObjectHint.scene.GetElementByName("txt_coin_2").SetText(string.Empty + resourcesDescription[1].need_amount);
								}
							}
						}
						CityObjectHint.scene.UpdatePosition();
					}
					else if (copophouse.has_next_upgrade)
					{
						// Upgrade layout for a house that has a next phase. The next phase is at
						// index cur_upgrade + 1.
						this.SwitchHintType(true);
						CityObjectPhase upgrade = copophouse.GetUpgrade(copophouse.cur_upgrade + 1);
						if (!copophouse.upgrading)
						{
							// A locked next phase shows the lock overlay with the last lock case's
							// texts.
							if (upgrade.all_unlock_data.IsLocked(MainGame.player))
							{
								this.LockHint(true, upgrade.all_unlock_data.last_lock_case);
							}
							else
							{
								this.LockHint(false, null);
							}
							upgrade.price.DrawNeedOnSmallIconDialog(CityObjectHint.scene, "up_", false);
							CityObjectHint.scene.GetElementByName("up_header").SetText(GJL.L("HOUSE_UP_PRICE"));
							CityObjectHint.scene.GetElementByName("up_txt_time").SetText(GJL.L(GameGUI.FormatTime(upgrade.phase_time)));
							this.SetHouseIcon(copophouse.data);
							CityObjectHint.scene.GetElementByName("txt_lfasten").visible = false;
							// The label number is cur_upgrade + 2, so cur_upgrade 0 passes "2".
							CityObjectHint.scene.GetElementByName("up_txt_btn").SetText(GJL.L("HOUSE_UPGRADE", new object[]
							{
								copophouse.cur_upgrade + 2 + string.Empty
							}));
							CityObjectHint.scene.GetElementByName("btn_fasten").scale_x = 1.5f;
							if (GlobalPrefs.retina_phone)
							{
								CityObjectHint.scene.GetElementByName("btn_fasten").user_dx = -105;
							}
							else
							{
								CityObjectHint.scene.GetElementByName("btn_fasten").user_dx = -105;
							}
							CityObjectHint.scene.UpdatePosition();
							this.btn_action = new Action(copophouse.DoHintAction);
							this.btn_ad_action = new Action(copophouse.DoAdHintAction);
						}
						else
						{
							this.LockHint(false, null);
							this.HideUpgrade();
							this.btn_action = new Action(copophouse.DoHintAction);
							this.btn_ad_action = new Action(copophouse.DoAdHintAction);
							CityObjectHint.scene.GetElementByName("upgrade_back").visible = true;
							if (GlobalPrefs.retina_phone)
							{
								this.SetHouseIcon(copophouse.data);
							}
							else
							{
								this.SetHouseIcon(copophouse.data);
							}
							CityObjectHint.scene.SetItemsVisible(new string[]
							{
								"txt_crist",
								"crist_fasten",
								"txt_hint_desc",
								"txt_hint_left",
								"txt_time_left"
							}, true);
							CityObjectHint.scene.GetElementByName("txt_hint_left").SetText(GJL.L("HINT_TIME_LEFT"));
							text2 = GJL.L("HINT_UPGRADING");
							CityObjectHint.scene.GetElementByName("txt_hint_desc").SetText(GJL.L(text2));
							GJGUIEngine.AddAutoupdate(CityObjectHint.scene.GetElementByName("txt_time_left"), new Func<string>(copophouse.AutoUpdateTimeHintListener));
							UnityEngine.Debug.Log(upgrade.fasten_price.cri);
							if (copophouse.CanFastFree())
							{
								cri = -777;
							}
							else if (!copophouse.ShowFastBtn())
							{
								cri = -888;
							}
							else
							{
								flag2 = copophouse.CanFastenWithAd();
								cri = CityObject.GetScaleFastPrise(upgrade.fasten_price, copophouse.GetUpgradeLeftTime(), copophouse.GetUpgrade(copophouse.cur_upgrade + 1).phase_time).cri;
							}
						}
					}
					else
					{
						// No next upgrade and no mini event shown: a come-back-later text, with
						// the second coin hidden.
						CityObjectHint.scene.GetElementByName("txt_main").SetText(GJL.L("MEVENT_COME_BACK_LATER"));
						CityObjectHint.scene.GetElementByName("txt_coin_2").visible = false;
						CityObjectHint.scene.GetElementByName("coin_2").visible = false;
					}
					// Help controls appear only when the mini event is ready. The coin pair also
					// stays hidden when the requirement is an item.
					if (!copophouse.has_next_upgrade || (copophouse.mini_event_ready && show_minievent_if_possible))
					{
						CityObjectHint.scene.SetItemsVisible(new string[]
						{
							"btn_help",
							"txt_btn",
							"btn_help"
						}, copophouse.mini_event_ready);
						CityObjectHint.scene.SetItemsVisible(new string[]
						{
							"coin_1",
							"txt_coin_1"
						}, copophouse.mini_event_ready && !flag);
					}
				}
				else
				{
					if (copophouse.CanFastFree())
					{
						cri = -777;
					}
					else if (!copophouse.ShowFastBtn())
					{
						cri = -888;
					}
					else
					{
						flag2 = copophouse.CanFastenWithAd();
						cri = CityObject.GetScaleFastPrise(copophouse.GetCurBuildPhase().fasten_price, copophouse.GetBuildLeftTime(), copophouse.phase_build_time).cri;
					}
					text2 = GJL.L(copophouse.data.all_build_locale);
					this.SetHouseIcon(copophouse.data);
					GJGUIEngine.AddAutoupdate(CityObjectHint.scene.GetElementByName("txt_time_left"), new Func<string>(copophouse.AutoUpdateTimeHintListener));
				}
			}
			// A product object that is not upgrading shows its current order's name, icon and
			// fasten price, scaled by production time left.
			COProduct coproduct = co as COProduct;
			if (coproduct != null)
			{
				if (coproduct.is_build_ready)
				{
					if (coproduct.upgrading)
					{
						text2 = GJL.L("HINT_UPGRADING");
						this.SetHouseIcon(coproduct.data);
						if (coproduct.CanFastFree())
						{
							cri = -777;
						}
						else if (!coproduct.ShowFastBtn())
						{
							cri = -888;
						}
						else
						{
							flag2 = coproduct.CanFastenWithAd();
							cri = CityObject.GetScaleFastPrise(coproduct.GetUpgrade(coproduct.cur_upgrade + 1).fasten_price, coproduct.GetUpgradeLeftTime(), coproduct.GetUpgrade(coproduct.cur_upgrade + 1).phase_time).cri;
						}
					}
					else
					{
						if (coproduct.CanFastFree())
						{
							cri = -777;
						}
						else if (!coproduct.ShowFastBtn())
						{
							cri = -888;
						}
						else
						{
							flag2 = coproduct.CanFastenWithAd();
							cri = CityObject.GetScaleFastPrise(coproduct.order_in_production.fasten_price, coproduct.GetProductionLeftTime(), coproduct.order_in_production.order_time).cri;
						}
						text2 = coproduct.order_in_production.name;
						CityObjectHint.scene.GetElementByName("icon").SetSprite(coproduct.order_in_production.icon_tid, GJGUIEngine.atlas_dict);
					}
				}
				else
				{
					UnityEngine.Debug.Log("Show CO Building hint");
					if (coproduct.CanFastFree())
					{
						cri = -777;
					}
					else if (!coproduct.ShowFastBtn())
					{
						cri = -888;
					}
					else
					{
						flag2 = coproduct.CanFastenWithAd();
						cri = CityObject.GetScaleFastPrise(coproduct.GetCurBuildPhase().fasten_price, coproduct.GetBuildLeftTime(), coproduct.phase_build_time).cri;
					}
					text2 = GJL.L(coproduct.data.all_build_locale);
					this.SetHouseIcon(coproduct.data);
				}
				GJGUIEngine.AddAutoupdate(CityObjectHint.scene.GetElementByName("txt_time_left"), new Func<string>(coproduct.AutoUpdateTimeHintListener));
			}
		}
		// A junk object still has its scene built, and then closes at once through the animated
		// Hide.
		COJunk cojunk = co as COJunk;
		if (cojunk != null)
		{
			CityObjectHint.Hide();
		}
		// copophouse is non-null here, because using_minievent is set only in the
		// ready-populated-house branch.
		if (CityObjectHint.using_minievent)
		{
			CityObjectHint.scene.AddListener("btn_upgrade", new Action(CityObjectHint.SwitchHintToUpgrade));
			CityObjectHint.scene.GetElementByName("btn_upgrade").visible = copophouse.has_next_upgrade;
			CityObjectHint.scene.GetElementByName("icon_pop").visible = copophouse.has_next_upgrade;
			CityObjectHint.scene.GetElementByName("txt_upgrade").visible = copophouse.has_next_upgrade;
			CityObjectHint.scene.GetElementByName("txt_count").visible = copophouse.has_next_upgrade;
			CityObjectHint.scene.GetElementByName("txt_upgrade").SetText(GJL.L("BTN_HINT_UPGRADE"));
			if (copophouse.has_next_upgrade)
			{
				CityObjectPhase upgrade2 = copophouse.GetUpgrade(copophouse.cur_upgrade);
				CityObjectPhase upgrade3 = copophouse.GetUpgrade(copophouse.cur_upgrade + 1);
				// The "+N" text is the population gain of the next phase. Example: 10 now and 14
				// next shows "+4".
				int num = upgrade3.house_population - upgrade2.house_population;
				CityObjectHint.scene.GetElementByName("txt_count").SetText("+" + num + string.Empty);
			}
		}
		else
		{
			CityObjectHint.scene.GetElementByName("txt_hint_desc").SetText(GJL.L(text2));
			CityObjectHint.scene.GetElementByName("txt_hint_left").SetText(GJL.L("HINT_TIME_LEFT"));
			// Free fastening hides the price and the ad controls and relabels the button with the
			// free text.
			if (cri == -777)
			{
				CityObjectHint.scene.GetElementByName("txt_crist").visible = false;
				CityObjectHint.scene.GetElementByName("crist_fasten").visible = false;
				CityObjectHint.scene.GetElementByName("txt_ad_fasten").visible = false;
				CityObjectHint.scene.GetElementByName("btn_ad_fasten").visible = false;
				CityObjectHint.scene.GetElementByName("txt_lfasten").visible = false;
				CityObjectHint.scene.GetElementByName("up_txt_btn").visible = true;
				CityObjectHint.scene.GetElementByName("up_txt_btn").SetText(GJL.L("CRAFT_FREE"));
			}
			else if (cri == -888)
			{
				CityObjectHint.scene.GetElementByName("txt_ad_fasten").visible = false;
				CityObjectHint.scene.GetElementByName("crist_fasten").visible = false;
				CityObjectHint.scene.GetElementByName("txt_crist").visible = false;
				CityObjectHint.scene.GetElementByName("btn_ad_fasten").visible = false;
				CityObjectHint.scene.GetElementByName("up_txt_btn").visible = false;
				CityObjectHint.scene.GetElementByName("btn_fasten").visible = false;
				CityObjectHint.scene.GetElementByName("txt_lfasten").visible = false;
				CityObjectHint.scene.GetElementByName("txt_ad_fasten").visible = false;
				CityObjectHint.scene.GetElementByName("btn_ad_fasten").visible = false;
			}
			else
			{
				CityObjectHint.scene.GetElementByName("txt_ad_fasten").SetText(GJL.L("FASTEN_FOR_AD"));
				CityObjectHint.scene.GetElementByName("txt_lfasten").SetText(GJL.L("FASTEN_FOR"));
				CityObjectHint.scene.GetElementByName("txt_crist").SetText(string.Empty + cri);
				CityObjectHint.scene.GetElementByName("txt_ad_fasten").visible = flag2;
				CityObjectHint.scene.GetElementByName("btn_ad_fasten").visible = flag2;
				// Without the ad button, the main button is moved left when txt_lfasten is visible
				// (-92 on retina, -87 otherwise). With the ad button its offset is reset to 0.
				if (!flag2)
				{
					if (CityObjectHint.scene.GetElementByName("txt_lfasten").visible)
					{
						if (GlobalPrefs.retina_phone)
						{
							CityObjectHint.scene.GetElementByName("btn_fasten").user_dx = -92;
						}
						else
						{
							CityObjectHint.scene.GetElementByName("btn_fasten").user_dx = -87;
						}
					}
					CityObjectHint.scene.UpdatePosition();
				}
				else
				{
					CityObjectHint.scene.GetElementByName("btn_fasten").user_dx = 0;
					CityObjectHint.scene.UpdatePosition();
				}
			}
		}
		// Script events fire after the scene is complete. "co_minievent" fires only for the
		// mini-event layout, before "co_hintwindow".
		GameScriptEngine.CityObjectHint(co.id);
		if (CityObjectHint.using_minievent)
		{
			GameScriptEngine.TextIDEvent("co_minievent");
		}
		GameScriptEngine.TextIDEvent("co_hintwindow");
	}

	/// <summary>
	/// Closes right away with no sound or animation, and does nothing when no hint is open.
	/// </summary>
	public static void CloseAllHints()
	{
		if (CityObjectHint.scene != null)
		{
			CityObjectHint.HideImmidiate();
		}
	}

	/// <summary>
	/// Moves the open hint by whole pixels, truncating fractions, and does nothing when there is
	/// none.
	/// </summary>
	public static void Move(float dx, float dy)
	{
		if (CityObjectHint.scene == null)
		{
			return;
		}
		CityObjectHint.scene.MoveBy((int)dx, (int)dy);
	}

	/// <summary>
	/// lock_desc is read only when llock is true, so null is acceptable when unlocking.
	/// </summary>
	private void LockHint(bool llock, LockDesc lock_desc)
	{
		CityObjectHint.scene.GetElementByName("lock").visible = llock;
		CityObjectHint.scene.GetElementByName("lock_st").visible = llock;
		CityObjectHint.scene.GetElementByName("lock_txt").visible = llock;
		CityObjectHint.scene.GetElementByName("lock_txt_obj").visible = llock;
		if (llock)
		{
			CityObjectHint.scene.GetElementByName("lock_txt").SetText(lock_desc.lock_text);
			CityObjectHint.scene.GetElementByName("lock_txt_obj").SetText(lock_desc.lock_obj_text);
		}
	}

	/// <summary>
	/// Ignored during the tutorial lock, while a zoom-out is already running, or when there is no
	/// hint. hiding_hint stops a second animation, and HideImmidiate runs when the zoom-out
	/// finishes.
	/// </summary>
	public static void Hide()
	{
		if (GameScript.win_only == "co_hint_btn" || CityObjectHint.hiding_hint || CityObjectHint.scene == null)
		{
			return;
		}
		CityObjectHint.hiding_hint = true;
		Sound.Play(Sound.SND_CLOSE_PAPER_DIALOG);
		CityObjectHint.scene.AnimateFX(GJGUIScene.FX_ZOOM_OUT, 0.133333334f, new Action(CityObjectHint.HideImmidiate));
	}

	/// <summary>
	/// Removes the scene and clears cur_co, me, scene and hiding_hint. isArrowActive is left as it
	/// is.
	/// </summary>
	public static void HideImmidiate()
	{
		if (CityObjectHint.scene == null)
		{
			return;
		}
		GJGUIEngine.RemoveScene(CityObjectHint.scene);
		CityObjectHint.me = null;
		CityObjectHint.scene = null;
		CityObjectHint.cur_co = null;
		CityObjectHint.hiding_hint = false;
	}

	/// <summary>
	/// Hides the four upgrade cost rows (up_i_1 to up_i_4 and up_txt_1 to up_txt_4), then switches
	/// between the timer or description elements and the upgrade header, button and time.
	/// </summary>
	private void SwitchHintType(bool upgrade_hint)
	{
		for (int i = 1; i < 5; i++)
		{
			Debug.Log(string.Concat(new object[]
			{
				"up_i_",
				i,
				" , up_txt_",
				i
			}));
			CityObjectHint.scene.GetElementByName("up_i_" + i).visible = false;
			CityObjectHint.scene.GetElementByName("up_txt_" + i).visible = false;
		}
		if (upgrade_hint)
		{
			CityObjectHint.scene.GetElementByName("txt_hint_desc").visible = false;
			CityObjectHint.scene.GetElementByName("txt_time_left").visible = false;
			CityObjectHint.scene.GetElementByName("txt_hint_left").visible = false;
			CityObjectHint.scene.GetElementByName("txt_crist").visible = false;
			CityObjectHint.scene.GetElementByName("crist_fasten").visible = false;
			CityObjectHint.scene.GetElementByName("up_header").visible = true;
			CityObjectHint.scene.GetElementByName("up_txt_btn").visible = true;
			CityObjectHint.scene.GetElementByName("up_i_time").visible = true;
			CityObjectHint.scene.GetElementByName("up_txt_time").visible = true;
		}
		else
		{
			CityObjectHint.scene.GetElementByName("txt_hint_desc").visible = true;
			CityObjectHint.scene.GetElementByName("txt_time_left").visible = true;
			CityObjectHint.scene.GetElementByName("txt_hint_left").visible = true;
			CityObjectHint.scene.GetElementByName("txt_crist").visible = true;
			CityObjectHint.scene.GetElementByName("crist_fasten").visible = true;
			CityObjectHint.scene.GetElementByName("up_header").visible = false;
			CityObjectHint.scene.GetElementByName("up_txt_btn").visible = false;
			CityObjectHint.scene.GetElementByName("up_i_time").visible = false;
			CityObjectHint.scene.GetElementByName("up_txt_time").visible = false;
		}
	}

	/// <summary>
	/// A mouse press that did not land on GUI closes the hint with the animation.
	/// </summary>
	public static void OnMouseDown()
	{
		if (CityObjectHint.scene != null && !GJIsoMouseInput.mouse_down_on_gui)
		{
			CityObjectHint.Hide();
		}
	}

	/// <summary>
	/// Hides the upgrade elements like SwitchHintType(false) does, but does not turn the timer
	/// elements back on.
	/// </summary>
	private void HideUpgrade()
	{
		for (int i = 1; i < 5; i++)
		{
			Debug.Log(string.Concat(new object[]
			{
				"up_i_",
				i,
				" , up_txt_",
				i
			}));
			CityObjectHint.scene.GetElementByName("up_i_" + i).visible = false;
			CityObjectHint.scene.GetElementByName("up_txt_" + i).visible = false;
		}
		CityObjectHint.scene.GetElementByName("up_header").visible = false;
		CityObjectHint.scene.GetElementByName("up_txt_btn").visible = false;
		CityObjectHint.scene.GetElementByName("up_i_time").visible = false;
		CityObjectHint.scene.GetElementByName("up_txt_time").visible = false;
	}

	/// <summary>
	/// Rebuilds the hint for the same object with mini events suppressed, which gives the upgrade
	/// layout. The constructor removes the current hint first.
	/// </summary>
	private static void SwitchHintToUpgrade()
	{
		if (GameScript.win_only == "co_hint_btn")
		{
			return;
		}
		CityObject co = CityObjectHint.cur_co;
		new CityObjectHint(co, false);
	}

	/// <summary>
	/// Closes the hint only when the removed object is the one it shows.
	/// </summary>
	public static void OnRemoved(CityObject co)
	{
		if (CityObjectHint.cur_co == co)
		{
			CityObjectHint.Hide();
		}
	}

	public static void Update()
	{
		if (CityObjectHint.me == null || CityObjectHint.scene == null || CityObjectHint.cur_co == null)
		{
			return;
		}
	}

	/// <summary>
	/// When the tutorial step "co_hint_btn" starts, an arrow pointing down is placed at the fasten
	/// button, or at the help button in the mini-event layout.
	/// </summary>
	public static void OnWinOnlyChanged(string s)
	{
		if (CityObjectHint.scene == null)
		{
			return;
		}
		if (s == "co_hint_btn")
		{
			GJGUIElement elementByName = CityObjectHint.scene.GetElementByName((!CityObjectHint.using_minievent) ? "btn_fasten" : "btn_help");
			Vector3 position = elementByName.spr.transform.position;
			// The arrow sits at the button's horizontal centre and one sprite height below its
			// position. Example: x 200, width 80, y 300 and height 40 give (240, 260).
			GameGUI.ShowTutorialArrowCoords(new Vector3(position.x + elementByName.spr.width / 2f, position.y - elementByName.spr.height, position.z), "d");
			CityObjectHint.isArrowActive = true;
		}
	}

	/// <summary>
	/// Clears the tutorial lock and its arrows before running the action, so the hint can be closed
	/// afterwards.
	/// </summary>
	private void OnBtnFastenPressed()
	{
		if (GameScript.win_only == "co_hint_btn")
		{
			GameScript.win_only = string.Empty;
			GameGUI.HideAllTutorialArrows();
		}
		if (this.btn_action != null)
		{
			this.btn_action();
		}
	}

	/// <summary>
	/// Like the fasten handler, but after the ad action it always closes the hint.
	/// </summary>
	private void OnBtnAdFastenPressed()
	{
		if (GameScript.win_only == "co_hint_btn")
		{
			GameScript.win_only = string.Empty;
			GameGUI.HideAllTutorialArrows();
		}
		if (this.btn_ad_action != null)
		{
			this.btn_ad_action();
		}
		CityObjectHint.Hide();
	}

	private void SetHouseIcon(CityObjectData cod)
	{
		// Draws the object's shop icon into the "icon" element at 0.7 scale.
		GJGUIElement elementByName = CityObjectHint.scene.GetElementByName("icon");
		GJSprite componentInChildren = elementByName.spr.GetComponentInChildren<GJSprite>();
		componentInChildren.SetShopIcon(elementByName, cod, 0.7f);
	}

	/// <summary>
	/// Sentinel value of cri: the fasten controls are hidden.
	/// </summary>
	private const int CANT_FASTEN = -888;

	/// <summary>
	/// Sentinel value of cri: fastening costs nothing.
	/// </summary>
	private const int FASTEN_IS_FREE = -777;

	/// <summary>
	/// The object the open hint shows. OnRemoved and SwitchHintToUpgrade compare against it or
	/// rebuild from it.
	/// </summary>
	public static CityObject cur_co;

	/// <summary>
	/// The instance whose btn_action and btn_ad_action the scene's listeners call.
	/// </summary>
	public static CityObjectHint me;

	/// <summary>
	/// Null whenever no hint is open. Most static methods check it first.
	/// </summary>
	public static GJGUIScene scene = null;

	/// <summary>
	/// True while a zoom-out started by Hide is running.
	/// </summary>
	private static bool hiding_hint;

	/// <summary>
	/// True when the "home_window" mini-event layout is shown.
	/// </summary>
	private static bool using_minievent;

	/// <summary>
	/// Run by the fasten or help button. Set by the constructor according to the layout.
	/// </summary>
	private Action btn_action;

	private Action btn_ad_action;

	/// <summary>
	/// Set when the tutorial arrow is shown for this hint.
	/// </summary>
	public static bool isArrowActive;
}
