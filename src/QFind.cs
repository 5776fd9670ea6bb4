/*
 * Points the player at what a quest objective needs, either by scrolling to a matching city object
 * or by opening and marking GUI such as the shop, inventory, offers and dialogs. OnHelp works in
 * passes: a minievent pass when the first hint is a minievent hint, then a walk over the
 * objective's hints in order, then defaults chosen by objective type when there are no hints.
 * Whatever city object the passes leave in co is scrolled to and marked with a tutorial arrow at
 * the end, and castle and storage objectives get an extra GUI arrow. The private predicates filter
 * map searches; the minievent one reads a static field that OnHelp sets before each search.
 */
using UnityEngine;
using System.Collections.Generic;

public class QFind
{
	/// <summary>
	/// Minievent id that the current search looks for; CheckForCOsWithMinievent reads it because a
	/// search predicate receives only the object.
	/// </summary>
	private static int searching_minievent_id;

	public static void OnHelp(QuestObjective qo, List<QuestObjectiveHint> hints, List<int> target_id)
	{
		CityObject co = null;
		List<int> shop_reqs = new List<int>();
		PlayerMap pm = MainGame.player.GetCurrentMap();
		// Earlier tutorial arrows are cleared before this call places its own.
		GameGUI.HideAllTutorialArrows();

		Debug.Log("hints.Count = " + (hints != null ? hints.Count : 0));

		// Minievent pass: tries each target minievent id against each hint's object type and stops
		// at the first pop house whose ready minievent matches. Any other hint type in the list
		// aborts the whole call.
		if (hints != null && hints.Count > 0 && hints[0].hint_type == QuestObjectiveHint.HINT_TYPE_CO_MINIEVENT)
		{
			foreach (int target_minievent_id in target_id)
			{
				searching_minievent_id = target_minievent_id;				
				bool was_found = false;

				foreach (QuestObjectiveHint p in hints)
				{
					if (p.hint_type != QuestObjectiveHint.HINT_TYPE_CO_MINIEVENT)
					{
						Debug.LogError("You can't mix minievent CO hints with other types!");
						return;
					}

					co = pm.FindObjectOfType(CityObject.T_POPHOUSE, p.hint_on_co, CheckForCOsWithMinievent);
					if (co != null)
					{
						was_found = true;
						break;
					}
				}

				if (was_found == true)
					break;
			}
		}

		// Hint pass: hints are tried in list order. A case that sets break_cycle to false hands
		// over to the next hint; otherwise the walk stops after this hint.
		if (co == null && hints != null)
		{
			foreach (QuestObjectiveHint p in hints)
			{
				bool break_cycle = true;
				switch (p.hint_type)
				{
					// 1. Show hint on highlight in shop this and only this special type of building
					case QuestObjectiveHint.HINT_TYPE_CO:
						co = pm.FindObjectOfType(CityObject.T_ANY_TYPE, p.hint_on_co); // No tier check
						// The shop opens with an arrow on this type only when no such object is on
						// the map; otherwise co is pointed at after the passes.
						if (co == null)
						{
							GameGUI.ShowTutorialArrowShop(p.hint_on_co);
							GameGUI.ShowShop();
						}
						break;
					// 2. Show the item from the inventory by TID
					case QuestObjectiveHint.HINT_TYPE_ITEM:
						// With none of the item in stock, the next hint is tried instead of
						// opening the inventory.
						if (MainGame.player.resources.GetItemsCount(p.hint_id) == 0)
						{
							break_cycle = false;
						} 
						else 
						{
							GameGUI.ShowInventory(p.hint_id);
						}
						break;
					// 3. Try to execute local branch by ID (could be used for soft-coded dialogs and quests, like missions, special tasks)
					case QuestObjectiveHint.HINT_TYPE_RUN_SCRIPT:
						// A script hint never ends the walk, so the following hint still runs
						// after the script has been started and updated.
						GameScriptEngine.ExecuteScriptByID(p.hint_id);
						GameScriptEngine.Update();
						break_cycle = false;
						break;
					// 4. Show the tutorial pointer on special offer
					case QuestObjectiveHint.HINT_TYPE_OFFER:
						if (p.hint_sub_tid != "") // If we need to check is this offer as what we want or not:
						{
							SpecialOffer current_special_offer = MainGame.game_data.GetCurrentSpecialOffer();
						    
							// An offer hint tied to a specific offer is skipped unless that offer
							// is the current one, with the ids compared as strings.
							if (current_special_offer == null || current_special_offer.id + "" != p.hint_sub_tid)
							{
								break_cycle = false;
								break;
							}
						}

						GameGUI.ShowTutorialArrowGUI("soffer");
						SpecialOfferDialog.default_soffer_id = p.hint_tid;
						break;
					// 5. Achievments
					case QuestObjectiveHint.HINT_TYPE_ACHIEVEMENT:
						Achievements.qfind_arrow_at_ach = p.hint_id;
						new Achievements(p.hint_id);
						break;
					// 6. Depracated
					case QuestObjectiveHint.HINT_TYPE_URL:
						MainGame.player.quests.DelayQuestObjective(QuestObjective.ACT_GO_URL);
						Application.OpenURL(p.hint_tid);
						break;

					// 8. Show arrow on the building BUYING UI
					case QuestObjectiveHint.HINT_TYPE_CO_SHOP:
						GameGUI.ShowTutorialArrowShop(p.hint_on_co);
						GameGUI.ShowShop();
						break;

					// 7. Show arrow on ready co
					case QuestObjectiveHint.HINT_TYPE_CO_MAPONLY:
					// In this pass minievent hints reach the plain search with no minievent
					// filter, covering the case where the first pass found nothing.
					case QuestObjectiveHint.HINT_TYPE_CO_MINIEVENT:
						co = pm.FindObjectOfType(CityObject.T_ANY_TYPE, p.hint_on_co); // No tier check
						if (co == null)
						{
							// Not just show to the user, we need to wait until that happens
							break_cycle = false;
						}
						break;
				}

				if (break_cycle == true)
					break;
			}
		}

		if (hints == null || hints.Count == 0) // If quest objective doesn't have hints- use default hints by id
		{
			if (qo != null)
			{
				switch (qo.type)
				{
				case QuestObjective.ACT_USE_ITEM:
					if (target_id.Count > 0)
					{
						GameGUI.ShowInventory(target_id[0]);
					}
					break;
				case QuestObjective.ACT_COLLECT_HOUSE_RENT: // It doesn't matter which co to find when arrow is set to cat
					co = pm.FindObjectOfType(CityObject.T_HOUSE, target_id, CheckForOnlyUnlockedCOs);
					break;

				case QuestObjective.ACT_SUPPLY_BUSINESS:
					co = pm.FindObjectOfType(CityObject.T_PRODUCT, target_id);
					break;

				case QuestObjective.ACT_TAP_JUNK:
					co = pm.FindObjectOfType(CityObject.T_JUNK);
					break;

				case QuestObjective.ACT_PLACE_DECOR:
					co = pm.FindObjectOfType(CityObject.T_DECOR, target_id);
					break;

				case QuestObjective.ACT_REMOVE_JUNK:
					co = pm.FindObjectOfType(CityObject.T_JUNK, target_id);
					break;

				case QuestObjective.ACT_ROTATE: // Edit existing one
				case QuestObjective.ACT_MOVE: // Edit existing one
					// Both edit objectives store the first target id for the edit-and-rotate arrow
					// instead of searching the map.
					GameGUI.edit_and_rotate_coid = target_id[0];
					GameGUI.ShowTutorialArrowGUI("edit_and_rotate");
					break;

				
				case QuestObjective.ACT_UNCHARM:
					co = pm.FindObjectOfType(CityObject.T_ANY_TYPE, target_id, CheckForOnlyCharmedCOs);
					break;

				case QuestObjective.ACT_BUY_EXPANSION:
					break;

				case QuestObjective.ACT_FINISH_BUILD:
					// Unfinished buildings among the targets are preferred; if there are none, the
					// shop opens with an arrow on the first target id.
					co = pm.FindObjectOfType(CityObject.T_ANY_TYPE, target_id, CheckForOnlyNotFinishedCOs);
					if (co == null)
					{
						GameGUI.ShowTutorialArrowShop(target_id[0]);
						GameGUI.ShowShop();
					}
					break;

				case QuestObjective.ACT_PLANT:
					// The farm search uses a fixed one-id list rather than the objective's
					// targets.
					shop_reqs.Add(814);
					co = pm.FindObjectOfType(CityObject.T_FARM, shop_reqs);
					break;
				// show add dragon arrow to shop
				case QuestObjective.ACT_HAVE_BUILDING:
					GameGUI.ShowTutorialArrowShop(-1);
					break;

				case QuestObjective.ACT_PURCHASE:
					new BankWindowNew();
					break;

				case QuestObjective.ACT_PLACE_BUILDING:
				case QuestObjective.ACT_BUILD_N_BUILDING:
				case QuestObjective.ACT_PLACE_DUMMY:
					GameGUI.ShowTutorialArrowShop(target_id[0]);
					GameGUI.ShowShop();
					break;

				case QuestObjective.ACT_COLLECT_ITEM:
				case QuestObjective.ACT_HAVE_ITEM:
				{
					// Items point at their own hint object through ShowHintCO rather than through
					// co.
					GameItem item = MainGame.game_data.GetItem(target_id[0]);
					if (item != null)
					{
						item.ShowHintCO();
					}
					break;
				}


				case QuestObjective.ACT_HAVE_COINS:
					GameGUI.ShowNotEnoughResDialog(null);
					break;
				
				case QuestObjective.ACT_COLLECT_TAX:
					GameGUI.ShowTutorialArrowGUI("castle_tax");
					co = pm.FindObjectOfType(CityObject.T_ANY_TYPE, 15);
					break;

				case QuestObjective.ACT_FINISH_COLLECTION:
					CollectionsDialog.qfind_arrow_at_collection = target_id[0];

					new CollectionsDialog(target_id[0]);
					break;

				case QuestObjective.ACT_HAVE_CASTLE_LVL:
					QuestDescription quest_desc = MainGame.game_data.GetQuest(target_id[0]);
					break;

				case QuestObjective.ACT_TAKEPART_LEADER:
				case QuestObjective.ACT_TAKEPLACE_LEADER:
					// Leaderboard dialogs open only while the leaderboard icon is visible;
					// otherwise this objective gets no help.
					if (GameGUI.leaderboard_icon_visible == true)
						new LeaderboardDialog();
					break;

				case QuestObjective.ACT_MAKEORDER_LEADER:
					if (GameGUI.leaderboard_icon_visible == true)
						(new LeaderboardDialog()).OpenOrdersTab();
					break;

				case QuestObjective.ACT_SPIN:
				case QuestObjective.ACT_CROWN:
					GameGUI.ShowFortuneWheel();
					break;
				
				}
			}
		}

		// The object picked by any pass is scrolled into view and marked; when a pass opened GUI
		// instead, co is null and the map stays put.
		if (co != null)
		{
			co.ScrollMapToMe();
			co.ShowTutorialArrow();
		}
	
		// These arrows are added on top of any pass result, and CastleBook keeps the button name
		// so it can show the arrow once it opens.
		if (qo != null && qo.type == QuestObjective.ACT_HAVE_CASTLE_LVL && qo.icon_tid == "castle")
		{
			GameGUI.ShowTutorialArrowGUI("castle_up");
			CastleBook.show_tutorial_arrow_after_open = "castle_up_button";
		}

		if (qo != null && qo.type == QuestObjective.ACT_HAVE_STORAGE)
		{
			GameGUI.ShowTutorialArrowGUI("storage_up");
			CastleBook.show_tutorial_arrow_after_open = "storage_up_button";
		}
	}

	private static bool CheckForOnlyCharmedCOs(CityObject co)
	{
		return co.is_charmed;
	}

	private static bool CheckForOnlyUnlockedCOs(CityObject co)
	{
		return co.IsObjectAvailable();
	}

	private static bool CheckForCOsWithMinievent(CityObject co)
	{
		// The cast to COPopHouse holds for the pop house searches that OnHelp passes this
		// predicate to.
		return ((co as COPopHouse).mini_event_ready == true && (co as COPopHouse).cur_minievent.id == searching_minievent_id);
	}

	/// <summary>
	/// Used by the finish-build default to prefer buildings still under construction.
	/// </summary>
	private static bool CheckForOnlyNotFinishedCOs(CityObject co)
	{
		return !co.is_build_ready;
	}

	public static bool CheckForOnlyFinishedCOs(CityObject co)
	{
		return co.is_build_ready;
	}
}
