using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Bonuses and money: fortune wheel, daily bonus, day-N and version rewards, crystal deposits, bank, offers, video
// offers, server presets, rate us.
public class BonusTests
{
	// Each test is a new start; offers and presets it put on the server stand-in are taken off again afterwards.
	static void Run(params Action[] starts)
	{
		var st = Srv; // new when the first test starts the server
		int presets, exclusives;
		string versions, products;
		List<string> files;
		lock (st.Lock) { presets = st.Presets.Count; exclusives = st.Exclusives.Count; versions = st.VersionsFile; products = st.ProductsFile; files = st.Files.Keys.ToList(); }
		try { Play.Isolated(starts); }
		finally
		{
			if (st != Srv) presets = exclusives = 0;
			st = Srv;
			lock (st.Lock)
			{
				st.Presets.RemoveRange(presets, st.Presets.Count - presets); st.Exclusives.RemoveRange(exclusives, st.Exclusives.Count - exclusives);
				st.VersionsFile = versions; st.ProductsFile = products;
				foreach (string f in st.Files.Keys.Except(files).ToList()) st.Files.Remove(f);
			}
		}
	}

	static Server.ServerState Srv => Server.ServerStandIn.State;

	// GUI effects run on the real clock: wait until the HUD has slid back after a window closed.
	static void HudBack() => Play.Until(() => GameGUI.hud_really_visible && !Play.Shown("simple_window"), "the HUD back");
	static void Level(int lvl) { Play.P.xp = MainGame.game_data.levels[lvl - 2].xp; Play.P.cur_level = lvl; }

	[Fact] public void FortuneWheel_LowLevelNotice_ThenSpinForCrystal() => Run(FortuneWheelBody);
	static void FortuneWheelBody()
	{
		Play.Boot();
		Play.Tap("game_scene", "main_3");
		Play.Until(() => Play.Shown("simple_window") && !FortuneWheel.visible, "the 'wheel soon' notice");
		Play.Tap("simple_window", "close");
		Level(7);
		HudBack();
		Play.Tap("game_scene", "main_3");
		Play.Until(() => FortuneWheel.visible && Play.Shown("fortune_wheel"), "the wheel");
		// A new player has one free spin; the next one costs fortune_price crystals. The map (and its prize drops) waits
		// while the wheel is open.
		int cri = Play.P.cri, items = Play.P.resources.items.Sum(i => i.count);
		for (int spin = 0; spin < 2; spin++)
		{
			Play.Tap("fortune_wheel", "icon");
			Assert.Equal(0, Play.P.unistorage.GetIntValueOrDefault("free_spins", 0));
			Assert.Equal(cri - spin * MainGame.game_data.fortune_price, Play.P.cri);
			Play.Until(() => DropObject.total_drops.items.Sum(i => i.count) > spin, "prize " + spin, 6000);
		}
		Play.Tap("fortune_wheel", "close");
		Play.Until(() => !FortuneWheel.visible && Play.P.resources.items.Sum(i => i.count) >= items + 2, "prizes collected");
	}

	// With the videoOfferFortune preset and a video to show, the wheel's video button gives a free spin.
	[Fact] public void FortuneWheel_VideoGivesFreeSpin() => Run(FortuneWheelVideoBody);
	static void FortuneWheelVideoBody()
	{
		AddPreset(6, "type", "videoOfferFortune");
		Play.Boot();
		Level(7);
		IronSource.SetRewardedVideoAvailable(1);
		Play.Tap("game_scene", "main_3");
		Play.Until(() => FortuneWheel.visible && Play.Scene("fortune_wheel").GetElementByName("btn_left").visible, "the wheel's video button");
		int spins = Play.P.unistorage.GetIntValueOrDefault("free_spins", 0);
		Play.Tap("fortune_wheel", "btn_left");
		Assert.Equal(spins + 1, Play.P.unistorage.GetIntValueOrDefault("free_spins", 0));
		Assert.Equal(1, Play.P.vo_fw_counter);
	}

