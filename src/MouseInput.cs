/*
 * Handles map input on top of GJIsoMouseInput. It forwards moves and releases to every visible
 * dialog, drags the object being placed to the iso cell under the cursor, lays roads in
 * road-building state, pans the camera otherwise, and scrolls the scene when a drag nears a screen
 * edge. OnMouseDown records whether the press began over the placed object; the move, offset,
 * release and Update paths read that flag, and OnMouseUp clears it. prev_mouse_iso_road_coord
 * holds the last handled cell, so work runs once per cell change, and it is reset to a sentinel on
 * release. The move, offset, down and release handlers do nothing while is_enabled is false, apart
 * from tap and global-release handling.
 */
using UnityEngine;

public class MouseInput : GJIsoMouseInput {
	/// <summary>
	/// Converts the screen point to world space (scaled by zoom, offset by the floored camera
	/// position and half the screen, with y flipped) and then to an iso cell. A call inside the
	/// same cell returns early, and only a cell change fires the "co_moved" script event.
	/// </summary>
	public void OnBuildingMoved(float x,float y)
	{
		float zoom_factor = GJIsoEngine.GetZoomFactor();
		Vector2 mouse_iso_road_coord = GJIsoEngine.GetMe().ConvertToIsoCoords(x*zoom_factor+Mathf.Floor(Camera.main.transform.position.x)-GlobalPrefs.screen_width/2*zoom_factor,-1*y*zoom_factor - Mathf.Floor(Camera.main.transform.position.y) + GlobalPrefs.screen_height/2*zoom_factor);
		
		if(prev_mouse_iso_road_coord == mouse_iso_road_coord)
			return;
		
		prev_mouse_iso_road_coord = mouse_iso_road_coord;
		OnBuildingMovedIsoCoords(mouse_iso_road_coord);
		
		GameScriptEngine.TextIDEvent("co_moved");
	}
	
