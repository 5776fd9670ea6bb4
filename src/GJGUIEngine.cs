/*
 * Static registry that tracks loaded scenes, the scenes and elements currently on screen, and text
 * labels refreshed every frame. LoadScene registers a scene, DrawScene shows it and keeps the
 * on-screen list sorted by GJGUIScene.CompareScenes, and RemoveScene takes it off together with
 * its auto-update labels. Mouse input arrives as normalised coordinates, is converted to screen
 * pixels and offered to each visible, interactive scene in sorted order until one handles it.
 * Update ticks every on-screen scene and then rewrites auto-update text. A single modal close
 * action can be held at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GJGUIEngine {
	
	/// <summary>
	/// Every loaded scene; lookups by name return the first match, so loading a name twice hides
	/// the later copy.
	/// </summary>
	protected static List<GJGUIScene> scenes = new List<GJGUIScene>();
	public static HashSet<GJGUIElement> elements_on_screen = new HashSet<GJGUIElement> ();
	protected static List<GJGUIScene> scenes_on_screen = new List<GJGUIScene>();
	protected static List<GJGUIAutoUpdateElement> autoupdate = new List<GJGUIAutoUpdateElement>();
	
	// retina support
	public static float multiplier = 1.0f;

	// global icons dictionary obtained from www request
	public static GJAtlasDictionary atlas_dict = new GJAtlasDictionary();
	
	/// <summary>
	/// When false, mouse handling returns false before any glow reset or hit test.
	/// </summary>
	public static bool clicks_enabled = true;
	
	// current modal close action - close current modal window
	private static Action modal_close_function = null;

	/* LOAD AND REMOVE */

	public static void LoadScene(string res_name, GJGUIScene s = null) {
        
        // preload this scene
        if (s == null)
            s = GJCommons.LoadResource<GJGUIScene>(res_name);
        
        // A preloaded scene passed as s skips the resource lookup.
        if (s == null) {
			Debug.LogError("LoadScene('"+res_name+"'): Resource not found!");
			return;
		}

        Debug.Log("scene loaded: " + res_name + ", real name: " + s.scene_name);

		scenes.Add(s);
	}

    public static GJGUIScene GetSceneByName(String scene_name)
    {
        foreach (GJGUIScene s in scenes)
        {
            if (s.scene_name == scene_name)
                return s;
        }

        return null;
    }
	
	/// <summary>
	/// Matching auto-update entries are collected first and removed afterwards, because a List
	/// cannot be modified while it is being enumerated.
	/// </summary>
	public static void RemoveScene(GJGUIScene scene) {
		if (scene == null) {
			Debug.LogWarning("GJGUIEngine.RemoveScene(null)");
			return;
		}
		// remove autoupdate labels of this scene
		List<GJGUIAutoUpdateElement> to_remove = new List<GJGUIAutoUpdateElement> ();
		foreach(GJGUIAutoUpdateElement e in autoupdate) {
			if (e.el.GetParentScene() == scene)
				to_remove.Add(e);
		}
		
		foreach(GJGUIAutoUpdateElement e in to_remove) {
			autoupdate.Remove(e);
		}
		
		scene.OnRemovedFromScreen();
		
		scenes_on_screen.Remove(scene);
	}
	
	// reuse mode means keeping position of the scene.
	// usually you need low z value to make scene stay in front. For example, map icons.
	public static GJGUIScene DrawScene(GJGUIScene scene, float x, float y, float z, bool reuse) {
		
		// Group elements are skipped. The scene is added only once, but the list is re-sorted on
		// every call.
		scene.DrawOnScreen(x, y, z, reuse);
		// add all elements of this scene to global elements on screen set
		foreach(GJGUIElement el in scene.elements) {
			if (el.is_group) continue;
			el.visible = true;
			elements_on_screen.Add(el);
		}
		
		if (!scenes_on_screen.Contains(scene))
			scenes_on_screen.Add(scene);
		scenes_on_screen.Sort((GJGUIScene a, GJGUIScene b) => GJGUIScene.CompareScenes(a, b));
		
		return scene;
	}
	
	public static GJGUIScene DrawScene(GJGUIScene scene, float x, float y, float z) {
		return DrawScene(scene, x, y, z, true);
	}
	
	/// <summary>
	/// Defaults to the origin with z 1, and reuse is true through the four-argument overload.
	/// </summary>
	public static GJGUIScene DrawScene(string scene_name, float x = 0, float y = 0, float z = 1) {
		
		GJGUIScene scene = GetSceneByName (scene_name);
		
		if (scene == null) {
			Debug.LogError("DrawScene('"+scene_name+"'): Scene not found! Total scenes: "+ scenes.Count);
			return null;
		}
		
		return DrawScene(scene, x, y, z);
	}

	/* USER INPUT CALLBACKS */

	// private method for mouse clicking
	static bool ProcessClickObjects(float x, float y, bool do_click) {
		
		if (!clicks_enabled)
			return false;
		
		// Only a completed click clears glows; mouse-down leaves them.
		if (do_click) UnGlowAllElements ();
		
		// x and y are fractions of the screen. For example, 0.5 with screen_width 1024 gives 512.
		int   mouse_x = (int) (x * GlobalPrefs.screen_width);
		int   mouse_y = (int) (y * GlobalPrefs.screen_height);

		// Non-moving scenes receive camera-relative coordinates, and moving scenes receive the raw
		// screen coordinates.
		int screen_x = (int) (mouse_x - Camera.main.transform.position.x);
		int screen_y = (int) (mouse_y - Camera.main.transform.position.y);
	
		bool clicked = false;

		// Scenes are tried in sorted order, and the first one that reports a hit stops the loop,
		// so earlier scenes take priority.
		for(int i = 0; i<scenes_on_screen.Count; i++) {
			GJGUIScene s = scenes_on_screen[i];

			if( s == null ) {
				Debug.LogError("Null scene on the screen! WTF?" );
			}

			if (s.visible == false || s.interactive == false) continue;
			
			if (!clicked) {

				if( s.is_moving ) {
					clicked = do_click?s.OnMouseClick (mouse_x, mouse_y):s.OnMouseDown(mouse_x, mouse_y);
				} else {
					clicked = do_click?s.OnMouseClick (screen_x, screen_y):s.OnMouseDown(screen_x, screen_y);
				}

			}

			if (clicked) {
				clicked = true;
				break;
			}
		}
		
		return clicked;
	}
	
	public static void UnGlowAllElements() {
		if (GJGUIElement.glown_elemets.Count > 0) {
			foreach(GJGUIElement e in GJGUIElement.glown_elemets)
				e.PlayUnGlowEffect();
			GJGUIElement.glown_elemets.Clear ();
		}
	}
	
	public static bool OnMouseDown(float x, float y) {
		return ProcessClickObjects (x, y, false);
	}
	
	public static bool OnMouseClick(float x, float y) {
		return ProcessClickObjects (x, y, true);
	}

	/* LOGIC */

	public static void Update() {
		
		// update screens
		for(int i = 0; i<scenes_on_screen.Count; i++) {
			GJGUIScene scene = scenes_on_screen[i];
			
			scene.Update ();
		}
		
		// update autoupdate elements
		for(int i=0;i<autoupdate.Count;i++) {
			GJGUIAutoUpdateElement el = autoupdate[i];
			// Listeners run every frame but only for text fields; their return value replaces the
			// text.
			if (el.el.is_text_field) {
				el.el.SetText(el.listener());
			}
		}
	}
	
	static GJGUIAutoUpdateElement FindAutoupdate(GJGUIElement el) {
		foreach(GJGUIAutoUpdateElement e in autoupdate) {
			if (e.el == el)
				return e;
		}
		return null;
	}
	
	public static void RemoveAutoupdate(GJGUIElement el) {
		GJGUIAutoUpdateElement e = FindAutoupdate(el);
		if (e!=null)
			autoupdate.Remove(e);
	}
	
	public static void AddAutoupdate(GJGUIElement el, Func<string> listener) {
		// Runs a full Update right away, ticking every on-screen scene, so the new label shows its
		// text without waiting a frame.
		autoupdate.Add(new GJGUIAutoUpdateElement(el, listener));
		Update();
	}

    public static void SetAllOnscreenScenesInteraction(bool v)
    {

        foreach (GJGUIScene scene in scenes_on_screen)
        {
            scene.interactive = v;
        }
    }
	
	// sets modal that can be closed by clicking. This function closes current modal window if it exists.
	// good for setting up clicking-to-close modal windows (such as result windows)
	public static void SetModal(Action close_function) {
		// Any modal already open is closed before the new close action replaces it.
		CheckModal ();
		modal_close_function = close_function;
	}
	
	public static void UnsetModal() {
		modal_close_function = null;
	}
	
	public static bool IsModal() {
		return modal_close_function != null;
	}
	
	// calls close function and wipes it
	public static void CheckModal() {
		// The slot is cleared after the call, so a modal set from inside the close function itself
		// is discarded.
		if (modal_close_function != null) {
			Debug.Log ("Closing modal window, function: "+modal_close_function);
			modal_close_function ();
			modal_close_function = null;
			return;
		}
	}
	
	/// <summary>
	/// Converts pixel input to GUI units and flips y, because Input measures from the bottom.
	/// Example: divider 1, screen_height 768, mouse y 100 gives 668.
	/// </summary>
	public static Vector2 MousePos() {
		return new Vector2
			(Input.mousePosition.x / (MainGame.prefs.cam_size_divider),
			 GlobalPrefs.screen_height - Input.mousePosition.y / (MainGame.prefs.cam_size_divider));
	}
	
	// if atlases are stored in resources.
    public static void LoadAtlas(string name)
    {
		Debug.Log ("<color=yellowcol>LoadAtlas: " + name + "</color>");
		// The two flags pass GJCommon's texture-format settings to the dictionary loader.
		atlas_dict.LoadAtlas(name, GJCommon.PVR_SUPPORTED, GJCommon.USE_ETC_TEXTURES);
    }

    // if atlases were obtained from www
    public static void LoadAtlas(exAtlas atlas)
    {
        atlas_dict.LoadAtlas(atlas);
    }
	
	public static void Init(GJAtlasDictionary atlases_dict, GameObject gui_element_prefab, int screen_width, int screen_height) {
		
		// A null dictionary keeps the current global one.
		if (atlases_dict != null)
			atlas_dict = atlases_dict;
		
		// A null prefab aborts before the screen size is stored, leaving GlobalPrefs unchanged.
		if (gui_element_prefab == null) {
			Debug.LogError("Init GUI Engine prefab is null!");
			return;
		}
		
		GJGUIScene.prefab = gui_element_prefab;		
		
		// set layer of dynamic picture to gui scene prefab layer
		DynamicPicture.prefab_layer = GJGUIScene.prefab.layer;
		
		GlobalPrefs.screen_height = screen_height;
		GlobalPrefs.screen_width  = screen_width;
	}
}
