using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The start: a new player reaches the main map (start resources, registered and logged in on the server stand-in,
// the HUD drawn) and pings the app server; quit saves; the next start finds that player.
public class BootTest
{
	[Fact] public void BootTest_NewPlayer_SavedAndLoaded() => Play.Isolated(FirstStart, SecondStart, TabletStart);

	static string Saved(Player p) => p.unique_id + " " + p.coins + " " + p.cri + " " + p.xp + " " + p.GetCurrentMap().map_house.Count;

	static void FirstStart()
	{
		int n0;
		lock (Server.ServerStandIn.State.Lock) n0 = Server.ServerStandIn.State.Calls.Count;
		Play.Boot();
		Assert.Equal(MainGame.game_data.start_res.coins, Play.P.coins);
		Assert.Equal(MainGame.game_data.start_res.cri, Play.P.cri);
		Assert.Contains("/register", Server.ServerStandIn.State.Calls);
		Assert.True(Play.Shown("game_scene") && GameGUI.scene_main.GetElementByName("shop").spr.gameObject.activeInHierarchy);
		Play.Until(() => { lock (Server.ServerStandIn.State.Lock) return Server.ServerStandIn.State.Calls.Skip(n0).Contains("/ping") && RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up; }, "ping");
		Play.Quit();
		AppContext.SetData("BootTest.saved", Saved(Play.P));  // process-wide: the next start has new statics
	}

	static void SecondStart()
	{
		Play.Boot();
		Assert.Equal(AppContext.GetData("BootTest.saved"), Saved(Play.P));
	}

	// A 2560x1600 tablet gets the tablet setup, which scales the picture size the screen gives and sets the mascot's.
	static void TabletStart()
	{
		HostScene.Boot(Play.dir, Environment.GetEnvironmentVariable("GAME_TEST_SERVER"), 2560, 1600);
		Play.Until(() => MainGame.prefs != null, "the device setup");
		Assert.Equal((2560 / 1024f * 0.85f, 1f), (GlobalPrefs.picture_1024_scale, GlobalPrefs.maskot_dialog_scale));
	}

	// A quit saves the same data into both slots (one save made before it sets which slot comes first): the next start
	// loads either and reports no save error at /log.
	[Fact] public void BootTest_RestartAfterQuit_NoSaveErrorReported() => Play.Isolated(SavedAndQuit, NoSaveError);

	static void SavedAndQuit()
	{
		Play.Boot();
		Play.P.SerializeAndSave(SaveType.LOCAL);
		Play.Quit();
	}

	static void NoSaveError()
	{
		Play.Boot();
		Play.Wait(5);
		lock (Server.ServerStandIn.State.Lock)
			Assert.DoesNotContain(Server.ServerStandIn.State.Logs, l => ((string)l?["log"] ?? "").Contains("not last save pathes") && (string)l["userId"] == Play.P.unique_id);
	}
}
