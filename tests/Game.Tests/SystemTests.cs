using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Settings, notifications, tutorial scripts, ambient life, updates, deep links, statistics and the server session.
public class SystemTests
{
	static Server.ServerState S => Server.ServerStandIn.State;
	static List<string> JavaCalls(string method) { lock (AndroidJavaObject.calls) return AndroidJavaObject.calls.Where(c => c.Contains(method)).ToList(); }

	// J48: the sound and music switches on the HUD options go to PlayerPrefs game_options and hold after a restart.
	[Fact] public void Options_SoundAndMusicOff_SurviveRestart() => Play.Isolated(SwitchOff, StaysOff);
	static void SwitchOff()
	{
		Play.Boot();
		Play.Tap("game_scene", "options");
		Play.Tap("game_scene", "b_snd");
		Play.Click(new Vector2(268, 42)); // b_music, where the slide has drawn it (x 240-296, y 14-70)
		Assert.False(Sound.sound_on);
		Assert.False(Sound.music_on);
		Assert.StartsWith("0,0,", PlayerPrefs.GetString("game_options"));
		Play.Quit();
	}
	static void StaysOff()
	{
		Play.Boot();
		Assert.False(Sound.sound_on);
		Assert.False(Sound.music_on);
		Assert.True(GameGUI.scene_main.GetElementByName("sound_off").visible);
		Play.Tap("game_scene", "options");
		Play.Tap("game_scene", "music_off");
		Assert.True(Sound.music_on);
	}

