using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game for the tests the way a player does on the host: each test is a new start of the app (the game,
// engine, plug-ins, host and these tests loaded afresh in their own load context, so every static is new, as after
// a restart), on a temporary data folder, against the process's one server stand-in; input goes through the host.
public static class Play
{
	class App : AssemblyLoadContext
	{
		static readonly string[] fresh = { "Game", "UnityEngine", "Plugins", "Host", "Game.Tests" };
		protected override Assembly Load(AssemblyName n) =>
			Array.IndexOf(fresh, n.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, n.Name + ".dll")) : null;
	}

	static int port;

	// Runs each body (a static method of this assembly) in a new start of the app, all on one data folder; fails on
	// any exception the game logged.
	public static void Isolated(params Action[] starts)
	{
		if (port == 0) port = Server.ServerStandIn.Start();
		Environment.SetEnvironmentVariable("GAME_TEST_SERVER", "http://127.0.0.1:" + port);
		string d = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
		try
		{
			foreach (Action body in starts)
			{
				Type play = new App().LoadFromAssemblyName(typeof(Play).Assembly.GetName()).GetType(typeof(Play).FullName, true);
				try { play.GetMethod(nameof(RunHere), BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { body.Method.DeclaringType.FullName, body.Method.Name, d }); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
		}
		finally { try { Directory.Delete(d, true); } catch (IOException) { } }
	}

	// In the app's own load context.
	static void RunHere(string type, string method, string d)
	{
		dir = d;
		try
		{
			typeof(Play).Assembly.GetType(type, true).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			Assert.True(HostScene.exceptions.Count == 0, string.Join("\n", HostScene.exceptions));
		}
		catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		finally { PlayerLoopHost.Reset(); }
	}

	public static string dir;
	public static Player P => MainGame.player;

	// Starts the game on the data folder (a new player on the first start) and plays until the main map is up and the
	// player is logged in on the server. A new player's tutorial (the data's start script) is run on to its last step,
	// which ends it, unless the test plays it.
	public static void Boot(bool tutorial = false)
	{
		HostScene.Boot(dir, Environment.GetEnvironmentVariable("GAME_TEST_SERVER"));
		Until(() => MainGame.game_fully_started && ServerUser()?.Token != null, "the main map, logged in");
		if (tutorial || !P.tutorial_active) return;
		Until(() => GameScriptEngine.running.Count > 0, "the tutorial");
		SideFairyBubble.CloseAny();
		GameGUI.HideAllTutorialArrows();
		foreach (GameScript s in GameScriptEngine.running.ToList()) s.OnExecute(s.items.Count - 1);
		Until(() => !P.tutorial_active && GameScriptEngine.running.Count == 0 && SideFairyBubble.me == null, "the tutorial ended");
	}

	// The player closes the app (OnApplicationQuit, as the host's quit).
	public static void Quit() => PlayerLoopHost.SendQuit();

	public static Server.User ServerUser()
	{
		lock (Server.ServerStandIn.State.Lock)
			return Server.ServerStandIn.State.Users.TryGetValue(MainGame.player?.unique_id ?? "", out var u) ? u : null;
	}

	public static void Frames(int n) => HostScene.Frames(n);
	public static void Wait(float seconds) => Frames(Mathf.CeilToInt(seconds / PlayerLoopHost.FrameStep));

	// Plays frames until done holds (frames are paced in real time, so HTTP answers and GUI animations come in).
	public static void Until(Func<bool> done, string what, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames && !done(); i++) Frames(1);
		Assert.True(done(), "waited for " + what + "\n" + string.Join("\n", HostScene.exceptions));
	}

	// A tap at a screen point (pixels, origin bottom-left): button down one frame, up the next.
	public static void Click(Vector2 at)
	{
		PlayerLoopHost.SetMouse(at.x, at.y, true);
		Frames(1);
		PlayerLoopHost.SetMouse(at.x, at.y, false);
		Frames(2);
	}

	static List<GJGUIScene> OnScreen() =>
		(List<GJGUIScene>)typeof(GJGUIEngine).GetField("scenes_on_screen", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

	// The last drawn scene of that name (clones of a row scene are named with a trailing "_").
	public static GJGUIScene Scene(string name) => OnScreen().LastOrDefault(s => s != null && s.scene_name.TrimEnd('_') == name);
	public static bool Shown(string name) => Scene(name) != null;

	// The shop cell (a shop_item clone) that shows the object, once the shop has drawn it.
	public static GJGUIScene ShopCell(int id)
	{
		var items = (List<GJGUIScene>)typeof(GameShop).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameShop.me);
		GJGUIScene c = null;
		Until(() => (c = items.FirstOrDefault(s => s.temp_id == id && s.visible)) != null, "shop cell " + id, 600);
		return c;
	}

	// Which element the GUI gives a tap at a screen point, as GJGUIEngine.ProcessClickObjects picks it.
	static GJGUIElement GuiUnder(Vector2 at)
	{
		int mx = (int)(at.x / Screen.width * GlobalPrefs.screen_width), my = (int)(at.y / Screen.height * GlobalPrefs.screen_height);
		int sx = (int)(mx - Camera.main.transform.position.x), sy = (int)(my - Camera.main.transform.position.y);
		foreach (GJGUIScene s in OnScreen())
		{
			if (s == null || !s.visible || !s.interactive) continue;
			GJGUIElement el = s.is_moving ? s.GetElementUnderXY(mx, my) : s.GetElementUnderXY(sx, sy);
			if (el != null) return el;
		}
		return null;
	}

	// The centre of the screen points where hit(point) holds.
	static Vector2? Find(Func<Vector2, bool> hit)
	{
		var pts = new List<Vector2>();
		for (int x = 2; x < Screen.width; x += 4)
			for (int y = 2; y < Screen.height; y += 4)
				if (hit(new Vector2(x, y))) pts.Add(new Vector2(x, y));
		if (pts.Count == 0) return null;
		Vector2 c = new Vector2(pts.Average(p => p.x), pts.Average(p => p.y));
		return pts.OrderBy(p => (p - c).sqrMagnitude).First();
	}

	// Taps a GUI element where the GUI gives the tap to it, once its scene has stopped moving.
	public static void Tap(string scene, string element)
	{
		Until(() => Scene(scene) != null && !Scene(scene).is_moving, "scene " + scene, 600);
		TapIn(Scene(scene), element);
	}

	// Taps a city object on the map where no GUI element and no other object takes the tap.
	public static void TapObject(GJIsoCityObject o) => TapMap(o, objs => objs.Count == 1 && objs[0] == o);

	// Taps a map point with no GUI there where takes(the objects under the point) holds.
	static void TapMap(GJIsoCityObject o, Func<List<GJIsoCityObject>, bool> takes)
	{
		Frames(30);
		Vector2? at = Find(p =>
		{
			if (GuiUnder(p) != null) return false;
			Vector3 w = Camera.main.ScreenToWorldPoint(new Vector3(p.x, p.y, 1));
			return takes(GJIsoEngine.GetObjectsUnderXY(new Vector2(w.x, w.y), true));
		});
		Assert.True(at.HasValue, "object " + o + " can't be tapped");
		Click(at.Value);
	}

	// Taps an element of one given scene (e.g. one row among clones of the same name), as Tap does; settle: the frames
	// played first.
	public static void TapIn(GJGUIScene s, string element, int settle = 80)
	{
		Frames(settle);
		GJGUIElement el = s.GetElementByName(element);
		Assert.True(el != null, "no element " + element + " in " + s.scene_name);
		Vector2? at = Find(p => GuiUnder(p) == el);
		Assert.True(at.HasValue, "element " + element + " of " + s.scene_name + " can't be tapped");
		Click(at.Value);
	}

	// Taps a city object where the map gives the tap to it: no GUI there and it is the front one (lowest my_z, as
	// GJIsoEngine.OnMouseClick picks) of the objects under the point.
	public static void TapObjectInFront(GJIsoCityObject o) => TapMap(o, objs => objs.Count > 0 && objs.OrderBy(x => x.my_z).First() == o);
}