	/// <summary>
	/// Moves the placed object to the cell and re-evaluates it. Decorations (all_type 6) drop their
	/// old links, relink against the house, farm, product and pophouse maps, and redraw bonuses.
	/// The fit test uses a rect at old_building_position sized like the object unless x holds the
	/// -777.77 sentinel; a failed test tints the object and the grid red.
	/// </summary>
	public static void OnBuildingMovedIsoCoords(Vector2 mouse_iso_coord) {
		PlayerMap pmap = MainGame.player.GetCurrentMap();
		int old_bonus = 0;
		
		MainGame.building_object_has_been_moved = true;
		MainGame.building_object.MoveTo(mouse_iso_coord.x,mouse_iso_coord.y);
		GameGUI.MoveObjectManipulationInterface(MainGame.building_object);
		if(MainGame.building_object.data.all_type == 6) {
			CODecoration cod = MainGame.building_object as CODecoration;
			
			pmap.HideAllBonus();
			pmap.AddOrRemoveObjLinkedToDecor(cod,cod.linked_object,-1);
			cod.linked_object.Clear();
			
			pmap.AddOrRemoveObjLinkedToDecor(cod,pmap.map_house,1);
			pmap.AddOrRemoveObjLinkedToDecor(cod,pmap.map_farm,1);
			pmap.AddOrRemoveObjLinkedToDecor(cod,pmap.map_product,1);
			pmap.AddOrRemoveObjLinkedToDecor(cod,pmap.map_pophouse,1);
			
			BonusGrid.OnObjectXYChange((int)mouse_iso_coord.x, (int)mouse_iso_coord.y);
			cod.ShowLinkedObjBonus();
		} else {
			// Kept so that a bonus falling to zero still clears the label.
			old_bonus = MainGame.building_object.income_bonus;
			
		}
		
		if(MainGame.old_building_position.x != -777.77)
			MainGame.building_object_can_be_built = pmap.CheckObjectFit(MainGame.building_object,new Rect(MainGame.old_building_position.x,MainGame.old_building_position.y,MainGame.building_object.size_x,MainGame.building_object.size_y));
		else
			MainGame.building_object_can_be_built = pmap.CheckObjectFit(MainGame.building_object);
		
		MainGame.building_object.SetRedColor(!MainGame.building_object_can_be_built);
		GameGUI.SetFloatingGridColorRed(!MainGame.building_object_can_be_built);

		GJIsoEngine.FastFixZCoordinate(MainGame.building_object);

		// For example, an income_bonus of 15 is shown as "+15%".
		if( MainGame.building_object.data.all_type != 6 && MainGame.building_object.bonus_type != 0) {
			MainGame.building_object.UpdateBonus(pmap.GetDecorLinkedToObj(MainGame.building_object) );
			
			if(MainGame.building_object.income_bonus != 0) {
				MainGame.building_object.SetText("+"+MainGame.building_object.income_bonus+"%");
			} else if(old_bonus != 0) {
				MainGame.building_object.SetText (string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Checked on release: when it is set, the release does not reposition the object and the flag
	/// is cleared.
	/// </summary>
	public static bool click_on_moving_interface = false;
	private static bool cursor_is_over_building_obj = false;
	private static bool mouse_down_over_building_obj = false;
	/// <summary>
	/// A sentinel far off the map, so the first cell after a reset always counts as new.
	/// </summary>
	private static Vector2 prev_mouse_iso_road_coord = new Vector2(-100500,-100500);
	public static bool is_enabled = false;
	
	/// <summary>
	/// Edge auto-scroll: within 100 px of an edge, Update drags the scene 20 units per call.
	/// </summary>
	public const int SCREEN_BORDER_SCROLL_AREA	= 100;
	public const int SCREEN_BORDER_SCROLL_SPEED	= 20;
	
	/// <summary>
	/// Scales the point by cam_size_divider before converting it to world space, then hit-tests the
	/// placed object's bounding rect; with no object, the cursor counts as not over one.
	/// </summary>
	private void CheckMouseUnderObject(float x, float y)
	{
		if(MainGame.building_object != null)
		{
			Vector3 world_mouse_pos = Camera.main.ScreenToWorldPoint(new Vector3(x*MainGame.prefs.cam_size_divider,y*MainGame.prefs.cam_size_divider,0));
			cursor_is_over_building_obj = MainGame.building_object.GetBoundingRect().Contains(new Vector2(world_mouse_pos.x,world_mouse_pos.y));
		}
		else
		{
			cursor_is_over_building_obj = false;
		}
		
		
	}
	/// <summary>
	/// Every visible dialog receives the move, not just the top one.
	/// </summary>
	public override void OnMouseMove(float x, float y)
	{
		if(!is_enabled)
			return;

		base.OnMouseMove(x, y);
		
		if(GameShop.shop_visible)
		{
			GameShop.me.OnMouseMove(x, y);
		}
		
		if(InventoryDialog.visible)
		{
			InventoryDialog.me.OnMouseMove(x, y);
		}
		
		if(QuestDialog.dlg_visible)
		{
			QuestDialog.me.OnMouseMove(x, y);
		}
		
		if(CraftWindow.visible)
			CraftWindow.me.OnMouseMove(x, y);
		
		if(Achievements.visible)
			Achievements.me.OnMouseMove(x, y);
		
		if(CollectionsDialog.visible)
			CollectionsDialog.me.OnMouseMove(x, y);
		
		if(SpecialOfferDialog.visible)
			SpecialOfferDialog.me.OnMouseMove(x, y);
		
		if(LeaderboardDialog.visible)
			LeaderboardDialog.me.OnMouseMove(x,y);
		
		if(GiftItemsDialog.visible)
			GiftItemsDialog.me.OnMouseMove(x,y);
		
		if(FriendSelectDialog.visible)
			FriendSelectDialog.me.OnMouseMove(x,y);
		
		if(OrdersWindow.visible)
			OrdersWindow.me.OnMouseMove(x,y);
		
		QuestBar.OnMouseMove(x,y);

		CheckMouseUnderObject(x,y);

		if(MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_BUILDING,MainGame.GSTATE_MAP_EDITING,MainGame.GSTATE_INV_BUILDING) )
		{
			// Drags only if the press started on the object and no modal window is open.
			if(GJIsoMouseInput.is_mouse_down && !GJGUIEngine.IsModal() && MainGame.building_object != null && mouse_down_over_building_obj)
			{
				OnBuildingMoved(x/MainGame.prefs.cam_size_divider,y/MainGame.prefs.cam_size_divider);
			}
		}
		else if(MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_BUILDING_ROAD)) {
			float zoom_factor = GJIsoEngine.GetZoomFactor();
			Vector2 mouse_iso_road_coord = GJIsoEngine.GetMe().ConvertToIsoCoords(x*zoom_factor+Mathf.Floor(Camera.main.transform.position.x)-GlobalPrefs.screen_width/2*zoom_factor,-1*y*zoom_factor - Mathf.Floor(Camera.main.transform.position.y) + GlobalPrefs.screen_height/2*zoom_factor);
			
			// prev is updated only when the road step is allowed, so a rejected cell is tried
			// again on the next move.
			if(prev_mouse_iso_road_coord != mouse_iso_road_coord) {
				if(MainGame.player.GetCurrentMap().CanMakeRoadTo((int)mouse_iso_road_coord.x,(int)mouse_iso_road_coord.y)) {
					
					if(MainGame.player.GetCurrentMap().road_builder.cur_road != null)
						MainGame.player.GetCurrentMap().road_builder.MakeRoadTo((int)mouse_iso_road_coord.x,(int)mouse_iso_road_coord.y);
					
					prev_mouse_iso_road_coord = mouse_iso_road_coord;
				}
				
			}
		}
	}
	
	/// <summary>
	/// Pans when no object is placed, or when the press did not start on the placed object; in the
	/// second case the manipulation interface moves to follow the object on screen. A drag that
	/// began on the object never pans.
	/// </summary>
	public override void OnMouseOffset(float dx, float dy)
	{
		if(!is_enabled)
			return;

		if(QuestBar.mouse_down)
			return;
		
		if(MainGame.IfGlobalStateIs(MainGame.GSTATE_MAIN,MainGame.GSTATE_MAP_EDITING,MainGame.GSTATE_OBJ_BUILDING,MainGame.GSTATE_OBJ_BUILDING) && MainGame.building_object == null)
		{
			base.OnMouseOffset(dx, dy);
			
		} else if(!mouse_down_over_building_obj && MainGame.building_object != null && MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_BUILDING,MainGame.GSTATE_INV_BUILDING,MainGame.GSTATE_MAP_EDITING)) {
			base.OnMouseOffset(dx, dy);
			
			GameGUI.MoveObjectManipulationInterface(MainGame.building_object);
		}
		
		
	}

	static void DisableWaitingForTap () {
		GJIsoMouseInput.waiting_for_tap = false;
	}
	
	/// <summary>
	/// Callback set by SetGlobalMouseUp; it runs at the start of every release, before the
	/// is_enabled check.
	/// </summary>
	private static bool on_global_mouse_down_used = false;
	private static System.Action on_global_mouse_down;
	
	/// <summary>
	/// Order matters: the global callback runs first, then a pending NPC-dialog tap is consumed
	/// unless the background picture is showing and animating. During that animation the release
	/// instead stops at the background-picture check.
	/// </summary>
	protected override void OnMouseUp () {
		if (on_global_mouse_down_used && on_global_mouse_down != null)
			on_global_mouse_down ();
		
		//Если пользователь в диалоге с НПС, то подзываем колбэк с нажатием.
		if (GJIsoMouseInput.waiting_for_tap) {
			if(!BackgroundPictureCS.visible || !BackgroundPictureCS.doing_animation) {
				DisableWaitingForTap ();
				GameScriptEngine.Tap ();
				return;
			}
		}

		if(!is_enabled)
			return;

		if(BackgroundPictureCS.visible) {
			return;
		}
		
		
		
		if(GameShop.shop_visible)
		{
			GameShop.me.OnMouseUp();
		}
		
		if(InventoryDialog.visible) {
			InventoryDialog.me.OnMouseUp();
		}
		
		if(QuestDialog.dlg_visible) {
			QuestDialog.me.OnMouseUp();
		}
		
		if(CraftWindow.visible) {
			CraftWindow.me.OnMouseUp();
		}
		
		if(Achievements.visible) {
			Achievements.me.OnMouseUp();
		}
		
		if(CollectionsDialog.visible) {
			CollectionsDialog.me.OnMouseUp();
		}
		
		if(SpecialOfferDialog.visible) {
			SpecialOfferDialog.me.OnMouseUp();
		}
		
		if(LeaderboardDialog.visible) {
			LeaderboardDialog.me.OnMouseUp();
		}
		
		if(GiftItemsDialog.visible) {
			GiftItemsDialog.me.OnMouseUp();
		}
		
		if(FriendSelectDialog.visible) {
			FriendSelectDialog.me.OnMouseUp();
		}
		
		if(OrdersWindow.visible) {
			OrdersWindow.me.OnMouseUp();
		}
		
		QuestBar.OnMouseUp();

		if(!MainGame.IfGlobalStateIs(MainGame.GSTATE_MAIN) && MainGame.building_object != null) {
			// In states other than main and map editing, a release that started on the object
			// commits its final cell, flipping y from GUI to screen coordinates.
			if(!click_on_moving_interface && mouse_down_over_building_obj)
			{
				if(!MainGame.IfGlobalStateIs(MainGame.GSTATE_MAP_EDITING))
				{
					Vector2 pos = GJGUIEngine.MousePos();
					OnBuildingMoved(pos.x, GlobalPrefs.screen_height - pos.y);
				}
				
			} else {
				click_on_moving_interface = false;
			}
			
		}
		
		// If the object still does not fit, tries offsets at distance 1 and then 2, in this order:
		// left, right, -y, +y, then the diagonals (-x,+y), (+x,-y), (-x,-y), (+x,+y). The first
		// offset that fits is applied to the last handled cell.
		if(MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_BUILDING,MainGame.GSTATE_INV_BUILDING,MainGame.GSTATE_MAP_EDITING) && !MainGame.building_object_can_be_built && MainGame.building_object != null)
		{
			PlayerMap m = MainGame.player.GetCurrentMap();
			Rect fake_rect = new Rect(0,0,0,0);
			int offset_x 	= 0;
			int offset_y 	= 0;
			
			bool found = false;
			
			for(int off=1;off<=2;off++) {
				offset_y = 0;
				
				offset_x = -off;
				
				if(m.CheckObjectFit(MainGame.building_object,fake_rect,offset_x,offset_y)) {
					found = true;
					break;
				}
				
				offset_x = off;
				
				if(m.CheckObjectFit(MainGame.building_object,fake_rect,offset_x,offset_y)) {
					found = true;
					break;
				}
				
				offset_x = 0;
				offset_y = -off;
				
				
				if(m.CheckObjectFit(MainGame.building_object,fake_rect,offset_x,offset_y)) {
					found = true;
					break;
				}
				
				offset_y = off;
				
				if(m.CheckObjectFit(MainGame.building_object,fake_rect,offset_x,offset_y)) {
					found = true;
					break;
				}
				
				offset_x = -off;
				offset_y = off;
				
				if(m.CheckObjectFit(MainGame.building_object,fake_rect,offset_x,offset_y)) {
					found = true;
					break;
				}
				
				offset_x = off;
				offset_y = -off;
				
				if(m.CheckObjectFit(MainGame.building_object,fake_rect,offset_x,offset_y)) {
					found = true;
					break;
				}
				
				offset_y = -off;
				offset_x = -off;
				
				if(m.CheckObjectFit(MainGame.building_object,fake_rect,offset_x,offset_y)) {
					found = true;
					break;
				}
				
				offset_y = off;
				offset_x = off;
				
				if(m.CheckObjectFit(MainGame.building_object,fake_rect,offset_x,offset_y)) {
					found = true;
					break;
				}
				
				
			}
			
			if(found) {
				OnBuildingMovedIsoCoords(prev_mouse_iso_road_coord + new Vector2(offset_x, offset_y));
			}
		}
		
		// The release ends the drag: the next press re-tests the object and the next move
		// recomputes the cell.
		mouse_down_over_building_obj = false;

		prev_mouse_iso_road_coord = new Vector2(-100500,-100500);
	}
	
