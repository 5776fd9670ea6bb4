using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Server;
using Xunit;

// Social jobs: social window, referral codes, Facebook, gifts and incomes, friend requests, leaderboards, PVP,
// Instagram, cloud save and device link.
public class SocialTests
{
	static User OtherUser(string id)
	{
		lock (ServerStandIn.State.Lock)
		{
			var u = new User { Id = id, InviteRefcode = "CODE" + id, Token = "t" };
			ServerStandIn.State.Users[id] = u;
			ServerStandIn.State.RefCodes[u.InviteRefcode] = new RefCode { Code = u.InviteRefcode, Reftype = "invite", Owner = id };
			return u;
		}
	}

	// Closes the windows of that scene until none is left (the stacker may have queued several).
	static void CloseAll(string scene, string button = "close")
	{
		for (int i = 0; i < 12 && Play.Shown(scene); i++) { Play.Tap(scene, button); Play.Frames(150); }
		Assert.False(Play.Shown(scene));
	}

	static void OpenSocial()
	{
		Play.Tap("game_scene", "main_2");
		Play.Until(() => Play.Shown("social_dialog"), "social window");
	}

	[Fact] public void Social_OpenWindow_ShowsOwnCode() => Play.Isolated(OpenWindow);
	static void OpenWindow()
	{
		Play.Boot();
		OpenSocial();
		Play.Until(() => Play.P.ref_code != "", "own code from the server");
		Assert.Equal(Play.ServerUser().InviteRefcode, Play.P.ref_code);
		string support = null;
		bool shown = false;
		UnityEngine.Application.logMessageReceived += (c, st, t) => { if (c.StartsWith("[GGSupport] Load ")) support = c; shown |= c == "[GGSupport] Show"; };
		Play.Tap("social_dialog", "btn_mail");
		Assert.Equal("[GGSupport] Load http://support-widget.example/knowledge/" + (int)GGSupportNS.GameIdentificator.FableKingdom, support);
		Play.Until(() => shown, "the support page shown");
		Play.Tap("social_dialog", "close");
		Play.Until(() => !Play.Shown("social_dialog"), "closed");
	}

	static readonly JsonObject invite = new JsonObject { ["id"] = "invite", ["useReward"] = new JsonObject { ["c"] = 77 }, ["ownerReward"] = new JsonObject { ["cr"] = 3 } };

	// Types a code into the code tab's keyboard.
	static void EnterCode(string code)
	{
		OpenSocial();
		Play.Until(() => Play.P.ref_code != "", "own code");
		Play.Tap("social_dialog", "btn_ok");
		UnityEngine.PlayerLoopHost.TypeText(code);
	}

	[Fact] public void RefCode_EnterFriendsCode_GivesUseReward() => Play.Isolated(RefCode);
	static void RefCode()
	{
		lock (ServerStandIn.State.Lock) ServerStandIn.State.Reftypes.Add(invite);
		try
		{
			User friend = OtherUser("friend-ref");
			Play.Boot();
			int coins = Play.P.coins;
			EnterCode(friend.InviteRefcode);
			Play.Until(() => Play.Shown("simple_window"), "reward window");
			Play.Tap("simple_window", "button");
			Play.Until(() => Play.P.coins == coins + 77, "reward coins");
			lock (ServerStandIn.State.Lock) Assert.Contains(Play.P.unique_id, ServerStandIn.State.RefCodes[friend.InviteRefcode].UsedBy);
		}
		finally { lock (ServerStandIn.State.Lock) ServerStandIn.State.Reftypes.Remove(invite); }
	}

	[Fact] public void RefCode_EnterOwnCode_ErrorAndNoReward() => Play.Isolated(OwnCode);
	static void OwnCode()
	{
		lock (ServerStandIn.State.Lock) ServerStandIn.State.Reftypes.Add(invite);
		try
		{
			Play.Boot();
			Play.Until(() => Play.P.ref_code != "", "own code");
			int coins = Play.P.coins, uses = ServerStandIn.State.Calls.Count(c => c == "/ref-code/use");
			EnterCode(Play.P.ref_code);
			Play.Until(() => { lock (ServerStandIn.State.Lock) return ServerStandIn.State.Calls.Count(c => c == "/ref-code/use") > uses; }, "code sent");
			Play.Until(() => Play.Shown("simple_window"), "error window");
			Play.Tap("simple_window", "close");
			Play.Wait(8);
			Assert.Equal(coins, Play.P.coins);
			lock (ServerStandIn.State.Lock) Assert.Empty(ServerStandIn.State.RefCodes[Play.P.ref_code].UsedBy);
		}
		finally { lock (ServerStandIn.State.Lock) ServerStandIn.State.Reftypes.Remove(invite); }
	}

