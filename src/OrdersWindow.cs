/*
 * Shows a building's production orders as a scrollable grid two cards high, built from
 * co.data.product_order_list. The constructor creates up to four real cards (items) and four
 * hidden spare cards (ditems), one spare column just off each side, and puts all of them in the
 * clip group all_items. Dragging or the arrow buttons move the GJInertia xpos. ScrollPane splits
 * that offset into a shift smaller than one card plus a whole-column page, and SwitchPage refills
 * every card for that page. Each card is filled either as a startable order (FillOrder) or as an
 * upgrade offer (FillImprove), and a click finds its order through the card's temp_id. The statics
 * me and visible link the open window to the static Update and helper calls until CloseDone clears
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrdersWindow : BigDialog
{
	public static int ITEM_WIDTH = 295;
	public static int ITEM_HEIGHT = 244;
	public static int ITEMS_X = 22;
	public static int ITEMS_Y = 92;
	public const int ITEMS_CLIP_DX = 5;
	/// <summary>
	/// The constructor sets this to 30 on retina screens; because the field is static, that change
	/// outlives the window.
	/// </summary>
	public static int ITEMS_CLIP_PADDING_X = 15;

	private const int ITEM_ROWS = 2;
	private const int ITEM_COLS = 2;

	/// <summary>
	/// -1 means off. Any other value is an order id: only the card with that temp_id accepts order
	/// clicks, and Close returns early until OnOrderStart resets this field.
	/// </summary>
	private int order_only = -1;

	public GJGUIScene scene_info;

	public static bool visible = false;
	private List<GJGUIScene> ditems = new List<GJGUIScene>();
	protected List<GJGUIScene> items = new List<GJGUIScene>();
	protected List<CityObjectOrder> ordersTemp = new List<CityObjectOrder>();
	public static OrdersWindow me = null;
	int page;

	static GJGUIScenesGroup all_items = new GJGUIScenesGroup();
	static GJGUIScene co_order_item = null;


	/// <summary>
	/// Holds the id of the first order, in fill order, that needs an upgrade; 0 means none has been
	/// found yet. Locked cards read it when tapped to place the tutorial arrow, and Close resets
	/// it.
	/// </summary>
	int firs_lock;



	/// <summary>
	/// The current page counted in columns; SwitchPage shows orders starting at index xshift*2.
	/// </summary>
	int xshift;
	int minxshift;
	bool was_dragged;
	bool mouse_down;
	bool scene_info_visible;
	float x0, y0;
	Rect dlg_rect;
	Rect dlg_clip_rect;
	Vector2 mouse_down_pos;

	/// <summary>
	/// Holds the scroll offset in pixels, kept in the range minxshift..0. A mouse drag writes it
	/// directly, and the static Update follows it while the button is up.
	/// </summary>
	GJInertia xpos = new GJInertia(2f);

	COProduct co;
	/// <summary>
	/// Static order list read by ScrollPane and SwitchPage; it is set from the building's data when
	/// the window is built.
	/// </summary>
	static List<CityObjectOrder> objs;

	public OrdersWindow(COProduct co)
	{
		if( GlobalPrefs.retina_factor>=2 )
		{
			ITEMS_CLIP_PADDING_X = 30;
		}

		this.co = co;
		me = this;

		hide_hud = false;

		// Only the first order needing an unlocked upgrade gets working improve listeners. Later
		// ones are drawn as improve cards with no listeners.
		bool is_new = true;
		DrawScene("orders");

		visible = true;
		if( co_order_item==null )
		{
			co_order_item =  GJGUIEngine.GetSceneByName("co_order_item");
		}
		scene.GetElementByName("txt_header").SetText(GJL.L("ORDERS"));
		GameGUI.scene_main.SetSingleInteractionMode("_nothing_");
		GJGUIElement el = scene.GetElementByName("back");
		objs = co.data.product_order_list;

		int n = 0;
		GJGUIScene item = null;
		// Binds the index and element as parameters. A lambda that captured n directly would see
		// n's last value when the card is clicked, because n keeps changing in the loop.
		System.Func<int, GJGUIElement, System.Action<int, GJGUIElement>, System.Action> closure_helper_func = (i, sc, act) =>
		{
			return () =>
			{
				act(i, sc);
			};
		};
		
		// The outer index is passed to SetItem as x, so cards fill column by column: order 1
		// top-left, 2 bottom-left, 3 top-right, 4 bottom-right. The break leaves only the inner
		// loop; once n passes the count, the next outer pass breaks at once.
		for( int i = 0 ; i < ITEM_ROWS ; i++ )
		{
			for( int j = 0 ; j < ITEM_COLS ; j++ )
			{
				n++;

				if( n>co.data.product_order_list.Count)
					break;

				CityObjectOrder order = co.data.product_order_list[n-1];

				// An order can be started once the building's cur_upgrade reaches order.upgrade;
				// otherwise the card offers that upgrade instead.
				if( co.cur_upgrade>=order.upgrade)
				{
					item = SetItem(false,i,j);
					items.Add(item);
					FillOrder(item,order,false,null);
					System.Action order_action = closure_helper_func(n, item.GetElementByName("back_order"), OnItemClicked);
					item.AddListener("button_order",order_action);
					item.AddListener("back_order",order_action);
				}
				else
				{
					// try to switch to improve mode
					UnlockData lock_d = co.GetUpgrade(order.upgrade).all_unlock_data;

					if( !lock_d.IsLocked(MainGame.player) && is_new)
					{
						// upgrade is available
						item = SetItem(true,i,j);
						items.Add(item);
						if( firs_lock==0) firs_lock = order.id;

						FillImprove(item,order,false,null);
						System.Action improve_action = closure_helper_func(n, item.GetElementByName("back_improve"), OnImproveClicked);
						item.AddListener("button_improve",improve_action);
						item.AddListener("back_improve",improve_action);

					}
					else
					{
						// upgrade is locked

						item = SetItem(true,i,j);
						items.Add(item);
						if( firs_lock==0) firs_lock = order.id;

						// When is_new is already false but the upgrade is unlocked, the card is
						// drawn unlocked but has no improve listener.
						FillImprove(item,order,lock_d.IsLocked(MainGame.player),lock_d);
					}

					is_new = false;
				}
			}

		}

		// The area that accepts mouse-down for dragging: the back element minus its bottom 40
		// pixels.
		dlg_rect = new Rect( el.x, el.y, (int)el.width, (int)el.height-40 );

		// The fields x0 and y0 are only assigned here, after the SetItem calls above, which is why
		// SetItem computes its own origin.
		x0 = el.x +ITEMS_X;
		y0 = el.y +ITEMS_Y;

		// With the defaults (padding 15, ITEMS_X 22, ITEMS_CLIP_DX 5), the band starts 22-15+5 =
		// 12 pixels right of the back element and is el.width-24 wide, so it is inset 12 pixels on
		// each side; a padding of 30 gives -3 and el.width+6.
		dlg_clip_rect = new Rect( el.go.transform.position.x + ITEMS_X-ITEMS_CLIP_PADDING_X+ITEMS_CLIP_DX, GlobalPrefs.screen_height-25, el.width+(ITEMS_CLIP_PADDING_X-ITEMS_X-ITEMS_CLIP_DX)*2, GlobalPrefs.screen_height*2);
		all_items.SetClipRect( dlg_clip_rect );

		// For each row, one spare goes right of the visible pair (x0+2*ITEM_WIDTH) and one goes
		// left (x0-ITEM_WIDTH). ditems therefore alternates right, left, and ScrollPane and
		// SwitchPage use index parity to tell the two apart.
		for( int j = 0 ; j < ITEM_ROWS ; j++ )
		{
			item =  (GJGUIScene) co_order_item.Clone();
			GJGUIEngine.DrawScene(item, ITEM_WIDTH*2+x0, y0+ITEM_HEIGHT*j, scene.scene_z_offset-1);
			ditems.Add(item);
			all_items.Add(item);
			scene.LinkScene(item);
			item.visible = false;

			item =  (GJGUIScene) co_order_item.Clone();
			GJGUIEngine.DrawScene(item, -ITEM_WIDTH+x0, y0+ITEM_HEIGHT*j, scene.scene_z_offset-1);
			ditems.Add(item);
			all_items.Add(item);
			scene.LinkScene(item);
			item.visible = false;
		}
		int z = 0;
		foreach( GJGUIScene itm in items )
		{
			all_items.Add(itm);
			z++;
		}
		foreach( GJGUIScene itm in ditems )
		{
			all_items.Add(itm);
		}

		if( !MainGame.prefs.minimalistic_hud )
		{
			scene.AddListener( "a_right", OnPageRight );
			scene.AddListener( "a_left", OnPageLeft );
		}

		xpos.SetQuant(ITEM_WIDTH,6);

		// The scroll range is columns minus the two visible ones. For example, 7 orders give
		// ceil(3.5)=4 columns, so minxshift = -(4-2)*295 = -590; 4 or fewer orders give 0 or more,
		// which is clamped to 0.
		minxshift = (int)(-(Mathf.Ceil(objs.Count*1f/2f)-2)*ITEM_WIDTH);
		if( minxshift>0 )minxshift=0;

		xpos.SetRangeAndPos(minxshift,0,xpos.pos);

		if( scene_info!=null )
		{
			scene_info.visible = scene_info_visible = false;
		}

		// Forced because xshift starts at 0, so an unforced call would return before filling the
		// spares and arrow locks.
		SwitchPage(xshift,true);

		StartAppearAnimation();
		Sound.Play(Sound.SND_OPEN_ORDERS);
	}




	/// <summary>
	/// Clears a card that has no order to show: both icons get a fixed sprite, and any tk2dSprite
	/// found on an icon or beneath it has its renderer turned off.
	/// </summary>
	void HideIcon( GJGUIScene item )
	{
		GJGUIElement el_o = item.GetElementByName("icon_order");
		GJGUIElement el_i = item.GetElementByName("icon_improve");


		// While all_items has an exclipping, every sprite change in this class is wrapped in the
		// same remove, change, re-add sequence on the clip group.
		if( all_items.exclipping!=null )
		{
			all_items.RemoveSpriteFromClipping(el_o.spr);
			all_items.RemoveSpriteFromClipping(el_i.spr);

		}
		el_o.SetSprite("coi_400");
		el_i.SetSprite("coi_400");

		if( all_items.exclipping!=null )
		{
			all_items.AddSpriteToClipping(el_o.spr);
			all_items.AddSpriteToClipping(el_i.spr);
		}

		tk2dSprite anim = el_o.spr.gameObject.GetComponentInChildren<tk2dSprite>();
		if( anim )
		{
			anim.gameObject.GetComponent<Renderer>().enabled = false;
		}

		anim = el_i.spr.gameObject.GetComponentInChildren<tk2dSprite>();
		if( anim )
		{
			anim.gameObject.GetComponent<Renderer>().enabled = false;
		}

	}

	void OnPageRight()
	{
		// The kick is integer ITEM_WIDTH/8, which is 36 with the default width. Right is negative
		// because lower offsets show later orders.
		xpos.Kick(-ITEM_WIDTH/8);
	}

	void OnPageLeft()
	{
		xpos.Kick(ITEM_WIDTH/8);
	}

	public void OnMouseMove(float x,float y)
	{
		if(scene_info_visible) return;

		Vector2 mouse_pos = new Vector2(x,y);

		// mouse_down_pos.x had xpos.pos subtracted on press, so delta.x is the absolute scroll
		// offset. For example, with pos -100 and a press at x 400, mouse_down_pos.x is 500, and
		// moving to 350 gives -150.
		Vector2 mouse_delta = mouse_pos-mouse_down_pos;

		if( mouse_down && !MainGame.player.tutorial_active )
		{
			// move
			if( mouse_delta.magnitude>=GJIsoMouseInput.MOVE_TRESHOLD )
			{
				was_dragged = true;
			}

			// Movement below the threshold counts as a tap, so the pane does not scroll.
			if( !was_dragged ) return;

			//scroll pane
			ScrollPane((int) mouse_delta.x);

			// The offset is written straight into xpos so the inertia continues from the dragged
			// spot after release.
			xpos.pos = mouse_delta.x;
		}
	}
	
	public void OnMouseDown()
	{
		Vector2 mp = GJGUIEngine.MousePos();
		if( dlg_rect.Contains(mp) ) 
		{
			mouse_down = true;
			was_dragged = false;

			mouse_down_pos = new Vector2(Input.mousePosition.x-xpos.pos,Input.mousePosition.y);
		}
	}

	public static void Update()
	{
		if( !visible ) return;
		if(me==null )return;

		// Skipped while dragging, because OnMouseMove already positions the cards.
		if ( !me.mouse_down && me.xpos.Update() )
		{
			me.ScrollPane((int)me.xpos.pos);
		}

	}

	public void OnMouseUp()
	{
		mouse_down = false;
		was_dragged = false;

		xpos.MouseUp();
	}

	void ScrollPane( int xx )
	{
		// Four or fewer orders fit on one page, so the cards never move.
		if( objs.Count<=4 )return;

		int retinashift = 0;

		// Reduces xx to within one card width and counts whole columns in retinashift. For
		// example, -700 becomes -405 and then -110, with retinashift 2, so page 2 (orders from
		// index 4) is drawn 110 pixels left.
		while( xx>=ITEM_WIDTH )
		{
			xx = xx-ITEM_WIDTH;
			retinashift--;
		}
		while( xx<=-ITEM_WIDTH )
		{
			xx = xx+ITEM_WIDTH;
			retinashift++;
		}

		if( retinashift!=xshift )
		{
			SwitchPage(retinashift,false);
		}

		// The x position of the right spare column: two columns past the origin when there are
		// four items, plus the sub-card shift.
		int imaxx = (int)(Mathf.Floor(items.Count/2)*ITEM_WIDTH+x0+xx);

		for( int i = 0 ; i < items.Count+ditems.Count ; i++ )
		{
			GJGUIScene item = i<items.Count?items[i]:ditems[i-items.Count];

			// The column of item i in column-major order: items 0 and 1 are in column 0, items 2
			// and 3 in column 1.
			int ii = i/2;
			int xxx;

			if(i>=items.Count)
			{
				// Odd spare indexes are the left column; even ones are the right column at imaxx.
				xxx = ((i-items.Count)%2==1?(int)(-ITEM_WIDTH+x0+xx):imaxx);
			}
			else xxx = (int)(ITEM_WIDTH*ii+x0+xx);
			item.FastMoveTo( xxx , item.draw_offset_y );
		}
	}

	void SwitchPage( int xshift, bool redraw_anyway )
	{
		bool is_new = true;

		if( !redraw_anyway && xshift==this.xshift ) return;

		// The index of the first order in the left visible column; each column holds two orders.
		int n = xshift*2;

		if( !MainGame.prefs.minimalistic_hud )
		{
			// The left arrow shows locked on the first page, and the right arrow shows locked once
			// the last order is on screen.
			scene.GetElementByName("a_left_lock").visible =  n<=0;
			scene.GetElementByName("a_right_lock").visible =   n+ITEM_ROWS*ITEM_COLS>=objs.Count;
		}

		System.Func<int, GJGUIElement, System.Action<int, GJGUIElement>, System.Action> closure_helper_func = (i1, s1, act) =>
		{
			return () =>
			{
				act(i1, s1);
			};
		};

		for( int i = 0 ; i < items.Count+ditems.Count ; i++ )
		{
			// ditems - это дубликаты айтемов, нужны для того чтобы проглатывать все нажатия в области
			int nn = i+n;
			GJGUIScene item = i<items.Count?items[i]:ditems[i-items.Count];
			int ind = i-items.Count;

			// With four items and n=4, the items show orders 4 to 7, the right spares (ind 0 and
			// 2) show 8 and 9, and the left spares (ind 1 and 3) show 2 and 3.
			if( i>=items.Count )
			{
				nn = items.Count + ind/2 + n;

				if( ind%2==1 )
					nn = n - ITEM_ROWS + ind/2;
			}

			// A card with no order at this index, before the first order or past the last, is
			// hidden and its icons cleared.
			if(nn>=objs.Count || nn<0)
			{
				item.visible = false;
				HideIcon( item );
			}
			else
			{
				item.visible = true;

				if( co.cur_upgrade>=objs[nn].upgrade)
				{
					FillOrder(item,objs[nn],false,null);
					// The i+1 index only locates the card. The order itself is looked up later
					// through temp_id, which FillOrder has just set.
					item.AddListener("button_order",closure_helper_func(i+1,item.GetElementByName("back_order"),OnItemClicked));
					item.AddListener("back_order",closure_helper_func(i+1,item.GetElementByName("back_order"), OnItemClicked));
				}
				else
				{

					UnlockData lock_d = co.GetUpgrade(objs[nn].upgrade).all_unlock_data;

					// Here is_new is local to this call, so "first" means the first card needing
					// an upgrade in card order: items before ditems.
					if( !lock_d.IsLocked(MainGame.player) && is_new )
					{

						if( firs_lock==0) firs_lock = objs[nn].id;

						FillImprove(item,objs[nn],false,null);
						item.AddListener("button_improve",closure_helper_func(i+1,item.GetElementByName("back_improve"),OnImproveClicked));
						item.AddListener("back_improve",closure_helper_func(i+1,item.GetElementByName("back_improve"),OnImproveClicked));
					}
					else
					{
						if( firs_lock==0) firs_lock = objs[nn].id;

						FillImprove(item,objs[nn],lock_d.IsLocked(MainGame.player),lock_d);
					}

					is_new = false;
				}
			}
		}

		// Stored after the refill so the early-return check at the top compares against the page
		// actually drawn.
		this.xshift = xshift;

		if( all_items!=null && all_items.exclipping!=null )
		{
			// Pushes the material changes from the sprite swaps above to the clipping.
			all_items.exclipping.CommitMaterialProperties();
		}
	}


	protected override void ShowDone ()
	{
		base.ShowDone ();
		GameScriptEngine.TextIDEvent("orders");
	}


	/// <summary>
	/// Places a clone in column x and row y of the grid. It reads its origin from the back element
	/// because the x0 and y0 fields are not yet set when the constructor calls it.
	/// </summary>
	GJGUIScene SetItem(bool improve,int x, int y)
	{
		GJGUIScene item;
		int x0 = (int)scene.GetElementByName("back").x+ITEMS_X;
		int y0 = (int)scene.GetElementByName("back").y+ITEMS_Y;

		item = (GJGUIScene) co_order_item.Clone();
		scene.LinkScene(item);
		GJGUIEngine.DrawScene(item,ITEM_WIDTH*x+x0,ITEM_HEIGHT*y+y0,0.5f);

		item.CopyIndexCacheToPrefabScene(co_order_item);
		return item;
	}

	GJGUIScene SetDItem(bool isUpgrade, int i)
	{
		GJGUIScene item;

		item = (GJGUIScene) co_order_item.Clone();
		scene.LinkScene(item);

		if(i<2)
		{
			GJGUIEngine.DrawScene(item,ITEM_WIDTH*2+x0,y0+ITEM_HEIGHT*i,scene.scene_z_offset-1);
		}
		else
		{
			GJGUIEngine.DrawScene(item,-ITEM_WIDTH+x0,y0+ITEM_HEIGHT*i,scene.scene_z_offset-1);
		}


		item.CopyIndexCacheToPrefabScene(co_order_item);
		return item;
	}

	public void FillImprove(GJGUIScene item,CityObjectOrder order,bool locked,UnlockData u_data )
	{
		// Turns the card into an upgrade offer for order.upgrade: its name, icon, time and price
		// come from the upgrade, while temp_id stays the order's id.
		CityObjectPhase upgrade = co.GetUpgrade(order.upgrade);
		item.SetGroupVisible("order_group",false);
		item.SetGroupVisible("improve_group",true);

		item.GetElementByName("txt_name").SetText(GJL.L(upgrade.all_name));
		item.GetElementByName("txt_button_improve").SetText(GJL.L("ORDER_IMPROVE"));
		item.GetElementByName("txt_expenses").SetText(GJL.L("PRICE"));

		GJGUIElement ic = item.GetElementByName("icon_improve");

		if( all_items.exclipping!=null )
		{
			all_items.RemoveSpriteFromClipping( ic.spr );
		}

		ic.SetSprite(order.icon_tid,GJGUIEngine.atlas_dict);

		if( all_items.exclipping!=null )
		{
			all_items.AddSpriteToClipping( ic.spr );
		}

		item.GetElementByName("txt_clock_improve").SetText(GJL.L(GameGUI.FormatTime(upgrade.phase_time)));
		item.temp_id = order.id;

		List<GameResDescription> res = upgrade.price.GetResourcesDescription();

		GJGUIElement el = item.GetElementByName("lock_obj_txt");

		// The lock overlays (back_2, tape and the lock texts) show only when locked.
		item.GetElementByName("back_2").visible = locked;
		item.GetElementByName("tape").visible = locked;
		item.GetElementByName("lock_txt").visible = locked;
		el.visible = locked;

		if( locked )
		{
			// Reads the firs_lock field when tapped, not its value at the time the listener was
			// added.
			item.AddListener ("back_2",() => {
				ShowLockHint( firs_lock, u_data); });

			// Makes the lock backing half-transparent.
			Color item_cc = item.GetElementByName("back_2").spr.color;
			item_cc.a = 0.5f;
			item.GetElementByName("back_2").spr.color = item_cc;
		}

		// Four price slots. Slot i+1 shows resource i if it exists and is hidden otherwise; for
		// example, two resources leave slots 3 and 4 hidden.
		for( int i = 0 ; i <4 ; i++ )
		{
			GJGUIElement icoi_el = item.GetElementByName("icon_"+(i+1));
			if(  icoi_el != null && icoi_el.spr != null )
			{
				if( all_items.exclipping!=null )
				{
					all_items.RemoveSpriteFromClipping( icoi_el.spr );
				}
			}

			if( res.Count<=i )
			{
				item.GetElementByName("icon_"+(i+1)).visible = false;
				item.GetElementByName("txt_ic_"+(i+1)).visible = false;
			}
			else
			{
				res[i].DrawOnInterface(item,"icon_"+(i+1), "txt_ic_"+(i+1));
				item.SetTextEnoughColor("txt_ic_"+(i+1),res[i].ToGameRes());

			}
			if(  icoi_el != null && icoi_el.spr != null )
			{
				if( all_items.exclipping!=null )
				{
					all_items.AddSpriteToClipping( icoi_el.spr );
				}
			}

		}

		SetRandomItemIcons(item, order.icon_chance);

		if( locked )
		{
			if( u_data!=null)
			{
				// A null lock_obj_text is shown as empty text.
				if (u_data.last_lock_case.lock_obj_text == null)
						item.GetElementByName("lock_obj_txt").SetText(string.Empty);
				else
						item.GetElementByName("lock_obj_txt").SetText(u_data.last_lock_case.lock_obj_text);
				item.GetElementByName("lock_txt").SetText(u_data.last_lock_case.lock_text);
			}
			else {
					item.GetElementByName("lock_obj_txt").SetText(string.Empty);
					item.GetElementByName("lock_txt").SetText(string.Empty);
			}
		}

		GJGUIElement el2 = item.GetElementByName("txt_button_improve");
		// The improve button shows only when the tape is hidden, that is, when the card is not
		// locked.
		bool bb = !item.GetElementByName("tape").visible;
		item.GetElementByName("button_improve").visible =  bb;
		el2.visible = bb;
		item.UpdatePosition();


	}
	// если шанс выпадения предметов задан, для данного заказа, заполняем список иконок этих предметов
	private void SetRandomItemIcons(GJGUIScene item, string random_items)
	{
		// All four elements are hidden first, so a reused card whose order has no random items
		// shows none.
		item.SetElementVisible ("random_i1", false);
		item.SetElementVisible ("random_i2", false);
		item.SetElementVisible ("random_b1", false);
		item.SetElementVisible ("random_b2", false);
		if (random_items != null && random_items.Length > 0) 
		{

			// Up to two ';'-separated entries are used as sprite names; for "a;b;c", only a and b
			// are shown.
			string[] rand_i = random_items.Split (';');
			// Takes the index as a parameter, because the for-loop variable i is shared across
			// iterations and a direct capture would see its final value.
			System.Func<int, string[], System.Action<string>, System.Action> closure_helper_func = (i1, s1, act) =>
			{
				return () =>
				{
					act(s1[i1-1]);
				};
			};

			for (int i = 1; i <= Mathf.Min (2, rand_i.Length); i++) {
				GJGUIElement icoi_el = item.GetElementByName ("random_i" + i);

				if (icoi_el == null) {
					// A card without this element stops the loop, leaving the remaining slots
					// hidden.
					return;
				}

				if( all_items.exclipping!=null )
				{
					all_items.RemoveSpriteFromClipping( icoi_el.spr );
				}

				item.SetElementVisible ("random_b" + i, true);
				icoi_el.visible = true;
				icoi_el.SetSprite (rand_i [i - 1]);


				if( all_items.exclipping!=null )
				{
					all_items.AddSpriteToClipping( icoi_el.spr );
				}

				// A tap passes the full entry string for that slot to OnRandomItemClick.
				item.AddListener ("random_b" + i, closure_helper_func (i, rand_i, OnRandomItemClick)); //i - номер обрабатываемого сендером элемента
			}
		}
	}


	public void ShowLockHint(int n,UnlockData lock_d )
	{
		// Lock types not listed here do nothing when tapped.
		switch(lock_d.last_lock_case.type )
		{
		case UnlockData.LockType.castle:
			new SideFairyBubble( GJL.L("ORDER_LOCK_HINT_TXT") , string.Empty , GJL.L("FAIRY_BTN_CASTLE_UP"), ShowCastle, false);
			break;
		case UnlockData.LockType.level:
			new SideFairyBubble( GJL.L("ORDER_LOCK_LVL_HINT_TXT",lock_d.last_lock_case.need_amount) , string.Empty , GJL.L("OK"), null, false);
			break;
		case UnlockData.LockType.tutorial:
			// The tutorial arrow key is built from n, which FillImprove passes as firs_lock.
			GameGUI.ShowTutorialArrowGUI ("order_" + n);
			break;
		}
	}

	public void ShowCastle()
	{
		SideFairyBubble.CloseAny();

		CastleBook.OpenCastleUpgradeQuest();
	}

	void OnRandomItemClick(string random_items)
	{
		new SideFairyBubble( GJL.L("RANDON_DROP_DESC") , random_items, GJL.L("OK"), null , true);
	}

	public void FillOrder(GJGUIScene item,CityObjectOrder order,bool locked,UnlockData u_data )
	{
		// Fills the card as a startable order: income, price, name, icon, time and random items.
		// temp_id is set to order.id so clicks can find the order later.
		List<GameResDescription> income = order.order_income.GetResourcesDescription();

		GJGUIElement el = item.GetElementByName("lock_obj_txt");

		item.GetElementByName("back_2").visible = locked;
		item.GetElementByName("tape").visible = locked;
		item.GetElementByName("lock_txt").visible = locked;
		el.visible = locked;

		item.SetGroupVisible("order_group",true);
		item.SetGroupVisible("improve_group",false);

		if(income.Count>0 )
		{

			// An income_value longer than one character replaces the income icon and amount with
			// localized text.
			if(order!=null && order.income_value!=null && order.income_value.Length>1 )
			{
				item.GetElementByName("income_val").visible = true;
				item.GetElementByName("txt_income2").visible = false;
				item.GetElementByName("icon_income").visible = false;
				item.GetElementByName("income_val").SetText(GJL.L(order.income_value));
			}
			else
			{
				item.GetElementByName("income_val").visible = false;
				item.GetElementByName("icon_income").visible = true;
				item.GetElementByName("txt_income2").SetText(income[0].need_amount+"");

				GJGUIElement ic = item.GetElementByName("icon_income");

				if( all_items.exclipping!=null )
				{
					all_items.RemoveSpriteFromClipping( ic.spr );
				}

				ic.SetSprite(income[0].GetShopIconName());


				if( all_items.exclipping!=null )
				{
					all_items.AddSpriteToClipping( ic.spr );
				}

			}

			if(order!=null && order.income_name!=null && order.income_name.Length>1 )
			{
				item.GetElementByName("txt_income").SetText(GJL.L(order.income_name));
			}
			else
			{
				item.GetElementByName("txt_income").SetText(GJL.L("INCOME"));
			}

		}
		else // Special income texts
		{
			// With no income resources, the amount and icon are cleared and only the optional
			// value text is shown.
			item.GetElementByName("txt_income2").SetText(string.Empty);
			item.GetElementByName("income_val").visible = false;
			item.GetElementByName("icon_income").visible = false;
			
			if(order!=null && order.income_value!=null && order.income_value.Length>1 )
			{
				item.GetElementByName("income_val").visible = true;
				item.GetElementByName("income_val").SetText(GJL.L(order.income_value));
			}
			if(order!=null && order.income_name!=null && order.income_name.Length>1 )
			{
				item.GetElementByName("txt_income").SetText(GJL.L(order.income_name));
			}
		}

		item.GetElementByName("txt_price").SetText(GJL.L("PRICE"));

		// The four price slots are taken out of clipping while the order cost draws into them,
		// then added back.
		List<GJGUIElement> price_i = new List<GJGUIElement>();

		for( int i = 1 ; i < 5 ; i++ )
		{
			GJGUIElement e = item.GetElementByName("price_i_"+i);

			price_i.Add(e);

			if( all_items.exclipping!=null )
			{
				all_items.RemoveSpriteFromClipping( e.spr );
			}
		}

		int n = order.order_cost.DrawNeedOnSmallIconDialog(item,"price_");

		for( int i = 0 ; i < 4 ; i++ )
		{
			if( all_items.exclipping!=null )
			{
				all_items.AddSpriteToClipping( price_i[i].spr );
			}

		}

		// Slots numbered from the value returned by DrawNeedOnSmallIconDialog up to 4 are hidden;
		// for example, a return of 3 hides slots 3 and 4.
		for( ; n < 5 ; n++ )
		{
			GJGUIElement ic = item.GetElementByName("price_i_"+n);

			bool bb = false;
			item.GetElementByName("price_txt_"+n).visible =  bb;
			ic.visible = bb;
		}


		GJGUIElement el2 = item.GetElementByName("txt_button_order");
		bool bb2 = !item.GetElementByName("tape").visible;
		item.GetElementByName("button_order").visible =  bb2;
		el2.visible = bb2;

		item.GetElementByName("txt_name").SetText(GJL.L(order.name));
		item.temp_id = order.id;

		GJGUIElement icoi_el = item.GetElementByName("icon_order");

		if( all_items.exclipping!=null )
		{
			all_items.RemoveSpriteFromClipping( icoi_el.spr );
		}
		icoi_el.SetSprite(order.icon_tid,GJGUIEngine.atlas_dict);

		if( all_items.exclipping!=null )
		{
			all_items.AddSpriteToClipping( icoi_el.spr );
		}

		// This assignment runs last, so it decides the txt_income text whichever income branch ran
		// above.
		if(order.income_name!=string.Empty )
		{
			item.GetElementByName("txt_income").SetText(GJL.L(order.income_name));
		}
		else
		{
			item.GetElementByName("txt_income").SetText(GJL.L("INCOME"));
		}
		item.GetElementByName("txt_button_order").SetText(GJL.L("START_ORDER"));
		item.GetElementByName("txt_clock_order").SetText(GameGUI.FormatTime(order.order_time) );

		SetRandomItemIcons(item, order.icon_chance);
		if( locked )
		{
			if( u_data!=null)
			{
				item.GetElementByName("lock_obj_txt").SetText(u_data.last_lock_case.lock_obj_text);
				item.GetElementByName("lock_txt").SetText(u_data.last_lock_case.lock_text);
			}
			else
			{
				item.GetElementByName("lock_obj_txt").SetText(string.Empty);
				item.GetElementByName("lock_txt").SetText(string.Empty);
			}
		}

		item.UpdatePosition();
	}



	void OnImproveClicked( int n,GJGUIElement button )
	{
		// n is the one-based card index from the listener: values up to items.Count are items, and
		// higher values are spare cards.
		GJGUIScene card = n-1<items.Count ? items[n-1] : ditems[n-1-items.Count];
		CityObjectOrder o = co.data.GetProductOrderDataByID(card.temp_id);
		CityObjectPhase upgr = co.GetUpgrade(o.upgrade);
		// Spends the upgrade price and passes OnImprove as the callback.
		MainGame.player.SpendRes(new StatCriSpend("upgradeco_"+co.data.all_id,1),upgr.price,OnImprove,co.GetPopTextCoords());
	}

	void OnImprove()
	{
		co.Upgrade();
		Close();
	}

	void OnItemClicked( int n,GJGUIElement button )
	{
		// Clicks from spare cards carry n greater than items.Count and do nothing here.
		if( items!=null && items.Count>=n )
		{
			if( order_only!=-1 && items[n-1].temp_id!=order_only )
			{
				return;
			}

			CityObjectOrder o = co.data.GetProductOrderDataByID(items[n-1].temp_id);

			// Spends the order cost and starts the order through OnOrderStart, keeping o in the
			// callback.
			MainGame.player.SpendRes(new StatCriSpend("startproduction_"+o.id,1),o.order_cost,()=>OnOrderStart(o),button.GetCenterPoint());
		}
	}

	void OnOrderStart(CityObjectOrder d )
	{
		co.ChooseOrderToProduct(d);

		co.particle_fx_enabled = true;

		// This must be reset before Close, which returns early while order-only mode is on.
		order_only = -1;

		GameGUI.close_enabled = true;

		Close();

		Sound.Play(Sound.SND_START_ORDER);

	}

	public static void SetOrderOnlyMode( int id )
	{
		// Does nothing unless a window is open.
		if( me==null ) return;

		me.order_only = id;
	}

	public override void Close()
	{
		if( order_only!=-1 )
		{
			return;
		}

		firs_lock=0;
		GameGUI.HideTutorialArrowGUI("close");
		GameGUI.HideTutorialArrowGUI("order");
		GameGUI.HideTutorialArrowGUI("ordern");

		dialog_shown = true;
		closing_window = false;

		// The spare cards are removed from the engine here one by one.
		foreach( GJGUIScene j in ditems )
		{
			GJGUIEngine.RemoveScene(j);
		}

		// The tutorial arrow sprite is taken out of clipping before the group is destroyed.
		all_items.RemoveSpriteFromClipping(GameGUI.tutorial_arrow_spr);
		all_items.Destroy();

		base.Close ();
	}

	public static void ShowTutorialArrowAtOrderID( int id )
	{
		if(me==null ) return;
		if( GameGUI.tutorial_arrow_spr==null) return;


		// Searches only the real cards and stops at the first match. If no card matches, the arrow
		// is left as it was.
		foreach( GJGUIScene itm in me.items )
		{
			if( itm.temp_id==id ) 
			{
				GameGUI.tutorial_arrow_spr.GetComponent<Renderer>().enabled = true;

				exSprite s = itm.GetElementByName("button_order").spr;

				// Places the arrow half the button's width to the right and 4 pixels (scaled for
				// retina) down from the button sprite's position.
				GameGUI.tutorial_arrow_spr.transform.position = s.transform.position+new Vector3(s.width/2,-4*GlobalPrefs.retina_factor,0);

				BlackHole.OnTutorialArrowShown();

				return;
			}

		}


	}

	protected override void CloseDone ()
	{
		GameGUI.scene_main.SetSingleInteractionMode(string.Empty);

		base.CloseDone ();
		// Clearing these turns the static Update, SetOrderOnlyMode and ShowTutorialArrowAtOrderID
		// into no-ops until another window opens.
		visible = false;
		me = null;

		GameScriptEngine.TextIDEvent("orders_close");
	}

}