	// Yesterday's login, saved; the next start shows the second day of the streak and "take" gives its bonus.
	[Fact] public void DailyBonus_NextDayStart_ShowsDialogAndTakeGivesDayTwoBonus() => Run(DailyBonusYesterday, DailyBonusToday);
	static void DailyBonusYesterday()
	{
		Play.Boot();
		Assert.False(MainGame.can_show_daily_bonus); // level 1: not shown
		Level(2);
		Play.P.last_day_bonus = GJCommon.GetYearDay() - 1;
		Play.P.unistorage.SetValue("free_spins", "0");
		Play.Quit();
	}
	static void DailyBonusToday()
	{
		Play.Boot();
		Assert.Equal(2, Play.P.days_in_row);
		Assert.Equal(1, Play.P.unistorage.GetIntValueOrDefault("free_spins", 0)); // the wheel's free spin is back
		Play.Until(() => DailyBonusDialog.visible && Play.Shown("daily_bonus"), "the daily bonus");
		int coins = Play.P.coins, bonus = MainGame.game_data.daily_bonuses.GetCurDayBonuses().coins;
		Assert.Equal(40, bonus);
		Assert.Equal(new[] { "20", "40", "60", "80", "2" }, Enumerable.Range(1, 5).Select(d => Play.Scene("daily_bonus").GetElementByName("txt_bonus_" + d).txt.text)); // what each day pays
		Play.Tap("daily_bonus", "take");
		Play.Until(() => !DailyBonusDialog.visible && Play.P.coins == coins + bonus, "the bonus");
	}

	// A day after the first play the day-1 reward window opens once; its button gives the reward.
	[Fact] public void DayReward_DayAfterFirstPlay_GivesDayOneReward() => Run(DayRewardBody);
	static void DayRewardBody()
	{
		Play.Boot();
		Play.Frames(30);
		Assert.Empty(Play.P.days_reward);
		int coins = Play.P.coins;
		Play.P.first_play_time -= 60 * 60 * 24;
		Play.Until(() => Play.Shown("simple_window"), "the day reward");
		Assert.Equal(new[] { 1 }, Play.P.days_reward);
		Play.Tap("simple_window", "button");
		Play.Until(() => Play.P.coins == coins + MainGame.game_data.day_reward.day_reward[0].coins, "the reward");
		Play.Wait(3);
		Assert.Equal(new[] { 1 }, Play.P.days_reward);
		Assert.False(Play.Shown("simple_window"));
	}

	// A save made by an older build: the next start shows the version reward; closing it gives the reward.
	[Fact] public void VersionReward_AfterUpdate_ClosingGivesReward() => Run(VersionRewardOldBuild, VersionRewardNewBuild);
	static void VersionRewardOldBuild()
	{
		Play.Boot();
		Play.Frames(30);
		Assert.Null(VersionRewardDialog.me);
		MainGame.cfg.build_ver = 1.042f;
		Play.Quit();
	}
	static void VersionRewardNewBuild()
	{
		Play.Boot();
		Play.Until(() => VersionRewardDialog.me != null && Play.Shown("quest_complete"), "the version reward");
		int coins = Play.P.coins;
		Play.Tap("quest_complete", "close");
		Play.Until(() => Play.P.coins == coins + 100, "the reward");
	}

	// A saved deposit of 20 crystals at 10 a day pays on a start a day after its last payout, not before; the last
	// payout removes it.
	[Fact] public void CrystalDeposit_PaysOnStartOncePerDayUntilExhausted() => Run(DepositSaved, DepositDay, DepositNotDue, DepositDay);
	static void DepositSaved()
	{
		Play.Boot();
		Play.P.cri_deposit.Add(new DepCrystal(20, 10, 0));
		Play.Quit();
	}
	static void DepositDay()
	{
		Play.Boot();
		int cri = Play.P.cri, total = Play.P.cri_deposit.Sum(d => d.total);
		Play.Tap("simple_window", "button");
		Play.Until(() => Play.P.cri == cri + 10 && !WindowStacker.opened, "the payout");
		Assert.Equal(total - 10, Play.P.cri_deposit.Sum(d => d.total));
		Play.Quit();
	}
	static void DepositNotDue()
	{
		Play.Boot();
		Play.Frames(30);
		Assert.False(Play.Shown("simple_window"));
		Play.P.cri_deposit[0].last_pay -= 60 * 60 * 24 + 1;
		Play.Quit();
	}

