/*
 * Shows a timed circular progress indicator above a city object. Each bar clones the shared
 * progress_bar GUI scene and fills an angle shader on its back element as time passes. When the
 * time is up it bounces out, fades and removes itself. Bars live in the static bars list, and the
 * static Update and OnChangedCameraZoom must be called to advance them and to reposition them.
 * Create is the entry point: it marks the object as showing a bar, and the constructor first
 * destroys any earlier bar linked to the same object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ProgressBar
{
	public GJGUIScene scene;
	public CityObject linked_co;
	
	private int crd_x, crd_y;

	private static Shader shader_prefab = null;	
	private int cur_spr = -1;

	private static GJGUIScene scene_prefab = null;
	private bool animating = true; // The scene is animating while it is being drawn (scaling to bounce)

	private bool disappearing = false;

	private long start_time;
	private float shift_crd = 0;
	
	private float time;
	private Action lisneter;
	private AngleShader spr_ang;
	private string cur_txt = "";
	private GJGUIElement txt, back;
	
	/// <summary>
	/// Width of the bar sprite, shared by all bars and refreshed by each constructor; SetScale uses
	/// it to keep a scaled bar centred.
	/// </summary>
	private static float bar_size;
	
	private static List<ProgressBar> bars = new List<ProgressBar>();

	public ProgressBar(CityObject co, float time_seconds, Action on_done_listener)
	{
		if (scene_prefab == null)
		{
			scene_prefab = GJGUIEngine.GetSceneByName("progress_bar");
		}

		ProgressBar pb = null;
		foreach (ProgressBar p in bars)
		{
			if (p.linked_co == co)
			{
				pb = p;
				break;
			}
		}

		if (pb != null)
		{
			// Destroy and remove old instance
			pb.Destroy();
		}

		this.lisneter = on_done_listener;
		time = time_seconds;
		linked_co = co;
		start_time = System.DateTime.Now.Ticks;
		scene = scene_prefab.Clone();
		GJGUIEngine.DrawScene(scene, 0, 0, co.GetZ());
		
		bar_size = scene.elements[0].spr.width;
		
		UpdateCoordinates();
		scene.SetMovingMode();
		scene.SetLayer(GJIsoEngine.LAYER_MOVING_ITEMS);

		string icon_name = "pb_uncharm";
		if (co.is_charmed == false)
			icon_name = "pb_" + co.GetCurrentOrbID();

		scene.GetElementByName("icon").SetSprite(icon_name);
		scene.is_moving_gui = true; // Need this for no sudden jumps to the left when we got an ugly time :)
		back = scene.GetElementByName("back");
		// Materials that expose _MainTex2 get the alpha variant of the angle shader; the
		// AngleShader component then draws the back sprite up to spr_ang.angle, which OnUpdate
		// advances.
		if (back.go.GetComponent<Renderer>().material.HasProperty("_MainTex2"))
		{
			back.SetShader(Shader.Find("GameJam/Alpha AngleShader"));
		}
		else
		{
			back.SetShader(Shader.Find("GameJam/AngleShader"));
		}
		
		spr_ang = back.go.AddComponent<AngleShader>();
		spr_ang.OnSetSprite(back.spr);
		OnUpdate();
	}

	public void SetBuildingIcon()
	{
		scene.GetElementByName("icon").SetSprite("pb_" + linked_co.data.all_build_progressbar);
	}

	private void MoveToCoords()
	{
		scene.MoveTo((int)Mathf.Round(crd_x + shift_crd), (int)Mathf.Round(crd_y + shift_crd));
	}
	
	public void UpdateCoordinates()
	{
		Vector3 pos = Camera.main.WorldToScreenPoint(linked_co.bubble_pos);
		// Converts the bubble position to GUI pixels: the camera offset is added back, scaled by
		// cam_size_divider over the zoom factor, both axes are divided by cam_size_divider, and y
		// is flipped so it counts down from the top of a screen_height tall screen.
		pos += Camera.main.transform.position * MainGame.prefs.cam_size_divider / GJIsoEngine.GetZoomFactor();
		crd_x = (int)(pos.x / MainGame.prefs.cam_size_divider);
		crd_y = (int)(-pos.y / MainGame.prefs.cam_size_divider + GlobalPrefs.screen_height);
		MoveToCoords();
	}
	
	public static ProgressBar Create(CityObject co, float time_seconds, Action on_done_listener = null)
	{
		co.showing_progressbar = true;
		ProgressBar bar = new ProgressBar(co, time_seconds, on_done_listener);
		bars.Add(bar);
		return bar;
	}

	private void SetScale(float s)
	{
		scene.scale = s;
		// Offsets the scene so scaling stays centred: with bar_size 100 and s 0.5, shift_crd is
		// 25, and the same shift is applied to both x and y.
		shift_crd = ((-s + 1) / 2) * bar_size;
		MoveToCoords();
	}
	
	public void OnUpdate()
	{		
		// Elapsed seconds since construction, since one tick is 100 nanoseconds.
		float diff = (float)((System.DateTime.Now.Ticks - start_time) / 1e+7);
		
		if (linked_co == null) // could be deleted
		{
			if (lisneter != null) // shows that building got built
			{
				lisneter();
			}
			Destroy();
			return;
		}

		// Fade-out phase, timed from the end of the timer. Over 0.3 s alpha falls from 1 to 0, so
		// at 0.15 s past the end alpha is 0.5 and the bounce parameter is (0.4-0.15)/0.4 = 0.625;
		// after that the bar destroys itself.
		if (disappearing)
		{
			diff -= time;
			if (diff >= 0.3f)
			{
				Destroy();
				return;
			}

			SetScale(GJTween.GetZoomInBounceParameter((0.4f - diff) / 0.4f));
			scene.alpha = (0.3f - diff) / 0.3f;

			return;
		}

		// Fade-in over the first 0.4 s: at 0.2 s alpha is 0.5 and the bounce parameter is
		// 0.2/0.3+0.1 ≈ 0.77. After that, scale and alpha are pinned to 1 a single time, guarded
		// by animating.
		if (diff >= 0.4f)
		{
			if (animating == true)
			{
				animating = false;
				SetScale(1f);
				scene.alpha = 1f;
			}
		} else {
			SetScale(GJTween.GetZoomInBounceParameter(diff / 0.3f + 0.1f));
			scene.alpha = diff / 0.4f;
		}
			
		// Setting disappearing before returning sends later frames into the fade-out branch only,
		// so this branch's listener call and tending reset run on this frame alone.
		if (diff >= time)
		{	
			disappearing = true;

			linked_co.SetTendingMode(false);

			linked_co.showing_progressbar = false;
			if (lisneter != null) // shows that building got built
			{
				lisneter();
			}
			return;
		}
		
		// cycle_diff is the fraction still left, so the angle is the elapsed fraction of a full
		// turn: with time 10 and 2.5 s elapsed, cycle_diff is 0.75 and the angle is 0.5π. With
		// under 1% left it snaps to a full circle.
		float cycle_diff = (time - diff) / time;
		spr_ang.angle = (cycle_diff < 0.01f) ? (Mathf.PI * 2) : ((1f - cycle_diff) * Mathf.PI * 2);
	}
	
	/// <summary>
	/// Removes the scene and unregisters the bar. The constructor also calls it on an earlier bar
	/// for the same object, and UnClick is sent to the object while it is still linked.
	/// </summary>
	private void Destroy()
	{
		// remove link
		if (linked_co != null)
		{
			linked_co.UnClick();
		}
		GJGUIEngine.RemoveScene(scene);
		scene = null;
		bars.Remove(this);
	}

	public static void OnChangedCameraOffset(float dx, float dy)
	{

	}

	public static void OnChangedCameraZoom(float dzoom)
	{
		for (int i = 0; i < bars.Count; i++)
		{
			bars[i].UpdateCoordinates();
		}
	}
	
	public static void Update()
	{
		for (int i = 0; i < bars.Count; i++)
		{
			bars[i].OnUpdate();
		}
	}
}
