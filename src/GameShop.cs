/*
 * Runs a scrollable shop dialog that shows city objects from one category at a time. The
 * constructor clones the item scene into a grid of ITEM_COLS columns by two rows, plus four spare
 * scenes just outside the left and right edges, and places eight category buttons on a rotating
 * wheel. Each frame the static Update advances two inertia values: xpos scrolls the item pane and
 * catpos turns the wheel. ScrollPane moves the scenes and calls SwitchPage to rebind data whenever
 * a whole column has scrolled past. RedrawCategoryButtons calls SwitchCategory when the wheel
 * settles on a new category, and SwitchCategory rebuilds the shared static objs list that
 * SwitchPage reads. Item clicks spend resources and then build, buy or explain a lock before
 * closing the dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameShop : BigDialog
{
	/// <summary>
	/// The shop instance that is open; the static Update, SetShopOnlyMode and other callers reach
	/// it through this field.
	/// </summary>
	public static GameShop me;

	/// <summary>
	/// Number of item columns visible at once. The constructor, the paging and the scroll range all
	/// multiply by it, and the click-listener switch only has handlers for up to 9 scenes.
	/// </summary>
	public static int ITEM_COLS = 3;

	public static int RING_POS_X = 0;

	public static bool WHEEL_IS_HORIZONTAL = true;

	public static int ITEM_WIDTH = 270;

	public static int ITEM_HEIGHT = 206;

	public static int ITEMS_X = 36;

	public static int ITEMS_Y = 72;

	public static int ITEMS_CLIP_PADDING_X = 27;

	public static int ITEMS_CLIP_DX = 5;

	public static int SHOP_INFO_Y = 11;

	public static int RING_POS_Y = -40;

	public static float RING_RADIUS = 145f;

	public GJGUIScene scene_info;

	public const int ITEM_ROWS = 2;

	public const int CAT_OFFERS = 1;

	public const int CAT_HOUSES = 2;

	public const int CAT_FOOD_PRODUCT = 3;

	public const int CAT_PRODUCTIONS = 4;

	public const int CAT_BUSINESS = 5;

	public const int CAT_UNIQUE = 6;

	public const int CAT_DECORATIONS = 7;

	public const int CAT_RESOURCES = 8;

	/// <summary>
	/// Set by the constructor and cleared in DoClose; the static Update does nothing while it is
	/// false.
	/// </summary>
	public static bool shop_visible = false;

	public const float RING_ICONS_DISTANCE = (float)Math.PI / 4f;

	/// <summary>
	/// Static, so the shop reopens on the category that was last shown. The wheel math keeps it in
	/// 1..8, although SwitchCategory(-1) can store -1.
	/// </summary>
	private static int current_category = 2;

	private const int CATEGORIES_N = 8;

	/// <summary>
	/// Number of whole columns the pane is scrolled by. Page start in objs is xshift * 2, because
	/// each column holds two objects.
	/// </summary>
	private int xshift;

	/// <summary>
	/// Most negative pane offset allowed, computed in SwitchCategory. It is 0 when all objects fit
	/// without scrolling.
	/// </summary>
	private int minxshift;

	private int cat_btn_shift;

	private bool mouse_down;

	/// <summary>
	/// Set once a press has moved past the move threshold. It lets OnItemClicked ignore the click
	/// that ends a drag.
	/// </summary>
	private bool was_dragged;

	private bool mouse_down_cat;

	/// <summary>
	/// Set in SwitchPage when the tutorial object is bound to a visible scene; ShowDone uses it to
	/// show or hide the tutorial arrow.
	/// </summary>
	private bool found_tutorial_co;

	private bool scene_info_visible;

	/// <summary>
	/// Screen position of the top-left grid cell, taken from the "back" element plus
	/// ITEMS_X/ITEMS_Y; all item x positions are offsets from it.
	/// </summary>
	private float x0;

	private float y0;

	/// <summary>
	/// Press area for dragging the item pane: the "back" element minus 40 units of height.
	/// </summary>
	private Rect dlg_rect;

	/// <summary>
	/// Horizontal clip band for the item scenes. It is inset from the "back" element on both sides
	/// and made very tall, so only x really clips.
	/// </summary>
	private Rect dlg_clip_rect;

	/// <summary>
	/// Press area for turning the category wheel: the "cat_ring" element widened by 50 on each side
	/// and extended by 100 in height.
	/// </summary>
	private Rect cat_rect;

	private static GJGUIScene item_scene_prefab = null;

	/// <summary>
	/// Id of the object the tutorial points at, or -1 for none. Values below -10 passed to the
	/// constructor stand for a category rather than an object.
	/// </summary>
	private int tutorial_co = -1;

	private int tutorial_co_n = -1;

	/// <summary>
	/// True only while the constructor runs; it silences the wheel click sound during setup.
	/// </summary>
	private bool initing = true;

	/// <summary>
	/// Mouse position at press minus xpos.pos at press, so subtracting it from a later mouse
	/// position gives the new pane offset directly.
	/// </summary>
	private Vector2 mouse_down_pos;

	private Vector2 mouse_down_cat_pos;

	private exSprite tutorial_item_spr;

	/// <summary>
	/// Horizontal scroll inertia of the item pane. Its pos is a pixel offset kept between minxshift
	/// and 0.
	/// </summary>
	private GJInertia xpos = new GJInertia(2f);

	/// <summary>
	/// Rotation inertia of the category wheel. Its pos divided by 130 gives the wheel angle in
	/// radians.
	/// </summary>
	private GJInertia catpos = new GJInertia(1.5f);

	private GJGUIScene tutorial_item;

	private const bool INFO_BTN_VISIBLE = false;

	/// <summary>
	/// -1 in normal mode. Otherwise it holds the only object id that can be bought; category
	/// switching, wheel dragging and Close are blocked while it is set.
	/// </summary>
	protected int shop_only = -1;

	/// <summary>
	/// The clickable grid scenes in column-major order: index = column * 2 + row, so items[0] and
	/// items[1] are the top and bottom of the first column.
	/// </summary>
	private List<GJGUIScene> items = new List<GJGUIScene>();

	/// <summary>
	/// Spare scenes drawn one column beyond each edge so that content slides in while scrolling.
	/// Even indices are the right column and odd indices the left, row 0 before row 1. They get no
	/// click listeners.
	/// </summary>
	private List<GJGUIScene> ditems = new List<GJGUIScene>();

	private List<GJGUIElement> cat_buttons = new List<GJGUIElement>();

	/// <summary>
	/// Static group that holds every item scene for shared clipping against dlg_clip_rect.
	/// </summary>
	private static GJGUIScenesGroup all_items = new GJGUIScenesGroup();

	/// <summary>
	/// Objects of the current category in display order. Static; SwitchCategory replaces it and
	/// SwitchPage indexes into it.
	/// </summary>
	private static List<CityObjectData> objs;

	private static Action ty;

	/// <summary>
	/// Builds the dialog: it works out the starting category, creates and wires the item scenes,
	/// sets up clipping and the wheel, then draws the first page. A tutorial_co below -10 selects a
	/// category, so -13 opens category 3. Any other value other than -1 looks the object up in
	/// obj_data and in res_pack to find its category. Order matters: cat_buttons is filled only
	/// after the first SwitchCategory, so the early RedrawCategoryButtons call positions no buttons
	/// and only derives the category from the wheel angle.
	/// </summary>
	public GameShop(int tutorial_co)
	{
		initing = true;
		MainGame.build_from_inventory = false;
		this.tutorial_co = tutorial_co;
		DrawScene("scene_shop");
		shop_visible = true;
		me = this;
		was_dragged = false;
		GJGUIElement elementByName = scene.GetElementByName("back");
		int num = -1;
		if (tutorial_co < -10)
		{
			num = -tutorial_co - 10;
			// Resetting the parameter skips the tutorial search below; the field keeps the value
			// that was stored above.
			tutorial_co = -1;
			current_category = num;
		}
		GJDebug.LogInEditor("tutorial_co = " + tutorial_co);
		if (tutorial_co != -1)
		{
			// The loop does not break, so if several entries match, the last one found decides the
			// category.
			foreach (CityObjectData item in MainGame.game_data.obj_data)
			{
				if (item.all_id == tutorial_co)
				{
					current_category = GetShopCategoryByCO(item);
					GJDebug.LogInEditor("Found category " + current_category);
				}
			}
			GameGUI.tutorial_arrow_spr.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
			// A resource pack listed in the shop overrides the category found above with
			// CAT_RESOURCES.
			foreach (CityObjectData item2 in MainGame.game_data.res_pack)
			{
				if (item2.all_in_shop)
				{
					if (item2.all_id == tutorial_co)
					{
						current_category = 8;
						GJDebug.LogInEditor("Found category CAT_RESOURCES");
					}
				}
			}
		}
		if (item_scene_prefab == null)
		{
			item_scene_prefab = GJGUIEngine.GetSceneByName("shop_item");
		}
		x0 = elementByName.x + (float)ITEMS_X;
		y0 = elementByName.y + (float)ITEMS_Y;
		int num2 = 0;
		GJGUIScene gJGUIScene = null;
		// The outer loop runs over columns and the inner loop over the two rows, so num2 counts
		// 1..6 column by column. Cases 7 to 9 are only reached if ITEM_COLS is raised above 3.
		for (int i = 0; i < ITEM_COLS; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				num2++;
				gJGUIScene = item_scene_prefab.Clone();
				items.Add(gJGUIScene);
				scene.LinkScene(gJGUIScene);
				GJGUIEngine.DrawScene(gJGUIScene, (float)ITEM_WIDTH * (float)i + x0, (float)ITEM_HEIGHT * (float)j + y0, scene.scene_z_offset - 1f);
				gJGUIScene.GetElementByName("dim").visible = false;
				gJGUIScene.CopyIndexCacheToPrefabScene(item_scene_prefab);
				switch (num2)
				{
				case 1:
					gJGUIScene.AddListener("back", OnItemClicked_1);
					gJGUIScene.AddListener("button", OnItemClicked_1);
					gJGUIScene.AddListener("info", OnItemInfoClicked_1);
					gJGUIScene.GetElementByName("info").visible = false;
					break;
				case 2:
					gJGUIScene.AddListener("back", OnItemClicked_2);
					gJGUIScene.AddListener("button", OnItemClicked_2);
					gJGUIScene.AddListener("info", OnItemInfoClicked_2);
					gJGUIScene.GetElementByName("info").visible = false;
					break;
				case 3:
					gJGUIScene.AddListener("back", OnItemClicked_3);
					gJGUIScene.AddListener("button", OnItemClicked_3);
					gJGUIScene.AddListener("info", OnItemInfoClicked_3);
					gJGUIScene.GetElementByName("info").visible = false;
					break;
				case 4:
					gJGUIScene.AddListener("back", OnItemClicked_4);
					gJGUIScene.AddListener("button", OnItemClicked_4);
					gJGUIScene.AddListener("info", OnItemInfoClicked_4);
					gJGUIScene.GetElementByName("info").visible = false;
					break;
				case 5:
					gJGUIScene.AddListener("back", OnItemClicked_5);
					gJGUIScene.AddListener("button", OnItemClicked_5);
					gJGUIScene.AddListener("info", OnItemInfoClicked_5);
					gJGUIScene.GetElementByName("info").visible = false;
					break;
				case 6:
					gJGUIScene.AddListener("back", OnItemClicked_6);
					gJGUIScene.AddListener("button", OnItemClicked_6);
					gJGUIScene.AddListener("info", OnItemInfoClicked_6);
					gJGUIScene.GetElementByName("info").visible = false;
					break;
				case 7:
					gJGUIScene.AddListener("back", OnItemClicked_7);
					gJGUIScene.AddListener("button", OnItemClicked_7);
					gJGUIScene.AddListener("info", OnItemInfoClicked_7);
					gJGUIScene.GetElementByName("info").visible = false;
					break;
				case 8:
					gJGUIScene.AddListener("back", OnItemClicked_8);
					gJGUIScene.AddListener("button", OnItemClicked_8);
					gJGUIScene.AddListener("info", OnItemInfoClicked_8);
					gJGUIScene.GetElementByName("info").visible = false;
					break;
				case 9:
					gJGUIScene.AddListener("back", OnItemClicked_9);
					gJGUIScene.AddListener("button", OnItemClicked_9);
					gJGUIScene.AddListener("info", OnItemInfoClicked_9);
					gJGUIScene.GetElementByName("info").visible = false;
					break;
				}
			}
		}
		// For each row, one spare scene goes at column ITEM_COLS (just right of the grid) and one
		// at column -1 (just left). This produces the even-right, odd-left order in ditems that
		// SwitchPage and ScrollPane depend on.
		for (int k = 0; k < 2; k++)
		{
			gJGUIScene = item_scene_prefab.Clone();
			GJGUIEngine.DrawScene(gJGUIScene, (float)ITEM_WIDTH * (float)ITEM_COLS + x0, y0 + (float)ITEM_HEIGHT * (float)k, scene.scene_z_offset - 1f);
			ditems.Add(gJGUIScene);
			scene.LinkScene(gJGUIScene);
			gJGUIScene = item_scene_prefab.Clone();
			GJGUIEngine.DrawScene(gJGUIScene, (float)(-ITEM_WIDTH) + x0, y0 + (float)ITEM_HEIGHT * (float)k, scene.scene_z_offset - 1f);
			ditems.Add(gJGUIScene);
			scene.LinkScene(gJGUIScene);
		}
		scene.AddListener("cat_1", OnSwitchCategory_1);
		scene.AddListener("cat_2", OnSwitchCategory_2);
		scene.AddListener("cat_3", OnSwitchCategory_3);
		scene.AddListener("cat_4", OnSwitchCategory_4);
		scene.AddListener("cat_5", OnSwitchCategory_5);
		scene.AddListener("cat_6", OnSwitchCategory_6);
		scene.AddListener("cat_7", OnSwitchCategory_7);
		scene.AddListener("cat_8", OnSwitchCategory_8);
		if (!MainGame.prefs.minimalistic_hud)
		{
			scene.AddListener("a_right", OnPageRight);
			scene.AddListener("a_left", OnPageLeft);
		}
		if (scene_info != null)
		{
			scene_info.AddListener("close", HideShopInfo, true);
		}
		SwitchWheelToCatImmidiate(current_category);
		SwitchCategory(current_category, immidiate: true);
		// With ITEMS_X 36, padding 27 and DX 5, the left edge is the back element's x + 14 and the
		// width is the back width - 28, which insets the band by 14 on each side.
		dlg_clip_rect = new Rect(elementByName.go.transform.position.x + (float)(ITEMS_X - ITEMS_CLIP_PADDING_X + ITEMS_CLIP_DX), GlobalPrefs.screen_height, elementByName.width + (ITEMS_CLIP_PADDING_X - ITEMS_X - ITEMS_CLIP_DX) * 2, GlobalPrefs.screen_height * 2);
		all_items.SetClipRect(dlg_clip_rect);
		foreach (GJGUIScene item3 in items)
		{
			all_items.Add(item3);
		}
		foreach (GJGUIScene ditem in ditems)
		{
			all_items.Add(ditem);
		}
		// Drawn again now that all_items holds the scenes and its clipping exists, so DrawShopItem
		// can register the price icon sprites for clipping.
		SwitchPage(xshift, redraw_anyway: true);
		dlg_rect = new Rect(elementByName.x, elementByName.y, elementByName.width, elementByName.height - 40);
		GJGUIElement elementByName3 = scene.GetElementByName("cat_ring");
		cat_rect = new Rect(elementByName3.x - 50f, elementByName3.y, elementByName3.width + 100, elementByName3.height + 100);
		for (int l = 0; l < 8; l++)
		{
			cat_buttons.Add(scene.GetElementByName("cat_" + (l + 1)));
		}
		// 102.10176 equals 130 * π / 4, one button step of the wheel in catpos units. 816.8141
		// equals eight such steps, one full turn.
		xpos.SetQuant(ITEM_WIDTH, 6f);
		catpos.SetQuant(102.10176f, 10f);
		catpos.SetCycle(816.8141f);
		RedrawCategoryButtons();
		GJCommon.UpdateTicks();
		all_items.AddSpriteToClipping(GameGUI.tutorial_arrow_spr);
		StartAppearAnimation();
		if (scene_info != null)
		{
			scene_info_visible = (scene_info.visible = false);
		}
		Sound.Play(Sound.SND_OPEN_SHOP);
		initing = false;
		if (GameGUI.tutorial_arrow_spr != null)
		{
			GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = false;
			BlackHole.OnTutorialArrowHide();
		}
		StatsEngine.OnShopOpened();
		GameGUI.HideTutorialArrowGUI("social_window_fb_login");
		GameGUI.HideTutorialArrowGUI("social_window_ref_use");
	}

	/// <summary>
	/// Moves every item element and the tutorial arrow to layer 31 and fits the scroll camera's
	/// viewport to dlg_clip_rect. The camera rect is reset to full screen first, because
	/// WorldToViewportPoint depends on the current rect. The clip band's left edge then becomes the
	/// viewport x, and its width divided by Screen.width becomes the viewport width.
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
		component.rect = new Rect(Vector2.zero, Vector2.one);
		float x = component.WorldToViewportPoint(new Vector3(dlg_clip_rect.x, dlg_clip_rect.y, 0f)).x;
		component.rect = new Rect(new Vector2(x, 0f), new Vector2(dlg_clip_rect.width / (float)Screen.width, 1f));
	}

	/// <summary>
	/// Only visible grid scenes are touched; spare scenes and hidden cells keep their "dim" state.
	/// </summary>
	private void DimmAllItems(bool dim)
	{
		foreach (GJGUIScene item in items)
		{
			if (item.visible)
			{
				item.GetElementByName("dim").visible = dim;
			}
		}
	}

	/// <summary>
	/// Per-frame driver, active only while the shop is open. Inertia only advances when the
	/// matching area is not being held, so a drag is never fought by momentum. ScrollPane and
	/// RedrawCategoryButtons run only when the inertia's Update returns true, and the wheel sound
	/// stops on the first frame it returns false.
	/// </summary>
	public static void Update()
	{
		if (shop_visible && !(me == null))
		{
			if (!me.mouse_down && me.xpos.Update())
			{
				me.ScrollPane((int)me.xpos.pos);
			}
			if (!me.mouse_down_cat)
			{
				if (me.catpos.Update())
				{
					me.RedrawCategoryButtons();
					Sound.PlayWheelSound();
				}
				else
				{
					Sound.StopWheelSound();
				}
			}
		}
	}

	/// <summary>
	/// Places each of the eight buttons on a circle of RING_RADIUS around (RING_POS_X, RING_POS_Y).
	/// Button n sits at angle 3.15 - n * π/4 - catpos.pos / 130. The category is then read from the
	/// wheel angle as round(11 - pos / 102.10176), wrapped into 1..8. For example, pos 0 gives 11
	/// and wraps to 3, and pos 204.2 gives 9 and wraps to 1. A change calls SwitchCategory
	/// immediately, so turning the wheel rebinds the items live.
	/// </summary>
	private void RedrawCategoryButtons()
	{
		int num = 0;
		foreach (GJGUIElement cat_button in cat_buttons)
		{
			cat_button.spacing_hor = Mathf.Cos(3.15f - (float)num * (float)Math.PI / 4f - catpos.pos / 130f) * RING_RADIUS + (float)RING_POS_X;
			cat_button.spacing_vert = Mathf.Sin(3.15f - (float)num * (float)Math.PI / 4f - catpos.pos / 130f) * RING_RADIUS + (float)RING_POS_Y;
			num++;
		}
		scene.UpdatePosition();
		int num2 = Mathf.RoundToInt(11f - catpos.pos / 102.10176f);
		if (!WHEEL_IS_HORIZONTAL)
		{
			// A vertical wheel reads a position two steps further along, which matches the +2 in
			// SwitchWheelToCatImmidiate.
			num2 += 2;
		}
		// A single add or subtract of 8 is enough for values within one turn on either side of
		// 1..8.
		if (num2 > 8)
		{
			num2 -= 8;
		}
		if (num2 <= 0)
		{
			num2 += 8;
		}
		if (num2 != current_category)
		{
			SwitchCategory(num2, immidiate: true);
			if (!initing)
			{
				Sound.PlayWheelClick();
			}
		}
	}

	/// <summary>
	/// Pushes the pane left by 270 / 8 = 33 units of inertia, so content moves toward later
	/// objects; OnPageLeft pushes the other way.
	/// </summary>
	private void OnPageRight()
	{
		xpos.Kick(-ITEM_WIDTH / 8);
	}

	private void OnPageLeft()
	{
		xpos.Kick(ITEM_WIDTH / 8);
	}

	/// <summary>
	/// Binds objects to every scene for column shift xshift. Grid scene i shows objs[xshift * 2 +
	/// i]. Spare scenes show the next column (indices page+6 and page+7 on the right) and the
	/// previous column (page-2 and page-1 on the left). An index outside objs hides the scene,
	/// resets its icon and disables the icon's tk2d renderer. The tutorial target is cleared first
	/// and set again only if its object lands on a scene.
	/// </summary>
	private void SwitchPage(int xshift, bool redraw_anyway)
	{
		if (!redraw_anyway && xshift == this.xshift)
		{
			return;
		}
		tutorial_item = null;
		tutorial_item_spr = null;
		int num = xshift * 2;
		if (!MainGame.prefs.minimalistic_hud)
		{
			scene.GetElementByName("a_left_lock").visible = num <= 0;
			// The right arrow locks once no object lies beyond the six visible ones. With 10
			// objects at xshift 2, the start is 4 and 4 + 6 >= 10, so it locks.
			scene.GetElementByName("a_right_lock").visible = num + ITEM_COLS * 2 >= objs.Count;
		}
		for (int i = 0; i < items.Count + ditems.Count; i++)
		{
			int num2 = i + num;
			GJGUIScene gJGUIScene = ((i >= items.Count) ? ditems[i - items.Count] : items[i]);
			int num3 = i - items.Count;
			if (i >= items.Count)
			{
				num2 = items.Count + (int)Mathf.Floor(num3 / 2) + num;
				if (num3 % 2 == 1)
				{
					num2 = num - 2 + (int)Mathf.Floor(num3 / 2);
				}
			}
			if (num2 >= objs.Count || num2 < 0)
			{
				gJGUIScene.visible = false;
				gJGUIScene.GetElementByName("icon").SetSprite("coi_400");
				tk2dSprite tk2dSprite = gJGUIScene.GetElementByName("icon").spr.gameObject.GetComponentInChildren<tk2dSprite>();
				if ((bool)tk2dSprite)
				{
					tk2dSprite.gameObject.GetComponent<Renderer>().enabled = false;
				}
			}
			else
			{
				gJGUIScene.visible = true;
				DrawShopItem(gJGUIScene, objs[num2]);
				if (objs[num2].all_id == tutorial_co)
				{
					found_tutorial_co = true;
					tutorial_item = gJGUIScene;
					tutorial_item_spr = gJGUIScene.GetElementByName("back").spr;
				}
			}
			gJGUIScene.GetElementByName("dim").visible = false;
		}
		this.xshift = xshift;
		if (GameGUI.tutorial_arrow_spr != null && !found_tutorial_co)
		{
			GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = false;
			BlackHole.OnTutorialArrowHide();
		}
		if (all_items != null && (bool)all_items.exclipping)
		{
			all_items.exclipping.CommitMaterialProperties();
		}
	}

	/// <summary>
	/// Returns the two localized bonus lines, value then radius, used by type 6 objects.
	/// </summary>
	private static string[] GetBonusDescriptionText(CityObjectData d)
	{
		return new string[2]
		{
			GJL.L("BONUS_VALUE", d.decor_profit),
			GJL.L("BONUS_RADIUS", d.decor_rad)
		};
	}

	/// <summary>
	/// Fills the info pane's build-price slots with the "no build price" text and hides the three
	/// price icons.
	/// </summary>
	private static void DrawNoFinishBuildPrice(GJGUIScene item)
	{
		item.GetElementByName("txt_ic_1").SetText(GJL.L("SHOP_NO_BUILD_PRICE"));
		item.GetElementByName("txt_ic_2").SetText(string.Empty);
		item.GetElementByName("txt_ic_3").SetText(string.Empty);
		item.GetElementByName("ic_1").visible = false;
		item.GetElementByName("ic_2").visible = false;
		item.GetElementByName("ic_3").visible = false;
	}

	/// <summary>
	/// Fills the income area of a grid item or of the info pane according to all_type. Slots 3 and
	/// 4 are hidden first, and txt_income_2 exists only on some scenes, so it is looked up only
	/// when present. Type 2 shows a min-max range with the first order's income icon, or coins when
	/// there are no orders. Type 1 shows a coin amount; type 6 shows bonus texts only on the info
	/// pane; type 5 lists orders. Other types clear the area. A non-empty all_income_str then
	/// overrides all of this.
	/// </summary>
	private static void DrawIncome(CityObjectData d, GJGUIScene item, bool draw_at_info_pane)
	{
		bool visible;
		if (draw_at_info_pane)
		{
			GJGUIElement elementByName = item.GetElementByName("txt_inc3");
			visible = false;
			item.GetElementByName("txt_inc4").visible = visible;
			elementByName.visible = visible;
		}
		GJGUIElement elementByName2 = item.GetElementByName("i_inc3");
		visible = false;
		item.GetElementByName("i_inc4").visible = visible;
		elementByName2.visible = visible;
		GJGUIElement gJGUIElement = (item.IsElementPresent("txt_income_2") ? item.GetElementByName("txt_income_2") : null);
		if (gJGUIElement != null)
		{
			gJGUIElement.visible = false;
		}
		switch (d.all_type)
		{
		case 2:
			item.GetElementByName("txt_inc1").SetText(d.product_min_income + "-" + d.product_max_income);
			if (d.product_order_list.Count > 0)
			{
				List<GameResDescription> resourcesDescription = d.product_order_list[0].order_income.GetResourcesDescription();
				if (resourcesDescription.Count == 0)
				{
					Debug.LogWarning("order has no income, id = " + d.all_id);
				}
				else
				{
					item.GetElementByName("i_inc1").SetSprite(resourcesDescription[0].GetShopIconName());
				}
			}
			else
			{
				item.GetElementByName("i_inc1").SetSprite("s_res_coins");
			}
			item.GetElementByName("txt_inc2").SetText(string.Empty);
			item.GetElementByName("i_inc1").visible = true;
			item.GetElementByName("i_inc2").visible = false;
			if (!draw_at_info_pane)
			{
				item.MoveBy(0, 0);
			}
			break;
		case 1:
			item.GetElementByName("txt_inc1").SetText(d.GetShopData().all_universal_drop.res.coins + string.Empty);
			item.GetElementByName("i_inc1").SetSprite("s_res_coins");
			item.GetElementByName("txt_inc2").SetText(string.Empty);
			item.GetElementByName("i_inc1").visible = true;
			item.GetElementByName("i_inc2").visible = false;
			if (!draw_at_info_pane)
			{
				item.MoveBy(0, 0);
			}
			break;
		case 6:
		{
			item.GetElementByName("i_inc1").visible = false;
			item.GetElementByName("i_inc2").visible = false;
			string[] bonusDescriptionText = GetBonusDescriptionText(d);
			if (draw_at_info_pane)
			{
				DrawNoFinishBuildPrice(item);
				item.GetElementByName("txt_inc1").SetText(bonusDescriptionText[0]);
				item.GetElementByName("txt_inc2").SetText(bonusDescriptionText[1]);
			}
			else
			{
				item.MoveBy(0, 0);
			}
			break;
		}
		// Maps order number to a second icon slot: 1→3, 2→2, 3→1, 4→4. The icon sprites themselves
		// are not set here.
		case 5:
		{
			int[] array = new int[4] { 3, 2, 1, 4 };
			if (draw_at_info_pane)
			{
				DrawNoFinishBuildPrice(item);
			}
			else
			{
				item.GetElementByName("txt_inc1").SetText(string.Empty);
				item.GetElementByName("txt_inc2").SetText(string.Empty);
			}
			int num = 0;
			foreach (CityObjectOrder product_order in d.product_order_list)
			{
				num++;
				// Only the first four orders are shown, because there are four income slots.
				if (num >= 5)
				{
					break;
				}
				if (draw_at_info_pane)
				{
					item.GetElementByName("i_inc" + num).visible = true;
					item.GetElementByName("txt_inc" + num).visible = true;
					item.GetElementByName("txt_inc" + num).SetText(GJL.L(product_order.name));
				}
				else if (d.all_income_str == string.Empty)
				{
					item.GetElementByName("i_inc" + num).visible = true;
					item.GetElementByName("i_inc" + array[num - 1]).visible = true;
				}
			}
			break;
		}
		case -3:
			item.GetElementByName("txt_inc" + 1).SetText(string.Empty);
			item.GetElementByName("txt_inc" + 2).SetText(string.Empty);
			visible = (item.GetElementByName("i_inc" + 2).visible = false);
			item.GetElementByName("i_inc" + 1).visible = visible;
			break;
		default:
			item.GetElementByName("txt_inc" + 1).SetText(string.Empty);
			item.GetElementByName("txt_inc" + 2).SetText(string.Empty);
			visible = (item.GetElementByName("i_inc" + 2).visible = false);
			item.GetElementByName("i_inc" + 1).visible = visible;
			break;
		}
		// Without an icon, the custom income string fills txt_income_2 alone. With an icon, it
		// goes into txt_inc1 next to that icon.
		if (d.all_income_str != string.Empty && gJGUIElement != null)
		{
			if (d.all_income_icon == string.Empty)
			{
				gJGUIElement.visible = true;
				item.GetElementByName("txt_inc" + 1).SetText(string.Empty);
				item.GetElementByName("txt_inc" + 2).SetText(string.Empty);
				visible = (item.GetElementByName("i_inc" + 2).visible = false);
				item.GetElementByName("i_inc" + 1).visible = visible;
				gJGUIElement.SetText(GJL.L(d.all_income_str));
			}
			else
			{
				gJGUIElement.visible = false;
				item.GetElementByName("txt_inc" + 1).SetText(GJL.L(d.all_income_str));
				item.GetElementByName("txt_inc" + 2).SetText(string.Empty);
				item.GetElementByName("i_inc" + 1).visible = true;
				item.GetElementByName("i_inc" + 2).visible = false;
				item.GetElementByName("i_inc" + 1).SetSprite(d.all_income_icon);
			}
		}
	}

	/// <summary>
	/// Draws one grid or spare scene for object d and stores d.all_id in temp_id, which the click
	/// handlers later use to find the object. Price source depends on the type: -3 uses res_price,
	/// 7 uses road_price, 3 uses junk_buy_price, and all others use the first build phase's price.
	/// If reading that price throws, the error is logged and the method returns early, leaving the
	/// rest of the scene as it was.
	/// </summary>
	private void DrawShopItem(GJGUIScene item, CityObjectData d)
	{
		item.temp_id = d.all_id;
		item.GetElementByName("info").visible = false;
		item.GetElementByName("txt_inc1").user_dx = (item.GetElementByName("txt_inc2").user_dx = 0);
		GJGUIElement elementByName = item.GetElementByName("lenta");
		bool visible = false;
		item.GetElementByName("lenta_txt").visible = visible;
		elementByName.visible = visible;
		GameRes gameRes;
		if (d.all_type == -3)
		{
			gameRes = d.res_price;
		}
		else if (d.all_type == 7)
		{
			gameRes = d.road_price;
		}
		else
		{
			try
			{
				if (d.all_type == 3)
				{
					gameRes = d.junk_buy_price;
				}
				else
				{
					gameRes = d.build_phase[0].price;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
				return;
			}
		}
		List<GameResDescription> resourcesDescription = gameRes.GetResourcesDescription();
		int num = 0;
		// Each price part fills slots i_pr1.. in order. A sprite is taken out of the clipping
		// group before its sprite is changed and added back afterwards, once clipping exists.
		foreach (GameResDescription item2 in resourcesDescription)
		{
			num++;
			GJGUIElement elementByName2 = item.GetElementByName("i_pr" + num);
			elementByName2.visible = true;
			if (all_items.exclipping != null)
			{
				all_items.RemoveSpriteFromClipping(elementByName2.spr);
			}
			// Item-type prices use a small icon scaled to 0.35, with an offset that depends on the
			// HUD mode, and a two-space text prefix. Other resources use the full-size shop icon.
			if (item2.type == GameResDescription.T_ITEM)
			{
				elementByName2.SetSprite(item2.icon);
				if (MainGame.prefs.minimalistic_hud)
				{
					elementByName2.user_dy = 6;
					elementByName2.user_dx = 9;
				}
				else
				{
					elementByName2.user_dy = -2;
					elementByName2.user_dx = 0;
				}
				item.GetElementByName("txt_pr" + num).SetText("  " + item2.need_amount);
				elementByName2.transform.localScale = new Vector3(0.35f, 0.35f, 1f);
			}
			else
			{
				elementByName2.user_dy = 0;
				elementByName2.user_dx = 0;
				elementByName2.SetSprite(item2.GetShopIconName());
				elementByName2.transform.localScale = new Vector3(1f, 1f, 1f);
				item.GetElementByName("txt_pr" + num).SetText(item2.need_amount + string.Empty);
			}
			item.SetTextEnoughColor("txt_pr" + num, item2.ToGameRes());
			if (all_items.exclipping != null)
			{
				all_items.AddSpriteToClipping(elementByName2.spr);
			}
		}
		for (int i = num + 1; i <= 4; i++)
		{
			item.GetElementByName("txt_pr" + i).SetText(string.Empty);
			item.GetElementByName("i_pr" + i).visible = false;
		}
		int count = resourcesDescription.Count;
		// A single price part is centred around x 48: with text width 30, the offset is 48 - 15 =
		// 33. Any other count resets the offset.
		if (count != 1)
		{
			item.GetElementByName("txt_pr1").user_dx = 0;
			item.GetElementByName("txt_pr1").user_dy = 0;
		}
		else
		{
			item.GetElementByName("txt_pr1").user_dy = 5;
			item.GetElementByName("txt_pr1").user_dx = 48 - item.GetElementByName("txt_pr1").txt.text_width / 2;
		}
		DrawIncome(d, item, draw_at_info_pane: false);
		item.GetElementByName("txt_inc1").user_dx = 40 - item.GetElementByName("txt_inc1").txt.text_width / 2;
		bool flag = MainGame.player.IsEnoughRes(gameRes);
		// An unaffordable price switches the background to the locked texture.
		item.ChangeTextureOfElement("back", (!flag) ? "shop_back03_locked" : null);
		bool flag2 = d.all_unlock_data.IsLocked(MainGame.player);
		item.GetElementByName("i_lock").visible = flag2;
		item.GetElementByName("i_lock_text").visible = flag2;
		item.GetElementByName("i_lock_obj").visible = flag2;
		item.GetElementByName("i_lock_text2").visible = flag2;
		item.GetElementByName("i_lock_obj2").visible = flag2;
		// A locked object shows its lock reasons, the second only when more than one lock case
		// exists. Its buy button and name are hidden. An unlocked object may show a ribbon; bar
		// colours 1 to 3 pick the ribbon sprite, and any other colour hides it.
		if (flag2)
		{
			if (d.all_unlock_data.last_lock_cases.Count > 1)
			{
				item.GetElementByName("i_lock_text2").visible = true;
				item.GetElementByName("i_lock_obj2").visible = true;
				item.GetElementByName("i_lock_text2").SetText(d.all_unlock_data.last_lock_cases[1].lock_text);
				item.GetElementByName("i_lock_obj2").SetText(d.all_unlock_data.last_lock_cases[1].lock_obj_text);
			}
			else
			{
				item.GetElementByName("i_lock_text2").visible = false;
				item.GetElementByName("i_lock_obj2").visible = false;
			}
			item.GetElementByName("button").visible = false;
			item.GetElementByName("txt_name").visible = false;
			item.GetElementByName("i_lock_text").SetText(d.all_unlock_data.last_lock_case.lock_text);
			item.GetElementByName("i_lock_obj").SetText(d.all_unlock_data.last_lock_case.lock_obj_text);
		}
		else
		{
			item.GetElementByName("button").visible = true;
			item.GetElementByName("txt_name").visible = true;
			if (d.all_bar_id != 0)
			{
				GJGUIElement elementByName3 = item.GetElementByName("lenta");
				bool visible2 = true;
				item.GetElementByName("lenta_txt").visible = visible2;
				elementByName3.visible = visible2;
				item.GetElementByName("lenta_txt").SetText(GJL.L("SHOP_RIBBON_" + d.all_bar_id));
				switch (d.all_bar_color)
				{
				case 1:
					item.GetElementByName("lenta").SetSprite("shop_shold_Salle");
					break;
				case 2:
					item.GetElementByName("lenta").SetSprite("shop_shold_new");
					break;
				case 3:
					item.GetElementByName("lenta").SetSprite("shop_shold_collection");
					break;
				default:
				{
					GJGUIElement elementByName4 = item.GetElementByName("lenta");
					visible2 = false;
					item.GetElementByName("lenta_txt").visible = visible2;
					elementByName4.visible = visible2;
					break;
				}
				}
			}
		}
		item.GetElementByName("txt_income").SetText((d.all_income_name == string.Empty) ? GJL.L("INCOME") : GJL.L(d.all_income_name));
		item.GetElementByName("txt_price").SetText(GJL.L("PRICE"));
		item.GetElementByName("txt_name").SetText(GJL.L("Purchase"));
		item.GetElementByName("txt_header").SetText(GJL.L(d.all_name));
		GJGUIElement elementByName5 = item.GetElementByName("icon");
		GJSprite componentInChildren = elementByName5.spr.GetComponentInChildren<GJSprite>();
		componentInChildren.Init();
		// The icon is added to the clip pane only when SetShopIcon returns true.
		if (componentInChildren.SetShopIcon(elementByName5, d, 0.5f))
		{
			componentInChildren.AddToClipPane(all_items.exclipping);
		}
		switch (d.all_type)
		{
		case 6:
			item.GetElementByName("txt_income").SetText(GJL.L("BONUS_TXT"));
			break;
		}
		item.UpdatePosition();
	}

	/// <summary>
	/// Positions all scenes for pane offset xx, which comes from xpos.pos and runs from minxshift
	/// to 0. Whole columns are moved into the page shift and the remainder stays as a pixel offset.
	/// For example, xx -400 gives shift 1 and a remaining offset of -130. Grid scenes sit at column
	/// * ITEM_WIDTH + x0 + xx. Spare scenes sit one column right of the last grid column or one
	/// column left of the first. The tutorial arrow follows the scene that holds the tutorial
	/// object.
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
			SwitchPage(num, redraw_anyway: false);
		}
		int num2 = (int)(Mathf.Floor(items.Count / 2) * (float)ITEM_WIDTH + x0 + (float)xx);
		for (int i = 0; i < items.Count + ditems.Count; i++)
		{
			GJGUIScene gJGUIScene = ((i >= items.Count) ? ditems[i - items.Count] : items[i]);
			int num3 = (int)Mathf.Floor(i / 2);
			int num4;
			if (i >= items.Count)
			{
				num4 = (((i - items.Count) % 2 != 1) ? num2 : ((int)((float)(-ITEM_WIDTH) + x0 + (float)xx)));
			}
			else
			{
				num4 = (int)((float)ITEM_WIDTH * (float)num3 + x0 + (float)xx);
			}
			gJGUIScene.FastMoveTo(num4, gJGUIScene.draw_offset_y);
			if (!(GameGUI.tutorial_arrow_spr == null) && tutorial_item == gJGUIScene && !(tutorial_item_spr == null))
			{
				// The arrow is centred horizontally on the item's back sprite, 0.97 of its height
				// below the sprite's position, and 3 units nearer in z.
				GameGUI.tutorial_arrow_spr.transform.position = tutorial_item_spr.transform.position + new Vector3((float)tutorial_item_spr.width / 2f, (float)(-tutorial_item_spr.height) * 0.97f, -3f);
			}
		}
	}

	/// <summary>
	/// Each category button handler ignores clicks in shop-only mode and otherwise starts an
	/// animated switch to its fixed category.
	/// </summary>
	private void OnSwitchCategory_1()
	{
		if (shop_only == -1)
		{
			SwitchCategory(1);
		}
	}

	private void OnSwitchCategory_2()
	{
		if (shop_only == -1)
		{
			SwitchCategory(2);
		}
	}

	private void OnSwitchCategory_3()
	{
		if (shop_only == -1)
		{
			SwitchCategory(3);
		}
	}

	private void OnSwitchCategory_4()
	{
		if (shop_only == -1)
		{
			SwitchCategory(4);
		}
	}

	private void OnSwitchCategory_5()
	{
		if (shop_only == -1)
		{
			SwitchCategory(5);
		}
	}

	private void OnSwitchCategory_6()
	{
		if (shop_only == -1)
		{
			SwitchCategory(6);
		}
	}

	private void OnSwitchCategory_7()
	{
		if (shop_only == -1)
		{
			SwitchCategory(7);
		}
	}

	private void OnSwitchCategory_8()
	{
		if (shop_only == -1)
		{
			SwitchCategory(8);
		}
	}

	/// <summary>
	/// Sets the wheel directly to a category. Step = 8 - (category - 3), plus 2 for a vertical
	/// wheel, wrapped into 0..7; pos is then 130 * step * π/4. Category 3 gives step 8, which wraps
	/// to 0 and pos 0. Category 1 gives step 10, which wraps to 2 and pos 204.2.
	/// RedrawCategoryButtons reads both back as the same category.
	/// </summary>
	private void SwitchWheelToCatImmidiate(int category)
	{
		int num = 8 - (category - 3) + (WHEEL_IS_HORIZONTAL ? 0 : 2);
		if (num < 0)
		{
			num += 8;
		}
		if (num >= 8)
		{
			num -= 8;
		}
		catpos.SetPosImmidiate(130f * (float)num * ((float)Math.PI / 4f));
		RedrawCategoryButtons();
	}

	/// <summary>
	/// Animated switch: it turns the wheel, and the content changes once the wheel reaches the new
	/// category.
	/// </summary>
	public void SwitchCategory(int category)
	{
		SwitchCategory(category, immidiate: false);
	}

	/// <summary>
	/// Returns -1 with a logged error when the id is unknown; otherwise it returns the object's
	/// shop category.
	/// </summary>
	public static int GetShopCategoryByCOID(int id)
	{
		CityObjectData cOD = MainGame.game_data.GetCOD(id);
		if (cOD == null)
		{
			Debug.LogError("GetShopCategoryByCOID(" + id + ") - ID not found!");
			return -1;
		}
		return GetShopCategoryByCO(cOD);
	}

	public static int GetShopCategoryByCO(CityObjectData cod)
	{
		for (int i = 0; i <= 8; i++)
		{
			if (IsCOInCategory(cod, i))
			{
				return i;
			}
		}
		// Checks categories 0 to 8 and returns the first match, or 0 when none matches.
		return 0;
	}

	/// <summary>
	/// An object is in a category when the shop order list for that category contains its id.
	/// </summary>
	private static bool IsCOInCategory(CityObjectData o, int category)
	{
		return MainGame.game_data.shop_order.GetOrderForCategory(category).Contains(o.all_id);
	}

	/// <summary>
	/// With immidiate false, the wheel is only kicked the short way round. The step is wrapped into
	/// -4..3, so going from 8 to 1 gives -7 + 8 = 1. The content follows when RedrawCategoryButtons
	/// sees the new category. With immidiate true, objs is rebuilt from the shop order (category 7
	/// also gets object 1016 first; -1 takes all obj_data) and the pane is positioned. Then the
	/// first page is drawn and ScrollPane applies the real offset.
	/// </summary>
	public void SwitchCategory(int category, bool immidiate)
	{
		if (category > 8)
		{
			category -= 8;
		}
		if (category == -1)
		{
			objs = MainGame.game_data.obj_data;
		}
		else
		{
			if (!immidiate)
			{
				int num = category - current_category;
				if (num < -3)
				{
					num += 8;
				}
				if (num >= 4)
				{
					num -= 8;
				}
				catpos.Kick((float)(-num) * 11.5f);
				RedrawCategoryButtons();
				return;
			}
			GJDebug.LogInEditor("SwitchCategory(" + category + "), pos = " + catpos.pos);
			objs = new List<CityObjectData>();
			if (category == 7)
			{
				CityObjectData item = MainGame.game_data.GetCOD(1016);
				objs.Add(item);
			}
			foreach (int item2 in MainGame.game_data.shop_order.GetOrderForCategory(category))
			{
				CityObjectData cOD = MainGame.game_data.GetCOD(item2);
				if (cOD != null)
				{
					objs.Add(cOD);
				}
				else
				{
					Debug.LogError("Cant finde COD = " + item2 + " in shop category = " + category);
				}
			}
		}
		// The pane jumps so that the tutorial object ends up near the left of the view. Index 7
		// gives n = 5 and an offset of -ceil(2.5) * 270 = -810, which starts the view at objects 6
		// and 7. Indices 0 to 2 give no scroll.
		if (tutorial_co != -1)
		{
			int num2 = 0;
			bool flag = false;
			tutorial_co_n = -1;
			foreach (CityObjectData obj in objs)
			{
				if (obj.all_id == tutorial_co)
				{
					tutorial_co_n = num2 - 2;
					if (tutorial_co_n < 0)
					{
						tutorial_co_n = 0;
					}
					xpos.SetPosImmidiate(-Mathf.Ceil((float)tutorial_co_n * 1f / 2f) * (float)ITEM_WIDTH);
					flag = true;
					if (GameGUI.tutorial_arrow_spr != null)
					{
						GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = true;
						BlackHole.OnTutorialArrowShown();
					}
					break;
				}
				num2++;
			}
			if (!flag)
			{
				xpos.SetPosImmidiate(0f);
				if (GameGUI.tutorial_arrow_spr != null)
				{
					GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = false;
					BlackHole.OnTutorialArrowHide();
				}
			}
		}
		else
		{
			xpos.SetPosImmidiate(0f);
		}
		// Scroll range = (columns needed - ITEM_COLS) * ITEM_WIDTH. For 11 objects this is
		// ceil(5.5) = 6 columns, giving -(6 - 3) * 270 = -810. Six or fewer objects would give a
		// positive value, which is clamped to 0.
		minxshift = (int)(0f - (Mathf.Ceil((float)((double)objs.Count * 1.0 / 2.0)) - (float)ITEM_COLS) * (float)ITEM_WIDTH);
		if (minxshift > 0)
		{
			minxshift = 0;
		}
		xpos.SetRangeAndPos(minxshift, 0f, xpos.pos);
		// Draws shift 0 so that every scene is bound again even if the shift number is unchanged;
		// ScrollPane then switches to the real shift for the current position.
		SwitchPage(0, redraw_anyway: true);
		ScrollPane((int)xpos.pos);
		scene.GetElementByName("txt_header").SetText(GJL.L("SHOP_CAT_" + category));
		current_category = category;
		DimmAllItems(dim: false);
	}

	/// <summary>
	/// Does nothing unless the info pane is open, so Close can call it every time. The pane is
	/// hidden in OnHideShopInfoDone after the hide animation ends.
	/// </summary>
	private void HideShopInfo()
	{
		if (scene_info_visible)
		{
			GJDebug.LogInEditor("HideShopInfo");
			scene_info.PlayAnimationByName("hide", OnHideShopInfoDone);
			DimmAllItems(dim: false);
			scene_info_visible = false;
			Sound.Play(Sound.SND_SHOP_INFO_CLOSE);
		}
	}

	private void OnHideShopInfoDone()
	{
		scene_info.visible = false;
	}

	/// <summary>
	/// Opens the info pane for grid scene n, which is 1-based. It is ignored while the pane is
	/// already open or the dialog is not yet shown. The other scenes are dimmed and the chosen one
	/// stays lit. The second build phase's price fills up to three price rows, and only when the
	/// object has more than one phase. DrawIncome then fills the income area in its info-pane form.
	/// </summary>
	private void OnItemInfoClicked(int n)
	{
		if (scene_info_visible || !dialog_shown)
		{
			return;
		}
		if (scene_info == null)
		{
			return;
		}
		scene_info.visible = true;
		scene_info.AddListener("close", HideShopInfo, true);
		scene_info.PlayAnimationByName("show");
		CityObjectData cOD = MainGame.game_data.GetCOD(items[n - 1].temp_id);
		DimmAllItems(dim: true);
		items[n - 1].GetElementByName("dim").visible = false;
		scene_info_visible = true;
		Sound.Play(Sound.SND_SHOP_INFO_CLICKED);
		scene_info.GetElementByName("txt_header").SetText(GJL.L(cOD.all_name));
		scene_info.GetElementByName("txt_build").SetText(GJL.L("SHOP_FINISH_BUILD_FOR"));
		scene_info.GetElementByName("txt_income").SetText(GJL.L("SHOP_INFO_INCOME"));
		scene_info.GetElementByName("txt_info").SetText(GJL.L("SHOP_INTERESTING_FACT"));
		scene_info.GetElementByName("txt_info_2").SetText(GJL.L("SHOP_FACT_" + cOD.all_id));
		GameRes gameRes = new GameRes();
		if (cOD.build_phase.Count > 1)
		{
			gameRes = cOD.build_phase[1].price;
			List<GameResDescription> resourcesDescription = gameRes.GetResourcesDescription();
			for (int i = 0; i < 3; i++)
			{
				if (i >= resourcesDescription.Count)
				{
					GJGUIElement elementByName = scene_info.GetElementByName("txt_ic_" + (i + 1));
					bool visible = false;
					scene_info.GetElementByName("ic_" + (i + 1)).visible = visible;
					elementByName.visible = visible;
					continue;
				}
				GJGUIElement elementByName2 = scene_info.GetElementByName("txt_ic_" + (i + 1));
				bool visible2 = true;
				scene_info.GetElementByName("ic_" + (i + 1)).visible = visible2;
				elementByName2.visible = visible2;
				string shopIconName = resourcesDescription[i].GetShopIconName();
				scene_info.GetElementByName("ic_" + (i + 1)).SetSprite(shopIconName, GJGUIEngine.atlas_dict);
				scene_info.GetElementByName("txt_ic_" + (i + 1)).SetText(resourcesDescription[i].need_amount + " " + GJL.L(resourcesDescription[i].name));
			}
		}
		DrawIncome(cOD, scene_info, draw_at_info_pane: true);
		switch (cOD.all_type)
		{
		case 6:
			scene_info.GetElementByName("txt_income").SetText(GJL.L("BONUS_TXT"));
			break;
		}
	}

	/// <summary>
	/// Acts on grid scene n (1-based) only when the dialog is shown, the pane is not moving, and
	/// the click does not end a drag. In shop-only mode, any object other than the chosen one is
	/// ignored. Roads are built directly and the shop closes. A locked object shows its lock text,
	/// with a castle hint on close when the lock type is 4. Type -3 first checks storage, then
	/// pays. Other types pay their price, and payment success calls OnStartBuild.
	/// </summary>
	private void OnItemClicked(int n)
	{
		if (!dialog_shown)
		{
			return;
		}
		Debug.LogWarning(xpos.speed);
		if (xpos.speed != 0f && xpos.speed != 1f && xpos.speed != 1f)
		{
			return;
		}
		if (was_dragged)
		{
			was_dragged = false;
		}
		else
		{
			if (!items[n - 1].visible)
			{
				return;
			}
			if (shop_only != -1 && items[n - 1].temp_id != shop_only)
			{
				return;
			}
			CityObjectData cOD = MainGame.game_data.GetCOD(items[n - 1].temp_id);
			if (cOD.all_type == 7)
			{
				MainGame.instance.BuildRoad(cOD.all_id);
				if (tutorial_co != -1)
				{
					GameGUI.HideAllTutorialArrows();
				}
				hide_hud = false;
				Close();
				GameGUI.HideTutorialArrowGUI("close");
			}
			else
			{
				bool flag = cOD.all_unlock_data.IsLocked(MainGame.player);
				if (flag)
				{
					Action onClose = null;
					if (cOD.all_unlock_data.last_lock_case.type == 4)
					{
						onClose = ShowCastleUpgradeHint;
					}
					new SideFairyBubble(cOD.all_unlock_data.last_lock_case.lock_full_text, string.Empty, GJL.L("OK"), onClose);
				}
				else if (cOD.all_type == -3)
				{
					MainGame.player.TryStorage(cOD.res_income, delegate
					{
						OnAddBoughtRes(cOD);
					});
				}
				else if (cOD.all_type != 3)
				{
					GJDebug.LogInEditor("Do build: " + cOD + ", price: " + cOD.build_phase[0].price);
					MainGame.player.SpendRes(null, cOD.build_phase[0].price, delegate
					{
						OnStartBuild(cOD.all_id);
					});
				}
				else
				{
					GJDebug.LogInEditor("Do build: " + cOD + ", price: " + cOD.junk_buy_price);
					MainGame.player.SpendRes(null, cOD.junk_buy_price, delegate
					{
						OnStartBuild(cOD.all_id);
					});
				}
			}
		}
	}

	/// <summary>
	/// Calls CloseDone directly rather than Close, then closes the bubble and opens the castle
	/// book. The arrow target is set after the book is constructed.
	/// </summary>
	private void ShowCastleUpgradeHint()
	{
		CloseDone();
		SideFairyBubble.CloseAny();
		new CastleBook();
		CastleBook.show_tutorial_arrow_after_open = "castle_up_button";
	}

	/// <summary>
	/// Pays res_price for a resource pack and records the crystals spent. On success
	/// OnAddBoughtResDone runs; GetOverStorageDlg.OnCloseDone is passed as the last argument.
	/// </summary>
	private void OnAddBoughtRes(CityObjectData _d)
	{
		MainGame.player.SpendRes(new StatCriSpend("CrystalsSpent", _d.res_income), _d.res_price, delegate
		{
			OnAddBoughtResDone(_d);
		}, true, true, new Vector2(-777f, 0f), GetOverStorageDlg.OnCloseDone);
	}

	/// <summary>
	/// Grants res_income minus whatever exceeds the player's storage cap, processes the drop,
	/// records the purchase statistic and closes the shop.
	/// </summary>
	private void OnAddBoughtResDone(CityObjectData d)
	{
		GetOverStorageDlg.OnCloseDone();
		GameRes gameRes = new GameRes();
		gameRes.Add(d.res_income);
		gameRes.SubstractToStorageCap(MainGame.player);
		gameRes.ProcessDrop();
		AppServer.StatisticsHelper.RegisterGameAttribute(MainGame.player.level, "buy_shop", d.all_id + string.Empty, 1);
		Close();
	}

	/// <summary>
	/// shop_only is cleared before Close because Close returns early while shop-only mode is set.
	/// </summary>
	private void OnStartBuild(int id)
	{
		Sound.Play(Sound.SND_SHOP_ITEM_CLICKED);
		GJDebug.LogInEditor("OnStartBuild is = " + id);
		MainGame.instance.BuildCO(id);
		hide_hud = false;
		shop_only = -1;
		if (tutorial_co != -1)
		{
			GameGUI.HideAllTutorialArrows();
		}
		Close();
		GameGUI.HideTutorialArrowGUI("close");
	}

	public void CloseShop()
	{
		Close();
	}

	/// <summary>
	/// In shop-only mode the dialog cannot be closed this way. Otherwise tutorial arrows are hidden
	/// before the base close, and an open info pane is hidden too.
	/// </summary>
	public override void Close()
	{
		if (shop_only != -1)
		{
			return;
		}
		if (tutorial_co != -1)
		{
			GameGUI.HideAllTutorialArrows();
		}
		if (GameGUI.tutorial_arrow_spr != null)
		{
			GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = false;
			BlackHole.OnTutorialArrowHide();
		}
		base.Close();
		HideShopInfo();
	}

	/// <summary>
	/// Runs after the base close finishes: it tears down the scenes, clears GameGUI.shop and sends
	/// the close events.
	/// </summary>
	protected override void CloseDone()
	{
		base.CloseDone();
		DoClose();
		GameGUI.shop = null;
		if (tutorial_co != -1)
		{
			GameGUI.HideAllTutorialArrows();
		}
		GameScriptEngine.TextIDEvent("shop_close");
		StatsEngine.OnShopClosed();
	}

	/// <summary>
	/// Clearing shop_visible stops the static Update. Icon renderers are disabled, the info scene
	/// is removed, and the arrow is taken out of clipping before the shared item group is
	/// destroyed.
	/// </summary>
	private void DoClose()
	{
		shop_visible = false;
		foreach (GJGUIScene item in items)
		{
			tk2dSprite tk2dSprite = item.GetElementByName("icon").spr.gameObject.GetComponentInChildren<tk2dSprite>();
			if (tk2dSprite != null)
			{
				tk2dSprite.GetComponent<Renderer>().enabled = false;
			}
		}
		if (scene_info != null)
		{
			scene_info.visible = false;
			GJGUIEngine.RemoveScene(scene_info);
		}
		all_items.RemoveSpriteFromClipping(GameGUI.tutorial_arrow_spr);
		all_items.Destroy();
	}

	/// <summary>
	/// Ignored while the info pane is open. Dragging the item pane uses the offset from the
	/// adjusted press point as the new pane position, and is blocked during a tutorial. Wheel
	/// dragging works the same way on x, or on y for a vertical wheel. Both wait until the move
	/// passes GJIsoMouseInput.MOVE_TRESHOLD, which also marks the press as a drag.
	/// </summary>
	public void OnMouseMove(float x, float y)
	{
		if (scene_info_visible)
		{
			return;
		}
		Vector2 vector = new Vector2(x, y);
		Vector2 vector2 = vector - mouse_down_pos;
		if (mouse_down)
		{
			if (MainGame.player.tutorial_active)
			{
				return;
			}
			if (vector2.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD)
			{
				was_dragged = true;
			}
			if (!was_dragged)
			{
				return;
			}
			ScrollPane((int)vector2.x);
			xpos.pos = vector2.x;
		}
		else
		{
			vector2 /= GlobalPrefs.retina_factor;
			if (mouse_down_cat)
			{
				vector2 = vector - mouse_down_cat_pos;
				if (vector2.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD)
				{
					was_dragged = true;
				}
				if (!was_dragged)
				{
					return;
				}
				catpos.pos = (WHEEL_IS_HORIZONTAL ? vector2.x : vector2.y);
				RedrawCategoryButtons();
			}
		}
	}

	/// <summary>
	/// Releasing the mouse ends both drags and hands the current positions back to the inertia
	/// values, so Update resumes moving them.
	/// </summary>
	public void OnMouseUp()
	{
		mouse_down = (mouse_down_cat = false);
		was_dragged = false;
		xpos.MouseUp();
		catpos.MouseUp();
	}

	/// <summary>
	/// A press inside dlg_rect starts a pane drag. Otherwise a press inside cat_rect starts a wheel
	/// drag, which is not allowed in shop-only mode. The stored press point subtracts the current
	/// inertia position, so dragging continues from where the pane or wheel already is.
	/// </summary>
	public void OnMouseDown()
	{
		if (scene_info_visible)
		{
			return;
		}
		Vector2 vector = GJGUIEngine.MousePos();
		if (dlg_rect.Contains(vector))
		{
			mouse_down = true;
			was_dragged = (mouse_down_cat = false);
			mouse_down_pos = new Vector2(Input.mousePosition.x - xpos.pos, Input.mousePosition.y);
		}
		else if (cat_rect.Contains(vector) && shop_only == -1)
		{
			mouse_down_cat = true;
			was_dragged = (mouse_down = false);
			mouse_down_cat_pos = (WHEEL_IS_HORIZONTAL ? new Vector2(Input.mousePosition.x - catpos.pos, Input.mousePosition.y) : new Vector2(Input.mousePosition.x, Input.mousePosition.y - catpos.pos));
		}
	}

	/// <summary>
	/// Limits purchases to one object and shows that object's category. An unknown id gives
	/// category -1, which lists every object.
	/// </summary>
	public static void SetShopOnlyMode(int id)
	{
		if (!(me == null))
		{
			me.shop_only = id;
			GameGUI.only_build_id = id;
			me.SwitchCategory(GetShopCategoryByCOID(id), immidiate: true);
		}
	}

	/// <summary>
	/// Once the show animation ends, the tutorial arrow is shown only if its object was bound to a
	/// scene.
	/// </summary>
	protected override void ShowDone()
	{
		base.ShowDone();
		GameScriptEngine.TextIDEvent("shop");
		if (GameGUI.tutorial_arrow_spr != null)
		{
			GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = found_tutorial_co;
			if (found_tutorial_co)
			{
				BlackHole.OnTutorialArrowShown();
			}
			else
			{
				BlackHole.OnTutorialArrowHide();
			}
		}
	}

	/// <summary>
	/// Each info handler passes its scene number to OnItemInfoClicked. With cat_btn_shift at 0,
	/// handler k passes k; a nonzero shift rotates the number modulo 8.
	/// </summary>
	private void OnItemInfoClicked_1()
	{
		OnItemInfoClicked(cat_btn_shift % 8 + 1);
	}

	private void OnItemInfoClicked_2()
	{
		OnItemInfoClicked((1 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemInfoClicked_3()
	{
		OnItemInfoClicked((2 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemInfoClicked_4()
	{
		OnItemInfoClicked((3 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemInfoClicked_5()
	{
		OnItemInfoClicked((4 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemInfoClicked_6()
	{
		OnItemInfoClicked((5 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemInfoClicked_7()
	{
		OnItemInfoClicked((6 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemInfoClicked_8()
	{
		OnItemInfoClicked((7 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemInfoClicked_9()
	{
		OnItemInfoClicked((8 + cat_btn_shift) % 8 + 1);
	}

	/// <summary>
	/// Each item handler maps its scene number the same way as the info handlers and passes it to
	/// OnItemClicked.
	/// </summary>
	private void OnItemClicked_1()
	{
		OnItemClicked(cat_btn_shift % 8 + 1);
	}

	private void OnItemClicked_2()
	{
		OnItemClicked((1 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemClicked_3()
	{
		OnItemClicked((2 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemClicked_4()
	{
		OnItemClicked((3 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemClicked_5()
	{
		OnItemClicked((4 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemClicked_6()
	{
		OnItemClicked((5 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemClicked_7()
	{
		OnItemClicked((6 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemClicked_8()
	{
		OnItemClicked((7 + cat_btn_shift) % 8 + 1);
	}

	private void OnItemClicked_9()
	{
		OnItemClicked((8 + cat_btn_shift) % 8 + 1);
	}
}