	// The store answers unpaid: nothing is given. With the store's test switch on and the order recorded as paid on
	// the server, the bank verifies, gives the crystals and confirms the payment.
	[Fact] public void Bank_BuyCrystals_UnpaidGivesNothing_PaidGivesAndConfirms() => Run(BankBody);
	static void BankBody()
	{
		Prime31.GoogleIABManager.purchaseSucceededEvent += p => { lock (Srv.Lock) Srv.PaidOrders.Add(p.orderId); };
		Play.Boot();
		Play.Tap("game_scene", "btn_cri");
		Play.Until(() => BankWindowNew.visible && Play.Shown("bank_new") && !Play.Scene("bank_new").GetElementByName("center_text").visible, "the bank");
		AtomDonatePrice pack = MainGame.prices.cri_price[0];
		int cri = Play.P.cri;
		Play.Tap("bank_new", "btn_0");
		Play.Wait(3);
		Assert.Equal(cri, Play.P.cri);
		Prime31.GoogleIAB.SetNextPurchaseSucceeds(true);
		Play.Tap("bank_new", "btn_0");
		Play.Until(() => Play.P.cri == cri + pack.count, "the crystals");
		Play.Until(() => { lock (Srv.Lock) return Srv.Payments.Any(x => x.UserId == Play.P.unique_id && x.ProductId == pack.prod_id && x.Confirmed); }, "the payment confirmed");
	}

	static void AddOffer(string item)
	{
		lock (Srv.Lock)
			Srv.Exclusives.Add((JsonObject)JsonNode.Parse(
				"{\"id\":5,\"sinceStartedMillis\":0,\"durationMillis\":86400000,\"attributes\":{\"type\":1,\"balanceOffer\":true},\"products\":[" + item + "]}"));
	}

	// Puts the offer's products on the server, starts, and opens the offer from its HUD icon.
	static void OpenOffer(string products)
	{
		AddOffer(products);
		Play.Boot();
		Play.Until(() => MainGame.game_data.GetCurrentSpecialOffer() != null && Play.Scene("game_scene").GetElementByName("so_back_1").visible, "the offer icon");
		Play.Tap("game_scene", "so_back_1");
		Play.Until(() => SpecialOfferDialog.visible && Play.Shown("special_offer_item"), "the offer");
	}

	// An exclusive offer on the server shows on the HUD; its item, bought for crystals, gives the reward and is
	// reported to the server, and stays used up at the next start.
	[Fact] public void SpecialOffer_FromServer_BuyForCrystals() => Run(SpecialOfferBody, SpecialOfferUsedUp);
	static void SpecialOfferBody()
	{
		OpenOffer("{\"id\":\"51\",\"name\":\"SO_1\",\"icon\":\"res_cri\",\"iconInAtlas\":true,\"customType\":2,\"price\":3,\"reward\":{\"c\":100}}");
		int cri = Play.P.cri, coins = Play.P.coins;
		Play.Tap("special_offer_item", "button");
		Assert.Equal(cri - 3, Play.P.cri);
		Assert.Equal(coins + 100, Play.P.coins);
		Play.Until(() => { lock (Srv.Lock) return Play.ServerUser().OffersBought.TryGetValue("51", out int n) && n == 1; }, "the server told");
		Play.Until(() => !SpecialOfferDialog.visible && MainGame.game_data.GetCurrentSpecialOffer() == null, "the offer used up");
		Play.Quit();
	}
	// An offer whose first slot is empty (null keeps an empty slot) opens and sells its item.
	[Fact] public void SpecialOffer_EmptyFirstSlot_OpensAndSells() => Run(SpecialOfferEmptySlotBody);
	static void SpecialOfferEmptySlotBody()
	{
		OpenOffer("null,{\"id\":\"52\",\"name\":\"SO_1\",\"icon\":\"res_cri\",\"iconInAtlas\":true,\"customType\":2,\"price\":3,\"reward\":{\"c\":100}}");
		int coins = Play.P.coins;
		Play.TapIn(Play.Scene("special_offer_item"), "button");
		Assert.Equal(coins + 100, Play.P.coins);
	}
	static void SpecialOfferUsedUp()
	{
		Play.Boot();
		Play.Until(() => RefFactory.exclusives_loaded, "the offers read at login");
		Play.Frames(30);
		Assert.Null(MainGame.game_data.GetCurrentSpecialOffer());
		Assert.False(Play.Scene("game_scene").GetElementByName("so_back_1").visible);
	}

