/*
 * Shows the player's quests as a vertically scrolling list in a dialog, one cloned "achieve_obj"
 * scene per quest with text, icon, crowns and a progress bar. The constructor fills the header,
 * builds the rows and scrolls to a requested quest. While the mouse is down, the handlers move the
 * rows directly; after release, the static per-frame Update moves them through the GJInertia
 * value. The static me and visible fields hold the single open instance, and CloseDone clears it
 * together with the row scenes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Achievements : BigDialog
{
	public static int ITEMS_X = 22;
	public static int ITEMS_Y = 120;
	public static int ITEMS_INTERVAL = 140;
	
	/// <summary>
	/// -1 means no tutorial target. Any other quest id blocks dragging and makes ShowDone show the
	/// arrow for that id.
	/// </summary>
	public static int qfind_arrow_at_ach = -1;
	
	public static bool visible = false;
	public static Achievements me;
	
	/// <summary>
	/// Scroll offset in pixels, written directly while dragging and advanced by Update after
	/// release.
	/// </summary>
	GJInertia pos = new GJInertia(2);
	bool was_dragged;
	
	bool mouse_down;
	bool mouse_down_items;

	bool closing;

	Rect items_area;
	Rect click_area;
	Vector2 mouse_down_pos;
	
	GJGUIScenesGroup all_items = new GJGUIScenesGroup();
	List<GJGUIScene> items = new List<GJGUIScene>();
	
	GJGUIElement back;
	static GJGUIScene item_prefab;
	
	public Achievements(int scrollto_id = -1)
	{
		// Only one dialog may exist at a time; a second construction returns here and leaves that
		// object unbuilt.
		if(me != null) return;
		
		me = this;
		
		DrawScene("achievement", false);
		
		back = scene.GetElementByName("back");
		if(item_prefab == null)
			item_prefab = GJGUIEngine.GetSceneByName("achieve_obj");

		click_area = new Rect(back.x, back.y + ITEMS_Y, back.width, back.height - ITEMS_Y);

		FillMainWindow(MainGame.player.achievments);
		// Index of the quest whose id matches scrollto_id, or 0 if none matches, so ScrollPane
		// puts that row at the top; index 4 scrolls 560 pixels.
		int scrollVal = RedrawItems(MainGame.player.achievments, scrollto_id);
		
		all_items.SetClipRect(new Rect(0, 0, 1, 1));
		
		OnWindowMoved();
		scene.SetOnPositionChangedListener(OnWindowMoved);

		ScrollPane(ITEMS_INTERVAL * scrollVal);
		StartAppearAnimation();
		
		visible = true;
		
		pos.SetQuant(ITEMS_INTERVAL, 6);
		// The upper limit keeps the last three rows in view, matching the three-row clip area; 10
		// quests give a range of 0 to 980.
		pos.SetRangeAndPos(0, (MainGame.player.achievments.quests.Count - 3) * ITEMS_INTERVAL);
		
		GameGUI.HideTutorialArrowGUI("social_window_fb_login");
		GameGUI.HideTutorialArrowGUI("social_window_ref_use");
	}
	
	public int RedrawItems(PlayerAch ach, int searching_id)
	{
		items.Clear();
		int result = 0;

		int i = 0;
		foreach (Quest p in ach.quests)
		{
			if(p.id == searching_id) result = i;
			DrawItemToPos(i, p);
			++i;
		}
		
		return result;
	}
	
	public void DrawItemToPos(int n, Quest p)
	{
		GJGUIScene newScene = item_prefab.Clone();
		
		// The list index must equal the row number, since FillItem reads items[n] and ScrollPane
		// positions rows by index.
		items.Insert(n, newScene);
		GJGUIEngine.DrawScene(newScene, back.x + ITEMS_X, back.y + ITEMS_Y + n * ITEMS_INTERVAL, 0.5f);
		scene.LinkScene(newScene);
		
		FillItem(n, p);
		
		all_items.Add(newScene);
	}
	
	public void FillMainWindow(PlayerAch ach)
	{
		scene.GetElementByName("txt_header").SetText(GJL.L("ACHIEVEMENTS_HDR"));
		
		scene.GetElementByName("txt_achieve").SetText(GJL.L("ACHIEV_TXT"));
		scene.GetElementByName("txt_ic_achieve").SetText(ach.ready_ach + "/" + ach.total_ach);
	}
	
	public void FillItem(int n, Quest p)
	{
		GJGUIScene e = items[n];
		
		if(p.description == null)
		{
			Debug.LogError("p.descriptions in null");
			// Returning here leaves temp_id unset, so GetTutorialItemPos cannot find this row.
			return;
		}
		
		e.GetElementByName("txt_header").SetText(GJL.L(p.description.name) );
		e.GetElementByName("txt_main").SetText(GJL.L(p.description.main_text));
		e.GetElementByName("icon").SetSprite(p.description.icon_tid);
		
		e.GetElementByName("info").visible = false;
		e.GetElementByName("crown_gold").visible = false;
		
		e.temp_id = p.id;
		
		int stars = p.GetAchStars();
		// Values 0 to 3 show that many crowns by hiding the higher ones; -1 and 4 hide them all
		// and show crown_gold with different sprites.
		switch(stars)
		{
			case -1:
				e.GetElementByName("crown_3").visible = e.GetElementByName("crown_2").visible = e.GetElementByName("crown_1").visible = false;
				e.GetElementByName("crown_grey").visible = false;
				e.GetElementByName("crown_gold").SetSprite("achievement_back_crown1");
				e.GetElementByName("crown_gold").visible = true;
				break;
			case 0:
				e.GetElementByName("crown_3").visible = e.GetElementByName("crown_2").visible = e.GetElementByName("crown_1").visible =  false;
			break;
			case 1:
				e.GetElementByName("crown_3").visible = e.GetElementByName("crown_2").visible =  false;
			break;
			case 2:
				e.GetElementByName("crown_3").visible = false;
			break;
			case 3:
			break;
			case 4:
				e.GetElementByName("crown_3").visible = e.GetElementByName("crown_2").visible = e.GetElementByName("crown_1").visible = false;
				e.GetElementByName("crown_grey").visible = false;
				e.GetElementByName("crown_gold").SetSprite("achievement_crown_gold_big");
				e.GetElementByName("crown_gold").visible = true;
				break;
		}
		
		Vector2 pb = p.GetAchProgres();

		// Overshoot is clamped for display: 7 of 5 reads "5 / 5" with a full bar, while 3 of 12
		// gives a bar scale of 0.25.
		if(pb.x > pb.y) pb.x = pb.y;

		e.GetElementByName("txt_pb").SetText(pb.x + " / " + pb.y);
		
		float prog_a = ((float)pb.x * 1.0f / (float)pb.y);
	
		if(prog_a > 1.0f) prog_a = 1.0f;
		
		e.GetElementByName("pb_I").scale_x = prog_a;
	}
	
	public void OnMouseDown()
	{
		if(closing) return;

		if (qfind_arrow_at_ach != -1)
			return;

		Vector2 pos = GJGUIEngine.MousePos();

		if(click_area.Contains(pos))
		{
			mouse_down = mouse_down_items = true;
			// Storing the down point minus the current scroll makes abs_offset.y in OnMouseMove
			// equal the old scroll plus the drag distance, so a drag continues from where the list
			// was.
			mouse_down_pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y - this.pos.pos);
		}
	}
	
	public void OnMouseUp()
	{
		mouse_down_items = mouse_down = false;
		was_dragged = false;
		
		pos.MouseUp();
	}
	
	public void OnMouseMove(float x, float y)
	{
		if(closing) return;

		Vector2 pos = new Vector2(x, y);
		Vector2 abs_offset = pos - mouse_down_pos;
		
		if(mouse_down_items)
		{
			// Moves below the threshold are ignored, so a tap does not scroll; once set,
			// was_dragged stays set until OnMouseUp.
			if( abs_offset.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD)
				was_dragged = true;
			
			if(!was_dragged) return;
			
			ScrollPane((int)abs_offset.y);
			this.pos.pos = abs_offset.y;
		}
	}
	
	public static void Update()
	{
		if(!visible) return;
		if(me == null) return;
		
		// The inertia drives the scroll only while nothing is being dragged, and only on frames
		// where its Update returns true.
		if(!me.mouse_down_items)
		if( me.pos.Update())
		{
			me.ScrollPane((int)me.pos.pos);
		}
	}
	
	void OnWindowMoved()
	{
		if(back.go != null)
		{
			// The clip area spans the full screen width around x = 0 and is three rows high,
			// offset by ITEMS_Y from the panel's world position.
			items_area = new Rect(-GlobalPrefs.screen_width / 2, back.go.transform.position.y - ITEMS_Y, GlobalPrefs.screen_width, 3 * ITEMS_INTERVAL);
			all_items.ChangeClipRect(items_area);
		}
	}
	
	void ScrollPane(int yy)
	{
		int i = 0;
		foreach(GJGUIScene p in items)
		{
			p.draw_offset_y = (int)(back.y + ITEMS_Y - yy + i * ITEMS_INTERVAL);
			
			// Rows a full interval or more above the first slot are pushed 10000 units away. For
			// example, yy = 280 hides rows 0 and 1 and puts row 2 in the first slot.
			if(p.draw_offset_y <= back.y + ITEMS_Y - ITEMS_INTERVAL)
				p.draw_offset_y -= 10000;
			
			++i;
			p.UpdatePosition();
		}

		scene.UpdatePosition();
	}
	
	public override void Close()
	{
		// Set first so the mouse handlers ignore input during the close animation.
		closing = true;
		base.Close();
		visible = false;

		GameGUI.HideAllTutorialArrows();
		GameScriptEngine.TextIDEvent("achievementclose");
	}
	
	protected override void CloseDone()
	{
		base.CloseDone();
		// Cleared only after the close animation, so no new dialog can be built before then.
		me = null;
		visible = false;

		all_items.Destroy();

		qfind_arrow_at_ach = -1;
		
	}

	public Vector2 GetTutorialItemPos(int id)
	{
		foreach(GJGUIScene p in items)
		{
			if(p.temp_id == id)
			{
				Vector3 pos = p.GetElementByName("icon").spr.transform.position;
				// Returns a point 45 units, scaled by retina_factor, below the row's icon, or
				// Vector2.zero if no row carries the id.
				return new Vector2(pos.x, pos.y - 45f * GlobalPrefs.retina_factor);
			}
		}

		Debug.LogWarning("Tutorial arrow place not found for achievement id = " + id);
		return Vector2.zero;
	}

	protected override void ShowDone()
	{
		GameScriptEngine.TextIDEvent("achievementwindow");

		base.ShowDone();

		if(qfind_arrow_at_ach != -1)
		{
			GameGUI.ShowTutorialArrowGUI("achievearrow_" + qfind_arrow_at_ach);
		}
	}
}