	// Started with sound off, the music waits for a source; switched off before the sound comes back, it stays silent.
	[Fact] public void Options_MusicOffWhileSoundOff_StaysSilentWhenSoundOn() => Play.Isolated(SoundOff, MusicOffThenSoundOn);
	static void SoundOff()
	{
		Play.Boot();
		Play.Tap("game_scene", "options");
		Play.Tap("game_scene", "b_snd");
		Play.Quit();
	}
	static void MusicOffThenSoundOn()
	{
		Play.Boot();
		Play.Tap("game_scene", "options");
		Play.Tap("game_scene", "b_music");
		Play.Tap("game_scene", "sound_off");
		Assert.True(Sound.sound_on);
		Assert.False(Sound.music_on);
		Play.Frames(30);
		var music = (AudioSource)typeof(Sound).GetField("music_as", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.False(music != null && music.isPlaying);
	}

	// J49: going to the background schedules local notifications, coming back clears them; the 48 h reminder is
	// left out when it falls at night (23:00 to 09:00 local time). The time zone sets the reminder's local hour.
	[Fact] public void Pause_SchedulesLocalNotifications_ResumeClearsThem() => Play.Isolated(Notifications);
	static void Notifications()
	{
		Play.Boot();
		var ids = (List<int>)typeof(MainGame).GetField("notificationIDs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainGame.instance);
		string tz = Environment.GetEnvironmentVariable("TZ");
		try
		{
			foreach (int hour in new[] { 3, 12 })
			{
				int offset = ((hour - DateTime.UtcNow.AddSeconds(172800).Hour) % 24 + 36) % 24 - 12;
				Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
				TimeZoneInfo.ClearCachedData();
				int n0 = JavaCalls("setNotification").Count;
				PlayerLoopHost.SendPause(true);
				Play.Frames(2);
				var set = JavaCalls("setNotification").Skip(n0).ToList();
				Assert.Equal(hour == 12, set.Any(c => c.Contains("," + 172800000L + ",")));
				Assert.Equal(set.Count, ids.Count);
				int c0 = JavaCalls("clearNotifications").Count;
				PlayerLoopHost.SendPause(false);
				Play.Frames(2);
				Assert.Empty(ids);
				Assert.True(JavaCalls("clearNotifications").Count > c0);
			}
		}
		finally { Environment.SetEnvironmentVariable("TZ", tz); TimeZoneInfo.ClearCachedData(); }
	}

	// J50: a new player runs the data's tutorial script 1000: the fairy speaks, an arrow points to the shop, and once
	// the cottage is placed the fairy speaks again and the tutorial ends; the end is saved, so the next start neither
	// runs it again nor shows the tutorial.
	[Fact] public void Tutorial_Script1000_GuidesToCottageAndEndsForGood() => Play.Isolated(TutorialEnds, TutorialStaysOff);
	static void TutorialEnds()
	{
		Play.Boot(tutorial: true);
		Play.Tap("sp_bubble_1", "button");
		Play.Until(() => GameGUI.tutorial_arrow_tid == "shop", "arrow to the shop");
		Play.Tap("game_scene", "shop");
		Assert.DoesNotContain(Play.ShopCell(1).elements, e => e.is_text_field && e.go.GetComponent<exSpriteFont>().text
			.StartsWith(GJL.L("TUT_HELLO").Substring(0, 10))); // no label of the card keeps the fairy's words
		Play.TapIn(Play.ShopCell(1), "back");
		Play.Tap("move_co", "ok");
		Play.Until(() => Play.Shown("sp_bubble_1"), "the fairy on the cottage");
		Assert.True(Play.P.tutorial_active);
		Play.Tap("sp_bubble_1", "button");
		Play.Until(() => !Play.P.tutorial_active, "tutorial ended");
		Assert.DoesNotContain(GameScriptEngine.running, s => s.id == 1000);
		Play.Quit();
	}
	static void TutorialStaysOff()
	{
		Play.Boot();
		Assert.False(Play.P.tutorial_active);
		Play.Until(() => !Play.P.need_restore_gamescripts && GameScriptEngine.running.Count == 0, "saved scripts restored, none running");
		Assert.Equal(2, Play.P.session_count);
	}

	// A saved running script whose id the data no longer has (a script an update took out) is left out at the next
	// start, which loads without an error.
	[Fact] public void Script_SavedIdGoneFromData_NextStartLoadsWithoutIt() => Play.Isolated(UnknownScriptSaved, TutorialStaysOff);
	static void UnknownScriptSaved()
	{
		Play.Boot();
		GameScriptEngine.running.Add(new GameScript { id = 999, options = 1 });
		Play.Quit();
	}

	// Killed right after the tutorial (no quit): its end was saved while script 1000 still ran, so the next start
	// resumes it at its last step, and it ends without an error.
	[Fact] public void Tutorial_KilledRightAfterItsEnd_NextStartEndsIt() => Play.Isolated(TutorialEndsKilled, TutorialStaysOff);
	static void TutorialEndsKilled() => Play.Boot();

	// J52: the server's versions file is read at start; a "newVersion" preset newer than the build opens the
	// new-version window, whose button sends the player to the store; a forced one can't be closed. It is not
	// shown in a new player's tutorial, so the player has played once before.
	[Fact] public void NewVersion_ServerPreset_OpensWindowAndStore_ForcedStays() => Play.Isolated(PlayedOnce, NewVersion, ForcedVersion);
	static void PlayedOnce() { Play.Boot(); Play.Quit(); }
	static void NewVersion() => VersionPrompt(false);
	static void ForcedVersion() => VersionPrompt(true);
	static void VersionPrompt(bool forced)
	{
		lock (S.Lock)
		{
			S.VersionsFile = "|||99.0.0|http://store.example/fk";
			S.Presets.Add(new JsonObject { ["id"] = 7, ["sinceStartedMillis"] = 0, ["durationMillis"] = -1,
				["attributes"] = new JsonObject { ["type"] = "newVersion", ["data"] = "{\"version\":\"99.0.0\",\"forced\":" + (forced ? "true" : "false") + "}" } });
		}
		try
		{
			Play.Boot();
			Assert.Equal(MainGame.VersionToFloat("99.0.0"), AssetsVer.LAST_BUILD_VERSION);
			Play.Until(() => Play.Shown("simple_window"), "new version window");
			Assert.Equal(!forced, Play.Scene("simple_window").GetElementByName("close").visible);
			Play.Tap("simple_window", "button");
			Assert.Contains(PlayerLoopHost.OpenedUrls, u => u.Contains("play.google.com"));
			if (!forced) { Play.Tap("simple_window", "close"); Play.Until(() => !Play.Shown("simple_window"), "closed"); }
		}
		finally { lock (S.Lock) { S.VersionsFile = ""; S.Presets.Clear(); } }
	}

	// J53: a launch link ".../bank" opens the crystal bank; ".../refcode/CODE" uses the friend's code on the server.
	[Fact] public void DeepLink_BankLink_OpensBank() => Play.Isolated(BankLink);
	static void BankLink()
	{
		AndroidJavaObject.answers["com.valnelin.utils.GameHelper.getLaunchUri"] = "fk://game/bank";
		Play.Boot();
		Play.Until(() => Play.Shown("bank_new"), "bank");
	}

	[Fact] public void DeepLink_RefcodeLink_UsesCode() => Play.Isolated(RefLink, RefLinkNextStart);
	static void RefLink()
	{
		lock (S.Lock) S.RefCodes["DLCODE"] = new Server.RefCode { Code = "DLCODE", Reftype = "invite", Owner = "dl-friend" };
		AndroidJavaObject.answers["com.valnelin.utils.GameHelper.getLaunchUri"] = "fk://game/refcode/DLCODE";
		int uses = RefUses();
		Play.Boot();
		Play.Until(() => { lock (S.Lock) return S.RefCodes["DLCODE"].UsedBy.Contains(Play.P.unique_id); }, "code used");
		Play.Frames(300);
		Assert.Equal(uses + 1, RefUses()); // used once: no REF_USE_ERROR from a second use
		Play.Quit();
	}
	static void RefLinkNextStart()
	{
		int uses = RefUses();
		Play.Boot();
		Play.Frames(300);
		Assert.Equal(uses, RefUses());
	}
	static int RefUses() { lock (S.Lock) return S.Calls.Count(c => c.EndsWith("/ref-code/use")); }

	// An unknown launch link opens nothing; the error is reported to the server's /log.
	[Fact] public void DeepLink_UnknownLink_ReportedOnly() => Play.Isolated(UnknownLink);
	static void UnknownLink()
	{
		AndroidJavaObject.answers["com.valnelin.utils.GameHelper.getLaunchUri"] = "fk://game/castle";
		Play.Boot();
		Play.Until(() => { lock (S.Lock) return S.Logs.Any(l => ((string)l?["log"] ?? "").Contains("Unknown link: fk://game/castle")); }, "error at /log");
		Assert.False(Play.Shown("bank_new"));
	}

	// J54: the stats batch reaches the stats server with SESSION_STARTED (and SESSION_CLOSED on pause); a logged
	// exception is posted to /log, once.
	[Fact] public void Stats_SessionStartedAndCrashReport_ReachServer() => Play.Isolated(Stats);
	static void Stats()
	{
		int n0;
		lock (S.Lock) n0 = S.Stats.Count;
		bool Sent(string type) { lock (S.Lock) return S.Stats.Skip(n0).Any(m => (string)m?["type"] == type); }
		Play.Boot();
		Play.Until(() => Sent("SESSION_STARTED"), "SESSION_STARTED at /batch");
		Debug.LogException(new InvalidOperationException("j6 crash report"));
		Play.Until(() => { lock (S.Lock) return S.Logs.Any(l => ((string)l?["log"] ?? "").Contains("j6 crash report")); }, "report at /log");
		lock (S.Lock) Assert.Equal(Play.P.unique_id, (string)S.Logs.Last()["userId"]);
		Debug.LogException(new InvalidOperationException("j6 crash report")); // the same report is sent once
		Play.Wait(5);
		lock (S.Lock) Assert.Single(S.Logs, l => ((string)l?["log"] ?? "").Contains("j6 crash report"));
		HostScene.exceptions.RemoveAll(e => e.Contains("j6 crash report"));
		Assert.False(Sent("SESSION_CLOSED"));
		PlayerLoopHost.SendPause(true);
		Play.Until(() => Sent("SESSION_CLOSED"), "SESSION_CLOSED at /batch");
	}

	// The server forgets the session: the next call is refused (SESSION_NOT_FOUND), the game logs in again.
	[Fact] public void Session_Expired_LogsInAgain() => Play.Isolated(Expired);
	static void Expired()
	{
		Play.Boot();
		Server.User u = Play.ServerUser();
		lock (S.Lock) u.Token = "expired";
		Play.Until(() => { lock (S.Lock) return u.Sessions == 2 && u.Token != "expired"; }, "a new login", 12000);
		Play.Until(() => RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up, "online");
	}

	// The server lost the account (unknown user at login): the game registers the player anew and logs in.
	[Fact] public void Session_AccountLost_RegistersAgain() => Play.Isolated(FirstOnline, AccountLost);
	static void AccountLost()
	{
		Application.persistentDataPath = Play.dir;
		string old = PlayerPrefs.GetString("player_id");
		lock (S.Lock) Assert.True(S.Users.Remove(old));
		Play.Boot();
		Assert.NotEqual(old, Play.P.unique_id);
		Assert.Equal(1, Play.ServerUser().Sessions);
	}

	// With the server down the game still starts (after a first start online) and plays offline.
	[Fact] public void Session_ServerDown_GamePlaysOffline() => Play.Isolated(FirstOnline, Offline);
	static void FirstOnline() { Play.Boot(); Play.Quit(); }
	static void Offline()
	{
		HostScene.Boot(Play.dir, "http://127.0.0.1:1");
		Play.Until(() => MainGame.game_fully_started, "offline start");
		Play.Wait(20);
		Assert.NotEqual(RefFactory.NetworkStatus.Up, RefFactory.CurrentNetworkStatus);
		Assert.Equal(1, Play.ServerUser().Sessions);
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop offline");
	}

	// J51: the pophouse's foundation phase brings a builder who works at the site and leaves when it is built; the
	// finished house gets a resident who comes out beside it, walks the streets, goes home and disappears there.
	[Fact] public void Ambient_PopHouse_BuilderThenResidentWalksHome() => Play.Isolated(Residents);
	static void Residents()
	{
		Play.Boot();
		Play.Tap("game_scene", "shop");
		Play.Until(() => Play.Shown("scene_shop"), "shop");
		var items = (List<GJGUIScene>)typeof(GameShop).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameShop.me);
		GJGUIScene cell = null;
		for (int c = 1; c <= 8 && (cell = items.FirstOrDefault(i => i.temp_id == 3 && i.visible)) == null; c++) Play.Tap("scene_shop", "cat_" + c);
		Play.TapIn(cell, "button");
		Play.Tap("move_co", "ok");
		PlayerMap map = Play.P.GetCurrentMap();
		Play.Until(() => map.map_pophouse.Count == 1 && MainGame.IfGlobalStateIs(0), "pophouse placed");
		var house = (COPopHouse)map.map_pophouse[0];
		Play.Until(() => house.character is CharBuilder, "a builder at the site");
		CharWalker builder = house.character;
		for (int i = 0; i < 6 && !house.is_build_ready; i++)
		{
			Play.Frames(30);
			if (Play.Shown("achievement_new")) { Play.Tap("achievement_new", "btn_share"); Play.Frames(60); }
			if (house.build_is_in_progress) house.build_phase_start_time -= house.phase_build_time; // the phase's time passes
			Play.Until(() => !house.build_is_in_progress && !house.waiting_for_swap_sprites && !house.IsObjectInChangingPhase(), "build phase done");
			if (house.is_build_ready) break;
			for (int t = 0; t < 3 && !Play.Shown("build_co"); t++) { Play.TapObject(house); Play.Frames(30); } // a tap during an animation is lost
			Play.Tap("build_co", "build");
		}
		Assert.True(house.is_build_ready, "house built");
		Play.Until(() => Play.Shown("chest_up"), "chest level up (population)");
		Play.Tap("chest_up", "ok");
		Assert.Null(house.character);
		Assert.Empty(builder.spr);
		CharWonderer w = null;
		Play.Until(() => (w = map.map_moving_objs.OfType<CharWonderer>().FirstOrDefault()) != null, "a resident comes out", 6000);
		Assert.Equal(1, WalkingChars.total_chars[2]);
		var tiles = new HashSet<Vector2>();
		Vector2 last = default;
		Play.Until(() => { if (w.spr.Count == 0) return true; tiles.Add(last = new Vector2((int)w.x, (int)w.y)); return false; }, "the resident went home", 20000);
		Assert.True(tiles.Count >= 10, "walked " + tiles.Count + " tiles");
		Assert.True(Vector2.Distance(last, new Vector2(house.x, house.y)) <= 4, "ended at " + last + ", house at " + house.x + "," + house.y);

		// Each map object gets one update a frame, and one that leaves the map in its own update skips no other.
		Play.Until(() => GJGameEngine.is_enabled, "the map running");
		var leaving = new Counted { ignore_rules = true, leaves = true };
		var staying = new Counted { ignore_rules = true };
		MainGame.instance.AddObject(leaving);
		MainGame.instance.AddObject(staying);
		Play.Frames(2);
		Assert.Equal((1, 2), (leaving.updates, staying.updates));
	}

	class Counted : GJGameObject
	{
		public int updates;
		public bool leaves;
		public override void Update() { updates++; if (leaves) GJGameEngine._me.RemoveObject(this); }
	}
}