	// A friend used my code while I was away: on the next start I get the owner's reward once.
	[Fact] public void RefCode_MyCodeUsedByFriend_OwnerRewardOnce() => Play.Isolated(CodeUsed, OwnerReward);
	static void CodeUsed()
	{
		Play.Boot();
		lock (ServerStandIn.State.Lock) Play.ServerUser().ReferralIncomes["invite"] = new List<string> { "friend-ref" };
		Play.Quit();
	}
	static void OwnerReward()
	{
		lock (ServerStandIn.State.Lock) ServerStandIn.State.Reftypes.Add(invite);
		try
		{
			Play.Boot();
			int cri = Play.P.cri;
			Play.Until(() => Play.Shown("simple_window"), "owner reward window");
			Play.Tap("simple_window", "button");
			Play.Until(() => Play.ServerUser().ReferralIncomes.Count == 0, "reward accepted");
			Play.Until(() => Play.P.cri == cri + 3, "owner reward");
			Play.Wait(8);
			Assert.Equal(cri + 3, Play.P.cri);
		}
		finally { lock (ServerStandIn.State.Lock) ServerStandIn.State.Reftypes.Remove(invite); }
	}

	const string FB_USER = "{\"id\":\"100\",\"name\":\"Ann\",\"friends\":[{\"id\":\"101\",\"name\":\"Bob\",\"installed\":true},{\"id\":\"102\",\"name\":\"Cy\",\"installed\":false}]}";

	// Runs the bodies with the Facebook stand-in signing in as Ann (friends Bob, who plays, and Cy).
	static void WithFacebook(params Action[] bodies)
	{
		Environment.SetEnvironmentVariable("FB_LOCAL_USER", FB_USER);
		try { Play.Isolated(bodies); }
		finally { Environment.SetEnvironmentVariable("FB_LOCAL_USER", null); }
	}

	// The server forgets links and requests of Ann's Facebook id left by earlier tests (one server for all).
	static void ForgetAnn()
	{
		lock (ServerStandIn.State.Lock)
		{
			ServerStandIn.State.Links.Remove("facebook:100");
			foreach (var r in ServerStandIn.State.SocialRequests.Values.Where(r => r.Owner == "100").ToList()) ServerStandIn.State.SocialRequests.Remove(r.Id);
		}
	}

	// Bob plays on his own device, linked to his Facebook id 101.
	static User Bob()
	{
		User bob = OtherUser("bob-" + Guid.NewGuid().ToString("N"));
		lock (ServerStandIn.State.Lock) { bob.SocialData = bob.Id + ",Bob,"; ServerStandIn.State.Links["facebook:101"] = bob.Id; }
		return bob;
	}

	static void ConnectFacebook()
	{
		OpenSocial();
		Play.Until(() => Play.P.ref_code != "", "own code");
		Play.Tap("social_dialog", "btn_share");
		Play.Until(() => Play.P.unistorage.GetIntValueOrDefault("fb_have_conected", 0) == 1, "facebook connected");
	}

	[Fact] public void Facebook_Connect_LinksAccountAndLoadsFriends() => WithFacebook(FbConnect);
	static void FbConnect()
	{
		ForgetAnn();
		User bob = Bob();
		Play.Boot();
		int cri = Play.P.cri;
		ConnectFacebook();
		Play.Until(() => GJSocial.fb_playing_friends.ToList().Count == 1, "friends list");
		Play.Until(() => Play.ServerUser().SocialData != null, "social context");
		Play.Until(() => { lock (ServerStandIn.State.Lock) return ServerStandIn.State.Links.GetValueOrDefault("facebook:100") == Play.P.unique_id; }, "link");
		Play.Tap("social_dialog", "close");
		Play.Frames(300);
		Assert.False(Play.Shown("social_dialog"), "one social window"); // the friends requests after connecting don't open more
		Play.Until(() => Play.P.cri == cri + MainGame.game_data.fb_con_rew.cri, "connect reward " + cri + " -> " + Play.P.cri);
		Assert.StartsWith(Play.P.unique_id + ",Ann", Play.ServerUser().SocialData);
		Assert.True(Play.P.fb_friends_playing.Contains("101"));
	}

