/*
 * Lists a craft building's production orders as cloned row scenes and lets the player scroll,
 * start and collect them. The constructor copies co.production_list into orders and builds one row
 * per order at the same index, so orders[i] and rows[i] belong together for the window's life. The
 * scroll offset lives in the GJInertia ypos: the mouse handlers set it while dragging, Update lets
 * it coast after release, and Scroll places the rows from it. Update also redraws the texts once a
 * second for the running timers. me points at the open window so the static Update can reach it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Orders of a craft building (scene "craft", one "craft_obj_1" row per craft order, scrolled by
/// dragging). A row's "button" starts its order (paying order_cost) or, once it is ready, collects
/// its drop; a running order shows its time left.
/// </summary>
public class CraftWindow : BigDialog
{
	public static int ITEMS_X = 30;
	public static int ITEMS_Y = 120;
	public static int ITEMS_INTERVAL = 110;

	public static CraftWindow me = null;
	public static bool visible = false;
	/// <summary>
	/// Looked up once and kept across windows; every row is a clone of it.
	/// </summary>
	private static GJGUIScene item_prefab = null;

	private COProduct co;
	private List<ProductionOrder> orders = new List<ProductionOrder> ();
	private List<GJGUIScene> rows = new List<GJGUIScene> ();
	private GJInertia ypos = new GJInertia (2f);
	private Rect list_rect;
	/// <summary>
	/// Top-left of the first row at scroll 0; each following row is ITEMS_INTERVAL further down.
	/// </summary>
	private float x0, y0;
	private bool mouse_down, was_dragged;
	private Vector2 mouse_down_pos;
	private int last_update_time;

	public CraftWindow (COProduct co)
	{
		this.co = co;
		DrawScene ("craft", false);
		if (scene == null)
			return;
		me = this;
		visible = true;
		if (item_prefab == null)
			item_prefab = GJGUIEngine.GetSceneByName ("craft_obj_1");
		// The orders are copied here, and Redraw walks only the rows built below, so orders added
		// to the building later show only in a newly opened window.
		orders.AddRange (co.production_list.Values);
		GJGUIElement back = scene.GetElementByName ("back");
		x0 = back.x + ITEMS_X;
		y0 = back.y + ITEMS_Y;
		// The list area starts ITEMS_Y below the top of "back" and runs to its bottom.
		list_rect = new Rect (back.x, y0, back.width, back.height - ITEMS_Y);
		for (int i = 0; i < orders.Count; i++)
		{
			GJGUIScene row = item_prefab.Clone ();
			GJGUIEngine.DrawScene (row, x0, y0 + ITEMS_INTERVAL * i, scene.scene_z_offset - 1);
			scene.LinkScene (row);
			// A copy of i, so that each listener keeps its own row index and not the loop
			// variable's last value.
			int n = i;
			row.AddListener ("button", () => OnRowButton (n));
			rows.Add (row);
		}
		// Lowest scroll is minus the overflow: 5 orders of 110 in a 400-high list give 550 - 400 =
		// 150, so a range of -150 to 0. If all rows fit, the range is 0 to 0.
		ypos.SetRangeAndPos (-Mathf.Max (0, ITEMS_INTERVAL * orders.Count - list_rect.height), 0, 0);
		scene.GetElementByName ("txt_header").SetText (GJL.L (co.data.all_name));
		Redraw ();
		Scroll ();
		StartAppearAnimation ();
		Sound.Play (Sound.SND_OPEN_ORDERS);
	}

	private void Redraw ()
	{
		for (int i = 0; i < rows.Count; i++)
		{
			ProductionOrder o = orders[i];
			GJGUIScene row = rows[i];
			// Orders without a description keep the row's prefab content.
			if (o.order == null)
				continue;
			row.GetElementByName ("icon").SetSprite (o.order.icon_tid);
			row.GetElementByName ("name").SetText (GJL.L (o.order.name));
			string btn;
			if (o.is_ready)
				btn = GJL.L ("CRAFT_COLLECT");
			else if (o.order_is_in_progress)
				btn = GJL.L (GameGUI.FormatTime (o.GetProdLeftTime () + 1));
			else
				btn = GJL.L ("CRAFT_START");
			row.GetElementByName ("txt_button").SetText (btn);
			row.GetElementByName ("price").SetText (o.order_is_in_progress ? string.Empty : o.order.order_cost.ToString ());
		}
	}

	/// <summary>Places the rows at the scroll position; rows outside the list are hidden.</summary>
	private void Scroll ()
	{
		for (int i = 0; i < rows.Count; i++)
		{
			float y = y0 + ITEMS_INTERVAL * i + ypos.pos;
			rows[i].FastMoveTo (x0, y);
			// Only rows whose whole height lies inside the list area are shown, with one unit of
			// slack on each side.
			rows[i].visible = y >= list_rect.y - 1 && y + ITEMS_INTERVAL <= list_rect.yMax + 1;
		}
	}

	private void OnRowButton (int n)
	{
		if (was_dragged || n >= orders.Count)
			return;
		ProductionOrder o = orders[n];
		if (o.is_ready)
		{
			// Collecting first asks TryStorage about the drop; Collect runs only through its
			// callback.
			MainGame.player.TryStorage (o.order.universal_drop.res, () => Collect (o), null);
		}
		else if (!o.order_is_in_progress)
		{
			// Starting pays order_cost through SpendRes with a stat tag naming the order;
			// StartOrder runs only as its callback.
			MainGame.player.SpendRes (new StatCriSpend ("startcraft_" + o.orderId, 1), o.order.order_cost, () => StartOrder (o), rows[n].GetElementByName ("button").GetCenterPoint ());
		}
	}

	private void StartOrder (ProductionOrder o)
	{
		o.Start ();
		// Both start and collect stamp last_action_time, mark the building's type collection dirty
		// and save through SetDirty.
		co.last_action_time = GJCommon.current_timestamp;
		co.SetWorkAnimation (true);
		co.SetObjectTypeCollectionDirty ();
		MainGame.player.quests.CheckQuestObjective (QuestObjective.ACT_CRAFT_START, o.orderId);
		MainGame.player.SetDirty ();
		Sound.Play (Sound.SND_START_ORDER);
		Redraw ();
	}

	private void Collect (ProductionOrder o)
	{
		// The in-progress flag is cleared before the drop is processed and CheckReadyOrder runs.
		o.order_is_in_progress = false;
		o.order.universal_drop.ProcessDrop (co, co.income_bonus);
		co.last_action_time = GJCommon.current_timestamp;
		co.CheckReadyOrder ();
		co.SetObjectTypeCollectionDirty ();
		GameScriptEngine.Tend (co.id);
		MainGame.player.quests.CheckQuestObjective (QuestObjective.ACT_CRAFT_DONE, o.orderId);
		MainGame.player.SetDirty ();
		Sound.Play (Sound.SND_COLLECT_ORDER);
		Redraw ();
	}

	/// <summary>Per frame from MainGame.Update: scroll inertia, and the timers once a second.</summary>
	public static void Update ()
	{
		if (me == null || me.scene == null)
			return;
		// While the button is held the drag owns ypos, so inertia runs only after release.
		if (!me.mouse_down && me.ypos.Update ())
			me.Scroll ();
		if (GJCommon.current_timestamp != me.last_update_time)
		{
			me.last_update_time = GJCommon.current_timestamp;
			me.Redraw ();
		}
	}

	public void OnMouseDown ()
	{
		Vector2 mp = GJGUIEngine.MousePos ();
		if (!list_rect.Contains (mp))
			return;
		mouse_down = true;
		was_dragged = false;
		// Stores the press point shifted by the current scroll, so that in OnMouseMove
		// mouse_down_pos.y - y is the new scroll position: pressing at scroll -50 and moving 30
		// gives -50 + 30 = -20.
		mouse_down_pos = new Vector2 (Input.mousePosition.x, Input.mousePosition.y + ypos.pos);
	}

	public void OnMouseMove (float x, float y)
	{
		if (!mouse_down)
			return;
		// Screen y grows upwards, the list downwards.
		float dy = mouse_down_pos.y - y;
		// Until the drag starts, ypos.pos still holds the scroll at the press, so this compares
		// the finger's travel with the threshold.
		if (Mathf.Abs (dy - ypos.pos) >= GJIsoMouseInput.MOVE_TRESHOLD)
			was_dragged = true;
		if (!was_dragged)
			return;
		ypos.pos = dy;
		Scroll ();
	}

	public void OnMouseUp ()
	{
		mouse_down = false;
		ypos.MouseUp ();
		// A drag must not end as a button click; the flag clears on the next press.
	}

	public void DoClose ()
	{
		Close ();
	}

	/// <summary>
	/// Skips Close and goes straight to CloseDone.
	/// </summary>
	public void DoCloseImmidiate ()
	{
		CloseDone ();
	}

	protected override void CloseDone ()
	{
		// Rows were drawn by GJGUIEngine.DrawScene as scenes of their own, so they are removed
		// here before the base close.
		foreach (GJGUIScene row in rows)
			GJGUIEngine.RemoveScene (row);
		rows.Clear ();
		base.CloseDone ();
		me = null;
		visible = false;
	}
}
