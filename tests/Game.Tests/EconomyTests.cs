using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EconomyTests
{
	static List<GJGUIScene> Rows(object dialog) => (List<GJGUIScene>)dialog.GetType().GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);

	// Map junk, tapped: the removal window opens (it closed at once while the junk had no disappear time).
	[Fact] public void Junk_TapAndRemove_PaysAndClearsIt() => Play.Isolated(JunkBody);
	static void JunkBody()
	{
		Play.Boot();
		PlayerMap map = Play.P.GetCurrentMap();
		COJunk j = map.map_junk.OfType<COJunk>().First(c => c.id == 200);
		int coins = Play.P.coins, wood = Play.P.wood;
		Play.TapObject(j);
		Play.Tap("build_co", "build");
		Assert.Equal(coins - 5, Play.P.coins);
		Play.Until(() => !map.map_junk.Contains(j), "junk removed", 1000);
		Assert.Equal(wood + 3, Play.P.wood + DropObject.total_drops.wood);
	}

	[Fact] public void House_TapReadyRent_CollectsCoins() => Play.Isolated(RentBody);
	static void RentBody()
	{
		Play.Boot();
		COHouse h = Play.P.GetCurrentMap().map_house.OfType<COHouse>().First(c => c.id == 1);
		Play.Until(() => h.rent_start_time != -1, "rent timer started");
		h.rent_start_time -= h.GetCurBuildPhase().house_rent_time; // the rent period passes
		Play.Until(() => h.rent_ready, "rent ready");
		int coins = Play.P.coins;
		Play.TapObject(h);
		Play.Until(() => !h.rent_ready, "rent collected", 300);
		Assert.Equal(coins + 15, Play.P.coins + DropObject.total_drops.coins);
		Assert.True(h.GetRentLeftTime() > 0);
	}

	[Fact] public void Castle_TakeAwayTaxes_AddsCoins() => Play.Isolated(TaxBody);
	static void TaxBody()
	{
		Play.Boot();
		Play.TapObject(Play.P.GetCurrentMap().GetListOfAllObjects(true).objs.First(c => c.id == 15));
		Play.Until(() => CastleBook.me != null, "castle book");
		int coins = Play.P.coins, tax = Play.P.tax_value;
		Assert.Equal(20, tax);
		Play.Tap("castle_book", "take_away");
		Assert.Equal(coins + tax, Play.P.coins);
		Assert.Equal(0, Play.P.tax_value);
	}

	[Fact] public void Bakery_StartOrderThenCollect_GivesBread() => Play.Isolated(ProductionBody);
	static void ProductionBody()
	{
		Play.Boot();
		COProduct b = Play.P.GetCurrentMap().map_product.OfType<COProduct>().First(c => c.id == 4);
		int food = Play.P.food;
		Assert.False(Play.P.IsEnoughRes(new GameRes(1001, 1)));
		Play.TapObject(b);
		Play.Until(() => OrdersWindow.me != null && Play.Shown("co_order_item"), "orders window");
		Play.TapIn(Rows(OrdersWindow.me).First(r => r.temp_id == 41), "button_order");
		Assert.True(b.product_in_progress);
		Assert.Equal(41, b.order_in_production.id);
		Assert.Equal(food - 2, Play.P.food);
		b.product_start_time -= 10; // the order's time passes
		Play.Until(() => b.product_is_ready, "bread ready");
		Play.TapObject(b);
		Play.Until(() => !b.product_is_ready && b.order_in_production == null, "bread collected", 300);
		Play.Until(() => Play.P.IsEnoughRes(new GameRes(1001, 1)), "bread in store", 400);
	}

	// A drop on the map, tapped, is collected at once (before its life time collects it).
	[Fact] public void Drop_Tap_CollectsIt() => Play.Isolated(DropBody);
	static void DropBody()
	{
		Play.Boot();
		COHouse h = Play.P.GetCurrentMap().map_house.OfType<COHouse>().First(c => c.id == 1);
		Play.Until(() => h.rent_start_time != -1, "rent timer started");
		h.rent_start_time -= h.GetCurBuildPhase().house_rent_time;
		Play.Until(() => h.rent_ready, "rent ready");
		Play.TapObject(h);
		Play.Until(() => GJIsoEngine.drop_on_scene.Any(d => d.res != null && d.res.coins > 0), "coin drop", 300);
		DropObject drop = GJIsoEngine.drop_on_scene.First(d => d.res != null && d.res.coins > 0);
		int coins = Play.P.coins;
		Rect r = drop.GetBoundingRect();
		Play.Click(Camera.main.WorldToScreenPoint(new Vector3(r.center.x, r.center.y, 1)));
		Assert.Equal(coins + drop.res.coins, Play.P.coins);
	}

	[Fact] public void Market_TradeBread_GivesCoinsAndLocksOrder() => Play.Isolated(MarketBody);
	static void MarketBody()
	{
		Play.Boot();
		Play.P.AddRes(new GameRes(1001, 5)); // bread baked earlier
		COMarket m = Play.P.GetCurrentMap().GetListOfAllObjects(false).objs.OfType<COMarket>().First();
		UnityEngine.Random.InitState(1); // the same orders each run
		m.RefreshOrders();
		Play.TapObject(m);
		Play.Until(() => MarketDialog.me != null && Play.Shown("marketplace_item"), "market");
		int n = m.orders_list.FindIndex(o => o.GetRealOrder().items[0].item.id == 1001);
		MarketOrder order = m.orders_list[n];
		int coins = Play.P.coins, gain = order.GetRealPrice().coins;
		Play.TapIn(Rows(MarketDialog.me)[n], "button");
		Assert.Equal(coins + gain, Play.P.coins);
		Assert.False(Play.P.IsEnoughRes(new GameRes(1001, 6 - order.count)));
		Assert.NotEqual(-1, order.timer);
		// The slot shows "New order soon": a tap on it takes the order no more, though the bread is there again.
		Play.P.AddRes(new GameRes(1001, order.count));
		coins = Play.P.coins;
		GJGUIElement back = Rows(MarketDialog.me)[n].GetElementByName("back");
		Vector3 at = HostScene.ScreenPos(back.go);
		Play.Click(new Vector2(at.x + back.width / 2, at.y - back.height / 2));
		Assert.Equal(coins, Play.P.coins);
		Assert.True(Play.P.IsEnoughRes(new GameRes(1001, order.count)));
	}

	// With 90 of 100 wood in store, buys the 20-wood pack in the shop, which brings up the storage-full dialog.
	static void BuyWoodPackOverCapacity()
	{
		Play.Boot();
		Play.P.wood = 90;
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop");
		Play.Tap("scene_shop", "cat_8");
		GJGUIScene cell = null;
		Play.Until(() => (cell = Rows(GameShop.me).FirstOrDefault(c => c.temp_id == 10001 && c.visible)) != null, "wood pack");
		Play.TapIn(cell, "back");
		Play.Until(() => GetOverStorageDlg.shown, "storage full");
	}

	// A wood pack that doesn't fit: the storage-full dialog leads to the castle book and its storage upgrade.
	[Fact] public void Storage_FullOnPack_UpgradeFromCastleBook() => Play.Isolated(StorageBody);
	static void StorageBody()
	{
		BuyWoodPackOverCapacity();
		Assert.Equal(90, Play.P.wood);
		Assert.Equal(50, Play.P.cri); // nothing paid
		int coins = Play.P.coins;
		Play.Tap("delete_co_dlg", "button");
		Play.Until(() => CastleBook.me != null, "castle book");
		Play.Tap("castle_book", "expansion");
		Play.Tap("storage_up", "but_Y");
		Assert.Equal(1, Play.P.cur_storage_lvl);
		Assert.Equal(200, Play.P.GetCurStorageCapacity().wood);
		Assert.Equal(coins - 50, Play.P.coins);
		Assert.NotNull(CastleBook.me);
	}

	static void Shift(object o, string field, int seconds)
	{
		FieldInfo f = o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
		f.SetValue(o, (int)f.GetValue(o) - seconds);
	}

	// Closes the windows that pop up over the map (achievement, level up, quest complete) as a player does.
	static void CloseWindows()
	{
		for (int i = 0; i < 6; i++)
		{
			Play.Frames(60);
			GJGUIScene w = new[] { "achievement_new", "level_up", "quest_complete", "chest_up" }.Select(Play.Scene).FirstOrDefault(x => x != null && x.visible);
			if (w == null) return;
			Play.TapIn(w, w.scene_name == "achievement_new" ? "btn_share" : w.scene_name == "chest_up" ? "ok" : "close");
			Play.Until(() => Play.Scene(w.scene_name) != w, "closed " + w.scene_name);
		}
	}

	// Buys a population house in the shop, places it and builds it up phase by phase (each phase's time passes); its
	// 5 residents, collected, raise the castle chest to level 2.
	static COPopHouse BuildPopHouse()
	{
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop");
		GJGUIScene cell = null;
		for (int c = 1; c <= 8 && (cell = Rows(GameShop.me).FirstOrDefault(i => i.temp_id == 3 && i.visible)) == null; c++) Play.Tap("scene_shop", "cat_" + c);
		Play.TapIn(cell, "button");
		Play.Tap("move_co", "ok");
		PlayerMap map = Play.P.GetCurrentMap();
		Play.Until(() => map.map_pophouse.Count == 1 && MainGame.IfGlobalStateIs(0), "pophouse placed");
		COPopHouse h = (COPopHouse)map.map_pophouse[0];
		for (int i = 0; i < 8 && !h.is_build_ready; i++)
		{
			CloseWindows();
			if (h.build_is_in_progress)
			{
				h.build_phase_start_time -= h.phase_build_time;
				Play.Until(() => !h.build_is_in_progress && !h.waiting_for_swap_sprites, "phase done");
			}
			else if (!h.is_build_ready)
			{
				Play.Until(() => !h.waiting_for_swap_sprites && !h.showing_progressbar && GJIsoEngine.drop_on_scene.Count == 0, "house idle"); // drops take taps first
				Play.TapObject(h);
				Play.Tap("build_co", "build");
			}
		}
		Assert.True(h.is_build_ready, "pophouse built");
		Play.Until(() => Play.P.population == 5 && Play.Shown("chest_up"), "residents in, chest level up", 600);
		return h;
	}

	[Fact] public void PopHouse_HelpMiniEventThenUpgrade() => Play.Isolated(PopHouseBody);
	static void PopHouseBody()
	{
		Play.Boot();
		COPopHouse h = BuildPopHouse();
		CloseWindows();
		Play.Until(() => h.mini_event_generated, "mini-event");
		Shift(h, "ready_time", 30);
		Play.Until(() => h.mini_event_ready && !h.waiting_for_swap_sprites && !h.showing_progressbar, "mini-event ready");
		int coins = Play.P.coins;
		Play.TapObject(h);
		Play.TapIn(Play.Scene("home_window"), "btn_help"); // the hint moves with the map
		Assert.Equal(coins - 5, Play.P.coins);
		Play.Until(() => !h.mini_event_ready, "mini-event done", 300);
		Play.Until(() => Play.P.coins >= coins + 15 && !h.showing_progressbar && GJIsoEngine.drop_on_scene.Count == 0, "mini-event reward", 400);
		// Upgrade: from the hint's upgrade tab, paid, and finished with a tap once its time has passed.
		coins = Play.P.coins;
		int wood = Play.P.wood;
		Play.TapObject(h);
		Play.TapIn(Play.Scene("home_window"), "btn_upgrade");
		Play.TapIn(Play.Scene("co_hint"), "btn_fasten");
		Assert.True(h.upgrading);
		Assert.Equal(coins - 30, Play.P.coins);
		Assert.Equal(wood - 5, Play.P.wood);
		h.upgrade_start_time -= 15;
		Play.Until(() => h.is_upgrade_ready, "upgrade time");
		Play.TapObject(h);
		Play.Until(() => h.cur_upgrade == 1 && !h.upgrading, "upgrade finished", 300);
	}

	[Fact] public void Storage_FullTakeAnyway_FillsToCapacityAndPays() => Play.Isolated(TakeAnywayBody);
	static void TakeAnywayBody()
	{
		BuyWoodPackOverCapacity();
		int cri = Play.P.cri;
		Play.Tap("delete_co_dlg", "button_no");
		Assert.Equal(cri - 2, Play.P.cri);
		Play.Until(() => Play.P.wood == 100 && DropObject.total_drops.wood == 0, "wood up to capacity", 400);
		Assert.False(GetOverStorageDlg.shown);
	}

	// Junk whose life time runs out while its removal window is open: the window closes and the junk goes, unpaid.
	[Fact] public void Junk_LifeTimeOver_ClosesWindowAndRemovesIt() => Play.Isolated(JunkExpiresBody);
	static void JunkExpiresBody()
	{
		Play.Boot();
		PlayerMap map = Play.P.GetCurrentMap();
		COJunk j = map.map_junk.OfType<COJunk>().First(c => c.id == 201);
		int coins = Play.P.coins;
		Play.TapObject(j);
		Play.Until(() => RemoveJunkWindow.me != null && Play.Shown("build_co"), "removal window");
		j.dissappear_time = GJCommon.current_timestamp - 1; // its life time passes
		Play.Until(() => RemoveJunkWindow.me == null && !map.map_junk.Contains(j), "junk gone");
		Assert.Equal(coins, Play.P.coins);
	}

	// Junk on most of an opened plot: the next start (from level 3) offers to remove all of it for crystals.
	[Fact] public void Junk_PlotFullOfJunk_NextStartOffersRemoveAll() => Play.Isolated(JunkFill, JunkOffer);
	static void JunkFill()
	{
		Play.Boot();
		Play.P.xp = MainGame.game_data.levels[1].xp; // level 3
		PlayerMap map = Play.P.GetCurrentMap();
		Play.TapObject(map.GetCenterExpansionCO(3)); // the 8x8 plot at 40,40; its quest is done at start
		Play.Until(() => !map.map_block.Any(o => o is COExpansion e && e.expansion_id == 3), "the plot opened");
		for (int i = 0; i < 20; i++) map.PlaceObject(new GJIsoObjectPlaced(201, 3, 40 + i % 8, 41 + i / 8));
		Play.Quit();
	}
	static void JunkOffer()
	{
		Play.Boot();
		Play.Until(() => Play.Shown("simple_window"), "the remove-all-junk offer", 1200);
		int cri = Play.P.cri;
		Play.Tap("simple_window", "button");
		Play.Until(() => !Play.P.GetCurrentMap().map_junk.Any(j => j.x >= 40 && j.y > 40), "the plot cleared");
		Assert.Equal(cri - 10, Play.P.cri);
	}

	// A house's running rent timer, in the cloud save taken on another start, keeps its start time to the second.
	[Fact] public void House_RentTimerInCloudSave_KeepsStartTime() => Play.Isolated(RentTimerCloudSaved, RentTimerCloudLoaded);
	static void RentTimerCloudSaved()
	{
		Play.Boot();
		COHouse h = Play.P.GetCurrentMap().map_house.OfType<COHouse>().First(c => c.id == 1);
		Play.Until(() => h.rent_start_time != -1, "rent timer started");
		h.rent_start_time = h.rent_start_time / 1000 * 1000 + 1; // the timer started a second into a thousand
		AppContext.SetData("EconomyTests.rent", h.rent_start_time);
		CloudStorage.SaveAndRestart(CloudStorage.GetMyLocalStorageData());
		Play.Quit();
	}
	static void RentTimerCloudLoaded()
	{
		Play.Boot();
		COHouse h = Play.P.GetCurrentMap().map_house.OfType<COHouse>().First(c => c.id == 1);
		Assert.Equal(AppContext.GetData("EconomyTests.rent"), h.rent_start_time);
	}

	// A house whose rent is still running shows its timer hint on a tap and gives nothing.
	[Fact] public void House_TapBeforeRentReady_ShowsTimerOnly() => Play.Isolated(RentNotReadyBody);
	static void RentNotReadyBody()
	{
		Play.Boot();
		COHouse h = Play.P.GetCurrentMap().map_house.OfType<COHouse>().First(c => c.id == 1);
		Play.Until(() => h.rent_start_time != -1, "rent timer started");
		int coins = Play.P.coins;
		Play.TapObject(h);
		Play.Until(() => CityObjectHint.me != null && CityObjectHint.cur_co == h, "timer hint");
		Play.Wait(2);
		Assert.False(h.rent_ready);
		Assert.Equal(coins, Play.P.coins);
		Assert.Empty(GJIsoEngine.drop_on_scene);
	}

	// The orders window's improve card upgrades the bakery; once its time has passed the upgrade finishes by itself.
	[Fact] public void Bakery_Improve_PaysAndUpgrades() => Play.Isolated(ImproveBody);
	static void ImproveBody()
	{
		Play.Boot();
		COProduct b = Play.P.GetCurrentMap().map_product.OfType<COProduct>().First(c => c.id == 4);
		int coins = Play.P.coins, ore = Play.P.ore;
		Play.TapObject(b);
		Play.Until(() => OrdersWindow.me != null && Play.Shown("co_order_item"), "orders window");
		Play.TapIn(Rows(OrdersWindow.me).First(r => r.temp_id == 43), "button_improve");
		Assert.True(b.upgrading);
		Assert.Equal(coins - 40, Play.P.coins);
		Assert.Equal(ore - 2, Play.P.ore);
		b.upgrade_start_time -= 15;
		Play.Until(() => b.cur_upgrade == 1 && !b.upgrading, "bakery upgraded");
	}

	// Taxes taken stay taken after a restart (the chest time is saved).
	[Fact] public void Castle_TaxTaken_StaysTakenAfterRestart() => Play.Isolated(TakeTaxAndQuit, TaxStillTaken);
	static void TakeTaxAndQuit()
	{
		Play.Boot();
		Play.Tap("game_scene", "castle");
		Play.Tap("castle_book", "take_away");
		Assert.Equal(0, Play.P.tax_value);
		Play.Quit();
	}
	static void TaxStillTaken()
	{
		Play.Boot();
		Assert.InRange(Play.P.tax_value, 0, 19);
	}

	[Fact] public void Castle_PopulationRaisesChestLevel_FullTaxOfNewLevel() => Play.Isolated(ChestBody);
	static void ChestBody()
	{
		Play.Boot();
		BuildPopHouse();
		Assert.Equal(1, Play.P.cur_chest_lvl);
		Play.Tap("chest_up", "open");
		Play.Until(() => CastleBook.me != null, "castle book");
		int coins = Play.P.coins;
		Play.Tap("castle_book", "take_away");
		Assert.Equal(coins + 40, Play.P.coins);
	}
}