	// J40: quest 10's "Post on Facebook" row has its button, and the post it makes counts the objective.
	[Fact] public void Quest10_PostOnFacebook_CountsObjective() => WithFacebook(PostQuest);
	static void PostQuest()
	{
		ForgetAnn();
		Play.Boot();
		ConnectFacebook();
		CloseAll("social_dialog");
		Play.P.quests.AddQuestByID(10); // given once the connect quest 9 is done
		QuestBar.Redraw();
		MapTests.Drag(new UnityEngine.Vector2(40, 360), new UnityEngine.Vector2(40, 460)); // the quest bar scrolled to its fourth row
		Play.Frames(30);
		ProgressTests.OpenQuestFromBar(10);
		Play.TapIn(ProgressTests.QuestRow(1), "btn_donate");
		Play.Until(() => Play.P.quests.IsQuestObjectiveComplete(10, 1), "the post counted", 300);
	}

	[Fact] public void Facebook_ConnectWithoutLocalUser_IsCancelled() => Play.Isolated(FbCancel);
	static void FbCancel()
	{
		Play.Boot();
		int cri = Play.P.cri;
		OpenSocial();
		Play.Until(() => Play.P.ref_code != "", "own code");
		Play.Tap("social_dialog", "btn_share");
		Play.Wait(3);
		Assert.Equal(0, Play.P.unistorage.GetIntValueOrDefault("fb_have_conected", 0));
		Assert.Equal(cri, Play.P.cri);
		Assert.False(GJSocial.fb_enabled);
	}

	// The friends tab opens where the tutorial points at the Facebook login.
	static void OpenFriendsTab()
	{
		GameGUI.ShowTutorialArrowGUI("social_window_fb_login");
		OpenSocial();
		Play.Until(() => Play.Scene("social_dialog").GetElementByName("send_btn").visible, "friends tab with gifts");
	}

	// The tab buttons switch between the code tab and the friends tab; the current one is shown pressed.
	[Fact] public void Social_TabButtons_SwitchTabs() => Play.Isolated(SocialTabs);
	static void SocialTabs()
	{
		Play.Boot();
		OpenSocial();
		GJGUIElement El(string name) => Play.Scene("social_dialog").GetElementByName(name);
		Play.Tap("social_dialog", "tab_friends");
		Play.Until(() => El("fr_btn_fb").visible && !El("btn_ok").visible, "friends tab");
		Assert.Equal("i_button_pink_s_02", El("tab_friends").spr.atlas.elements[El("tab_friends").spr.index].name);
		Play.Tap("social_dialog", "tab_code");
		Play.Until(() => El("btn_ok").visible && !El("fr_btn_fb").visible, "code tab");
	}

	// Connecting from the friends tab: the friends tab stays, without the code tab's parts drawn over it.
	[Fact] public void Facebook_ConnectFromFriendsTab_StaysOnFriendsTab() => WithFacebook(FbFromFriends);
	static void FbFromFriends()
	{
		ForgetAnn();
		Play.Boot();
		OpenSocial();
		GJGUIElement El(string name) => Play.Scene("social_dialog").GetElementByName(name);
		Play.Tap("social_dialog", "tab_friends");
		Play.Until(() => El("fr_btn_fb").visible && !El("btn_ok").visible, "friends tab");
		Play.Tap("social_dialog", "fr_btn_fb");
		Play.Until(() => Play.P.unistorage.GetIntValueOrDefault("fb_have_conected", 0) == 1, "facebook connected");
		Play.Frames(30);
		Assert.False(El("btn_ok").visible, "the code button on the friends tab");
	}

