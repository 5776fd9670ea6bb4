using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Map jobs: navigation, building, construction, hints, edit mode (move, remove, to inventory), roads.
public class MapTests
{
	// Drags the pointer from a to b over several frames (button down all the way).
	internal static void Drag(Vector2 a, Vector2 b, int steps = 8)
	{
		PlayerLoopHost.SetMouse(a.x, a.y, true);
		Play.Frames(1);
		for (int i = 1; i <= steps; i++)
		{
			Vector2 p = Vector2.Lerp(a, b, (float)i / steps);
			PlayerLoopHost.SetMouse(p.x, p.y, true);
			Play.Frames(1);
		}
		PlayerLoopHost.SetMouse(b.x, b.y, false);
		Play.Frames(2);
	}

	// The phone HUD (minimalistic_hud) registers no b_l1/b_l2 listeners, so zoom goes through the handlers they'd call.
	[Fact] public void Map_DragPansCamera_ZoomClampsAndSnaps() => Play.Isolated(Navigate);
	static void Navigate()
	{
		Play.Boot();
		Vector2 cam = GJScreenCore.GetMainCameraXY();
		Drag(new Vector2(640, 300), new Vector2(540, 350));
		Vector2 moved = GJScreenCore.GetMainCameraXY();
		Assert.True(moved.x > cam.x && moved.y < cam.y, "camera " + cam + " -> " + moved);
		for (int i = 0; i < 3; i++) GJIsoMouseInput.me.ZoomIn();
		Assert.Equal(GJIsoEngine.MAX_ZOOM, GJIsoEngine.GetZoomFactor());
		Assert.Equal(GlobalPrefs.screen_height / 2 * GJIsoEngine.MAX_ZOOM, Camera.main.orthographicSize, 2);
		GJIsoMouseInput.me.ZoomOut(); // 1.3 * 0.8 = 1.04 snaps to 1
		Assert.Equal(1f, GJIsoEngine.GetZoomFactor());
		HostScene.Pinch(640, 360, 1.5f); // then a tap on the HUD still goes through
		Assert.True(GJIsoEngine.GetZoomFactor() < 1f, "pinch zoom " + GJIsoEngine.GetZoomFactor());
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop after a pinch");
		Play.Tap("scene_shop", "close");
		Play.Until(() => !Play.Shown("scene_shop"), "shop closed");
		HostScene.Pinch(640, 360, 1.05f); // fingers that hardly move: the next tap goes through too
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop after a slight pinch");
	}

	// Buys an object of the shop's first tab and waits for its placement panel.
	static CityObject BuyAndHold(int id)
	{
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop");
		Play.TapIn(Play.ShopCell(id), "back");
		Play.Until(() => MainGame.building_object != null && Play.Shown("move_co"), "placement of " + id);
		return MainGame.building_object;
	}

	// A card the player can't pay for shows the locked back (the drawn card kept its cached sprite).
	[Fact] public void Shop_TooFewCoins_CardShowsLocked() => Play.Isolated(LockedCard);
	static void LockedCard()
	{
		Play.Boot();
		Play.P.coins = 0;
		Play.Tap("game_scene", "shop");
		exSprite back = Play.ShopCell(1).GetElementByName("back").spr;
		Assert.Equal("shop_back03_locked", back.atlas.elements[back.index].name);
	}

	[Fact] public void Build_HouseFromShop_PaysAndPlacesIt() => Play.Isolated(BuildHouse);
	static void BuildHouse()
	{
		Play.Boot();
		int coins = Play.P.coins, houses = Play.P.GetCurrentMap().map_house.Count;
		CityObject h = BuyAndHold(1);
		Assert.True(MainGame.IfGlobalStateIs(2));
		Assert.Equal(coins - 20, Play.P.coins); // paid at the shop; placing it completes a quest that pays more
		Play.Tap("move_co", "ok");
		Play.Until(() => MainGame.building_object == null && MainGame.IfGlobalStateIs(0), "placed");
		Assert.Equal(houses + 1, Play.P.GetCurrentMap().map_house.Count);
		Assert.Contains(Play.P.GetCurrentMap().map_house, o => o.id == 1 && o.x == h.x && o.y == h.y);
	}

	// Drags the object being placed or moved by a screen offset, from its middle.
	static void DragHeld(Vector2 by)
	{
		Play.Frames(30);
		Rect r = MainGame.building_object.GetBoundingRect();
		Vector2 s = Camera.main.WorldToScreenPoint(new Vector3(r.center.x, r.center.y, 0));
		Drag(s, s + by, 16);
	}