	/// <summary>
	/// Set once two or more touches are seen and never cleared here.
	/// </summary>
	public static bool was_2_touch_ever = false;
	
	/// <summary>
	/// Multiplies x and y by the screen size, unlike the move handler, which takes pixel input.
	/// Returns true when disabled, waiting for a tap or behind the background picture, and false
	/// once handled. In road state it starts a road at an allowed cell and skips the base press
	/// handling.
	/// </summary>
	protected override bool OnMouseDown (float x, float y) {
		if(!is_enabled)
			return true;
		
		if (GJIsoMouseInput.waiting_for_tap) {
			return true;
		}
		
		if(BackgroundPictureCS.visible) {
			return true;
		}
		
		float zoom_factor = GJIsoEngine.GetZoomFactor();
		Vector2 mouse_iso_road_coord = GJIsoEngine.GetMe().ConvertToIsoCoords(x*GlobalPrefs.screen_width*zoom_factor+Mathf.Floor(Camera.main.transform.position.x)-GlobalPrefs.screen_width/2*zoom_factor,-1*y*GlobalPrefs.screen_height*zoom_factor - Mathf.Floor(Camera.main.transform.position.y) + GlobalPrefs.screen_height/2*zoom_factor);
		
		CheckMouseUnderObject(x*GlobalPrefs.screen_width,y*GlobalPrefs.screen_height);
		mouse_down_over_building_obj = (cursor_is_over_building_obj);

		if(MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_BUILDING_ROAD)) {
			if(MainGame.player.GetCurrentMap().CanMakeRoadTo((int)mouse_iso_road_coord.x,(int)mouse_iso_road_coord.y))
				MainGame.player.GetCurrentMap().road_builder.StartNewRoad((int)mouse_iso_road_coord.x,(int)mouse_iso_road_coord.y);
		}
		else
		{
			base.OnMouseDown(x, y);
			GameGUI.OnMouseDown();
		}
		