	// A daily exclusive that the server names at login gives its gift at the first start of the day only.
	[Fact] public void DailyOffer_TwoStartsOneDay_GiftOnce() => Run(DailyOfferGranted, DailyOfferGift, DailyOfferUsedToday);
	static void DailyOfferGranted()
	{
		AddOffer("{\"id\":\"61\",\"name\":\"SO_1\",\"icon\":\"res_cri\",\"iconInAtlas\":true,\"customType\":2,\"daily\":true,\"reward\":{\"c\":50}}");
		Play.Boot();
		lock (Srv.Lock) Play.ServerUser().DailyExclusives["5"] = 1;
		Play.Quit();
	}
	static void DailyOfferGift()
	{
		Play.Boot();
		Play.Until(() => Play.Shown("daily_offer"), "the daily gift");
		Play.Quit();
	}
	static void DailyOfferUsedToday()
	{
		Play.Boot();
		Play.Until(() => RefFactory.exclusives_loaded && Play.P.dailyExclusives != null, "the offers read at login");
		Play.Frames(60);
		Assert.Equal(-1, Play.P.dailyExclusives["5"]);
		Assert.False(Play.Shown("daily_offer"));
	}

	// An offer item sold for real money: paid in the store and on the server, the success window gives the reward on
	// closing and the payment is confirmed.
	[Fact] public void SpecialOffer_BuyForMoney_GivesRewardAndConfirms() => Run(SpecialOfferMoneyBody);
	static void SpecialOfferMoneyBody()
	{
		AddOffer("{\"id\":\"52\",\"productId\":\"offer_pack_1\",\"name\":\"SO_2\",\"icon\":\"res_cri\",\"iconInAtlas\":true,\"customType\":0,\"reward\":{\"c\":300}}");
		lock (Srv.Lock) Srv.ProductsFile = Srv.ProductsFile.TrimEnd('#') + "|2:1:0:offer_pack_1#";
		Prime31.GoogleIABManager.purchaseSucceededEvent += p => { lock (Srv.Lock) Srv.PaidOrders.Add(p.orderId); };
		Play.Boot();
		Play.Until(() => Play.Scene("game_scene").GetElementByName("so_back_1").visible && MainGame.prices.has_data, "the offer icon");
		Play.Tap("game_scene", "so_back_1");
		Play.Until(() => Play.Shown("special_offer_item"), "the offer");
		int coins = Play.P.coins;
		Prime31.GoogleIAB.SetNextPurchaseSucceeds(true);
		Play.Tap("special_offer_item", "button");
		Play.Until(() => Play.Shown("simple_window"), "the success window");
		Play.Tap("simple_window", "button");
		Play.Until(() => Play.P.coins == coins + 300, "the reward");
		Play.Until(() => { lock (Srv.Lock) return Srv.Payments.Any(x => x.UserId == Play.P.unique_id && x.ProductId == "offer_pack_1" && x.Confirmed); }, "the payment confirmed");
	}

	// A bank_x preset (x2 on crystal_pack_1) doubles what the paid pack gives.
	[Fact] public void Presets_BankX2_DoublesPaidPack() => Run(BankX2Body);
	static void BankX2Body()
	{
		AddPreset(7, "modifier", "bank_x:2:0:crystal_pack_1:lvl,1");
		Prime31.GoogleIABManager.purchaseSucceededEvent += p => { lock (Srv.Lock) Srv.PaidOrders.Add(p.orderId); };
		Play.Boot();
		Play.Tap("game_scene", "btn_cri");
		Play.Until(() => Play.Shown("bank_new") && !Play.Scene("bank_new").GetElementByName("center_text").visible, "the bank");
		int cri = Play.P.cri;
		Assert.Equal(2, GamePreset.GetBestBankModifier("crystal_pack_1"));
		Prime31.GoogleIAB.SetNextPurchaseSucceeds(true);
		Play.Tap("bank_new", "btn_0");
		Play.Until(() => Play.P.cri == cri + 2 * MainGame.prices.GetProd("crystal_pack_1").count, "the doubled crystals");
	}

	static void AddPreset(int id, string key, string value)
	{
		lock (Srv.Lock)
			Srv.Presets.Add(new JsonObject { ["id"] = id, ["sinceStartedMillis"] = 0, ["durationMillis"] = 86400000, ["attributes"] = new JsonObject { [key] = value } });
	}

	// A server preset gives quest 8, a one-time offer for 2 crystals; the player closes it, which asks first.
	static void CloseOneTimeOffer()
	{
		AddPreset(1, "modifier", "give_quest:8");
		Play.Boot();
		Level(2);
		Play.Until(() => OneTimeOfferDialog.me != null && Play.Shown("special_offer_item"), "the one-time offer", 6000);
		Assert.True(Play.P.quests.IsQuestActive(8));
		Play.Tap("special_offer_item", "close");
	}