	static List<GJGUIScene> OnScreen() =>
		((List<GJGUIScene>)typeof(GJGUIEngine).GetField("scenes_on_screen", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Where(s => s != null && s.visible).ToList();

	// Closes the windows that pop up over the map (achievement, level up, quest complete, the fairy's words...) as a player does.
	static void CloseWindows()
	{
		for (int i = 0; i < 10; i++)
		{
			Play.Frames(60);
			GJGUIScene w = OnScreen().LastOrDefault(s => s.scene_name != "game_scene" && s.interactive);
			if (w == null) return;
			string b = w.GetElementByName("btn_share") != null && w.GetElementByName("btn_share").visible ? "btn_share" : w.GetElementByName("close") != null ? "close" : "button";
			Play.TapIn(w, b);
			Play.Until(() => !OnScreen().Contains(w), "closed " + w.scene_name, 600);
		}
	}

	// Buys house 1 and places it where the game puts it; returns the placed house.
	static CityObject PlaceHouse()
	{
		CityObject h = BuyAndHold(1);
		DragHeld(new Vector2(-300, -120)); // off the castle's corner, where nothing stands in front of it
		Assert.True(MainGame.building_object_can_be_built);
		Play.Tap("move_co", "ok");
		Play.Until(() => MainGame.building_object == null && MainGame.IfGlobalStateIs(0), "placed");
		return Play.P.GetCurrentMap().map_house.First(o => o.id == 1 && o.x == h.x && o.y == h.y);
	}

	// A second cottage from the shop: the placement's buttons (pooled GUI objects, some of them the shop's icons
	// before) show no building picture, as new ones from their prefab would not.
	[Fact] public void Build_SecondHouse_PlacementButtonsShowNoBuilding() => Play.Isolated(SecondHouse);
	static void SecondHouse()
	{
		Play.Boot();
		PlaceHouse();
		CloseWindows();
		BuyAndHold(1);
		foreach (GJGUIElement e in Play.Scene("move_co").elements.Where(e => e.go != null))
			Assert.DoesNotContain(e.go.GetComponentsInChildren<tk2dBaseSprite>(), s => s.Collection != null && s.GetComponent<Renderer>().enabled);
	}

	// Taps the house under construction and starts its next phase in the build window.
	static void StartPhase(CityObject h)
	{
		for (int i = 0; i < 5 && !Play.Shown("build_co"); i++) // a window still closing takes the first tap
		{
			Play.TapObjectInFront(h);
			Play.Frames(60);
		}
		Play.Until(() => Play.Shown("build_co"), "build window");
		Play.Tap("build_co", "build");
		Play.Until(() => h.build_is_in_progress, "phase started");
	}

	[Fact] public void Build_PhasesWithBuildWindow_FinishHouse() => Play.Isolated(Construct);
	static void Construct()
	{
		Play.Boot();
		CityObject h = PlaceHouse();
		CloseWindows(); // the game's rules wait while a full-screen window is up
		Play.Until(() => h.build_step == 1 && !h.build_is_in_progress, "the foundation, paid in the shop, built by itself");
		Assert.True(h.visible);
		int coins = Play.P.coins, wood = Play.P.wood;
		StartPhase(h); // phase 1 at its price: 10 coins, 2 wood
		Assert.Equal(coins - 10, Play.P.coins);
		Assert.Equal(wood - 2, Play.P.wood);
		Play.Until(() => h.is_build_ready, "house built");
		Assert.Equal(2, h.build_step);
	}

	[Fact] public void Hint_FastenBuildPhaseWithCrystals_EndsIt() => Play.Isolated(Fasten);
	static void Fasten()
	{
		Play.Boot();
		CityObject h = PlaceHouse();
		CloseWindows();
		Play.Until(() => h.build_step == 1 && !h.build_is_in_progress, "foundation");
		StartPhase(h);
		h.build_phase_start_time += 60; // a longer phase, so that it can't end by itself before the taps below
		int cri = Play.P.cri;
		Play.Frames(200); // the build window's closing
		Play.TapObjectInFront(h);
		Play.Until(() => CityObjectHint.scene != null, "hint", 100);
		Play.TapIn(CityObjectHint.scene, "btn_fasten"); // the hint moves with the map, so Play.Tap would wait for it
		Play.Until(() => h.is_build_ready, "phase ended at once", 200);
		Assert.Equal(cri - 1, Play.P.cri);
	}

	// Opens the edit panel (HUD edit) and picks a tool in it (move, remove, inv).
	static void EditTool(string tool)
	{
		Play.Tap("game_scene", "edit");
		Play.Until(() => Play.Shown("move_menu") && MainGame.IfGlobalStateIs(1), "edit panel");
		Play.Tap("move_menu", tool);
	}

	// Edit mode: the start map's decoration picked up with the move tool and dragged aside; where it stood.
	static (CityObject, float, float) HoldDecorDragged()
	{
		Play.Boot();
		CityObject d = Play.P.GetCurrentMap().map_decor.First(o => o.id == 100);
		float x = d.x, y = d.y;
		EditTool("move");
		Play.TapObjectInFront(d);
		Play.Until(() => MainGame.building_object == d && Play.Shown("move_co"), "decoration held");
		DragHeld(new Vector2(-200, -100));
		return (d, x, y);
	}

	[Fact] public void Edit_MoveDecoration_PutsItElsewhere() => Play.Isolated(Move);
	static void Move()
	{
		(CityObject d, float x, float y) = HoldDecorDragged();
		Assert.True(MainGame.building_object_can_be_built);
		Play.Tap("move_co", "ok");
		Play.Until(() => MainGame.building_object == null, "put down");
		Assert.True(d.x != x || d.y != y, "moved");
		Assert.Contains(d, Play.P.GetCurrentMap().map_decor);
	}

	[Fact] public void Edit_RemoveHouse_ConfirmedTakesItOff() => Play.Isolated(Remove);
	static void Remove()
	{
		Play.Boot();
		CityObject h = Play.P.GetCurrentMap().map_house.First(o => o.id == 1);
		int coins = Play.P.coins;
		EditTool("remove");
		Play.TapObjectInFront(h);
		Play.Until(() => Play.Shown("delete_co_dlg"), "delete dialog");
		Play.Tap("delete_co_dlg", "button");
		Play.Until(() => !Play.P.GetCurrentMap().map_house.Contains(h), "house removed");
		Play.Until(() => Play.P.coins == coins + 5, "sell income, 5 coins"); // as its drops land
	}

	// Houses (and dummies) are the objects in the rule's group (16).
	[Fact] public void Edit_HouseToInventory_BecomesItem() => Play.Isolated(ToInventory);
	static void ToInventory()
	{
		Play.Boot();
		CityObject h = Play.P.GetCurrentMap().map_house.First(o => o.id == 1);
		int item = 10000 * (h.build_step + 1) + 1, items = Play.P.resources.GetItemsCount(item);
		EditTool("inv");
		Play.TapObjectInFront(h);
		Play.Until(() => !Play.P.GetCurrentMap().map_house.Contains(h), "house off the map");
		Assert.Equal(items + 1, Play.P.resources.GetItemsCount(item));
	}

	// Road 1016 from the shop, dragged over a few cells: pending roads laid. Returns the map and the road count and
	// coins before.
	static (PlayerMap, int, int) DragRoads()
	{
		Play.Boot();
		PlayerMap map = Play.P.GetCurrentMap();
		int roads = map.map_road.Count, coins = Play.P.coins;
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop");
		Play.Tap("scene_shop", "cat_7");
		Play.TapIn(Play.ShopCell(1016), "back");
		Play.Until(() => MainGame.IfGlobalStateIs(4) && Play.Shown("move_menu"), "road mode");
		Play.Frames(80);
		Drag(new Vector2(400, 250), new Vector2(560, 250), 16);
		Assert.True(map.map_road.Count >= roads + 2, "roads laid");
		return (map, roads, coins);
	}

	[Fact] public void Road_FromShopDragAndApprove_LaysPaidRoads() => Play.Isolated(Roads);
	static void Roads()
	{
		(PlayerMap map, int roads, int coins) = DragRoads();
		int dragged = map.map_road.Count;
		Play.Tap("move_menu", "move");
		Play.Until(() => MainGame.IfGlobalStateIs(0), "road mode closed");
		Assert.Equal(dragged, map.map_road.Count); // none laid under the accept button
		int laid = map.map_road.Count - roads;
		Assert.Equal(coins - laid, Play.P.coins); // 1 coin a cell
	}

	[Fact] public void Road_TooFewCoins_LaidOnceMissingCoinsBought() => Play.Isolated(RoadsBought);
	static void RoadsBought()
	{
		(PlayerMap map, int roads, int _) = DragRoads();
		Play.P.coins = 1;
		GJIsoRoadMap cells = map.road_builder.parent_map;
		Play.Tap("move_menu", "move");
		Play.Tap("sp_bubble_1", "b_res_btn");
		Play.Until(() => Play.P.coins == 0, "missing coins bought and paid");
		Assert.True(map.map_road.Count >= roads + 2, "roads laid");
		Assert.All(map.map_road, r => Assert.True(cells.IsOldRoad((int)r.x, (int)r.y)));
	}

	// The card's price is paid once: on the tap in the shop, not again on OK.
	[Fact] public void Build_DecorationFromShop_PaidOnce() => Play.Isolated(BuildDecor);
	static void BuildDecor()
	{
		Play.Boot();
		int coins = Play.P.coins, decors = Play.P.GetCurrentMap().map_decor.Count;
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop");
		Play.Tap("scene_shop", "cat_7");
		Play.TapIn(Play.ShopCell(100), "back");
		Play.Until(() => MainGame.building_object != null && Play.Shown("move_co"), "placement");
		Assert.Equal(coins - 10, Play.P.coins);
		DragHeld(new Vector2(-300, -120));
		Play.Tap("move_co", "ok");
		Play.Until(() => MainGame.building_object == null, "placed");
		Assert.Equal(decors + 1, Play.P.GetCurrentMap().map_decor.Count);
		Assert.Equal(coins - 10, Play.P.coins);
	}

	// A screen point whose map cell (as MouseInput.OnBuildingMoved reckons it) is (cx, cy).
	static Vector2 ScreenOfCell(float cx, float cy)
	{
		float zf = GJIsoEngine.GetZoomFactor(), W = GlobalPrefs.screen_width, H = GlobalPrefs.screen_height;
		Vector3 cam = Camera.main.transform.position;
		for (int x = 4; x < W; x += 4)
			for (int y = 4; y < H; y += 4)
				if (GJIsoEngine.GetMe().ConvertToIsoCoords(x * zf + Mathf.Floor(cam.x) - W / 2 * zf, -y * zf - Mathf.Floor(cam.y) + H / 2 * zf) == new Vector2(cx, cy))
					return new Vector2(x, y);
		throw new System.Exception("cell " + cx + "," + cy + " is off the screen");
	}

	// Dropped onto cells taken, the object is pushed to the nearest fitting place (up to 2 cells, MouseInput.OnMouseUp).
	[Fact] public void Build_DroppedOnHouse_PushedAside_CancelDropsIt() => Play.Isolated(Blocked);
	static void Blocked()
	{
		Play.Boot();
		PlayerMap map = Play.P.GetCurrentMap();
		int houses = map.map_house.Count;
		CityObject h = BuyAndHold(1), other = map.map_house.First(o => o.id == 1);
		Play.Frames(300); // the camera's slide to the new object
		Rect r = h.GetBoundingRect();
		Drag(Camera.main.WorldToScreenPoint(new Vector3(r.center.x, r.center.y, 0)), ScreenOfCell(other.x, other.y), 16);
		Assert.True(MainGame.building_object_can_be_built);
		Assert.True(h.x != other.x || h.y != other.y, "pushed off the house");
		Assert.True(Mathf.Abs(h.x - other.x) <= 2 && Mathf.Abs(h.y - other.y) <= 2, "next to it: " + h.x + "," + h.y);
		Play.Tap("move_co", "cancel");
		Play.Until(() => MainGame.building_object == null && MainGame.IfGlobalStateIs(0), "cancelled");
		Assert.Equal(houses, map.map_house.Count);
	}

	[Fact] public void Edit_MoveCancelled_PutsItBack() => Play.Isolated(MoveCancel);
	static void MoveCancel()
	{
		(CityObject d, float x, float y) = HoldDecorDragged();
		Assert.True(d.x != x || d.y != y, "dragged");
		Play.Tap("move_co", "cancel");
		Play.Until(() => MainGame.building_object == null, "cancelled");
		Assert.Equal(new Vector2(x, y), new Vector2(d.x, d.y));
	}

	[Fact] public void Road_Cancelled_TakesPendingRoadsAwayFree() => Play.Isolated(RoadCancel);
	static void RoadCancel()
	{
		(PlayerMap map, int roads, int coins) = DragRoads();
		Play.Tap("move_menu", "remove");
		Play.Until(() => MainGame.IfGlobalStateIs(0), "road mode closed");
		Assert.Equal(roads, map.map_road.Count);
		Assert.Equal(coins, Play.P.coins);
	}
}