	[Fact] public void Gift_SendToPlayingFriend_BecomesTheirIncome() => WithFacebook(GiftSend);
	static void GiftSend()
	{
		ForgetAnn();
		User bob = Bob();
		Play.Boot();
		ConnectFacebook();
		Play.Until(() => GJSocial.fb_playing_friends.ToList().Count == 1 && GJSocial.fb_playing_friends.friends[0].ingame_id == bob.Id, "Bob plays");
		CloseAll("social_dialog");
		OpenFriendsTab();
		Play.Tap("social_dialog", "send_btn");
		Play.Until(() => Play.Shown("giftitems"), "gifts");
		var slots = (List<GJGUIScene>)typeof(GiftItemsDialog).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GiftItemsDialog.me);
		Play.TapIn(slots[0], "send_gift");
		Play.Until(() => Play.Shown("friendselection"), "friend selection");
		Play.Tap("gift_friend", "btn_donate");
		Play.Until(() => { lock (ServerStandIn.State.Lock) return bob.Incomes.Count == 1; }, "gift on the server");
		lock (ServerStandIn.State.Lock)
		{
			Assert.Equal("gift", bob.Incomes[0]["type"].ToString());
			Assert.Contains(ServerStandIn.State.Gifts, g => g.From == Play.P.unique_id && g.To == bob.Id);
		}
	}

	// A second gift given while the first is still on its way: each friend gets one.
	[Fact] public void Gift_TwoSentAtOnce_EachFriendGetsOne() => Play.Isolated(GiftTwo);
	static void GiftTwo()
	{
		User bob = OtherUser("bob-" + Guid.NewGuid().ToString("N")), eve = OtherUser("eve-" + Guid.NewGuid().ToString("N"));
		Play.Boot();
		MainGame.RefFactory.AddGiftToSend(new Gift { ingame_id = bob.Id, gift_id = 2 });
		MainGame.RefFactory.AddGiftToSend(new Gift { ingame_id = eve.Id, gift_id = 2 });
		Play.Until(() => RefFactory.gifts_to_send.Count == 0, "gifts sent");
		Play.Wait(2);
		lock (ServerStandIn.State.Lock) { Assert.Single(bob.Incomes); Assert.Single(eve.Incomes); }
	}

	[Fact] public void Income_GiftAndResources_AcceptedOnNextStart() => Play.Isolated(IncomeSent, IncomeAccept);
	static void IncomeSent()
	{
		Play.Boot();
		lock (ServerStandIn.State.Lock)
		{
			Play.ServerUser().Incomes.Add(new JsonObject { ["id"] = "in-res", ["type"] = "res", ["msg"] = "", ["attributes"] = new JsonObject(), ["items"] = new JsonObject { ["coins"] = 40 } });
			Play.ServerUser().Incomes.Add(new JsonObject { ["id"] = "in-gift", ["type"] = "gift", ["msg"] = "",
				["attributes"] = new JsonObject { ["gift_id"] = "2", ["socialdata"] = "bob-1,Bob," }, ["items"] = new JsonObject() });
		}
		Play.Quit();
	}
	static void IncomeAccept()
	{
		Play.Boot();
		int coins = Play.P.coins, gems = Play.P.resources.GetItemsCount(1005);
		Play.Until(() => Play.Shown("friendselection"), "received gift");
		Play.Tap("gift_friend", "btn_donate");
		Play.Until(() => Play.ServerUser().Incomes.Count(x => x["id"].ToString() == "in-gift") == 0, "gift accepted");
		CloseAll("friendselection");
		Play.Until(() => Play.Shown("simple_window"), "income window");
		Play.Tap("simple_window", "button");
		Play.Until(() => Play.ServerUser().Incomes.Count == 0, "income accepted");
		Play.Until(() => Play.P.coins == coins + 40 && Play.P.resources.GetItemsCount(1005) == gems + 1, "income given");
	}

	// An income of a type this build doesn't know, ahead of a resource income: the resources still come.
	[Fact] public void Income_UnknownTypeFirst_LaterIncomeGiven() => Play.Isolated(IncomeOddSent, IncomeOddAccept);
	static void IncomeOddSent()
	{
		Play.Boot();
		lock (ServerStandIn.State.Lock)
		{
			Play.ServerUser().Incomes.Add(new JsonObject { ["id"] = "in-odd", ["type"] = "odd", ["msg"] = "", ["attributes"] = new JsonObject(), ["items"] = new JsonObject() });
			Play.ServerUser().Incomes.Add(new JsonObject { ["id"] = "in-res", ["type"] = "res", ["msg"] = "", ["attributes"] = new JsonObject(), ["items"] = new JsonObject { ["coins"] = 40 } });
		}
		Play.Quit();
	}
	static void IncomeOddAccept()
	{
		Play.Boot();
		int coins = Play.P.coins;
		Play.Until(() => Play.Shown("simple_window"), "income window");
		Play.Tap("simple_window", "button");
		Play.Until(() => Play.P.coins == coins + 40, "income given");
	}

	[Fact] public void Leaderboard_TakePartAndExchangeOrder_SubmitsScore() => Play.Isolated(Leaderboard);
	static void Leaderboard()
	{
		var lb = new JsonObject { ["id"] = 7, ["sinceStartedMillis"] = 1000, ["durationMillis"] = 86400000, ["action"] = "orders", ["target"] = 0,
			["localizedStrings"] = new JsonObject(), ["attributes"] = new JsonObject { ["orders_id"] = "1,2,3,4", ["rewards_id"] = "1,1;10,2" } };
		lock (ServerStandIn.State.Lock) ServerStandIn.State.Leaderboards.Add(lb);
		try { Play.Boot(); LeaderboardPlay(); }
		finally { lock (ServerStandIn.State.Lock) ServerStandIn.State.Leaderboards.Remove(lb); }
	}
	static void LeaderboardPlay()
	{
		Play.Until(() => Play.P.leaderbords.GetLiveLeaderbord() != null, "leaderboard list");
		GameGUI.ShowLeaderboard(); // what the HUD crown (from level 20) and the banner open
		Play.Until(() => Play.Shown("leaderboard"), "leaderboard");
		Play.Tap("leaderboard", "btn_take_part");
		UnityEngine.PlayerLoopHost.TypeText("Anna");
		Play.Until(() => Play.P.leaderbords.cur_leaderbord?.nick_name == "Anna", "taking part");
		Play.Tap("leaderboard", "btn_3");
		int items = Play.P.resources.GetItemsCount(1003);
		var orders = (List<GJGUIScene>)typeof(LeaderboardDialog).GetField("orders_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LeaderboardDialog.me);
		Play.TapIn(orders[0], "button");
		Play.Until(() => { lock (ServerStandIn.State.Lock) return ServerStandIn.State.Board(7).Any(x => x.UserId == Play.P.unique_id && x.Value == 5 && x.Name == "Anna"); }, "score on the server");
		Assert.Equal(items - 1, Play.P.resources.GetItemsCount(1003));
		lock (ServerStandIn.State.Lock) Assert.Subset(ServerStandIn.State.Calls.ToHashSet(), new HashSet<string> { "/leaderboard/GLOBAL", "/leaderboard/FRIEND" }); // the top and near lists
	}

	// Two orders only, a place reward and a score reward: each reward button lists its own kind, and the orders tab's
	// timer ticks over the two slots.
	[Fact] public void Leaderboard_TwoOrders_RewardListsAndOrdersTimer() => Play.Isolated(LeaderboardTwoOrders);
	static void LeaderboardTwoOrders()
	{
		var lb = new JsonObject { ["id"] = 8, ["sinceStartedMillis"] = 1000, ["durationMillis"] = 86400000, ["action"] = "orders", ["target"] = 0,
			["localizedStrings"] = new JsonObject(), ["attributes"] = new JsonObject { ["orders_id"] = "1,2", ["rewards_id"] = "1:1,1;10,2" } };
		lock (ServerStandIn.State.Lock) ServerStandIn.State.Leaderboards.Add(lb);
		try
		{
			Play.Boot();
			Play.Until(() => Play.P.leaderbords.GetLiveLeaderbord() != null, "leaderboard list");
			GameGUI.ShowLeaderboard();
			Play.Until(() => Play.Shown("leaderboard"), "leaderboard");
			Play.Tap("leaderboard", "btn_take_part");
			UnityEngine.PlayerLoopHost.TypeText("Anna");
			Play.Until(() => Play.P.leaderbords.cur_leaderbord?.nick_name == "Anna", "taking part");
			Play.Tap("leaderboard", "btn_1");
			var rewards = (List<LeadreBordRew>)typeof(LeaderboardDialog).GetField("rewards_list", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LeaderboardDialog.me);
			Play.Tap("leaderboard", "btn_rew_0"); // "Rank rewards"
			Assert.Equal((1, -1), (rewards.Single().start_place, rewards.Single().score_count));
			Play.Tap("leaderboard", "btn_rew_1"); // "My progress"
			Assert.Equal((-1, 10), (rewards.Single().start_place, rewards.Single().score_count));
			Play.Tap("leaderboard", "btn_3");
			Play.Wait(3);
		}
		finally { lock (ServerStandIn.State.Lock) ServerStandIn.State.Leaderboards.Remove(lb); }
	}

	// Runs a server task to its end (the PVP league has no caller in src: its tasks are the job).
	static T Run<T>(T task) where T : AppServer.AbstractClientTask
	{
		bool done = false, ok = false;
		task.taskComplete += t => done = ok = true;
		task.taskFault += t => done = true;
		task.start();
		Play.Until(() => done, task.GetType().Name);
		Assert.True(ok, task.GetType().Name + " faulted");
		return task;
	}

	// J44: the PVP tasks send the pvp id and read the player's entry and the league; rename and reward complete.
	[Fact] public void Pvp_ScoreLeagueRenameReward_AgainstServer() => Play.Isolated(Pvp);
	static void Pvp()
	{
		Play.Boot();
		lock (ServerStandIn.State.Lock) ServerStandIn.State.Board(900).Add(new Score { UserId = Play.P.unique_id, Name = "Anna", Value = 20 });
		var mine = Run(new AppServer.PVPScoreTask(900, "Anna")).positionInfo;
		Assert.Equal((1, 20, "Anna", true), (mine.position, mine.score, mine.name, mine.isOwner));
		Assert.Equal(20, Run(new AppServer.PVPLeagueTask(900, "Anna")).Users.Single().score);
		Run(new AppServer.PVPRenameTask("Zed"));
		Run(new AppServer.PVPRewardTask(900));
	}

	// The quest buttons' handlers (QuestDialog objectives 79 and 80; no quest of that kind in the data): log-in opens
	// Instagram's authorize page, whose redirect has the server give the token as an income; the follow is then seen.
	[Fact] public void Instagram_LoginGivesToken_FollowIsSeen() => Play.Isolated(Instagram);
	static void Instagram()
	{
		lock (ServerStandIn.State.Lock) ServerStandIn.State.InstagramAccounts["1310702856"] = "jaltario";
		Play.Boot();
		GJInstagram.check_login = true;
		GJInstagram.Login();
		Play.Until(() => GJInstagram.instagram_token != "" && Play.ServerUser().Incomes.Count == 0, "token income");
		Assert.Equal(GJInstagram.instagram_token, UnityEngine.PlayerPrefs.GetString("instagram_token"));
		bool followed = false;
		UnityEngine.Application.logMessageReceived += (c, st, t) => followed |= c == "OnJaltarioSubscribed";
		GJInstagram.Save();
		GJInstagram.FollowIG();
		Play.Until(() => followed, "the follow seen");
		Assert.False(GJInstagram.check_folow);
	}

	// Ann's Facebook id is linked to another player X whose cloud save has more xp: connecting shows the choice.
	static User LinkedElsewhere()
	{
		User x = OtherUser("x-" + Guid.NewGuid().ToString("N"));
		Play.Until(() => { lock (ServerStandIn.State.Lock) return ServerStandIn.State.Storages.Any(s => s.Owner == Play.P.unique_id); }, "own cloud save");
		lock (ServerStandIn.State.Lock)
		{
			Storage mine = ServerStandIn.State.Storages.Last(s => s.Owner == Play.P.unique_id);
			var theirs = new Storage { Id = ServerStandIn.State.NewId("st"), Owner = x.Id, Updated = mine.Updated + 1, Buckets = new Dictionary<string, string>(mine.Buckets) };
			theirs.Buckets["xp"] = "100";
			ServerStandIn.State.Storages.Add(theirs);
			ServerStandIn.State.Links["facebook:100"] = x.Id;
		}
		ConnectFacebook();
		CloseAll("social_dialog");
		Play.Until(() => Play.Shown("storage_dialog"), "local or cloud save");
		return x;
	}

	// Two cloud saves put one after the other: each storage holds its own save and xp.
	[Fact] public void CloudSave_TwoPutsAtOnce_EachKeepsItsOwnData() => Play.Isolated(CloudTwoPuts);
	static void CloudTwoPuts()
	{
		Play.Boot();
		MainGame.RefFactory.StoragePut(new CloudStorageData { data = "save-a", xp = 11 }, null);
		MainGame.RefFactory.StoragePut(new CloudStorageData { data = "save-b", xp = 22 }, null);
		List<Storage> Puts() { lock (ServerStandIn.State.Lock) return ServerStandIn.State.Storages.Where(s => s.Owner == Play.P.unique_id && s.Buckets.GetValueOrDefault("sdata", "").StartsWith("save-")).ToList(); }
		Play.Until(() => Puts().Count == 2, "two cloud saves");
		Assert.Equal(new[] { "save-a:11", "save-b:22" }, Puts().Select(s => s.Buckets["sdata"] + ":" + s.Buckets["xp"]).OrderBy(x => x));
	}

	[Fact] public void CloudSave_KeepLocal_LinksFacebookToThisPlayer() => WithFacebook(CloudLocal);
	static void CloudLocal()
	{
		ForgetAnn();
		Play.Boot();
		LinkedElsewhere();
		Play.Tap("storage_dialog", "button_local");
		Play.Until(() => { lock (ServerStandIn.State.Lock) return ServerStandIn.State.Links["facebook:100"] == Play.P.unique_id; }, "link to this player");
		Play.Wait(2);
		Assert.False(Player.player_save_disabled);
		Assert.False(Play.Shown("simple_window"));
		OpenSocial();
	}

	[Fact] public void CloudSave_TakeRemote_SavesItAndAsksRestart() => WithFacebook(CloudRemote);
	static void CloudRemote()
	{
		ForgetAnn();
		Play.Boot();
		User x = LinkedElsewhere();
		WindowStacker.OpenWindow(LevelUpDialog.OpenWindow); // queued behind the choice, as at a start
		Play.Tap("storage_dialog", "button_remote");
		Play.Until(() => Play.Shown("simple_window") && Player.player_save_disabled, "restart asked");
		Play.Wait(2);
		Assert.True(Play.Shown("simple_window") && !Play.Shown("level_up"), "the restart window stays on top");
		lock (ServerStandIn.State.Lock) Assert.Equal(x.Id, ServerStandIn.State.Links["facebook:100"]);
	}

	// Ann invites her friends who don't play (Cy); once Cy plays he counts as a friend brought in (the reward strip
	// of the friends tab is kept hidden by SocialWindow.ShowAllFriendElement, so its get_N can't be tapped).
	[Fact] public void Facebook_InvitedFriendInstalls_CountsAsBroughtFriend() => WithFacebook(Invite, InvitedPlays);
	static void Invite()
	{
		ForgetAnn();
		Play.Boot();
		ConnectFacebook();
		CloseAll("social_dialog");
		OpenFriendsTab();
		Play.Tap("social_dialog", "fr_btn_fb");
		Play.Until(() => Play.P.fb_friends_invited.Contains("102"), "Cy invited");
		Play.Quit();
	}
	static void InvitedPlays()
	{
		Environment.SetEnvironmentVariable("FB_LOCAL_USER", FB_USER.Replace("false", "true"));
		Play.Boot();
		OpenFriendsTab(); // signs in to Facebook again
		Play.Until(() => Play.P.fb_friends_playing.Contains("102"), "Cy plays");
		Play.Frames(30);
		Assert.Equal(1, Play.P.unistorage.GetIntValueOrDefault("friends_count", 0));
		Assert.False(Play.P.fb_friends_invited.Contains("102"));
		Assert.False(Play.Scene("social_dialog").GetElementByName("get_1").visible);
	}
}