	// "No" brings the offer back; buying completes the quest and gives its reward.
	[Fact] public void OneTimeOffer_PresetQuest_CloseAsksThenBuyCompletes() => Run(OneTimeOfferBody);
	static void OneTimeOfferBody()
	{
		CloseOneTimeOffer();
		Play.Tap("delete_co_dlg", "button_no");
		Play.Until(() => OneTimeOfferDialog.me != null && Play.Shown("special_offer_item"), "the offer again");
		int cri = Play.P.cri, coins = Play.P.coins;
		Play.Tap("special_offer_item", "button");
		Assert.Equal(cri - 2, Play.P.cri);
		Assert.True(Play.P.quests.IsQuestComplete(8));
		Play.Until(() => OneTimeOfferDialog.me == null && Play.P.coins == coins + 150, "the reward");
	}

	// "Yes" ends the offer, and the windows queued after it open: the social window, from its HUD button.
	[Fact] public void OneTimeOffer_CloseYes_NextWindowOpens() => Run(OneTimeOfferYesBody);
	static void OneTimeOfferYesBody()
	{
		CloseOneTimeOffer();
		Play.Tap("delete_co_dlg", "button");
		Play.Until(() => OneTimeOfferDialog.me == null && !Play.P.quests.IsQuestActive(8) && GameGUI.hud_really_visible, "the offer gone");
		Play.Tap("game_scene", "main_2");
		Play.Until(() => Play.Shown("social_dialog"), "the social window");
	}

	// The bank's free-crystals button (preset videoOfferBank): no ad to show says so; with a video available, watching it
	// gives a crystal and starts the cooldown.
	[Fact] public void VideoOffer_BankFreeCrystals_NoAdThenWatchedGivesCrystal() => Run(VideoOfferBody);
	static void VideoOfferBody()
	{
		AddPreset(2, "type", "videoOfferBank");
		Play.Boot();
		Play.Tap("game_scene", "btn_cri");
		Play.Until(() => Play.Shown("bank_new") && Play.Scene("bank_new").GetElementByName("sp_offer").visible, "the free crystals button");
		int cri = Play.P.cri;
		Play.Tap("bank_new", "sp_offer");
		Play.Until(() => Play.Shown("simple_window"), "no ad notice");
		Play.Tap("simple_window", "button"); // the notice took the bank's place
		IronSource.SetRewardedVideoAvailable(1);
		HudBack();
		Play.Tap("game_scene", "btn_cri");
		Play.Tap("bank_new", "sp_offer");
		Assert.True(Play.P.vo_timer > GJCommon.GetNowTimestamp());
		Play.Tap("simple_window", "button");
		Play.Until(() => Play.P.cri == cri + 1, "the crystal");
	}

	// Server presets: a bank banner (picture from the server) shows from level 2 and opens the bank (a tap while it
	// still slides in is ignored); the exit banner shows on the back key and opens its link.
	[Fact] public void Presets_BankBannerOpensBank_ExitBannerOnBackKey() => Run(PresetBannersBody);
	static void PresetBannersBody()
	{
		AddPreset(3, "modifier", "bankbanner:pics.example/bank_en.png");
		AddPreset(4, "modifier", "exitbanner:pics.example/exit_en.png:site.example/promo");
		lock (Srv.Lock) Srv.Files["/bank_en.png"] = Srv.Files["/exit_en.png"] = new byte[] { 137, 80, 78, 71 };
		Play.Boot();
		Level(2);
		Play.Until(() => Play.Shown("banner"), "the bank banner", 6000);
		Play.TapIn(Play.Scene("banner"), "back", 3);
		Play.Tap("banner", "back");
		Play.Until(() => BankWindowNew.visible && Play.Shown("bank_new"), "the bank");
		Play.Tap("bank_new", "close");
		Play.Frames(200);
		Assert.False(Play.Shown("bank_new"), "the bank opened again");
		HudBack();
		Play.Until(() => !WindowStacker.opened && GamePreset.exitbanner.banner_all_loaded, "the exit banner loaded");
		PlayerLoopHost.PressKey(KeyCode.Escape);
		Play.Until(() => Play.Shown("banner"), "the exit banner");
		Play.Tap("banner", "back");
		Assert.Contains("http://site.example/promo", PlayerLoopHost.OpenedUrls);
	}

