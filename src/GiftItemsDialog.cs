/*
 * Shows the player's gifts as a two-row grid that scrolls sideways, and opens a friend picker for
 * the gift the player chooses. A fixed pool of cloned item scenes is reused: four columns of real
 * items plus one spare column on each side. ScrollPane splits the drag offset into whole columns,
 * which SwitchPage maps to gift indices, and a leftover pixel offset that slides the scenes. The
 * mouse handlers drive the offset while the mouse is held; otherwise the static Update lets the
 * inertia drive it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class GiftItemsDialog : BigDialog
{
	public static int ITEMS_X = 9;
	public static int ITEMS_Y = 30;
	
	public static int ITEM_COLS = 4; // NOTE: rows is hardcoded to 2
	public const int ITEM_ROWS = 2;
	
	public const int CUT_RECT_PADDING = 26;
	public static int ITEMS_X_RECT_PADDING = 0;

	public static bool visible = false;
	public static GiftItemsDialog me;

	int xshift = 0;
	int minxshift = 0;
	GJInertia xpos = new GJInertia(2);

	bool mouse_down = false; // mouse is pressed 
	bool was_dragged = false; // mouse was moved enough while pressed (it is drag, not the click)
	float x0 = 0; // drawing x of the scroll pane 
	float y0 = 0; // drawing y of the scroll pane 

	Rect dlg_rect;
	Rect cat_rect;
	Rect clip_rect;

	GJGUIScenesGroup all_items = new GJGUIScenesGroup(); // all the items in both panes
	Vector2 mouse_down_pos;


	List<GiftData> objs;

	List<GJGUIScene> items = new List<GJGUIScene>();
	/// <summary>
	/// The order is right row 0, left row 0, right row 1, left row 1, so even indices are on the
	/// right and odd indices are on the left.
	/// </summary>
	List<GJGUIScene> ditems = new List<GJGUIScene>(); // fake items for clipping the window

	
	static int last_x_pos = 0;

	static GJGUIScene item_scene_prefab = null;


	public GiftItemsDialog() : base()
	{

		Debug.Log("GiftItemsDialog");
		visible = true;
		me = this;

		objs = MainGame.game_data.gifts;

		DrawScene("giftitems");
		scene.GetElementByName("txt_header").SetText(GJL.L("HDR_GIFTS"));
		
		/// drawing the scrolling list
		GJGUIElement se = scene.GetElementByName("back");
		if(item_scene_prefab == null)
			item_scene_prefab = GJGUIEngine.GetSceneByName("gift_item");

		x0 = (se.x + ITEMS_X);
		y0 = (se.y + ITEMS_Y);

		int n = 0;
		GJGUIScene ii = null;


		// The factory takes n-1 by value, so each button keeps its own slot index instead of
		// sharing the loop variable.
		Func<int,Action> invdialog_fun = (int ss) => { return () => 
			{ OnItemUse(ss);  
			
		}; };



		// Slots are filled column by column, so slot i sits in column i/2 and row i%2. With 4
		// columns and 2 rows that gives slots 0 to 7.
		for(int y=0;y<ITEM_COLS;y++) {
			for(int x=0;x<ITEM_ROWS;x++) {
				
				n++;
				ii = item_scene_prefab.Clone();
				items.Add(ii);
				
				scene.LinkScene(ii);
				GJGUIEngine.DrawScene(ii,InventoryDialog.ITEM_WIDTH * y + x0,InventoryDialog.ITEM_HEIGHT * x + y0,
				                      scene.scene_z_offset-1);
				ii.GetElementByName("icon").SetSprite("item_20",GJGUIEngine.atlas_dict);
				ii.CopyIndexCacheToPrefabScene(item_scene_prefab);
					
				all_items.Add(ii);
				
				ii.AddListener("send_gift",invdialog_fun(n-1));
					

			}
		}
		// Adds one spare scene per row at column ITEM_COLS and one at column -1, so a neighbouring
		// gift can slide into view during a drag.
		for(int x=0;x<ITEM_ROWS;x++) {
				
				ii = item_scene_prefab.Clone();
				GJGUIEngine.DrawScene(ii,InventoryDialog.ITEM_WIDTH * ITEM_COLS + x0,y0 +
				                      InventoryDialog.ITEM_HEIGHT * x,scene.scene_z_offset-1);
				ii.GetElementByName("icon").SetSprite("item_20",GJGUIEngine.atlas_dict);
				ditems.Add(ii);
				all_items.Add(ii);
				scene.LinkScene(ii);
				
				ii = item_scene_prefab.Clone();
				GJGUIEngine.DrawScene(ii,-InventoryDialog.ITEM_WIDTH + x0,y0 +
				                      InventoryDialog.ITEM_HEIGHT * x,scene.scene_z_offset-1);
				ii.GetElementByName("icon").SetSprite("item_20",GJGUIEngine.atlas_dict);
				ditems.Add(ii);
				all_items.Add(ii);
				scene.LinkScene(ii);
				
		}


		// This first rectangle is used only as the clip area: the inner width of the back element,
		// with a vertical span of twice the screen height.
		dlg_rect = new Rect(se.go.transform.position.x + ITEMS_X + ITEMS_X_RECT_PADDING, (GlobalPrefs.screen_height),
		                    (se.width - ITEMS_X*2 - ITEMS_X_RECT_PADDING*2), (GlobalPrefs.screen_height * 2) );
		clip_rect = dlg_rect;
		all_items.SetClipRect(clip_rect);
		


		// dlg_rect is then reused as the press hit area: the back element minus 80 units at the
		// bottom.
		dlg_rect = new Rect(se.x,se.y,se.width,(se.height - 80));

		xpos.SetQuant((float)InventoryDialog.ITEM_WIDTH,6);
		StartAppearAnimation();
		
		Sound.Play(Sound.SND_OPEN_DIALOG);

		SwitchPage(0,true);
		// The first argument is minus the number of columns beyond the visible four, times the
		// item width. For example, 13 gifts gives ceil(6.5 - 4) = 3 columns, so -3 widths.
		xpos.SetRangeAndPos(-Mathf.Ceil(objs.Count/2f - ITEM_COLS) * InventoryDialog.ITEM_WIDTH,0);
		
		GameGUI.HideTutorialArrowGUI("social_window_fb_login");
		GameGUI.HideTutorialArrowGUI("social_window_ref_use");
	}

	public static void ShowGiftItemsDialog()
	{
		
		new GiftItemsDialog();
	}


	void SwitchPage(int xshift,bool redraw_anyway = false)
	{
		
		// Redraws are skipped when the column shift is unchanged, unless redraw_anyway is set, as
		// the constructor does.
		if(!redraw_anyway && xshift == this.xshift) return;
		
		GiftItemsDialog.last_x_pos = -xshift * InventoryDialog.ITEM_WIDTH;
		
		Debug.Log("SwitchPage " + xshift);
		
		// ys is the index of the first gift in view; each column shift moves it by two gifts.
		int ys = xshift*ITEM_ROWS;
		
		for(int i =0;i<items.Count + ditems.Count;i++) 
		{
			int n = i + ys;
			GJGUIScene ii = (i < items.Count) ? items[i] : ditems[i-items.Count];
			
			int z = i -items.Count;
			
			if(i >= items.Count) {
				
				// Right spares show the gifts just after the main slots. Left spares show the two
				// gifts just before. For example, with xshift 1 (ys 2), main slots show gifts 2 to
				// 9, right row 0 gets 8+0+2 = 10, and left row 0 gets 2-2+0 = 0.
				n = items.Count + (int)Mathf.Floor(z/2) + ys;
				
				if(z % 2 == 1) {
					n = ys-2 + (int)Mathf.Floor(z/2);
				}
				
			}

			// Out-of-range slots are hidden, and so is the icon's child GJSprite, which is set
			// directly.
			if(n >= objs.Count || n < 0) {
				ii.visible = false;

				GJGUIElement ee = ii.GetElementByName("icon");
				GJSprite s = ee.spr.gameObject.GetComponentInChildren<GJSprite>();
				if(s != null) s.SetVisible(false,false);
			}
			else  {
				ii.visible = true;

				DrawGiftItem(objs[n],ii);
			}
			
		}
		
		this.xshift = xshift;
		
	}

	void DrawGiftItem(GiftData d,GJGUIScene scene)
	{

		scene.temp_id = d.id;
	
		GameItem gi = MainGame.game_data.GetItem(d.item_id);
		
		
		// An empty gift name falls back to the localized name of the gift's item.
		string name = d.name == string.Empty ? GJL.L(gi.name) : GJL.L(d.name);
		
		scene.GetElementByName("txt_header").SetText(name);


		scene.SetGroupVisible("price",false);

		// The old icon plane leaves the group's clipping set before the new icon is set with that
		// set.
		all_items.exclipping.RemovePlane(scene.GetElementByName("icon").plane);

		{
			scene.GetElementByName("icon").SetItemIcon(gi.icon,d.item_id,all_items.exclipping,true);
		}

		scene.GetElementByName("txt_timer").SetText(GJL.L("SEND_GIFT"));
		
		scene.GetElementByName("txt_use").visible = true;
		scene.GetElementByName("txt_use").SetText(GJL.L("FREE"));
 

		scene.temp_id = d.id;


	}

	public static void CloseGifts()
	{

		if(me != null)
			me.Close();
	}

	void OnItemUse(int n)
	{

		if(n >= items.Count || n < 0) return;

		// temp_id holds the id of the gift now drawn in that slot, so a click maps to the shown
		// gift after scrolling. It is read before Close.
		int gift_id = items[n].temp_id;

		Close();

		WindowStacker.OpenWindow(()=> { 
		                         FriendSelectDialog.ShowFriendSelectDialog(gift_id,GJSocial.fb_playing_friends);
		});



	}
	
	void ScrollPane(int xx)
	{

	   
		int sh = 0;
		// Converts the offset into a whole-column shift and a remainder strictly between -W and W
		// (W is the item width). For example, an offset of 2.5W gives a shift of -2 and a
		// remainder of 0.5W. Dragging right gives negative shifts.
		while(xx >= InventoryDialog.ITEM_WIDTH) {
			
			xx -= InventoryDialog.ITEM_WIDTH;
			sh--;
		}
		
		while(xx <= -InventoryDialog.ITEM_WIDTH) {
			
			xx+= InventoryDialog.ITEM_WIDTH;
			sh ++;
			
		}
		
		if(sh != xshift)
			SwitchPage(sh);
		
		// x02 is the x just past the fourth visible column. A scene at or beyond it is moved 1000
		// units further right.
		int x02 = items.Count/2 * InventoryDialog.ITEM_WIDTH + (int)x0; // item treshold after that new items come

		int x03 = x02 + xx;
		
		for(int i =0;i<items.Count + ditems.Count;i++) 
		{
			
			GJGUIScene ii =  (i < items.Count) ? items[i] : ditems[i-items.Count];
			
	
			int ix = i/2;
			
			if(i >= items.Count) {
				// Odd spares sit one column left of the grid, and even spares sit at x02 plus the
				// remainder.
				ii.x = (i-items.Count) % 2 == 1 ? -InventoryDialog.ITEM_WIDTH + x0 + xx : x03;
				
			} else {
				ii.x = InventoryDialog.ITEM_WIDTH * ix + x0 + xx;
				
			}
			
			if(ii.x >= x02) {
				ii.x += 1000;
				
			}
				
			
			
		}
		
	} 

	protected override void ShowDone()
	{
		base.ShowDone();

	
	}

	public void OnMouseMove(float x,float y)
	{
		UnityEngine.Vector2 offset = new Vector2(x,y);
		UnityEngine.Vector2 mouse_drag_vec = offset - mouse_down_pos;

		if(mouse_down ) 
		{

			// A drag starts only after the pointer moves past the threshold, so short presses stay
			// clicks.
			if(mouse_drag_vec.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD)
				was_dragged = true;


			if(!was_dragged) return;

			ScrollPane((int)mouse_drag_vec.x);
			// Storing the drag x as the inertia position lets Update carry the motion on after
			// release.
			xpos.pos = mouse_drag_vec.x;
				
		}	
	}

	public void OnMouseUp()
	{

		mouse_down = false;
		was_dragged = false;
		
		xpos.MouseUp();
		


	}

	public void OnMouseDown()   
	{
		Vector2 mp = GJGUIEngine.MousePos();

		if(dlg_rect.Contains(mp))
		{
			mouse_down = true;
			was_dragged = false;
			// Subtracting the current position makes the drag vector start at the current scroll
			// rather than at zero.
			mouse_down_pos = new Vector2((Input.mousePosition.x-xpos.pos),Input.mousePosition.y);
			

		}
	}
	protected override void CloseDone()
	{
		base.CloseDone();

		visible = false;
		all_items.RemoveSpriteFromClipping(GameGUI.tutorial_arrow_spr);
		
		all_items.Destroy();
		GameGUI.inv = null;
	}


	public static void Update()
	{

		// While the mouse is held, the drag handlers place the scenes. Otherwise the scenes move
		// only when xpos.Update returns true.
		if(!visible || me == null || me.closing_window) return;

		if(!me.mouse_down) {

			if(me.xpos.Update()) {
				me.ScrollPane((int)me.xpos.pos);

			}


		}


	}



}
