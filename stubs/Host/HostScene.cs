// Unity's part of the start: the scene the game runs in (the objects MainGame and the other behaviours find by name
// or hold in inspector fields), the data folder, the screen and the server stand-in the game's HTTP goes to (the one
// Boot starts keeps its state in the data folder's server.json).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class HostScene
{
	public const int GUI_LAYER = 10;
	public static Camera gui_camera, map_camera;
	public static int server_port;     // the server stand-in started by Boot, 0 when an address was given
	public static string content;      // the content file (what operators configure) for the server Boot starts
	public static readonly List<string> exceptions = new List<string>();  // logged since Boot
	static bool server_started;

	// server: "http://127.0.0.1:PORT" of a running server, or null to start the stand-in on a free port.
	public static MainGame Boot(string dataDir, string server = null, int width = 1280, int height = 720)
	{
		Directory.CreateDirectory(dataDir);
		Application.persistentDataPath = Path.GetFullPath(dataDir);
		PlayerLoopHost.SetScreen(width, height);
		if (server == null)
		{
			if (!server_started) server_port = Server.ServerStandIn.Start(0, content, Path.Combine(Application.persistentDataPath, "server.json"));
			server_started = true;
			server = "http://127.0.0.1:" + server_port;
		}
		Environment.SetEnvironmentVariable("HTTP_PROXY", server);
		exceptions.Clear();
		Application.logMessageReceived += (c, st, t) => { if (t == LogType.Exception) exceptions.Add(c + "\n" + st); };
		return BuildScene();
	}

	public static void StopServer() { if (server_started) Server.ServerStandIn.Stop(); server_started = false; server_port = 0; }

	static GameObject Make(string name, Transform parent = null, params Type[] components)
	{
		var go = new GameObject(name, components);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	static Camera MakeCamera(string name, int layer, int mask, float depth, string tag = "Untagged")
	{
		var go = Make(name);
		go.layer = layer; go.tag = tag;
		go.transform.position = new Vector3(0f, 0f, -10f);
		var cam = go.AddComponent<Camera>();
		cam.orthographic = true; cam.cullingMask = mask; cam.depth = depth; cam.clearFlags = CameraClearFlags.Depth;
		return cam;
	}

	static MainGame BuildScene()
	{
		map_camera = MakeCamera("Main Camera", 0, ~(1 << GUI_LAYER), -1f, "MainCamera");
		map_camera.clearFlags = CameraClearFlags.SolidColor;
		MakeCamera("Movable Items Camera", 0, 1 << 8, 0f);
		gui_camera = MakeCamera("GUI Camera", GUI_LAYER, 1 << GUI_LAYER, 1f);
		MakeCamera("GUI Particles Camera (no retina scale)", 11, 1 << 11, 2f);
		MakeCamera("Weather Camera", 12, 1 << 12, 3f);
		Make("Black Plane Build Dimmer", null, typeof(MeshRenderer));
		Make("Build Grid", null, typeof(MeshRenderer), typeof(BuildGrid));
		Make("Bonus Grid", null, typeof(MeshRenderer), typeof(BonusGrid));

		// Prefabs the inspector fields point at: templates under an inactive root (not found, no messages); clones come out active.
		Transform prefabs = Make("Prefabs").transform;
		prefabs.gameObject.SetActive(false);
		GameObject ex2d = Make("ex2d_sprite_prefab", prefabs, typeof(MeshRenderer), typeof(exSprite), typeof(GJSprite));
		GameObject tk2d = Make("tk2d_sprite_prefab", prefabs, typeof(GJSprite));
		GameObject cell = Make("grid_cell_prefab", prefabs, typeof(MeshRenderer), typeof(tk2dSprite));

		GameObject hole = Make("Black Hole", null, typeof(MeshRenderer), typeof(tk2dSprite));
		var black_hole = hole.AddComponent<BlackHole>();
		black_hole.spr = hole.GetComponent<tk2dSprite>();

		Make("MRGS", null, typeof(MRGSFairyKingdom));
		Make("Instagram", null, typeof(GJInstagram));
		Make("gg_support", null, typeof(GGSupportNS.GGSupport));  // the name SocialWindow gives the support plug-in
		Make("Mouse Input", null, typeof(MouseInput));

		var main = Make("Main Game").AddComponent<MainGame>();
		main.gui_camera = gui_camera;
		main.gui_camera_scroll = gui_camera;
		main.black_square = Make("black_square", null, typeof(MeshRenderer));
		main.black_square2 = Make("black_square2", null, typeof(MeshRenderer));
		main.white_square = Make("white_square", null, typeof(MeshRenderer));
		main.bin_cfg = main.gameObject.AddComponent<BinarySplitConfig>();
		main.cinematic_top = Make("cinematic_top", null, typeof(MeshRenderer), typeof(exSprite)).GetComponent<exSprite>();
		main.cinematic_bot = Make("cinematic_bot", null, typeof(MeshRenderer), typeof(exSprite)).GetComponent<exSprite>();
		main.ex2d_sprite_prefab = ex2d.GetComponent<GJSprite>();
		main.tk2d_sprite_prefab = tk2d.GetComponent<GJSprite>();
		main.grid_cell_prefab = cell;
		main.waiting_circle = Make("waiting_circle", null, typeof(MeshRenderer), typeof(WaitingCircle)).GetComponent<WaitingCircle>();
		main.waiting_circle_2 = Make("waiting_circle_2", null, typeof(MeshRenderer), typeof(WaitingCircle)).GetComponent<WaitingCircle>();
		main.black_hole = black_hole;
		return main;
	}

	// Runs frames; each takes at least frame_ms of real time, so that HTTP answers (real time) come in while the
	// game's waits run in virtual time, as on a phone where a frame takes real time too.
	public static int frame_ms = 5;
	public static void Frames(int n)
	{
		var sw = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 1; i <= n; i++)
		{
			PlayerLoopHost.Frame();
			int wait = i * frame_ms - (int)sw.ElapsedMilliseconds;
			if (wait > 0) System.Threading.Thread.Sleep(wait);
		}
	}

	// Two fingers 200 px apart around (x, y) move to 200 x factor px apart over ten frames, then lift (the host's pinch).
	public static void Pinch(float x, float y, float factor)
	{
		for (int s = 0; s <= 11; s++)
		{
			float d = 100f + 100f * (factor - 1f) * Math.Min(s, 10) / 10f, prev = 100f + 100f * (factor - 1f) * Math.Max(s - 1, 0) / 10f;
			TouchPhase phase = s == 0 ? TouchPhase.Began : s == 11 ? TouchPhase.Ended : TouchPhase.Moved;
			PlayerLoopHost.SetTouches(
				new Touch { fingerId = 0, phase = phase, position = new Vector2(x - d, y), deltaPosition = new Vector2(prev - d, 0f) },
				new Touch { fingerId = 1, phase = phase, position = new Vector2(x + d, y), deltaPosition = new Vector2(d - prev, 0f) });
			Frames(1);
		}
		PlayerLoopHost.SetTouches();
		Frames(1);
	}

	// Where an object is on the screen: GUI objects through the GUI camera, the rest through the map camera.
	public static Vector3 ScreenPos(GameObject go)
	{
		bool gui = false;
		for (Transform t = go.transform; t != null && !gui; t = t.parent) gui = t.gameObject.layer == GUI_LAYER;
		return (gui ? gui_camera : map_camera).WorldToScreenPoint(go.transform.position);
	}
}