	// Without an exit banner the back key asks to quit; a second back key leaves that one dialog as it is.
	[Fact] public void BackKey_Twice_LeavesOneExitDialog() => Run(BackKeyBody);
	static void BackKeyBody()
	{
		Play.Boot();
		Play.Until(() => !WindowStacker.opened && GameGUI.hud_really_visible, "the map");
		PlayerLoopHost.PressKey(KeyCode.Escape);
		Play.Until(() => Play.Shown("simple_window"), "the exit dialog");
		SimpleWindow dialog = SimpleWindow.me;
		PlayerLoopHost.PressKey(KeyCode.Escape);
		Play.Frames(10);
		Assert.Same(dialog, SimpleWindow.me);
	}

	// Rate-us preset with a reward (Rate_5_star:item), shown once this build is the store's latest: rating gives the
	// item, opens the store page and is not asked again.
	[Fact] public void RateUs_RewardPreset_RateGivesItemOnce() => Run(RateUsBody);
	static void RateUsBody()
	{
		AddPreset(5, "modifier", "Rate_5_star:1003");
		lock (Srv.Lock) Srv.VersionsFile = "|||0.10.500";
		Play.Boot();
		Level(2);
		int chests = Play.P.resources.items.Where(i => i.item.id == 1003).Sum(i => i.count);
		Play.Until(() => RateUs.me != null && Play.Shown("rate_us"), "rate us", 6000);
		Play.Tap("rate_us", "rate_btn");
		Assert.Equal(chests + 1, Play.P.resources.items.Where(i => i.item.id == 1003).Sum(i => i.count));
		Assert.Contains(PlayerLoopHost.OpenedUrls, u => u.Contains("play.google.com"));
		Play.Until(() => RateUs.me == null, "closed");
		GamePreset.TryShowPresetRateWindow();
		Play.Wait(2);
		Assert.Null(RateUs.me);
	}

	// The fifth day of a streak gives the week bonus instead of the day bonus; a missed day starts the streak again.
	[Fact] public void DailyBonus_FifthDayGivesWeekBonus_MissedDayRestartsStreak() => Run(DailyBonusFourDays, DailyBonusFifthDay, DailyBonusAfterGap);
	static void DailyBonusFourDays()
	{
		Play.Boot();
		Level(2);
		Play.P.days_in_row = 4;
		Play.P.last_day_bonus = GJCommon.GetYearDay() - 1;
		Play.Quit();
	}
	static void DailyBonusFifthDay()
	{
		Play.Boot();
		Assert.Equal(5, Play.P.days_in_row);
		Play.Until(() => Play.Shown("daily_bonus"), "the daily bonus");
		int cri = Play.P.cri, coins = Play.P.coins;
		Play.Tap("daily_bonus", "take");
		Play.Until(() => !DailyBonusDialog.visible && Play.P.cri == cri + 2, "the week bonus");
		Assert.Equal(coins, Play.P.coins);
		Assert.Equal(1, Play.P.weeks_in_row);
		Play.P.last_day_bonus = GJCommon.GetYearDay() - 3;
		Play.Quit();
	}
	static void DailyBonusAfterGap()
	{
		Play.Boot();
		Assert.Equal(1, Play.P.days_in_row);
		Play.Until(() => Play.Shown("daily_bonus"), "the daily bonus");
	}

	// The store says paid but the server has no record of the order: nothing is given and the server counts an invalid
	// payment.
	[Fact] public void Bank_StorePaidButServerHasNoOrder_GivesNothing() => Run(BankUnverifiedBody);
	static void BankUnverifiedBody()
	{
		Play.Boot();
		Play.Tap("game_scene", "btn_cri");
		Play.Until(() => Play.Shown("bank_new") && !Play.Scene("bank_new").GetElementByName("center_text").visible, "the bank");
		int cri = Play.P.cri;
		Prime31.GoogleIAB.SetNextPurchaseSucceeds(true);
		Play.Tap("bank_new", "btn_0");
		Play.Until(() => { lock (Srv.Lock) return Play.ServerUser().InvalidPayments == 1; }, "the verify refused");
		Play.Until(() => Play.Shown("simple_window"), "the error");
		Play.Wait(3);
		Assert.Equal(cri, Play.P.cri);
		lock (Srv.Lock) Assert.DoesNotContain(Srv.Payments, x => x.UserId == Play.P.unique_id);
	}
}
