/*
 * Draws the HUD column of quest icons, each built from an icon, a back plate, a timer plate and a
 * timer text, and lets the player scroll the column by dragging and open a quest by tapping.
 * Redraw rebuilds all icons from the player's quests. It defers itself while a quest-complete
 * dialog is open or the HUD is hidden, and flags quests missing from the last build as new.
 * UpdatePosition lays the icons out from the placeholder coordinates and the ypos inertia offset,
 * pushes icons outside a three-row window past the left edge and toggles the up and down arrows.
 * The mouse handlers feed ypos, and Update steps its inertia and refreshes timers once per second.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestBar
{
	/// <summary>
	/// Row height in GUI units; spacing, scroll range, hit testing and the visible window are all
	/// multiples of it.
	/// </summary>
	public static int PADDING_Y = 90;
	
	public const string TIMER_FONT = "";
	public const string TIMER_SPRITE = "quect_shild";
	public static Vector2 SUPERQUEST_BACK_OFFSET = new Vector2(-3, 4);

	public static int show_tutorial_arrow_at_qid = -1;

	public static bool mouse_down = false;
	
	public static List<QuestIcon> icons = new List<QuestIcon>();
	/// <summary>
	/// Quest id the tutorial is pointing at, or -1; while it is set, taps on other icons are
	/// ignored.
	/// </summary>
	private static int only_quest_mode = -1;
	
	private static int last_update_time = 0;
	
	/// <summary>
	/// Lets OnClicked ignore the release that ends a drag.
	/// </summary>
	private static bool was_dragged = false;
	private static bool waiting_for_stop = false;
	
	private static Vector3 DEFAULT_POS = new Vector3(10, 140, 0.5f);

	private static GameObject _prefab = null;
	
	private static GJInertia ypos = new GJInertia(2);
	/// <summary>
	/// Quest ids from the previous Redraw, filled by ClearIcons before the objects are destroyed,
	/// so ShowNewQuest can spot new quests.
	/// </summary>
	private static List<int> prev_icons_id = new List<int>();

	public static int back_spr_n, back_spr_n2, timer_spr_n;
	public static exAtlas back_atlas2;
	public static exAtlas timer_atlas;
	public static exAtlas back_atlas;
	private static Vector2 coords;
	private static Vector2 mouse_down_pos;
	
	private static void ClearIcons()
	{
		prev_icons_id.Clear();
		foreach (QuestIcon icon in icons)
		{
			// Save the previously showm quest IDs:
			prev_icons_id.Add(icon.quest.id);

			Object.Destroy(icon.go);
			Object.Destroy(icon.back_go);
			Object.Destroy(icon.timer_go);
			Object.Destroy(icon.timer_txt.go);
		}
		icons.Clear();
	}
	
	public static QuestIcon GetIconByQId(int q_id)
	{
		foreach (QuestIcon icon in icons)
		{
			if (icon.quest.id == q_id)
			{
				return icon;
			}
		}
		return null;
	}
	
	public static void OnClicked()
	{
		// A release after a drag, or with no icons, only clears the drag flag.
		if (icons.Count == 0 || was_dragged == true)
		{
			was_dragged = false;
			return;
		}
		was_dragged = false;

		GJGUIElement elem = GJGUIEngine.GetSceneByName("game_scene").GetElementByName("quest_bar");
		Vector2 mousepos = GJGUIEngine.MousePos();
		mousepos.y -= elem.y;

		// Mouse position shifted so y is measured from the screen centre, in the same units as an
		// icon's world y times cam_size_divider.
		Vector2 mouse_pos_game_resolution = (Vector2)(Input.mousePosition - new Vector3(0, GlobalPrefs.screen_height / 2 * MainGame.prefs.cam_size_divider));
		for (int i = icons.Count - 1; i >= 0; i--)
		{
			// Icons that UpdatePosition pushed past the left edge are out of the window and cannot
			// be tapped.
			if (icons[i].spr.transform.position.x < -GlobalPrefs.screen_width / 2)
				continue;

			int y_crd = (int)(icons[i].spr.transform.position.y * MainGame.prefs.cam_size_divider);
			// A tap hits the row that spans PADDING_Y units below the icon's top edge.
			if (mouse_pos_game_resolution.y < y_crd && mouse_pos_game_resolution.y > y_crd - PADDING_Y * MainGame.prefs.cam_size_divider)
			{
				// In tutorial mode only the quest being pointed at opens, and opening it ends the
				// mode.
				if (only_quest_mode != -1) 
				{
					if (icons[i].quest.id != only_quest_mode)
						continue;
					else 
						only_quest_mode = -1;
					GameGUI.scene_main.SetSingleInteractionMode();
				}

				new QuestDialog(icons[i]);
			}
		}

		int click_at_id = (int)Mathf.Floor(mousepos.y / PADDING_Y);
		if (click_at_id >= icons.Count)
			click_at_id = icons.Count - 1;
		if (click_at_id < 0)
			click_at_id = 0;
	}
	
	private static GameObject GetPrefab()
	{
		if (_prefab != null)
			return _prefab;
				
		_prefab = Resources.Load("Other_Prefabs/Quest Icon Prefab") as GameObject;
		
		return _prefab;
	}
	
	public static void Redraw()
	{
		Redraw(false);
	}
	
	public static void Redraw(bool forced)
	{
		GJDebug.LogInEditor("QuestBar.Redraw()");
		if (GameGUI.scene_main == null)
		{
			return;
		}
		
		// A quest-complete dialog on screen postpones the rebuild until it closes.
		if (QuestCompleteDialog.me != null)
		{
			QuestCompleteDialog.me.AddOnClosedListener(Redraw);
			GJDebug.LogInEditor("Adding AddOnClosedListener");
			return;
		}

		if (!GameGUI.hud_really_visible || coords.x < 0 || !GameGUI.hud_visible) // Drawn outside of the view, when drawing game scene forced = true
		{
			if (forced == false) // When redrawing it forced we can't add more listeners plz
			{
				GameGUI.AddOnShowHUDListener(Redraw);
				GJDebug.LogInEditor("Adding AddOnShowHUDListener");
				return;
			}
		}

		ypos.SetQuant(PADDING_Y);
		
		ClearIcons();
		
		int quests_count = 0;

		foreach (Quest q in MainGame.player.quests.quests)
		{
			if (q.description == null)
				continue;

			// For "unlock_exp" quests - hide the button
			if (q.description.unlock_exp_id != -1 || 
				q.description.upgrade_castle_lvl != -1 || 
				q.description.one_time_offers != -1 ||
				q.description.is_auto == true
			)
				continue;

			QuestIcon icon = new QuestIcon();
			icon.quest = q;
			
			icon.tag = new QuestIconTag(icon);
			
			// Superquests go to the front of the list, so they take the top rows.
			if (icon.quest.description.is_main == 2)
			{
				icons.Insert(0, icon);
			} else {
				icons.Add(icon);
			}

			quests_count += 1;
		}
		
		// The scroll range covers the rows beyond the first three: with 5 quests and a PADDING_Y
		// of 90 it runs from 0 to 180.
		if (quests_count <= 3)
		{
			ypos.SetRangeAndPos(0, 0);
		} else {
			ypos.SetRangeAndPos(0, (quests_count - 3) * PADDING_Y);
		}
		
		int cur_crd = 0;
		// Each icon gets a z band 0.008 deep, and its parts sit within 0.002 of z, so the parts of
		// neighbouring icons never overlap in depth.
		float z = 1.2f;

		foreach (QuestIcon icon in icons)
		{
			icon.back_go = (GameObject)Object.Instantiate(GetPrefab(), new Vector3(0, 0, z + 0.001f), Quaternion.Euler(Vector3.zero));
			icon.back_spr = icon.back_go.GetComponent<exSprite>() as exSprite;
			Vector2 extra_offset = Vector2.zero;

			if (icon.quest.description.is_main == 2) // Superquest mode:
			{
				icon.back_spr.SetSprite(back_atlas2, back_spr_n2);
				extra_offset = SUPERQUEST_BACK_OFFSET;
			} else {
				icon.back_spr.SetSprite(back_atlas, back_spr_n);
			}
			
			icon.timer_go = (GameObject)Object.Instantiate(GetPrefab(), new Vector3(0, 0, z - 0.001f), Quaternion.Euler(Vector3.zero));
			icon.timer_spr = icon.timer_go.GetComponent<exSprite>() as exSprite;
			icon.timer_spr.SetSprite(timer_atlas, timer_spr_n);
			
			GJGUIElement temp = GameGUI.scene_main.GetElementByName("so_c_1").Clone();
			icon.timer_txt = new GJTextField(temp, new Vector3(0, 0, z - 0.002f));
			icon.timer_txt.text = "00 1:00";

			string sprite = icon.quest.description.GetQuestIconName();
			
			icon.go = (GameObject)Object.Instantiate(GetPrefab(), new Vector3(0, 0, z), Quaternion.Euler(Vector3.zero));
			icon.spr = icon.go.GetComponent<exSprite>() as exSprite;
			
			icon.back_spr.cachedTransform.position = icon.spr.cachedTransform.position + new Vector3(0, 0, 0.001f) + new Vector3(extra_offset.x, extra_offset.y);
			
			// Setting sprite
			QuestDialog.SetQuestIconSpr(icon.spr, sprite);

			// Sprite names without the qi_ prefix get an extra offset scaled by retina_factor.
			if (sprite.Substring(0, 3) != "qi_")
				icon.spr.offset = new Vector2(12, -9) * GlobalPrefs.retina_factor;

			icon.UpdateTimerGfx();
			
			cur_crd++;
			z += 0.008f;
		}
		
		UpdatePosition();
		ShowNewQuest();

		// A tutorial arrow requested while the HUD was hidden is placed now that the icons exist.
		if (show_tutorial_arrow_at_qid != -1)
			ReallyShowTutorialArrowAtQuestID(show_tutorial_arrow_at_qid);
	}
	
	private static void ShowNewQuest()
	{
		bool new_quests_found = false;
		foreach (QuestIcon icon in icons)
		{
			if (prev_icons_id.Contains(icon.quest.id) == false)
			{
				icon.tag.ShowNewQuest();
				new_quests_found = true;
			}
		}

		if (new_quests_found == true)
		{
			// When a new quest appears, the list scrolls back to its start at once.
			ypos.SetPosImmidiate(0);
			UpdatePosition();
		}
	}
	
	public static void OnMouseMove(float x, float y)
	{
		Vector2 cur_pos = new Vector2(x, y);
		Vector2 diff = cur_pos - mouse_down_pos;
		// mouse_down_pos already has the scroll offset subtracted, so diff.y is the offset at
		// press plus the drag distance and can be written straight to ypos.pos.
		if (mouse_down == true)
		{
			if (diff.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD)
				was_dragged = true;

			if (!was_dragged)
				return;

			waiting_for_stop = true;
			ypos.pos = diff.y;

			if (diff.magnitude != 0)
				UpdatePosition();
		}
	}
	
	public static void OnMouseUp()
	{
		was_dragged = mouse_down = false;
		ypos.MouseUp();
	}
	
	public static void OnMouseDown()
	{
		mouse_down = true;
		mouse_down_pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y - ypos.pos);
	}
	
	public static void Update()
	{
		// Inertia runs only while the mouse is up, so dragging and coasting never move the list at
		// the same time.
		if (!mouse_down)
		{
			if (ypos.Update())
			{
				UpdatePosition();
			}

			if (ypos.speed == 0f && waiting_for_stop)
			{
				waiting_for_stop = false;
			}
		}
		

		// Timers refresh once per timestamp second. The first expired quest triggers a forced
		// rebuild and ends the loop, since Redraw replaces the icons list.
		if (GJCommon.current_timestamp - last_update_time >= 1)
		{
			last_update_time = GJCommon.current_timestamp;

			for (int i = icons.Count - 1; i >= 0; i--)
			{
				if (icons[i].quest.IsQuestLifeTimeOk() == false)
				{
					Redraw(true);
					break;
				}

				icons[i].UpdateTimerGfx();
			}
		}
	}

	public static void OnEveryFrameUpdatePosition()
	{
		if (GameGUI.quest_bar_placeholder == null)
			return;

		coords = new Vector2(GameGUI.quest_bar_placeholder.x, GameGUI.quest_bar_placeholder.y);
		UpdatePosition();
	}
	
	public static void UpdatePosition()
	{
		if (GameGUI.quest_bar_placeholder == null)
			return;

		// The visible window spans three rows below the placeholder: with coords.y 0 and
		// screen_height 640, bot_bound is 320 and top_bound is 140, and icon i sits at 320 - 90i
		// plus the scroll offset.
		int top_bound = (int)(-2 * PADDING_Y - coords.y + GlobalPrefs.screen_height / 2);
		int bot_bound = (int)(0 * PADDING_Y - coords.y + GlobalPrefs.screen_height / 2);

		int cur_offset = (int)(-coords.y + GlobalPrefs.screen_height / 2);

		for (int i = 0; i < icons.Count; i++)
		{
			QuestIcon icon = icons[i];
			
			Vector3 pos = DEFAULT_POS;
			pos.y = -i * PADDING_Y + cur_offset;
			pos.x = coords.x - GlobalPrefs.screen_width / 2;
			icon.spr.transform.position = new Vector3(pos.x, pos.y + ypos.pos, icon.spr.transform.position.z);

			// Icons outside the window are clamped to its edge and moved left of -screen_width/2
			// by as far as they overshoot, which is the test OnClicked uses to skip them: 30 units
			// past bot_bound gives x = -30 - screen_width/2.
			if (icon.spr.transform.position.y > bot_bound)
			{
				icon.spr.transform.position = new Vector3(bot_bound - icon.spr.transform.position.y - GlobalPrefs.screen_width / 2, bot_bound, icon.spr.transform.position.z);
				icon.is_on_screen = false;
			}
			else if (icon.spr.transform.position.y < top_bound)
			{
				icon.spr.transform.position = new Vector3(icon.spr.transform.position.y - GlobalPrefs.screen_width / 2 - top_bound, top_bound, icon.spr.transform.position.z);
				icon.is_on_screen = false;
			} else {
				icon.is_on_screen = true;
			}

			// The back plate keeps the superquest offset used in Redraw; each part then gets its
			// fixed depth and a retina-scaled offset from the icon position.
			Vector2 extra_offset = (icon.quest.description.is_main == 2) ? SUPERQUEST_BACK_OFFSET : Vector2.zero;

			// Applying displacement:
			icon.back_spr.cachedTransform.position = icon.spr.cachedTransform.position + new Vector3(extra_offset.x, extra_offset.y);
			icon.timer_spr.cachedTransform.position = icon.spr.cachedTransform.position;
			icon.timer_txt.go.transform.position = icon.spr.cachedTransform.position;

			Vector3 spr_pos = icon.back_spr.cachedTransform.position;
			spr_pos.z += 0.001f;
			icon.back_spr.cachedTransform.position = spr_pos;

			spr_pos = icon.timer_spr.cachedTransform.position;
			spr_pos.z -= 0.001f;
			spr_pos.x += 6 * GlobalPrefs.retina_factor;
			spr_pos.y -= 64 * GlobalPrefs.retina_factor;
			icon.timer_spr.cachedTransform.position = spr_pos;

			spr_pos = icon.timer_txt.go.transform.position;
			spr_pos.z -= 0.002f;
			spr_pos.x += 44 * GlobalPrefs.retina_factor;
			spr_pos.y -= 76 * GlobalPrefs.retina_factor;
			icon.timer_txt.go.transform.position = spr_pos;
		}

		bool show_up = false, show_down = false;
		// Hidden icons below cur_offset turn on the down arrow, and hidden icons above it turn on
		// the up arrow.
		for (int i = 0; i < icons.Count; i++)
		{
			if (icons[i].is_on_screen == false)
			{
				if (icons[i].spr.transform.position.y < cur_offset)
				{
					show_down = true;
				} else {
					show_up = true;
				}
			}
		}
		GameGUI.scene_main.GetElementByName("qarr_up").visible = show_up;
		GameGUI.scene_main.GetElementByName("qarr_down").visible = show_down;
	}
	
	private static void ReallyShowTutorialArrowAtQuestID(int id)
	{
		QuestIcon icon = GetIconByQId(id);
		// The tutorial mode is set even when the icon is missing, so taps stay limited to that
		// quest id.
		only_quest_mode = id;
		if (icon == null)
		{
			Debug.LogError("Couldn't find icon for quest id = " + id);
			return;
		}
		

		icon.DestroyTag();

		show_tutorial_arrow_at_qid = -1;

		GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = true; 
		
		BlackHole.OnTutorialArrowShown();
		GameGUI.tutorial_arrow_spr.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -90));
		// The arrow is rotated by -90 degrees and placed one plate width to the right of the back
		// plate's position and half its height lower.
		GameGUI.tutorial_arrow_spr.transform.position = icon.back_spr.cachedTransform.position - 
														new Vector3(-icon.back_spr.width, Mathf.Round(icon.back_spr.height / 2), 0);
	}

	public static void ShowTutorialArrowAtQuestID(int id)
	{
		Debug.Log("ShowTutorialArrowAtQuestID " + id);
		only_quest_mode = id;

		// While the HUD is hidden, the id is stored so the next Redraw shows the arrow.
		if (GameGUI.hud_really_visible == false || GameGUI.hud_visible == false)
		{
			show_tutorial_arrow_at_qid = id;
			return;
		}

		ReallyShowTutorialArrowAtQuestID(id);
	}
	
	public static void QuestBarInit()
	{
		// Re-arms its own timer on every call, so it keeps repeating after the first call.
		GJTimer.AddTimer(25, QuestBarInit);

		if (icons != null && GameGUI.hud_visible && GameGUI.hud_really_visible)
		{
			foreach (QuestIcon q in icons)
			{
				if (q == null) continue;
				// Icons whose description subtype has its lowest bit set replay the new-quest tag
				// on each run while the HUD is visible.
				if ((q.quest.description.subtype & 1) != 0)
				{
					q.tag.ShowNewQuest();
				}
			}
		}
	}
}
