// The start of the game: the host of Unity's player loop. Builds the scene (HostScene), then reads commands one a line
// from --script FILE or standard input and runs frames; the game's log lines are the output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string data = "hostdata", script = null, server = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
			switch (args[i])
			{
				case "--data": data = args[i + 1]; break;
				case "--script": script = args[i + 1]; break;
				case "--server": server = args[i + 1]; break;
				case "--link": AndroidJavaObject.answers["com.valnelin.utils.GameHelper.getLaunchUri"] = args[i + 1]; break;  // the launch link DeepLinking reads
				case "--content": HostScene.content = args[i + 1]; break;
				default: Console.Error.WriteLine("usage: Host [--data DIR] [--script FILE] [--server URL] [--link URI] [--content FILE]"); return 2;
			}
		HostScene.Boot(data, server);
		TextReader input = script != null ? new StreamReader(script) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null)
		{
			string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0 || a[0].StartsWith("#")) continue;
			float F(int n) => float.Parse(a[n], System.Globalization.CultureInfo.InvariantCulture);
			switch (a[0])
			{
				case "frames": Frames((int)F(1)); break;
				case "wait": Frames((int)Math.Ceiling(F(1) / PlayerLoopHost.FrameStep)); break;
				case "click": Mouse(F(1), F(2), true, 1); Mouse(F(1), F(2), false, 1); break;
				case "drag":
					Mouse(F(1), F(2), true, 1);
					for (int s = 1; s <= 10; s++) Mouse(F(1) + (F(3) - F(1)) * s / 10f, F(2) + (F(4) - F(2)) * s / 10f, true, 1);
					Mouse(F(3), F(4), false, 1);
					break;
				case "pinch": HostScene.Pinch(F(1), F(2), F(3)); break;
				case "type": PlayerLoopHost.TypeText(line.Trim().Substring(4).Trim()); Frames(1); break;
				case "key": PlayerLoopHost.PressKey(Enum.Parse<KeyCode>(a[1])); Frames(1); break;
				case "pause": PlayerLoopHost.SendPause(true); break;
				case "resume": PlayerLoopHost.SendPause(false); break;
				case "objects":
					HashSet<GameObject> hidden = HiddenGui();
					foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
					{
						if (t.parent != null && t.parent.GetComponent<GJSprite>() != null && t.GetComponent<tk2dBaseSprite>() != null) continue;  // a sprite's inner parts
						Transform up = t;
						while (up != null && !hidden.Contains(up.gameObject)) up = up.parent;
						if (up != null || t.GetComponent<Renderer>() is Renderer r && !r.enabled) continue;  // hidden, or drawn by nothing
						Vector3 p = HostScene.ScreenPos(t.gameObject);
						tk2dBaseSprite spr = t.GetComponent<GJSprite>()?.spr;  // a game sprite: its picture's name too
						var defs = spr?.Collection?.spriteDefinitions;
						string pic = defs != null && spr.spriteId >= 0 && spr.spriteId < defs.Length ? " " + defs[spr.spriteId].name : "";
						exSpriteFont label = t.GetComponent<exSpriteFont>();  // a text label: its text too
						string text = label != null ? $" \"{label.text.Replace("\n", "\\n")}\"" : "";
						Console.WriteLine($"  {t.gameObject.name}{pic}{text} ({p.x:0},{p.y:0})");
					}
					break;
				case "quit": Quit(); return 0;
				default: Console.Error.WriteLine("unknown command: " + line); break;
			}
		}
		HostScene.StopServer();
		return 0;
	}

	static void Quit() { PlayerLoopHost.SendQuit(); HostScene.StopServer(); }

	// Frames one by one; the game's own Application.Quit ends the run after its frame, as quit does.
	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			HostScene.Frames(1);
			if (PlayerLoopHost.QuitRequested) { Quit(); Environment.Exit(0); }
		}
	}

	// The GUI items that are not shown: those of a hidden element, of a hidden scene, or of a scene not on the screen
	// (a pooled item shown again by an element on the screen is shown).
	static HashSet<GameObject> HiddenGui()
	{
		List<GJGUIScene> Scenes(string field) => (List<GJGUIScene>)typeof(GJGUIEngine).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		List<GJGUIScene> on_screen = Scenes("scenes_on_screen");
		var hidden = new HashSet<GameObject>();
		foreach (GJGUIScene s in Scenes("scenes").Concat(on_screen))
			foreach (GJGUIElement el in s.elements)
				if (el.go != null && (!el.visible || !s.visible || !on_screen.Contains(s))) hidden.Add(el.go);
		foreach (GJGUIScene s in on_screen)
			foreach (GJGUIElement el in s.elements)
				if (el.go != null && el.visible && s.visible) hidden.Remove(el.go);
		return hidden;
	}
	static void Mouse(float x, float y, bool down, int frames) { PlayerLoopHost.SetMouse(x, y, down); Frames(frames); }
}
