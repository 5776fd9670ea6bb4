/*
 * Shows the player's items in a horizontally scrolling grid that is two rows high, with a category
 * wheel that filters which items appear. The constructor builds a fixed set of reusable cells:
 * ITEM_COLS×2 main cells, plus four spare cells in a column on each side that show neighbouring
 * items while the pane slides. SwitchCategory rebuilds the filtered list objs and the scroll
 * range. ScrollPane turns a pixel offset into a column shift and cell positions, and SwitchPage
 * refills the cells whenever that shift changes. The static me and visible fields let the static
 * Update, Redraw and CloseInventory reach the dialog that is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryDialog : BigDialog
{
	public static int ITEM_COLS = 4;

	public static bool WHEEL_IS_HORIZONTAL = true;

	public static int ITEM_WIDTH = 152;

	public static int ITEM_HEIGHT = 141;

	public static int CUT_RECT_PADDING = 26;

	public const int ITEM_ROWS = 2;

	public static int ITEMS_X = 9;

	public static int ITEMS_X_RECT_PADDING;

	public static int ITEMS_Y = 30;

	public static int WHEEL_CAT_ADJUST;

	public const int RING_RADIUS = 140;

	public const float RING_ICON_DIST = 0.7692308f;

	public static float RING_POS_X;

	public static float RING_POS_Y;

	private const int CATEGORIES_N = 5;

	public DialogDownWheel wheel;

	public static InventoryDialog me;

	public static bool visible;

	/// <summary>
	/// Number of item columns the pane is currently shifted by; SwitchPage only refills cells when
	/// this changes.
	/// </summary>
	private int xshift;

	/// <summary>
	/// Despite the name this is a pixel limit (a multiple of ITEM_WIDTH), never positive.
	/// </summary>
	private int minxshift;

	private static int tutorial_item_id = -1;

	private bool was_dragged;

	private bool mouse_down;

	private bool mouse_down_cat;

	/// <summary>
	/// Inertial horizontal scroll position in pixels; 0 is the leftmost page and more negative
	/// values scroll right, down to minxshift.
	/// </summary>
	private GJInertia xpos = new GJInertia(2f);

	private float x0;

	private float y0;

	private Rect clip_rect;

	private Rect dlg_rect;

	private Rect cat_rect;

	private Vector2 mouse_down_pos;

	private Vector2 mouse_down_cat_pos;

	private exSprite tutorial_item_spr;

	private GJGUIScene tutorial_item;

	private GJGUIScenesGroup all_items = new GJGUIScenesGroup();

	private List<GJGUIScene> items = new List<GJGUIScene>();

	/// <summary>
	/// The four edge cells, in creation order: right row 0, left row 0, right row 1, left row 1.
	/// </summary>
	private List<GJGUIScene> ditems = new List<GJGUIScene>();

	private List<ItemsCount> objs;

	private int current_category = -1;

	private static int cur_cat;

	/// <summary>
	/// Static, so the scroll position survives closing and reopening the dialog.
	/// </summary>
	private static int last_x_pos;

	private static bool found_tutorial_item;

	private static GJGUIScene item_scene_prefab;

	private Dictionary<int, int> item_counters = new Dictionary<int, int>();

	public static bool isSellingItem = false;

	public InventoryDialog(int _tutorial_item_id)
	{
		Debug.Log("InventoryDialog");

		// The previous scroll position is saved before any SwitchPage call in this constructor
		// overwrites last_x_pos.
		int a = last_x_pos;
		tutorial_item_id = _tutorial_item_id;
		found_tutorial_item = false;
		if (tutorial_item_id != -1)
		{
			cur_cat = 0;
		}
		int num = cur_cat;
		Debug.Log("ctg = " + num);
		visible = true;
		me = this;
		DrawScene("inventory", false);
		scene.GetElementByName("txt_header").SetText(GJL.L("HDR_INVENTORY"));
		GJGUIElement elementByName = scene.GetElementByName("back");
		if (item_scene_prefab == null)
		{
			item_scene_prefab = GJGUIEngine.GetSceneByName("inventory_item");
		}
		if (_tutorial_item_id != -1)
		{
			GameGUI.tutorial_arrow_spr.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
		}
		x0 = (float)elementByName.x + (float)ITEMS_X;
		y0 = (float)elementByName.y + (float)ITEMS_Y;
		int num2 = 0;
		GJGUIScene gJGUIScene = null;
		// Each factory call captures its own index, so every cell's buttons report that cell's
		// position in items.
		Func<int, Action> itemUseAction = (int x) => delegate
		{
			OnItemUse(x);
		};
		Func<int, Action> itemSellAction = (int x) => delegate
		{
			OnItemSell(x);
		};
		// The outer loop runs over columns and the inner over rows, so items is column-major: cell
		// i is column i/2, row i%2, matching the two-per-column indexing in SwitchPage and
		// ScrollPane.
		for (int i = 0; i < ITEM_COLS; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				// num2 is incremented first, so num2 - 1 is the 0-based index of the cell just
				// added.
				num2++;
				gJGUIScene = item_scene_prefab.Clone();
				items.Add(gJGUIScene);
				scene.LinkScene(gJGUIScene);
				GJGUIEngine.DrawScene(gJGUIScene, (float)(ITEM_WIDTH * i) + x0, (float)(ITEM_HEIGHT * j) + y0, scene.scene_z_offset - 1f);
				gJGUIScene.GetElementByName("icon").SetSprite("item_20", GJGUIEngine.atlas_dict);
				gJGUIScene.CopyIndexCacheToPrefabScene(item_scene_prefab);
				all_items.Add(gJGUIScene);
				gJGUIScene.AddListener("button_use", itemUseAction(num2 - 1));
				gJGUIScene.AddListener("button_sell", itemSellAction(num2 - 1));
			}
		}
		// Edge cells are drawn one column past the right edge and one column before x0, but they
		// are not given use or sell listeners.
		for (int k = 0; k < 2; k++)
		{
			gJGUIScene = item_scene_prefab.Clone();
			GJGUIEngine.DrawScene(gJGUIScene, (float)(ITEM_WIDTH * ITEM_COLS) + x0, y0 + (float)(ITEM_HEIGHT * k), scene.scene_z_offset - 1f);
			gJGUIScene.GetElementByName("icon").SetSprite("item_20", GJGUIEngine.atlas_dict);
			ditems.Add(gJGUIScene);
			all_items.Add(gJGUIScene);
			scene.LinkScene(gJGUIScene);
			gJGUIScene = item_scene_prefab.Clone();
			GJGUIEngine.DrawScene(gJGUIScene, (float)(-ITEM_WIDTH) + x0, y0 + (float)(ITEM_HEIGHT * k), scene.scene_z_offset - 1f);
			gJGUIScene.GetElementByName("icon").SetSprite("item_20", GJGUIEngine.atlas_dict);
			ditems.Add(gJGUIScene);
			all_items.Add(gJGUIScene);
			scene.LinkScene(gJGUIScene);
		}
		// The clip rect is the dialog background narrowed by the item margins and padding, and it
		// is tall enough never to clip vertically.
		dlg_rect = new Rect(elementByName.go.transform.position.x + (float)ITEMS_X + (float)ITEMS_X_RECT_PADDING, (float)GlobalPrefs.screen_height, (float)(elementByName.width - ITEMS_X * 2 - ITEMS_X_RECT_PADDING * 2), (float)(GlobalPrefs.screen_height * 2));
		clip_rect = dlg_rect;
		all_items.SetClipRect(clip_rect);
		// Reused as the drag-hit area for the item pane; the bottom 80 pixels are left out.
		dlg_rect = new Rect(elementByName.x, elementByName.y, elementByName.width, elementByName.height - 80);
		GJGUIElement elementByName2 = scene.GetElementByName("cat_ring");
		cat_rect = new Rect((float)elementByName2.x - (float)CUT_RECT_PADDING, elementByName2.y, elementByName2.width + CUT_RECT_PADDING * 2, elementByName2.height + 100);
		wheel = new DialogDownWheel(5, SwitchCategory, scene, "cat_");
		wheel.custom_pos_x = RING_POS_X;
		wheel.custom_pos_y = RING_POS_Y;
		wheel.cat_adjust = WHEEL_CAT_ADJUST;
		if (!WHEEL_IS_HORIZONTAL)
		{
			wheel.SetVerticalMode();
			// Vertical wheel mode offsets the stored category by two before wrapping; for example,
			// cur_cat 4 gives 6, which wraps to 1.
			num += 2;
		}
		if (num > 5)
		{
			num -= 5;
		}
		// Category 0 (all items) becomes 5 here, and SwitchCategory maps 5 back to 0.
		if (num <= 0)
		{
			num += 5;
		}
		Debug.Log("ctg = " + num);
		cur_cat = num;
		wheel.SwitchCategory(num);
		xpos.SetQuant(ITEM_WIDTH, 6f);
		if (tutorial_item_id != -1)
		{
			Debug.Log("try find " + tutorial_item_id);
			// Steps right one column at a time; each ScrollPane may trigger SwitchPage, which sets
			// found_tutorial_item when a main cell shows the tutorial item.
			for (int l = 0; l < objs.Count / 2; l++)
			{
				xpos.SetPosImmidiate(-ITEM_WIDTH * l);
				ScrollPane((int)xpos.pos);
				if (found_tutorial_item)
				{
					Debug.Log("Found item " + tutorial_item_id + ", ii = " + l + ", pos = " + xpos.pos);
					break;
				}
			}
			// If the tutorial item is never visible, the view returns to the position saved before
			// construction.
			if (!found_tutorial_item)
			{
				last_x_pos = a;
				xpos.SetPosImmidiate(last_x_pos);
				ScrollPane((int)xpos.pos);
			}
		}
		else
		{
			last_x_pos = a;
			xpos.SetPosImmidiate(last_x_pos);
			ScrollPane((int)xpos.pos);
		}
		StartAppearAnimation();
		Sound.Play(Sound.SND_CLICK);
		if (GameGUI.tutorial_arrow_spr != null)
		{
			GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = false;
			BlackHole.OnTutorialArrowHide();
		}
		all_items.AddSpriteToClipping(GameGUI.tutorial_arrow_spr);
		GameGUI.HideTutorialArrowGUI("social_window_fb_login");
		GameGUI.HideTutorialArrowGUI("social_window_ref_use");
	}

	/// <summary>
	/// Moves every cell onto layer 31 and narrows the scroll camera's viewport horizontally to the
	/// clip rect.
	/// </summary>
	public void SetScrollRect()
	{
		GameObject gameObject = MainGame.instance.gui_camera_scroll.gameObject;
		for (int i = 0; i < all_items.Get().Count; i++)
		{
			foreach (GJGUIElement element in all_items.Get()[i].elements)
			{
				element.go.layer = 31;
			}
		}
		GameGUI.tutorial_arrow_spr.gameObject.layer = 31;
		Camera component = gameObject.GetComponent<Camera>();
		// The viewport is reset to full screen first, so WorldToViewportPoint maps the clip rect's
		// left edge with the full-screen projection.
		component.rect = new Rect(Vector2.zero, Vector2.one);
		float x = component.WorldToViewportPoint(new Vector3(clip_rect.x, clip_rect.y, 0f)).x;
		component.rect = new Rect(new Vector2(x, 0f), new Vector2(clip_rect.width / (float)Screen.width, 1f));
	}

	private void CommonUseOrSell()
	{
		if (tutorial_item_id != -1)
		{
			GameGUI.HideAllTutorialArrows();
		}
	}

	private void OnItemUse(int n)
	{
		if (n >= items.Count || n < 0)
		{
			return;
		}
		// temp_id holds the item id last drawn into this cell by DrawInventoryItem.
		int itemsCount = MainGame.player.resources.GetItemsCount(items[n].temp_id);
		if (itemsCount != 0)
		{
			itemsCount--;
			GameItem item = MainGame.game_data.GetItem(items[n].temp_id);
			item.UseItem();
			CommonUseOrSell();
		}
	}

	public static void CloseInventory()
	{
		if (me != null)
		{
			me.Close();
		}
	}

	public override void Close()
	{
		if (tutorial_item_id != -1)
		{
			GameGUI.HideAllTutorialArrows();
		}
		base.Close();
	}

	private void OnItemSell(int n)
	{
		if (n >= items.Count || n < 0)
		{
			return;
		}
		// Reads the count before spending; the coins are only added in the SpendRes callback.
		int itemsCount = MainGame.player.resources.GetItemsCount(items[n].temp_id);
		if (itemsCount != 0)
		{
			itemsCount--;
			MainGame.player.SpendRes(null, new GameRes(items[n].temp_id, 1), delegate
			{
				AddItemPrice(MainGame.game_data.GetItem(items[n].temp_id).sell_coins);
			});
		}
		// When the last unit is sold the whole category is rebuilt so the item disappears;
		// otherwise only this cell is redrawn, always with timer instance 0.
		if (itemsCount == 0)
		{
			SwitchCategory(cur_cat);
		}
		else
		{
			DrawInventoryItem(MainGame.player.resources.GetItems(items[n].temp_id), items[n], 0);
		}
		MainGame.player.SetDirty();
		CommonUseOrSell();
	}

	private void AddItemPrice(int coins)
	{
		MainGame.player.AddRes(new GameRes(coins, 0, 0, 0, 0, 0));
		// The popup is placed at the mouse, converted to screen-centred coordinates and raised by
		// 45 pixels scaled by the retina factor.
		PopupText popupText = PopupText.DrawPopUp("+" + coins + " " + GJL.L("RES_COINS"), Input.mousePosition.x - GJScreenCore.width / 2, Input.mousePosition.y - GJScreenCore.height / 2 + 45f * GlobalPrefs.retina_factor);
		popupText.z = -90f;
	}

	public static void Update()
	{
		if (visible && !(me == null) && !me.closing_window)
		{
			// Inertia is not applied while the user is dragging the pane; the wheel works the same
			// way.
			if (!me.mouse_down && me.xpos.Update())
			{
				me.ScrollPane((int)me.xpos.pos);
			}
			if (!me.mouse_down_cat && me.wheel.Update())
			{
				me.wheel.RedrawCategoryButtons();
			}
		}
	}

	/// <summary>
	/// Fills a reused cell from d; item_n selects which instance of the same item id the timer
	/// shows.
	/// </summary>
	private void DrawInventoryItem(ItemsCount d, GJGUIScene scene, int item_n)
	{
		scene.temp_id = d.item.id;
		GameItem item = MainGame.game_data.GetItem(d.item.id);
		// A pack item can only be used once the count reaches pack_use; for example, 3 of a pack
		// of 5 shows "3/5" and hides the use button.
		bool flag = d.item.usable && d.count >= item.pack_use;
		scene.GetElementByName("txt_header").SetText(GJL.L(d.item.name));
		scene.GetElementByName("txt_num").SetText(d.count + ((item.pack_use <= 1) ? string.Empty : ("/" + item.pack_use)));
		// The old icon's plane is removed from clipping first, so a reused cell does not keep the
		// previous item's icon.
		all_items.exclipping.RemovePlane(scene.GetElementByName("icon").plane);
		GJGUIElement elementByName = scene.GetElementByName("icon");
		elementByName.SetItemIcon(d.icon_name, d.item.id, all_items.exclipping);
		scene.GetElementByName("txt_use").SetText(GJL.L("INV_USE"));
		scene.GetElementByName("txt_price").SetText(d.item.sell_coins + string.Empty);
		GJGUIElement elementByName2 = scene.GetElementByName("ic_price");
		bool flag2 = scene.GetElementByName("button_sell").visible = (scene.GetElementByName("txt_price").visible = (elementByName2.visible = d.item.sell_coins > 0));
		GJGUIElement elementByName3 = scene.GetElementByName("txt_use");
		flag2 = (scene.GetElementByName("button_use").visible = (elementByName3.visible = flag));
		if (scene.IsElementPresent("icon_sell"))
		{
			scene.GetElementByName("icon_sell").visible = d.item.sell_coins > 0;
			scene.GetElementByName("icon_use").visible = flag;
		}
		if (scene.IsElementPresent("button_use_u"))
		{
			// This alternate use button appears only for pack items that cannot be used yet.
			bool visible = item.pack_use > 1 && !flag;
			scene.GetElementByName("button_use_u").visible = visible;
		}
		GJGUIElement elementByName4 = scene.GetElementByName("txt_timer");
		// Any earlier autoupdate is dropped, so a reused cell stops refreshing the previous item's
		// timer.
		GJGUIEngine.RemoveAutoupdate(elementByName4);
		// A life_time of -1 means the item has no countdown and the timer is hidden.
		if (item.life_time != -1)
		{
			elementByName4.SetText(GameGUI.FormatTime(MainGame.player.items_time.GetItemTimeLeft(d.item.id, item_n)));
			GJGUIEngine.AddAutoupdate(elementByName4, () => GameGUI.FormatTime(MainGame.player.items_time.GetItemTimeLeft(d.item.id, item_n)));
			scene.GetElementByName("timer_back").visible = (elementByName4.visible = true);
		}
		else
		{
			scene.GetElementByName("timer_back").visible = (elementByName4.visible = false);
		}
		scene.temp_id = d.item.id;
	}

	private void SwitchPage(int xshift, bool redraw_anyway)
	{
		if (redraw_anyway || xshift != this.xshift)
		{
			// Stores the matching pixel offset: shift 2 with ITEM_WIDTH 152 gives -304.
			last_x_pos = -xshift * ITEM_WIDTH;
			Debug.Log("SwitchPage " + xshift);
			found_tutorial_item = false;
			// Reset on each page so repeated ids are numbered 0, 1, 2… across the cells drawn on
			// this page, and each timer picks its own instance.
			item_counters = new Dictionary<int, int>();
			// Two items per column, so the first main cell shows objs[xshift*2].
			int num = xshift * 2;
			for (int i = 0; i < items.Count + ditems.Count; i++)
			{
				int num2 = i + num;
				GJGUIScene gJGUIScene = (i >= items.Count) ? ditems[i - items.Count] : items[i];
				int num3 = i - items.Count;
				// Even edge cells (right) show the column after the main grid and odd ones (left)
				// the column before it; with 8 main cells and shift 1, the edge cells map to 10,
				// 0, 11, 1.
				if (i >= items.Count)
				{
					num2 = items.Count + num3 / 2 + num;
					if (num3 % 2 == 1)
					{
						num2 = num - 2 + num3 / 2;
					}
				}
				// Cells past either end of objs are hidden, and so is their icon sprite, which is
				// drawn separately.
				if (num2 >= objs.Count || num2 < 0)
				{
					gJGUIScene.visible = false;
					GJGUIElement elementByName = gJGUIScene.GetElementByName("icon");
					GJSprite gJSprite = elementByName.spr.GetComponentInChildren<GJSprite>();
					if (gJSprite != null)
					{
						gJSprite.SetVisible(false);
					}
					continue;
				}
				gJGUIScene.visible = true;
				int value = 0;
				int id = objs[num2].item.id;
				if (!item_counters.ContainsKey(id))
				{
					item_counters.Add(id, 0);
				}
				else
				{
					value = item_counters[id];
				}
				item_counters[id]++;
				DrawInventoryItem(objs[num2], gJGUIScene, value);
				// Only main cells can host the tutorial arrow, never the edge cells.
				if (objs[num2].item.id == tutorial_item_id && !ditems.Contains(gJGUIScene))
				{
					Debug.Log("Found tutorial arrow place, x = " + gJGUIScene.x);
					found_tutorial_item = true;
					tutorial_item = gJGUIScene;
					tutorial_item_spr = gJGUIScene.GetElementByName("back").spr;
				}
			}
			this.xshift = xshift;
			if (GameGUI.tutorial_arrow_spr != null)
			{
				GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = found_tutorial_item;
				Debug.Log("Enabling tutorial arrow " + found_tutorial_item);
				if (found_tutorial_item)
				{
					BlackHole.OnTutorialArrowShown();
				}
				else
				{
					BlackHole.OnTutorialArrowHide();
				}
			}
		}
	}

	/// <summary>
	/// Reduces xx to within one ITEM_WIDTH and counts whole columns into num, which has the
	/// opposite sign: with width 152, xx = -400 leaves -96 and num = 2.
	/// </summary>
	private void ScrollPane(int xx)
	{
		int num = 0;
		while (xx >= ITEM_WIDTH)
		{
			xx -= ITEM_WIDTH;
			num--;
		}
		while (xx <= -ITEM_WIDTH)
		{
			xx += ITEM_WIDTH;
			num++;
		}
		if (num != xshift)
		{
			SwitchPage(num, false);
		}
		// Right edge of the main grid; items.Count / 2 is integer division before Floor.
		int num2 = (int)(Mathf.Floor(items.Count / 2) * ITEM_WIDTH + x0);
		int num3 = num2 + xx;
		for (int i = 0; i < items.Count + ditems.Count; i++)
		{
			GJGUIScene gJGUIScene = (i >= items.Count) ? ditems[i - items.Count] : items[i];
			int num4 = i / 2;
			if (i >= items.Count)
			{
				// Right edge cells sit at the right edge plus the remainder, so they are pushed
				// off only while the remainder is non-negative and slide into view when dragging
				// left.
				gJGUIScene.x = (((i - items.Count) % 2 != 1) ? num3 : ((float)(-ITEM_WIDTH) + x0 + (float)xx));
			}
			else
			{
				gJGUIScene.x = ITEM_WIDTH * num4 + x0 + xx;
			}
			// Any cell at or beyond the right edge is moved 1000 pixels further right, out of the
			// clipped area.
			if (gJGUIScene.x >= num2)
			{
				gJGUIScene.x += 1000f;
			}
			if (GameGUI.tutorial_arrow_spr != null && tutorial_item == gJGUIScene && tutorial_item_spr != null)
			{
				// The arrow's offset and rotation depend on whether the tutorial cell is in the
				// top row (y equal to y0) or the bottom row.
				int num5 = (gJGUIScene.y == y0) ? 1 : (-1);
				GameGUI.tutorial_arrow_spr.transform.position = tutorial_item_spr.transform.position + new Vector3((float)tutorial_item_spr.width / 2f, (float)((num5 != -1) ? 1 : 0) * (0f - (float)tutorial_item_spr.height) * 0.97f, -3f);
				GameGUI.tutorial_arrow_spr.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, (num5 != -1) ? (-180) : 0));
			}
		}
	}

	private void SwitchCategory(int n)
	{
		// The wheel can report 5, which is treated as category 0.
		if (n >= 5)
		{
			n -= 5;
		}
		cur_cat = n;
		objs = new List<ItemsCount>();
		foreach (ItemsCount item in MainGame.player.resources.items)
		{
			// Category 0 or below shows every group; items whose invisibility flags include bit 2
			// are always skipped.
			if (n <= 0 || item.item.group == n)
			{
				if ((item.item.invisibility & 2) == 0)
				{
					// Inserting at the front reverses the resource order, so the last item in
					// resources shows first.
					objs.Insert(0, item);
				}
			}
		}
		Debug.Log("SwitchCategory(" + n + ")");
		// The scroll limit is the number of columns beyond ITEM_COLS times the width: 11 items
		// need 6 columns, giving -2×152 = -304; with 8 or fewer items it clamps to 0.
		minxshift = (int)(0f - (Mathf.Ceil((float)(objs.Count) * 1f / 2f) - (float)ITEM_COLS)) * ITEM_WIDTH;
		if (minxshift > 0)
		{
			minxshift = 0;
		}
		// A forced redraw to page 0 is needed because the contents changed even if xshift did not.
		SwitchPage(0, true);
		ScrollPane(0);
		xpos.SetRangeAndPos(minxshift, 0f, 0f);
		scene.GetElementByName("txt_header").SetText(GJL.L("HDR_INVENTORY_" + n));
	}

	protected override void ShowDone()
	{
		base.ShowDone();
		GameScriptEngine.TextIDEvent("inventory");
		if (GameGUI.tutorial_arrow_spr != null)
		{
			GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = found_tutorial_item;
			if (found_tutorial_item)
			{
				BlackHole.OnTutorialArrowShown();
			}
			else
			{
				BlackHole.OnTutorialArrowHide();
			}
			Debug.Log("arrow = " + found_tutorial_item);
		}
	}

	public void OnMouseMove(float x, float y)
	{
		Vector2 vector = new Vector2(x, y);
		// mouse_down_pos already has the scroll position subtracted, so vector2.x is the new
		// absolute pane offset, not a delta.
		Vector2 vector2 = vector - mouse_down_pos;
		if (mouse_down)
		{
			if (vector2.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD)
			{
				was_dragged = true;
			}
			// Moves below the drag threshold leave the pane still, so a tap can still reach the
			// cell buttons.
			if (!was_dragged)
			{
				return;
			}
			ScrollPane((int)vector2.x);
			xpos.pos = vector2.x;
		}
		if (mouse_down_cat)
		{
			was_dragged = wheel.OnMouseMove(was_dragged, x, y);
		}
	}

	public void OnMouseUp()
	{
		mouse_down = false;
		mouse_down_cat = false;
		was_dragged = false;
		xpos.MouseUp();
		wheel.OnMouseUp();
	}

	public void OnMouseDown()
	{
		Vector2 vector = GJGUIEngine.MousePos();
		// The item pane is checked before the wheel area, so it wins where the two rects overlap.
		if (dlg_rect.Contains(vector))
		{
			mouse_down = true;
			was_dragged = false;
			mouse_down_cat = false;
			mouse_down_pos = new Vector2(Input.mousePosition.x - xpos.pos, Input.mousePosition.y);
		}
		else if (cat_rect.Contains(vector))
		{
			mouse_down_cat = true;
			was_dragged = false;
			mouse_down = false;
			wheel.OnMouseDown();
		}
	}

	protected override void CloseDone()
	{
		base.CloseDone();
		visible = false;
		// The arrow sprite is detached from clipping before the group is destroyed, because the
		// arrow outlives the dialog.
		all_items.RemoveSpriteFromClipping(GameGUI.tutorial_arrow_spr);
		all_items.Destroy();
		GameGUI.inv = null;
	}

	public static void Redraw(int id = 0, ItemsCount d = null)
	{
		if (visible && !(me == null))
		{
			// While a sale is in progress, only the count text of the matching cell is updated
			// instead of rebuilding the whole category.
			if (!isSellingItem)
			{
				me.SwitchCategory(cur_cat);
			}
			else
			{
				me.updateTxt(id, d);
			}
		}
	}

	public void updateTxt(int id, ItemsCount d)
	{
		foreach (GJGUIScene item in items)
		{
			if (item.temp_id == id)
			{
				// A null d ends the selling state and triggers a full rebuild through Redraw; only
				// main cells are searched.
				if (d == null)
				{
					isSellingItem = false;
					Redraw();
				}
				else
				{
					GJGUIElement elementByName = item.GetElementByName("txt_num");
					elementByName.SetText("" + d.count);
				}
			}
		}
	}
}