		return false;
	}
	
	/// <summary>
	/// Skipped while time is paused. The edge test uses the screen size times cam_size_divider, so
	/// a width of 1024 with divider 1 scrolls once x passes 924.
	/// </summary>
	public override void Update () {
		if(Time.timeScale == 0)
			return;

		if(Input.touchCount >= 2) // Если была попытка использовать жест
			was_2_touch_ever = true;
		
		base.Update ();
		
		if(GJIsoMouseInput.is_mouse_down && mouse_down_over_building_obj && GJIsoMouseInput.enabled_dragging && MainGame.building_object != null) {
			bool scrolled = false;
			
			if(cur_mouse_pos.x > GlobalPrefs.screen_width*MainGame.prefs.cam_size_divider - SCREEN_BORDER_SCROLL_AREA ) {
				GJIsoMouseInput.DragMainScene(-1*SCREEN_BORDER_SCROLL_SPEED,0);
				scrolled = true;
			} else if(cur_mouse_pos.x < SCREEN_BORDER_SCROLL_AREA ) {
				GJIsoMouseInput.DragMainScene(1*SCREEN_BORDER_SCROLL_SPEED,0);
				scrolled = true;
			}
			
			if(cur_mouse_pos.y > GlobalPrefs.screen_height*MainGame.prefs.cam_size_divider - SCREEN_BORDER_SCROLL_AREA ) {
				GJIsoMouseInput.DragMainScene(0,-1*SCREEN_BORDER_SCROLL_SPEED);
				scrolled = true;
			} else if(cur_mouse_pos.y < SCREEN_BORDER_SCROLL_AREA ) {
				GJIsoMouseInput.DragMainScene(0,1*SCREEN_BORDER_SCROLL_SPEED);
				scrolled = true;
			}
			
			// The scene moved under a cursor that stayed still, so the object is placed again to
			// stay beneath it.
			if(scrolled) {
				OnMovedProcess();
			}
		}
	}
	
	/// <summary>
	/// Re-runs the drag at the current cursor position, then passes a zero offset and the raw
	/// cursor position through the offset and move handlers.
	/// </summary>
	public void OnMovedProcess()
	{
		OnBuildingMoved(cur_mouse_pos.x/MainGame.prefs.cam_size_divider, cur_mouse_pos.y/MainGame.prefs.cam_size_divider);
		OnMouseOffset(0,0);
		OnMouseMove(Input.mousePosition.x, Input.mousePosition.y);
	}
	
	/// <summary>
	/// Passing null only disables the callback and leaves the old delegate stored.
	/// </summary>
	public static void SetGlobalMouseUp(System.Action f)
	{
		if (f == null) {
			on_global_mouse_down_used = false;
		} else {
			on_global_mouse_down = f;
			on_global_mouse_down_used = true;
		}
	}

	/// <summary>
	/// When disabled or waiting for a tap, the click goes to BackgroundPicture and stops there.
	/// Otherwise a script tap is signalled unless the background picture is shown, and then base
	/// handling runs.
	/// </summary>
	protected override bool OnMouseClick (float x, float y) {
		if (!is_enabled || GJIsoMouseInput.waiting_for_tap) {
			BackgroundPicture.OnMouseClick (x, y);
			return false;
		}

		// Если вошли в диалог, надо сигнализировать о клике.
		if (!BackgroundPictureCS.visible)
			GameScriptEngine.Tap ();

		return base.OnMouseClick (x, y);
	}
	
}
