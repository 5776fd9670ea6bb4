// The start of the game: the host of Unity's player loop. Builds the scene (HostScene), then reads commands one a line
// from --script FILE or standard input and runs frames; the game's log lines are the output.
using System;
using System.IO;
using System.Linq;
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
				case "--content": HostScene.content = args[i + 1]; break;
				default: Console.Error.WriteLine("usage: Host [--data DIR] [--script FILE] [--server URL]"); return 2;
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
				case "key": PlayerLoopHost.PressKey(Enum.Parse<KeyCode>(a[1])); Frames(1); break;
				case "pause": PlayerLoopHost.SendPause(true); break;
				case "resume": PlayerLoopHost.SendPause(false); break;
				case "objects":
					foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
					{
						if (t.parent != null && t.parent.GetComponent<GJSprite>() != null && t.GetComponent<tk2dBaseSprite>() != null) continue;  // a sprite's inner parts
						Vector3 p = HostScene.ScreenPos(t.gameObject);
						tk2dBaseSprite spr = t.GetComponent<GJSprite>()?.spr;  // a game sprite: its picture's name too
						var defs = spr?.Collection?.spriteDefinitions;
						string pic = defs != null && spr.spriteId >= 0 && spr.spriteId < defs.Length ? " " + defs[spr.spriteId].name : "";
						Console.WriteLine($"  {t.gameObject.name}{pic} ({p.x:0},{p.y:0})");
					}
					break;
				case "quit": PlayerLoopHost.SendQuit(); HostScene.StopServer(); return 0;
				default: Console.Error.WriteLine("unknown command: " + line); break;
			}
		}
		HostScene.StopServer();
		return 0;
	}

	static void Frames(int n) => HostScene.Frames(n);
	static void Mouse(float x, float y, bool down, int frames) { PlayerLoopHost.SetMouse(x, y, down); Frames(frames); }
}
