/*
 * Drives the game through Play to check progress features end to end: shop buys, the inventory,
 * quests, plot expansion, the castle upgrade, script commands, charms, achievements, level-ups and
 * collections. Each test passes one or more static bodies to Play.Isolated, which runs each body
 * in a fresh start of the app on one shared temporary data folder, so a later body loads what an
 * earlier one saved. A body boots, reads starting values off the player, taps GUI elements or map
 * objects as a player would, then waits with Play.Until for the change, because buys and server
 * answers land over later frames. List rows are reached by reading a dialog's private items field
 * through reflection on its singleton.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ProgressTests
{
	[Fact] public void Shop_BuyResourcePackWithCrystals_AddsWood() => Play.Isolated(BuyPack);
	static void BuyPack()
	{
		Play.Boot();
		// Baselines are read after Boot, once the start and any tutorial have settled; every later
		// check is a difference from them.
		int wood = Play.P.wood, cri = Play.P.cri;
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop");
		// The pack with id 10001 is listed under cat_8; like every shop buy in this file, it is
		// bought by tapping its cell's "back" element.
		Play.Tap("scene_shop", "cat_8");
		Play.TapIn(Play.ShopCell(10001), "back");
		// The crystal check runs only after the 20 wood has come in, so by then the 2 crystals
		// must be gone too.
		Play.Until(() => Play.P.wood == wood + 20, "wood pack");
		Assert.Equal(cri - 2, Play.P.cri);
	}

	[Fact] public void Shop_LockedItem_ShowsFairyBubble() => Play.Isolated(Locked);
	static void Locked()
	{
		Play.Boot();
		int coins = Play.P.coins;
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop");
		// Shop cell 2 can't be bought by this player: the tap shows the fairy bubble sp_bubble_1
		// instead, and the coins must stay the same.
		Play.TapIn(Play.ShopCell(2), "back");
		Play.Until(() => Play.Shown("sp_bubble_1"), "fairy bubble");
		Assert.Equal(coins, Play.P.coins);
	}

	// The inventory card (an inventory_item clone) that shows the item.
	static GJGUIScene InvCell(int id)
	{
		Play.Tap("game_scene", "inventory");
		Play.Until(() => Play.Shown("inventory"), "inventory");
		// The list reference is read once and then searched on every frame until a visible card
		// with that temp_id shows up.
		var items = (List<GJGUIScene>)typeof(InventoryDialog).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(InventoryDialog.me);
		GJGUIScene c = null;
		// Only visible cards count, so a card hidden by a category filter is never returned.
		Play.Until(() => (c = items.FirstOrDefault(s => s.temp_id == id && s.visible)) != null, "inventory card " + id, 600);
		return c;
	}

	[Fact] public void Inventory_OpensOnAllItems_CategoryButtonFiltersByGroup() => Play.Isolated(InvCategory);
	static void InvCategory()
	{
		Play.Boot();
		// Called only to open the inventory and wait until its cards are drawn; the card it
		// returns is not used.
		InvCell(1003);
		var items = (List<GJGUIScene>)typeof(InventoryDialog).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(InventoryDialog.me);
		int[] Shown() => items.Where(s => s.visible).Select(s => s.temp_id).OrderBy(x => x).ToArray();
		// On opening, all groups show; for the start data the visible cards, sorted by temp_id,
		// are 1003, 1005 and 10100.
		Assert.Equal(new[] { 1003, 1005, 10100 }, Shown());
		Play.Tap("inventory", "cat_3"); // group 3: gems
		Play.Until(() => Shown().SequenceEqual(new[] { 1005 }), "gems only");
	}

	[Fact] public void Inventory_UseDropItem_GivesCoins() => Play.Isolated(UseChest);
	static void UseChest()
	{
		Play.Boot();
		int coins = Play.P.coins;
		Play.TapIn(InvCell(1003), "button_use");
		Play.Until(() => Play.P.resources.GetItemsCount(1003) == 0, "chest spent");
		// The coins are checked as at least 50 more, so a bigger drop also passes.
		Play.Until(() => Play.P.coins >= coins + 50, "chest coins");
	}

	[Fact] public void Inventory_SellItem_GivesSellCoins() => Play.Isolated(SellGem);
	static void SellGem()
	{
		Play.Boot();
		int coins = Play.P.coins;
		Play.TapIn(InvCell(1005), "button_sell");
		Play.Until(() => Play.P.resources.GetItemsCount(1005) == 0, "gem sold");
		// The coin check comes after closing the inventory; selling 1005 must have added exactly
		// one coin by then.
		Play.Tap("inventory", "close");
		Play.Until(() => Play.P.coins == coins + 1, "sell coins");
	}

	[Fact] public void Inventory_UseCityObjectItem_BuildsItOnMap() => Play.Isolated(UseDecor);
	static void UseDecor()
	{
		Play.Boot();
		// Objects of type 100 are counted first; using 10100 puts the game in global state 6 with
		// a building_object, and move_co's ok places exactly one more.
		int decor = Play.P.GetCurrentMap().GetObjectsOnMap(100).Count;
		Play.TapIn(InvCell(10100), "button_use");
		Play.Until(() => MainGame.IfGlobalStateIs(6) && MainGame.building_object != null, "building from inventory");
		Play.Tap("move_co", "ok");
		Play.Until(() => Play.P.GetCurrentMap().GetObjectsOnMap(100).Count == decor + 1, "decor placed");
		Assert.Equal(0, Play.P.resources.GetItemsCount(10100));
	}

	// Taps the quest's icon on the quest bar, which opens its dialog.
	internal static void OpenQuestFromBar(int id)
	{
		// The click lands 30 pixels right of and 30 pixels below the icon sprite's screen position
		// (origin bottom-left), a point inside the icon.
		Vector3 icon = HostScene.ScreenPos(QuestBar.icons.First(i => i.quest.id == id).spr.gameObject);
		Play.Click(new Vector2(icon.x + 30, icon.y - 30));
		Play.Until(() => QuestDialog.me != null && Play.Shown("quest"), "quest dialog");
	}

	/// <summary>
	/// Throws if no QuestDialog is open or if n is past its last row.
	/// </summary>
	internal static GJGUIScene QuestRow(int n) => ((List<GJGUIScene>)typeof(QuestDialog).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(QuestDialog.me))[n];

	/// <summary>
	/// Zero means the plot with that expansion id has no blocks left on the map, i.e. it is open.
	/// </summary>
	static int Blocks(int exp) => Play.P.GetCurrentMap().map_block.Count(o => o is COExpansion e && e.expansion_id == exp);

	/// <summary>
	/// Two starts on one data folder: Expand opens plot 3 and quits, then ExpandKept boots again
	/// and checks that the plot and quest 5 stayed as saved.
	/// </summary>
	[Fact] public void Expansion_TapPlotWithQuestDone_OpensItForGood() => Play.Isolated(Expand, ExpandKept);
	static void Expand()
	{
		Play.Boot();
		int bought = Play.P.total_exp_bought;
		Assert.True(Blocks(3) > 0);
		// The plot is tapped at its centre object, at a point where that object is the only one
		// under the tap.
		Play.TapObject(Play.P.GetCurrentMap().GetCenterExpansionCO(3));
		Play.Until(() => QuestDialog.me is ExpansionQuestDialog && Play.Shown("quest"), "expansion dialog");
		// No further tap is made: once the expansion dialog shows, the plot must open by itself.
		Play.Until(() => Blocks(3) == 0, "plot opened");
		Assert.Equal(bought + 1, Play.P.total_exp_bought);
		Assert.Contains(5, Play.P.quests.quest_done);
		// The quit comes last so the next start has the opened plot to load.
		Play.Quit();
	}
	static void ExpandKept()
	{
		Play.Boot();
		Assert.Equal(0, Blocks(3));
		Assert.Contains(5, Play.P.quests.quest_done);
	}

	static Quest DialogQuest() => (Quest)typeof(QuestDialog).GetProperty("quest", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(QuestDialog.me);

	[Fact] public void Quests_SkipObjectiveWithCrystals_CompletesWithReward() => Play.Isolated(SkipQuest);
	static void SkipQuest()
	{
		Play.Boot();
		Play.Tap("game_scene", "quest_bar");
		Play.Until(() => QuestDialog.me != null && Play.Shown("quest"), "quest dialog");
		// The quest is taken from the dialog the bar opened, so the test follows whichever quest
		// comes first.
		Quest q = DialogQuest();
		int cri = Play.P.cri, coins = Play.P.coins;
		Play.TapIn(QuestRow(0), "btn_donate");
		Play.Until(() => Play.P.quests.quest_done.Contains(q.id), "quest " + q.id + " done");
		// For example, with 10 crystals, an objective price of 3 and a reward of 1, the player
		// must end at 10 - 3 + 1 = 8.
		Assert.Equal(cri - q.description.objectives[0].price.cri + q.description.reward.cri, Play.P.cri);
		Assert.Equal(coins + q.description.reward.coins, Play.P.coins);
		Play.Until(() => Play.Shown("quest_complete"), "quest complete dialog");
	}

	// Quest 1 "build a cottage": the objective's help opens the shop at the cottage (not the edit arrow).
	[Fact] public void Quests_HelpOnBuildObjective_OpensShopAtIt() => Play.Isolated(QuestHelp);
	static void QuestHelp()
	{
		Play.Boot();
		OpenQuestFromBar(1);
		// The data is checked before the tap, so a change to quest 1's first objective fails here
		// rather than at the shop.
		Assert.Equal(QuestObjective.ACT_PLACE_BUILDING, DialogQuest().description.objectives[0].type);
		Play.TapIn(QuestRow(0), "info");
		Play.Until(() => GameShop.shop_visible && Play.Shown("scene_shop"), "the shop");
		// Passes only if the shop opened with the cell of object 1 drawn and visible within 600
		// frames.
		Play.ShopCell(1);
	}

	// The upgrade dialog's rows show on the screen; the new castle shows at once, with no atlas error; castle_up and
	// the reward's level-up follow one another.
	[Fact] public void Castle_UpgradeQuestSkippedAndCompleted_UpgradesCastle() => Play.Isolated(CastleUp);
	static void CastleUp()
	{
		Play.Boot();
		var errors = new List<string>();
		// From here on, every error log is kept, so the final check sees an "unload atlas" error
		// logged at any point during the upgrade.
		UnityEngine.Application.logMessageReceived += (c, st, t) => { if (t == UnityEngine.LogType.Error) errors.Add(c); };
		Play.Tap("game_scene", "castle");
		Play.Tap("castle_book", "improve");
		Play.Until(() => QuestDialog.me is UpgradeCastleDialog && !Play.Scene("quest").is_animating_window, "castle upgrade dialog");
		Assert.InRange(HostScene.ScreenPos(QuestRow(0).GetElementByName("back").go).y, 0, Screen.height); // the rows drawn on the screen
		Quest q = DialogQuest();
		for (int n = 0; n < q.description.objectives.Count; n++)
			if (!q.IsObjectiveReady(n)) { int cri = Play.P.cri; Play.TapIn(QuestRow(n), "btn_donate"); Play.Until(() => Play.P.cri < cri, "objective " + n + " skipped"); }
		Assert.Equal(GJL.L("UPGR_CASTLE_HDR"), Play.Scene("quest").GetElementByName("txt_header").txt.text); // kept after a bought row
		Play.Tap("quest", "btn_bottom");
		// Six seconds of frames, converted to a frame count through PlayerLoopHost.FrameStep.
		Play.Wait(6); // the castle's change
		Play.Tap("quest", "close");
		Play.Until(() => Play.Shown("castle_up"), "castle up dialog");
		// For a quest whose upgrade_castle_lvl is 3, cur_castle_lvl must read 2.
		Assert.Equal(q.description.upgrade_castle_lvl - 1, Play.P.cur_castle_lvl);
		Assert.Contains(q.id, Play.P.quests.quest_done);
		tk2dSprite castle = Play.P.GetCurrentMap().castle.spr[0].spr;
		// The castle's drawn sprite, looked up in its collection's sprite definitions, must be the
		// name GetCastleSpriteName gives now.
		Assert.Equal(CityObject.GetCastleSpriteName(), castle.Collection.spriteDefinitions[castle.spriteId].name);
		Assert.DoesNotContain(errors, e => e.Contains("unload atlas"));
		Play.Tap("castle_up", "ok");
		Play.Until(() => Play.Shown("level_up"), "level up dialog after castle_up");
	}

	[Fact] public void Script_ChangeCOAndCharm_ChangesAndCharmsObject() => Play.Isolated(ScriptChangeCharm);
	static void ScriptChangeCharm()
	{
		Play.Boot();
		PlayerMap map = Play.P.GetCurrentMap();
		int decors = map.GetObjectsOnMap(100).Count + map.GetObjectsOnMap(101).Count;
		// A script is built here rather than loaded: it changes type 100 into 101, then charms
		// type 101.
		GameScript s = new GameScript { options = 1 };
		s.items.Add(new GameScriptItem { command = GameScriptItem.CMD_CHANGE_CO, param_s = "100 101 0" });
		s.items.Add(new GameScriptItem { command = GameScriptItem.CMD_CHARM, param_s = "101 1" });
		GameScriptEngine.ExecuteScript(s);
		Play.Frames(10);
		Assert.Empty(map.GetObjectsOnMap(100));
		// Every former type 100 object now counts as a 101, so the 101 count equals the earlier
		// sum of both types.
		Assert.Equal(decors, map.GetObjectsOnMap(101).Count);
		Assert.True(map.GetObjectsOnMap(101)[0].is_charmed);
	}

	[Fact] public void Charm_UncharmDialogYes_PaysAndUncharmsAfterTimer() => Play.Isolated(Uncharm);
	static void Uncharm()
	{
		Play.Boot();
		CityObject co = Play.P.GetCurrentMap().GetObjectsOnMap(101)[0]; // the start map's charmed statue
		Assert.True(co.is_charmed);
		int coins = Play.P.coins;
		Play.TapObject(co);
		Play.Tap("uncharm_dlg", "yes");
		Play.Until(() => co.uncharm_processing, "uncharming");
		// The price is read from the current build phase's all_uncharm_price and must be paid as
		// soon as uncharming starts.
		Assert.Equal(coins - co.GetCurBuildPhase().all_uncharm_price.coins, Play.P.coins);
		// The uncharm timer can take much longer than a dialog, hence the 6000-frame limit.
		Play.Until(() => !co.is_charmed, "uncharmed", 6000);
	}

	[Fact] public void BuyRes_NotEnoughCoins_BuysMissingWithCrystalsAndBuilds() => Play.Isolated(BuyMissing);
	static void BuyMissing()
	{
		Play.Boot();
		Play.P.coins = 10; // fewer than house 1's 20
		int cri = Play.P.cri;
		Play.Tap("game_scene", "shop");
		Play.TapIn(Play.ShopCell(1), "back");
		Play.Until(() => Play.Shown("sp_bubble_1"), "buy resources bubble");
		Play.Tap("sp_bubble_1", "b_res_btn");
		Play.Until(() => MainGame.building_object != null, "building");
		Assert.True(Play.P.cri < cri);
		// All 10 coins are spent and the rest of house 1's price is bought with crystals.
		Assert.Equal(0, Play.P.coins);
	}

	[Fact] public void Achievements_HudOpensList_PlacingHouseShowsNewAchievement() => Play.Isolated(Ach);
	static void Ach()
	{
		Play.Boot();
		Play.Tap("game_scene", "ach");
		Play.Until(() => Achievements.visible && Play.Shown("achievement"), "achievements");
		Play.Tap("achievement", "close");
		Play.Until(() => !Achievements.visible, "achievements closed");
		Play.Tap("game_scene", "shop");
		Play.TapIn(Play.ShopCell(1), "back");
		Play.Tap("move_co", "ok");
		Play.Until(() => Play.Shown("achievement_new"), "new achievement", 6000);
		// After one placed house, the first counter of achievement 501 must be 1.
		Assert.Equal(1, Play.P.achievments.quests.First(q => q.id == 501).ach_ready[0]);
	}

	// Quest 1's house: the quest, its achievement and the level-up each post to Facebook and ask for the connect offer.
	[Fact] public void FirstQuest_WindowsClosed_FacebookOfferShownOnce() => Play.Isolated(FbOfferOnce);
	static void FbOfferOnce()
	{
		Play.Boot();
		Play.Tap("game_scene", "shop");
		Play.TapIn(Play.ShopCell(1), "back");
		Play.Tap("move_co", "ok");
		int offers = 0;
		// Polls twelve times, 150 frames apart; each poll closes the first visible window in the
		// listed order, so fb_connect must appear exactly once among them.
		for (int i = 0; i < 12; i++)
		{
			Play.Frames(150);
			GJGUIScene w = new[] { "achievement_new", "quest_complete", "level_up", "fb_connect" }.Select(Play.Scene).FirstOrDefault(x => x != null && x.visible);
			if (w == null) continue;
			if (w.scene_name == "fb_connect") offers++;
			Play.TapIn(w, w.scene_name == "fb_connect" ? "close" : "btn_share");
		}
		Assert.Equal(1, offers);
	}

	[Fact] public void LevelUp_QuestXpReachesLevel2_DialogGivesLevelReward() => Play.Isolated(LevelUp);
	static void LevelUp()
	{
		Play.Boot();
		Assert.Equal(1, Play.P.level);
		// Skips up to four quests, stopping early once xp reaches levels[0].xp, the xp that level
		// 2 needs.
		for (int i = 0; i < 4 && Play.P.xp < MainGame.game_data.levels[0].xp; i++)
		{
			Play.Tap("game_scene", "quest_bar");
			Play.Until(() => QuestDialog.me != null && Play.Shown("quest"), "quest dialog");
			Play.TapIn(QuestRow(0), "btn_donate");
			Play.Tap("quest_complete", "btn_share");
			Play.Until(() => !Play.Shown("quest_complete") && QuestDialog.me == null, "dialogs closed");
		}
		Play.Until(() => Play.Shown("level_up") || Play.Shown("fb_connect"), "level up dialog");
		if (Play.Shown("fb_connect")) Play.Tap("fb_connect", "close"); // the Facebook offer is stacked on top
		Play.Until(() => Play.Shown("level_up"), "level up dialog");
		Assert.Equal(2, Play.P.level);
		int coins = Play.P.coins;
		Play.Tap("level_up", "btn_share");
		// The reward is levels[0].levelup_income, the income for going from level 1 to level 2.
		Play.Until(() => Play.P.coins == coins + MainGame.game_data.levels[0].levelup_income.coins, "level reward");
	}

	[Fact] public void Collections_BuyMissingPiecesAndExchange_GivesReward() => Play.Isolated(Collect);
	static void Collect()
	{
		Play.Boot();
		int cri = Play.P.cri, coins = Play.P.coins;
		Play.Tap("game_scene", "chest");
		Play.Until(() => Play.Shown("collection"), "collections");
		var row = ((List<GJGUIScene>)typeof(CollectionsDialog).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CollectionsDialog.me))[0];
		Play.TapIn(row, "but_ic_2");
		Play.Until(() => Play.P.resources.GetItemsCount(1006) == 1, "piece 2 bought");
		Play.TapIn(row, "but_ic_3");
		Play.Until(() => Play.P.resources.GetItemsCount(1007) == 1, "piece 3 bought");
		// Pieces 2 and 3 (items 1006 and 1007) cost one crystal each, so 2 crystals are gone.
		Assert.Equal(cri - 2, Play.P.cri); // one crystal a piece (buy_res)
		Play.TapIn(row, "pick");
		Play.Until(() => Play.P.resources.GetItemsCount(1005) == 0 && Play.P.resources.GetItemsCount(1006) == 0, "set exchanged");
		Play.Tap("collection", "close");
		// Crystals must return to the start value, so the exchange reward has to make up the 2
		// spent crystals, along with 100 coins.
		Play.Until(() => Play.P.coins == coins + 100 && Play.P.cri == cri, "collection reward");
	}

	[Fact] public void Shop_PackWithoutCrystals_OpensBankAndGivesNothing() => Play.Isolated(NoCrystals);
	static void NoCrystals()
	{
		Play.Boot();
		// With 1 crystal against a price of 2, tapping the pack must open bank_new and change
		// neither crystals nor wood.
		Play.P.cri = 1; // the wood pack costs 2
		int wood = Play.P.wood;
		Play.Tap("game_scene", "shop");
		Play.Tap("scene_shop", "cat_8");
		Play.TapIn(Play.ShopCell(10001), "back");
		Play.Until(() => Play.Shown("bank_new"), "bank");
		Assert.Equal(1, Play.P.cri);
		Assert.Equal(wood, Play.P.wood);
	}
}
