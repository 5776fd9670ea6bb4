/*
 * Holds one GUI screen as serialized lists of elements and animations, places them as sprite game
 * objects with DrawOnScreen, and frees them with OnRemovedFromScreen. Name and id lookups go
 * through dictionaries that are built lazily from the lists by CreateElementsCache. Update is
 * meant to run every frame, and each call advances three kinds of motion from wall-clock ticks:
 * whole-scene effects started by AnimateFX (slide, zoom and dim square), per-element glow and
 * blinking colours, and keyframe animations started by PlayAnimation. Mouse input is resolved by
 * GetElementUnderXY, which converts screen points into scene space and tests hit zones from the
 * end of the list backwards. Linked scenes follow this scene's effect movement and unlink
 * themselves when removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region GJGUIScene Class

public class GJGUIScene : ScriptableObject
{
	public string scene_name = string.Empty;
	
	/// <summary>
	/// Not serialized; this field is not read anywhere in this class.
	/// </summary>
	[NonSerialized]
	public float coord_zoom = 1.0f;
	
	/// <summary>
	/// Base z depth for the scene; DrawOnScreen adds it to the draw z, and CompareScenes sorts
	/// scenes by it.
	/// </summary>
	public float scene_z_offset;
	
	/// <summary>
	/// Depth step between consecutive non-group elements, so each one gets its own z.
	/// </summary>
	private const float Z_STEP = 0.001f;
	
	public const string ASSETS_PATH = "Assets/Resources/GJ_GUI_Scenes/Resources";
	
	/// <summary>
	/// Extra pixel shift applied, on top of the element width, when a horizontally mirrored sprite
	/// is placed.
	/// </summary>
	public const int MIRROR_H_X_SHIFT = 1;
	
	/// <summary>
	/// DateTime ticks at PlayAnimation start; the elapsed time is measured from this value.
	/// </summary>
	long last_time;
	float time_elapsed;
	
	// animations playing etc
	bool _is_playing;
	public bool has_custom_offset;
	/// <summary>
	/// Longest delay plus time among the current animation's objects; the animation stops once
	/// elapsed time passes it.
	/// </summary>
	float stop_time;

	[NonSerialized]
	GJGUIAnimation cur_animation = null;
	[NonSerialized]
	bool is_on_screen;
	[NonSerialized]
	public int draw_offset_x, draw_offset_y, draw_offset_z; // draw position
	bool listen_for_click;
	Action on_anim_end_listener;
	[NonSerialized]
	public int temp_id;
	
	bool _is_moving;

	[NonSerialized]
	public float coord_dx;
	[NonSerialized]
	public float coord_dy;
	
	public List<GJGUIElement> elements = new List<GJGUIElement>();
	public List<GJGUIAnimation> animations = new List<GJGUIAnimation>();
	
	// cache stuff
	// caches must not be serialized!
	readonly Dictionary<string, GJGUIElement> elements_names = new Dictionary<string, GJGUIElement>();
	readonly Dictionary<int, GJGUIElement> elements_ids = new Dictionary<int, GJGUIElement>();
	readonly Dictionary<string, GJGUIAnimation> animations_names = new Dictionary<string, GJGUIAnimation>();
	readonly Dictionary<int, GJGUIAnimation> animations_ids = new Dictionary<int, GJGUIAnimation>();
	
	/// <summary>
	/// Scene effect ids for AnimateFX and playing_fx; FX_NONE means no scene effect is running.
	/// </summary>
	public const int FX_NONE = 0;
	public const int FX_APPEAR_FROM_TOP = 1;
	public const int FX_DISSAPPEAR_TO_BOT = 2;
	public const int FX_ZOOM_IN = 3;
	public const int FX_ZOOM_OUT = 4;
	
	/// <summary>
	/// Glow and blink tuning: a glow ends at 0.7 grey, and blinking swings brightness by plus or
	/// minus 0.45 around 1.0.
	/// </summary>
	public const float FINAL_DIM_ALPHA = 0.5f;
	public const float GLOW_EFFECT_END_COLOR = 0.7f;
	public const float GLOW_EFFECT_DURATION = 0.12f;
	public const float UNGLOW_EFFECT_DURATION = 0.1f;
	const float BLINKING_SPEED = 6;
	const float BLINKING_AMPLITUDE = 0.45f;
	
	[NonSerialized]
	protected GJGUIAnimation cur_glow_animation;
	/// <summary>
	/// Scene-wide flag: set when a glow finishes and cleared when the unglow starts; blinking is
	/// suppressed while it is set.
	/// </summary>
	[NonSerialized]
	protected bool is_pressed = false;
	
	[NonSerialized]
	protected int playing_fx = 0;
	[NonSerialized]
	protected float playing_fx_time = 0.0f;
	[NonSerialized]
	protected long playing_fx_timer_start;
	
	[NonSerialized]
	protected int scene_anim_s_x, scene_anim_s_y;
	[NonSerialized]
	protected float scene_anim_s_rotation;
	[NonSerialized]
	protected int scene_anim_e_x, scene_anim_e_y;
	[NonSerialized]
	protected float scene_anim_e_rotation;
	/// <summary>
	/// Called once when the scene effect reaches fraction 1; every_frame_listener is called on each
	/// Update while an effect is running.
	/// </summary>
	protected Action scene_anim_listener = null;
	protected Action every_frame_listener = null;
	[NonSerialized]
	protected int _layer;
	
	/// <summary>
	/// When not -1, the dim square uses this alpha in place of the eased dim alpha; AnimateFX and
	/// DrawOnScreen reset it to -1.
	/// </summary>
	[NonSerialized]
	public float constant_animate_dim_alpha = -1.0f;
	
	Action scene_on_pos_changed = null;

	public void Init() {
	}
	
	/// <summary>
	/// Re-attaches every element and animation to this scene; DrawOnScreen and Clone call it
	/// explicitly, and Unity also calls it when the asset is enabled.
	/// </summary>
	void OnEnable() 
	{
		foreach (GJGUIElement el in elements)
		{
			el.SetParentScene(this);
		}
		foreach (GJGUIAnimation anim in animations)
		{
			anim.SetParentScene(this);
		}
	}
	
	/// <summary>
	/// Walks the list backwards, so a group element names the non-group elements that come before
	/// it, up to the previous group. For [a, b, G1, c, G2], a and b get "G1", c gets "G2", and
	/// elements after the last group get an empty name.
	/// </summary>
	public void RefreshGroupNames() {
		string group_name = string.Empty;
		for (int i = elements.Count-1; i >= 0; --i) {
			if (elements[i].is_group) {
				group_name = elements[i].name;
			}
			else {
				elements[i].cur_group_name = group_name;
			}
		}
	}
	
	
	
	/// <summary>
	/// Creates a runtime instance through ScriptableObject.CreateInstance and sets its name; it is
	/// not saved as an asset.
	/// </summary>
	public static GJGUIScene Create(string name) {
		GJGUIScene scene = CreateInstance<GJGUIScene>();

		scene.Init();
		scene.scene_name = name;
		return scene;
	}
	
	/// <summary>
	/// Asset path built from ASSETS_PATH and scene_name with the .asset extension.
	/// </summary>
	public string filename 
	{
		get { return ASSETS_PATH + "/" + scene_name + ".asset"; }
	}

	public int elements_num
	{
		get { return elements.Count; }
	}

	[NonSerialized]
	public int scene_anim_x, scene_anim_y;
	[NonSerialized]
	public float scene_anim_rotation;
	float scene_anim_s_scale = 1f, scene_anim_e_scale = 1f;
	[NonSerialized]
	public float scene_anim_scale = 1f;

	int scene_anim_tween;
	float scene_anim_tween_param = 2.0f;

	[NonSerialized]
	public GJGUICamera camera;

	[NonSerialized]
	public bool is_moving_gui;
	[NonSerialized]
	private int prev_layer = -1;

	[NonSerialized]
	public Vector2 last_under_object_shift = Vector2.zero;
	
	GJGUIScene linked_to_scene;
	[NonSerialized]
	List<GJGUIScene> linked_scenes = new List<GJGUIScene>();
	
	[NonSerialized]
	GameObject dim_square_go;
	[NonSerialized]
	exSprite dim_square_spr;
	[NonSerialized]
	bool dim_square = false;
	[NonSerialized]
	bool dim_square_enabled = false;
	[NonSerialized]
	public bool destroy_dim_square_on_close = true;
	[NonSerialized]
	public bool interactive = true;
	
	public static bool global_dim_square = false;
	
	Action leftover_listener = null;
	
	// functions
	
	public void ChangeTextureOfElement(string element_name, string texture_name) {
		GJGUIElement el = GetElementByName(element_name);
		el.overload_texture = texture_name;
		el.atlas_idx = -1;
		UpdateSpriteForElement(el);
	}

	/// <summary>
	/// Resolves the index inside the given atlas straight away; if the name is missing (-1),
	/// UpdateSpriteForElement falls back to looking it up, and then to index 0.
	/// </summary>
	public void ChangeTextureOfElement(string element_name, exAtlas atlas, string texture_name) {
		if (atlas == null) {
			Debug.LogError("ChangeTextureOfElement atlas error is null, element_name = " + element_name + ", texture_name = " + texture_name);
			return;
		}
		GJGUIElement el = GetElementByName(element_name);
		el.overload_texture = texture_name;
		el.overload_atlas = atlas;
		el.atlas_idx = atlas.GetIndexByName(texture_name);
		UpdateSpriteForElement(el);
	}

	/// <summary>
	/// Rebuilds all four caches from the lists. A duplicate element name gets "_" plus a random
	/// number below 1000000 appended, and the element itself is renamed, so the renamed entry can
	/// be looked up only under its new name.
	/// </summary>
	public void CreateElementsCache() {
		if (elements_names.Count != 0) {
			elements_names.Clear();
			elements_ids.Clear();
		}
		foreach (var e in elements) {
            try
            {
                elements_names.Add(e.name, e);
            }
            catch {
			    e.name = e.name + "_" + UnityEngine.Random.Range(0, 1000000);
			    elements_names.Add(e.name, e);
            }
			elements_ids.Add(e.id, e);
		}
		if (animations_names.Count != 0) {
			animations_names.Clear();
			animations_ids.Clear();
		}
		foreach (var a in animations) {
			animations_names.Add(a.name, a);
			animations_ids.Add(a.id, a);
		}
	}

	public bool IsElementPresent(string name) {
		// Lazily builds the caches on first use; the same check appears in every lookup below.
		if (elements_names.Count == 0) {
			CreateElementsCache();
		}
		return elements_names.ContainsKey(name);
	}

	public void SetElementVisible(string name, bool vis) {
		GJGUIElement el = GetElementByName(name);
		if (el != null) {
			el.visible = vis;
		}
	}

	public void SetTextEnoughColor(string name, GameRes need_res) {
		GJGUIElement el = GetElementByName(name);
		if (el != null) {
			el.SetTextEnoughColor(need_res);
		}
	}

	/// <summary>
	/// Returns null and logs a warning when the name is absent.
	/// </summary>
	public GJGUIElement GetElementByName(string name) {
		if (elements_names.Count == 0) {
			CreateElementsCache();
		}
		GJGUIElement el = null;
		if (!elements_names.TryGetValue(name, out el)) {
			Debug.LogWarning("GUIScene.GetElementByName('" + name + "') - object not found!");
		}
		return el;
	}

	/// <summary>
	/// Unlike the other lookups, a missing id returns null without a warning.
	/// </summary>
	public GJGUIElement GetElementByID(int id) {
		if (elements_ids.Count == 0) {
			CreateElementsCache();
		}
		GJGUIElement el = null;
		elements_ids.TryGetValue(id, out el);
		return el;
	}

	public GJGUIAnimation GetAnimationByID(int id) {
		if (animations_ids.Count == 0) {
			CreateElementsCache();
		}
		GJGUIAnimation anim = null;
		if (!animations_ids.TryGetValue(id, out anim)) {
			Debug.LogWarning("GUIScene.GetAnimationByID('" + id + "') - object not found!");
		}
		return anim;
	}

	public GJGUIAnimation GetAnimationByName(string name) {
		if (animations_names.Count == 0) {
			CreateElementsCache();
		}
		GJGUIAnimation anim = null;
		if (!animations_names.TryGetValue(name, out anim)) {
			Debug.LogWarning("GUIScene.GetAnimationByName('" + name + "') - object not found!");
		}
		return anim;
	}
	
	public bool is_playing {
		get {
			return _is_playing;
		}
	}
	
	public void AddAnimationEndListener(Action listener) {
		on_anim_end_listener = listener;
	}
	
	/// <summary>
	/// Invokes and clears the end listener before committing offsets, and _StoreAnimDiffs folds
	/// each animated object's offset into its default position.
	/// </summary>
	public void StopAnimation() {
		_is_playing = false;
		if (on_anim_end_listener != null) { on_anim_end_listener.Invoke(); on_anim_end_listener = null; }
		
		// Put _x_anim_diff into _def_x, _y_anim_diff into _def_y on obj
		foreach (GJGUIAnimationElement obj in cur_animation.objects) {
			obj.element._StoreAnimDiffs();
 		}
	}
	
	/// <summary>
	/// Ranges from 0.55 to 1.45: cos gives -1..1, scaled by 0.45 and shifted by 1, with about one
	/// cycle per 1.05 seconds at speed 6.
	/// </summary>
	static float GetBlinkingPhase() {
		return Mathf.Cos(GJCommon.ticks_in_seconds * BLINKING_SPEED) * BLINKING_AMPLITUDE + 1.0f;
	}

	
	public void Update() {
		Color color;
		bool anything_animates = false;
		// With no scene effect running, only per-element colour effects run: blinking, glow (fx 1)
		// and unglow (fx 2).
		if (playing_fx == FX_NONE) {
			GJGUIElement el;
			int count = elements.Count;
			for (int i = 0; i < count; ++i) {
				el = elements[i];
				if (el.additional_fx_playing == 0 && !is_pressed) {
					if (el.blinking) {
						float f = GetBlinkingPhase();
						color = new Color(f, f, f, 1.0f);
						el.spr.color = color;
					}
				}
				else {
					// Progress of the element's effect, for example start 10.0 s, now 10.06 s and
					// total 0.12 s give tm = 0.5.
					float tm = ((GJCommon.ticks_in_seconds - el.additional_fx_start_time) / el.additional_fx_total_time); // tm in [0; 1]
					switch (el.additional_fx_playing) {
						case 1:
						{
							// Glow darkens from 1.0 at tm 0 to 0.7 at tm 1, which equals
							// GLOW_EFFECT_END_COLOR, so the snap at the end is seamless.
							float blinking = Mathf.Sin(tm * 0.5f * Mathf.PI) * -0.3f + 1.0f;
							color = new Color(blinking, blinking, blinking, 1.0f);
							if (tm >= 1.0f) {
								color = new Color(GLOW_EFFECT_END_COLOR, GLOW_EFFECT_END_COLOR, GLOW_EFFECT_END_COLOR, 1.0f);
								el.additional_fx_playing = 0;
								is_pressed = true;
							}
							el.spr.color = color;
						}
						break;
						case 2:
						{
							is_pressed = false;
							// Unglow runs the second quarter of the sine: 0.7 at tm 0 back to 1.0
							// at tm 1.
							float blinking = Mathf.Sin((tm * 0.5f + 0.5f) * Mathf.PI) * -0.3f + 1.0f;
							color = new Color(blinking, blinking, blinking, 1.0f);
							if (tm >= 1.0f) {
								color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
								el.additional_fx_playing = 0;
							}
							el.spr.color = color;
						}
						break;
					}
				}
			}
		}
		else {
			anything_animates = true;
			
			// DateTime ticks are 100 ns, so dividing by 10,000,000 gives seconds; fraction reaches
			// 1 when playing_fx_time has passed.
			long current_timer = System.DateTime.Now.Ticks;
			float fraction = ((current_timer - playing_fx_timer_start) / 10000000.0f) / playing_fx_time;
			
			// The previous position is saved so that linked scenes can be moved by the per-frame
			// delta, for example y going from 100 to 80 moves them by (0, -20).
			float cur_scene_anim_x = scene_anim_x, cur_scene_anim_y = scene_anim_y;
			
			switch (playing_fx) {
				case FX_ZOOM_IN:
					// Zoom-in uses a bounce curve on scale only; the other effects ease position
					// and scale from the start values to the end values set in AnimateFX.
					scene_anim_scale = GJTween.GetZoomInBounceParameter(fraction);
					break;
				default:
					scene_anim_x = (int)GJTween.GetEasedParameter(scene_anim_tween, scene_anim_tween_param, scene_anim_s_x, scene_anim_e_x, fraction);
					scene_anim_y = (int)GJTween.GetEasedParameter(scene_anim_tween, scene_anim_tween_param, scene_anim_s_y, scene_anim_e_y, fraction);
					scene_anim_scale = GJTween.GetEasedParameter(scene_anim_tween, scene_anim_tween_param, scene_anim_s_scale, scene_anim_e_scale, fraction);
					break;
			}

			if (scene_on_pos_changed != null) scene_on_pos_changed.Invoke();

			float sx = scene_anim_x - cur_scene_anim_x;
			float sy = scene_anim_y - cur_scene_anim_y;
			if (sx != 0 || sy != 0) {
				foreach (var scene in linked_scenes) {
					scene.MoveBy((int)sx, (int)sy);
				}
			}

			const float ANIM_TO_DIM = 0.5f;

			float dim_alpha = 0.0f;
			// Appearing effects ease dim alpha from 0 up to 0.5, and disappearing effects ease it
			// from 0.5 down to 0. A zoom destroys its camera once fraction reaches 1.
			switch (playing_fx) {
				case FX_ZOOM_IN:
					if (camera != null) camera.scale = scene_anim_scale;
					if (fraction >= 1.0f) KillCamera();
					dim_alpha = GJTween.GetEasedParameter(2, scene_anim_tween_param, 0.0f, ANIM_TO_DIM, fraction);
					break;
				case FX_ZOOM_OUT:
					if (camera != null) camera.scale = scene_anim_scale;
					if (fraction >= 1.0f) KillCamera();
					dim_alpha = GJTween.GetEasedParameter(1, scene_anim_tween_param, ANIM_TO_DIM, 0.0f, fraction);
					break;
				case FX_APPEAR_FROM_TOP:
					dim_alpha = GJTween.GetEasedParameter(2, scene_anim_tween_param, 0.0f, ANIM_TO_DIM, fraction);
					break;
				case FX_DISSAPPEAR_TO_BOT:
					dim_alpha = GJTween.GetEasedParameter(1, scene_anim_tween_param, ANIM_TO_DIM, 0.0f, fraction);
					break;
			}
			
			if (playing_fx == FX_ZOOM_IN || playing_fx == FX_ZOOM_OUT) {
				if (fraction < 1.0f && camera != null) {
					// Offsets the zoom camera so that scaling appears centred on the scene's draw
					// offset; with scale 0.4, zk = 1 - 2.5 = -1.5.
					float zk = 1.0f - 1.0f / scene_anim_scale;
					camera.camera.transform.position = new Vector3(draw_offset_x * zk, -(draw_offset_y * zk), camera.camera.transform.position.z);
				}
			}
			
			if (fraction >= 1.0f) {
				// Resets playing_fx before calling the listener, so a listener that starts a new
				// effect is not undone.
				playing_fx = 0;
				if (scene_anim_listener != null) scene_anim_listener();
			}

			if (dim_square_enabled) {
				Color dim_color = dim_square_spr.color;
				dim_color.a = constant_animate_dim_alpha == -1 ? dim_alpha : constant_animate_dim_alpha;
				dim_square_spr.color = dim_color;
			}
		}
		
		// Without a keyframe animation, the method stops here; positions are refreshed only if a
		// scene effect moved things this frame.
		if (cur_animation == null || !is_playing) {
			if (anything_animates) {
				UpdatePosition();
			}
			if (playing_fx != FX_NONE && every_frame_listener != null) {
				every_frame_listener();
			}
			return;
		}

		time_elapsed = (System.DateTime.Now.Ticks - last_time) / 10000000.0f;
		
		foreach (GJGUIAnimationElement obj in cur_animation.objects) {
			// Per-object progress, for example delay 0.2 s, time 0.5 s and elapsed 0.45 s give
			// 0.5; the easing call receives values outside 0..1 before the delay and after the
			// end.
			float fraction = (time_elapsed - obj.delay) / obj.time; // in [0;1]
			
			// Eased offsets are divided by GJGUIEngine.multiplier before they are stored on the
			// element.
			obj.element._SetAnimDiff(
				GJTween.GetEasedParameter(obj.tween, obj.tween_param, obj.dx0, obj.dx, fraction) / GJGUIEngine.multiplier,
				GJTween.GetEasedParameter(obj.tween, obj.tween_param, obj.dy0, obj.dy, fraction) / GJGUIEngine.multiplier
			);
			// alpha_fade 1 fades the element in (0 to 1) and 2 fades it out (1 to 0); other values
			// leave alpha alone.
			if (obj.alpha_fade == 1) {
				obj.element._SetAnimAlpha(GJTween.GetEasedParameter(0, 1.0f, 0, 1.0f, fraction));
			}
			else if (obj.alpha_fade == 2) {
				obj.element._SetAnimAlpha(GJTween.GetEasedParameter(0, 1.0f, 1.0f, 0, fraction));
			}
			
			if (is_on_screen && obj.element.spr != null) {
				obj.element.transform.position = new Vector3(draw_offset_x + obj.element.x, draw_offset_y + obj.element.y, 
				                                             obj.element.transform.position.z);
			}
		}
		
		UpdatePosition();
		
		// The final frame is applied before stopping, so StopAnimation stores the end offsets.
		if (time_elapsed > stop_time) {
			StopAnimation();
		}
		if (playing_fx != FX_NONE && every_frame_listener != null) {
			every_frame_listener();
		}
	}
	
	/// <summary>
	/// Sets an absolute offset and lets each element recompute its position, whereas MoveBy shifts
	/// the elements directly by the delta.
	/// </summary>
	public void MoveTo(int x, int y) {
		draw_offset_x = x;
		draw_offset_y = y;
		UpdatePosition();
	}
	
	public void MoveBy(int dx, int dy) {
		draw_offset_x += dx;
		draw_offset_y += dy;
		
		foreach (var el in elements) {
			el.MoveBy(dx, dy);
		}
		if (scene_on_pos_changed != null) scene_on_pos_changed.Invoke();
	}
	
	public void UpdatePosition() {
		foreach (GJGUIElement el in elements) {
			el._UpdatePosition();
		}
		if (scene_on_pos_changed != null) scene_on_pos_changed.Invoke();
	}
	
	public void PlayAnimationByName(string name, Action listener) {
		PlayAnimationByName(name);
		AddAnimationEndListener(listener);
	}
	
	public void PlayAnimationByName(string name) {
		PlayAnimation(GetAnimationByName(name));
	}

	public void PlayAnimationByID(int id) {
		PlayAnimation(GetAnimationByID(id));
	}
	
	/// <summary>
	/// Resets every element's alpha to 1, records the start time, takes stop_time as the maximum of
	/// delay plus time, and runs Update once so the first frame shows immediately. A null animation
	/// is not handled here.
	/// </summary>
	public void PlayAnimation(GJGUIAnimation animation) {
		last_time = System.DateTime.Now.Ticks;
		time_elapsed = 0.0f;
		_is_playing = true;
		cur_animation = animation;
		stop_time = 0f;
		foreach (GJGUIElement el in elements) {
			el._SetAnimAlpha(1.0f);
		}
		foreach (GJGUIAnimationElement obj in cur_animation.objects) {
			if (obj.time + obj.delay > stop_time) {
				stop_time = obj.time + obj.delay;
			}
			obj.SetParentScene(this);
		}
		Update();
	}
	
	public float x {
		get {
			return draw_offset_x;
		}
		set {
			// Truncated to int, because draw offsets are whole pixels.
			draw_offset_x = (int)value;
			MoveTo(draw_offset_x, draw_offset_y);
		}
	}
	
	public float y {
		get {
			return draw_offset_y;
		}
		set {
			draw_offset_y = (int)value;
			MoveTo(draw_offset_x, draw_offset_y);
		}
	}
	
	/// <summary>
	/// Converts an absolute target into a delta for MoveBy; fractions are truncated, so (10.9, 5)
	/// from (0, 0) moves by (10, 5).
	/// </summary>
	public void FastMoveTo(float x, float y) {
		float dx = x - draw_offset_x;
		float dy = y - draw_offset_y;
		MoveBy((int)dx, (int)dy);
	}

	/// <summary>
	/// Returns effect offsets to rest: no translation, no rotation, scale 1.
	/// </summary>
	public void ResetAnimationFXOffsets() {
		scene_anim_x = scene_anim_y = 0;
		scene_anim_s_x = scene_anim_s_y = 0;
		scene_anim_e_x = scene_anim_e_y = 0;
		scene_anim_rotation = scene_anim_s_rotation = scene_anim_e_rotation = 0.0f;
		scene_anim_scale = scene_anim_s_scale = scene_anim_e_scale = 1.0f;
	}

	public bool is_animating_window {
		get {
			return (playing_fx != FX_NONE);
		}
	}

	/// <summary>
	/// Starts a whole-scene effect lasting the given seconds. Offsets are reset here and on linked
	/// scenes, any previous zoom camera is discarded, and only the values that differ from rest are
	/// set (for example appear-from-top starts raised by the bounds height and eases to 0).
	/// Particles and the game engine are paused on appearing effects and resumed on disappearing
	/// ones.
	/// </summary>
	public void AnimateFX(int fx_id, float seconds, Action on_end_listener, bool disable_gj_particles, Action on_every_frame_listener) {
		scene_anim_listener = on_end_listener;
		every_frame_listener = on_every_frame_listener;
		constant_animate_dim_alpha = -1f;

		playing_fx = fx_id;
		playing_fx_time = seconds;
		playing_fx_timer_start = System.DateTime.Now.Ticks;
		ResetAnimationFXOffsets();
		foreach (GJGUIScene scene in linked_scenes) {
			scene.ResetAnimationFXOffsets();
			scene.UpdatePosition();
		}

		// Bounds always include the origin, because GetBounds starts from an empty rect at (0, 0).
		Rect scene_bounds = GetBounds();

		KillCamera();
		switch (fx_id) {
			case FX_APPEAR_FROM_TOP:
				scene_anim_s_y = (int)scene_bounds.height;
				scene_anim_tween = 2;
				scene_anim_tween_param = 2.0f;
				if (disable_gj_particles) {
					GJParticleSystem.FadeOutAllParticleSystems();
					GJGameEngine.is_enabled = false;
				}
				break;
			case FX_DISSAPPEAR_TO_BOT:
				// Disappearing effects stop click handling until a listener is added again.
				listen_for_click = false;
				scene_anim_e_y = -(int)scene_bounds.height;
				scene_anim_tween = 1;
				scene_anim_tween_param = 2.0f;
				if (disable_gj_particles) {
					GJParticleSystem.FadeInAllParticleSystems();
					GJGameEngine.is_enabled = true;
				}
				break;
			case FX_ZOOM_IN:
				CreateCamera();
				scene_anim_s_scale = 0.4f;
				scene_anim_tween_param = 2.0f;
				scene_anim_tween = 2;
				if (disable_gj_particles) {
					GJParticleSystem.FadeOutAllParticleSystems();
					GJGameEngine.is_enabled = false;
				}
				break;
			case FX_ZOOM_OUT:
				listen_for_click = false;
				CreateCamera();
				scene_anim_e_scale = 0.3f;
				scene_anim_tween_param = 1.5f;
				scene_anim_tween = 1;
				if (disable_gj_particles) {
					GJParticleSystem.FadeInAllParticleSystems();
					GJGameEngine.is_enabled = true;
				}
				break;
		}
		
		// The static flag lets only one scene at a time show its dim square; _OnDestroy clears it
		// for the scene that owns it.
		if (!global_dim_square && dim_square) {
			dim_square_go.GetComponent<Renderer>().enabled = true;
			dim_square_enabled = true;
			global_dim_square = true;
		}
		
		// Runs one Update immediately so the start frame of the effect is applied before the next
		// render.
		Update();
	}
	
	public void AnimateFX(int fx_id, float seconds, Action on_end_listener, bool disable_gj_particles) {
		AnimateFX(fx_id, seconds, on_end_listener, disable_gj_particles, null);
	}
	
	public void AnimateFX(int fx_id, float seconds, Action on_end_listener) {
		AnimateFX(fx_id, seconds, on_end_listener, true);
	}
	
	public void AnimateFX(int fx_id, float seconds) {
		AnimateFX(fx_id, seconds, null);
	}
	
	/// <summary>
	/// Returns each element's game object to the reusable pool under its global_id when pooling is
	/// on for both the scene and the element, and passes -1 otherwise; it then unlinks the scene,
	/// drops the zoom camera and destroys the dim square.
	/// </summary>
	public void OnRemovedFromScreen() {
		_is_playing = false;
		if (elements != null) {
			foreach (var el in elements) {
				GJGUIEngine.elements_on_screen.Remove(el);

				el.blinking = false;
				GJReusableGameObjects.Destroy(el.go, use_reusable && el.reuse ? el.global_id : -1);
			}
		}

		if (linked_to_scene != null) {
			linked_to_scene.UnlinkScene(this);
		}
		KillCamera();

		_OnDestroy();
	}
	
	bool use_reusable = true;
	
	string single_interaction_element = string.Empty;
	
	public static GameObject prefab = null;
	
	/// <summary>
	/// Creates sprites or text fields for every non-group element at the given offset. Each element
	/// gets a new global_id for pooling and a z that steps back by Z_STEP, for example z 0 with
	/// offset 0 gives 0, -0.001 and -0.002. It then builds a hidden full-screen dim square.
	/// </summary>
	public void DrawOnScreen(float x, float y, float z, bool use_reusable) {
		// Group names must be current before anything depends on them, for example
		// SetGroupVisible.
		RefreshGroupNames();

		this.use_reusable = use_reusable;

		constant_animate_dim_alpha = -1f;

		ResetAnimationFXOffsets();
		draw_offset_x = (int)x;
		draw_offset_y = (int)y;
		draw_offset_z = (int)z;
		float temp_z = scene_z_offset;

		foreach (var element in elements) {
			if (element.is_group) continue;
			// Clears cached atlas data so each sprite is resolved again from texture_name.
			element.atlas_idx = -1;
			element.overload_atlas = null;
			element._SetAnimDiff(0, 0);
			element._CalculateDefOffsets();
			element.global_id = GJReusableGameObjects.global_id_counter;
			++GJReusableGameObjects.global_id_counter;
				
			if (element.is_text_field) {
				if (element.txt_prefab == null) {
					Debug.LogError("Text prefab is null!");
				}
				else {
					element.def_x = element.def_y = 0;
					element.InstantiateTextField(z+temp_z+element.z_offset);
					element.txt.rotation = -element.rotation;
				}
			}
			else {
				if (element.texture_name == string.Empty) {
					element.go = null;
					element.spr = null;
				}
				else {
					// Mirrored sprites are moved left by width + 1 so that the flipped image keeps
					// its place; x and y are rounded to whole pixels.
					Vector3 pos = new Vector3(Mathf.Round(element.def_x - (element.mirror_h ? 
						element.width + MIRROR_H_X_SHIFT : 0)), Mathf.Round(element.def_y), 
						z + temp_z + element.z_offset);

					element.go = GJReusableGameObjects.Instantiate(prefab,
						pos, new Vector3(0, 0, element.rotation), use_reusable ? element.global_id : -1
					);
					element.go.name = "GUI item " + element.name;
					element.spr = element.go.GetComponent<exSprite>();
					element.transform = element.spr.transform;
					element.transform.localScale = Vector3.one;

					if (element.mirror_h) {
						element.scale_x = -element.scale;
						element.scale_y = element.scale;
					} else {
						// Scaled, non-mirrored elements start hidden; the others get a uniform
						// scale.
						if (element.isScaled) {
							element.visible = false;
						}
						else {
							element.scale_xy = element.scale;
						}
					}
					UpdateSpriteForElement(element);
				}
			}
			temp_z -= Z_STEP;
		}
		
		is_on_screen = true;
		OnEnable();
		
		// Placed at the top-left corner with a 20 px margin and 0.01 behind the scene, and stays
		// hidden until AnimateFX enables it.
		dim_square_go = (GameObject)Instantiate(prefab, new Vector3(-GlobalPrefs.screen_width / 2 - 20, GlobalPrefs.screen_height / 2 + 20, 
		                                            z + scene_z_offset + 0.01f), Quaternion.Euler(Vector3.zero));
		
		dim_square_spr = dim_square_go.GetComponent<exSprite>();

		if (dim_square_spr == null) {
			Debug.LogError("dim_square_spr is null!");
		}
		if (dim_square_spr.atlas == null) {
			Debug.LogError("dim_square_spr.atlas is null!");
		}

		var atlas_item = GJGUIEngine.atlas_dict.GetAtlasForSprite("black_square");
		exAtlas atlas = atlas_item;
		
		if (atlas == null) {
			Debug.LogError("black_square sprite not found");
		}
		else dim_square_spr.SetSprite(atlas, atlas.GetIndexByName("black_square"), false);
		
		dim_square_go.GetComponent<Renderer>().enabled = false;
		
		// Stretched over the screen plus 40 px, with an extra 10% in width.
		dim_square_spr.scale = new Vector2(
			(GlobalPrefs.screen_width + 40) / (float)dim_square_spr.width * 1.1f,
			(GlobalPrefs.screen_height + 40) / (float)dim_square_spr.height
		);

		dim_square = true;
	}
	
	public void DrawOnScreen(float x, float y, float z) {
		DrawOnScreen(x, y, z, true);
	}

	/// <summary>
	/// Destroys the dim square, releases the global dim flag if this scene held it, and ends any
	/// scene effect.
	/// </summary>
	protected void _OnDestroy() {
		Destroy(dim_square_go);
		
		if (dim_square_enabled) {
			dim_square_enabled = global_dim_square = false;
		}
		dim_square = false;
		
		playing_fx = FX_NONE;
	}
	
	/// <summary>
	/// Put a new element image in GJGUIElement, using it's overload properties
	/// </summary>
	/// <param name="e">within GJGUIElement - texture_name, overload_atlas, overload_texture</param>
	static void UpdateSpriteForElement(GJGUIElement e) {
	    // A cached atlas_idx is always paired with overload_atlas, because both are written
	    // together below; otherwise the sprite is looked up by texture_name, and overload fields
	    // take precedence.
	    bool isOverloadAtlas = e.overload_atlas != null;
	    bool isOverloadTexture = e.overload_texture != null;

	    int atlasIndex;
	    exAtlas atlas;
	    GJAtlasDictItem result;

	    if (e.atlas_idx != -1)
	    {
	        atlas = e.overload_atlas;
	        atlasIndex = e.atlas_idx;
	    }
	    else
	    {
	        result = GJGUIEngine.atlas_dict.GetSprite(e.texture_name);
	        atlas = isOverloadAtlas ? e.overload_atlas : result.atlas;

			// Without an atlas, the element falls back to the tk2d sprite path and skips the rest.
			if (atlas == null) {
				Debug.LogWarning("Atlas is null in GJGUIElement '" + e.name + "', texture = '" + e.texture_name + "'");
				UpdateSpriteForElementTrytk2d(e);
				return;
			}

	        atlasIndex = isOverloadTexture ? atlas.GetIndexByName(e.overload_texture) : result.index;

	        // An unknown texture is drawn with index 0 and is not cached, so it is looked up again
	        // on the next update.
	        if (atlasIndex == -1)
	        {
	            atlasIndex = 0;
	        }
	        else
	        {
	            e.atlas_idx = atlasIndex;
	            e.overload_atlas = atlas;
	        }
	    }

		e.spr.SetSprite(atlas, atlasIndex, false);
		// tk2d children are disabled so that only the exSprite draws.
		tk2dSprite tk = e.spr.GetComponentInChildren<tk2dSprite>();
		if (tk) tk.enabled = false;
		tk2dSlicedSprite tks = e.spr.GetComponentInChildren<tk2dSlicedSprite>();
		if (tks) tks.enabled = false;

		// Non-text sprites without retina art are scaled up by the engine multiplier.
		if (!e.is_text_field && !e.has_retina)
		{
			e.spr.scale = new Vector2(GJGUIEngine.multiplier, GJGUIEngine.multiplier);
		}
	}

	/// <summary>
	/// Fallback that shows the element through a GJSprite component. "bg_sliced" uses the sliced
	/// sprite, sized from _scale_x and _scale_y and tinted grey; any other name uses the plain
	/// sprite, scaled by the retina factor and by 1.3 in the minimalistic HUD. Both are centred at
	/// (width/2, -height/2), and any exception is caught and logged as a warning.
	/// </summary>
	static void UpdateSpriteForElementTrytk2d(GJGUIElement e) {
		try {
			string name = e.texture_name;
			GJSprite iconSp = e.go.GetComponent<GJSprite>();
	        bool isSliced = false;
			
	        if (name == "bg_sliced") {

				iconSp.sliced_spr.gameObject.SetActive(true);
				isSliced = true;
	            iconSp.SetVisible(true, isSliced);
	            iconSp.SetSprite(name, isSliced);

				iconSp.sliced_spr.scale = Vector3.one * 1.0f * GlobalPrefs.retina_factor;
				iconSp.sliced_spr.dimensions = new Vector2(e._scale_x, e._scale_y);
				iconSp.sliced_spr.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
				iconSp.sliced_spr.color = Color.grey;
				iconSp.sliced_spr.scale = iconSp.sliced_spr.scale + new Vector3(100,100 ,0);
				iconSp.sliced_spr.transform.localPosition = new Vector3(e.width/2, -e.height*0.5f, iconSp.spr.transform.localPosition.z);
				
				iconSp.sliced_spr.gameObject.layer = e.spr.gameObject.layer;

				iconSp.gameObject.GetComponent<exSprite>().enabled = false;

	        }
	        else {
				iconSp.sliced_spr.gameObject.SetActive(false);

				Debug.Log("Setting icon = " + name);
	            iconSp.SetVisible(true, false);
	            iconSp.SetSprite(name, false);

				iconSp.spr.scale = Vector3.one * 1.0f * (MainGame.prefs.minimalistic_hud ? 1.3f : 1f) * GlobalPrefs.retina_factor;
				iconSp.spr.scale = iconSp.spr.scale + new Vector3(100,100 ,0);
				Vector3 iconSp_pos = iconSp.spr.transform.position;
				iconSp_pos.z = e.spr.transform.position.z;
				iconSp.spr.transform.position = iconSp_pos;
				iconSp.spr.transform.localPosition = new Vector3(e.width/2, -e.height*0.5f, iconSp.spr.transform.localPosition.z);

				iconSp.spr.gameObject.layer = e.spr.gameObject.layer;

				iconSp.spr.gameObject.GetComponent<Renderer>().enabled = true;
				e.spr.gameObject.GetComponentInChildren<tk2dSprite>().GetComponent<Renderer>().enabled = true;
	        }
		}
		catch {
			Debug.LogWarning("Atlas is null in GJGUIElement '" + e.name + "', texture = '" + e.texture_name + "'");
		}
	}

	public void SetMovingMode() {
		_is_moving = true;
	}

	/// <summary>
	/// Comparison for sorting scenes by scene_z_offset, ascending.
	/// </summary>
	public static int CompareScenes(GJGUIScene s1, GJGUIScene s2) {
		if (s1.scene_z_offset == s2.scene_z_offset) {
			return 0;
		}
		else if (s1.scene_z_offset > s2.scene_z_offset) {
			return 1;
		}
		else {
			return -1;
		}
	}

	/// <summary>
	/// Flips y and removes the draw offset; with screen height 768, (300, 100) and offset (50, 40)
	/// become (250, 628).
	/// </summary>
	public Vector2 ConvertCoordinatesFromScreen(int x, int y) {
		return new Vector2(x - draw_offset_x, GlobalPrefs.screen_height - y - draw_offset_y);
	}

	/// <summary>
	/// Returns the topmost hit element, checking from the end of the list, and stores the hit
	/// point's offset in last_under_object_shift. Hit zone 0 is the element rect, 1 is a custom
	/// rect scaled by the multiplier, 2 is a circle with radius hitzone_h, and 3 is skipped unless
	/// ignore_null_hitzones turns it into type 0.
	/// </summary>
	public GJGUIElement GetElementUnderXY(int x, int y, bool ignore_null_hitzones, bool use_camera_offset, bool is_editor, bool ignore_text) {
		bool single_interaction = single_interaction_element != string.Empty;
		Vector2 V = ConvertCoordinatesFromScreen(x, y);
		last_under_object_shift = Vector2.zero;
		for (int i = elements.Count - 1; i >= 0; i--) {
			var element = elements[i];
			int hitzone_type = element.hitzone_type;
			if (ignore_null_hitzones && hitzone_type == 3) {
				hitzone_type = 0;
			}
			if (hitzone_type == 3 || (!element.visible && !is_editor)) continue;
			if (is_editor && !element._visible_in_editor) continue;

			string name = element.name;
			// These names are treated as the alias used by single-interaction mode when comparing.
			if (name == "bar_cri" || name == "btn_cr2" || name == "btn_cr3" || name == "btn_cr4" || name == "btn_cr5") name = "btn_cri";
			if (name == "bar_money") name = "btn_money";

			if (single_interaction && name != single_interaction_element)
				continue;

			if (element.is_text_field && ignore_text)
				continue;

			int  cx = (int)(element.x + element._GetAnimDiffDX()), cy = (int)(element.y + element._GetAnimDiffDY());
			
			if (use_camera_offset && !is_moving_gui) {
				cx -= (int)Camera.main.transform.position.x;
				cy += (int)Camera.main.transform.position.y;
			}

			// Reads the element's own hitzone_type, so a type 3 zone remapped to 0 never reaches
			// this branch.
			if (element.hitzone_type == 2) {
				int dx = (int)(cx + element.hitzone_x - V.x), dy = (int)(cy + element.hitzone_y - V.y);
				float D = Mathf.Sqrt(dx * dx + dy * dy);
				if (D <= element.hitzone_h) {
					// For circles, the stored shift is the centre minus the point; for rects, it
					// is the point minus the rect corner.
					last_under_object_shift = new Vector2(dx, dy);
					return element;
				}
			}
			else {
				Rect r = new Rect();
				switch (hitzone_type) {
					case 0:
						r = new Rect(cx, cy, element.width, element.height);
						break;
					case 1:
						r = new Rect(cx + element.hitzone_x, cy + element.hitzone_y, element.hitzone_w * GJGUIEngine.multiplier, element.hitzone_h * GJGUIEngine.multiplier);
						break;
					default:
						break;
				}
				if (r.Contains(V)) {
					last_under_object_shift = new Vector2(V.x - r.x, V.y - r.y);
					return element;
				}
			}
		}
		return null;
	}

	public GJGUIElement GetElementUnderXY(int x, int y, bool ignore_null_hitzones, bool use_camera_offset) {
		return GetElementUnderXY(x, y, ignore_null_hitzones, use_camera_offset, false, true);
	}
	
	public GJGUIElement GetElementUnderXY(int x, int y) {
		return GetElementUnderXY(x, y, false, true);
	}
	
	public GJGUIElement GetElementUnderXY(int x, int y, bool ignore_null_hitzones) {
		return GetElementUnderXY(x, y, ignore_null_hitzones, true);
	}
	
	public void AddLeftoverListener(Action listener) {
		listen_for_click = true;
		leftover_listener = listener;
	}
	
	public void AddListener(string element_name, Action listener, bool only_one_time) {
		listen_for_click = true;
		GJGUIElement el = GetElementByName(element_name);
		if (el == null) {
			Debug.LogError("AddListener on element '" + element_name + "' error - element not found in scene '" + filename + "'!");
			return;
		}
		if (only_one_time) {
			el.SetOneTimeListener(listener);
		}
		else {
			el.SetListener(listener);
		}
	}
	
	public void AddListener(string element_name, Action listener) {
		AddListener(element_name, listener, false);
	}
	
	public void AddListenerMouseDown(string element_name, Action listener) {
		listen_for_click = true;
		GJGUIElement el = GetElementByName(element_name);

		if (el == null) {
			Debug.LogError("AddListener on element '" + element_name + "' error - element not found in scene '" + filename + "'!");
			return;
		}

		el.SetListenerMouseDown(listener);
	}
	
	/// <summary>
	/// Returns true when the press was consumed, either by an element or by the leftover listener
	/// on empty space.
	/// </summary>
	public bool OnMouseDown(int x, int y) {
		if (!listen_for_click) return false;
		GJGUIElement el = GetElementUnderXY(x, y);
		if (el == null) {
			if (leftover_listener != null) {
				leftover_listener();
				return true;
			}
			return false;
		}
		if (el.listener_mouse_down != null) el.listener_mouse_down();
		if (el.hightlight_when_clicked) el.PlayGlowEffect();
		return true;
	}
	
	/// <summary>
	/// A one-time click listener is cleared after it runs; clicks on empty space are not consumed.
	/// </summary>
	public bool OnMouseClick(int x, int y) {
		if (!listen_for_click) return false;
		GJGUIElement el = GetElementUnderXY(x, y);
		if (el == null) {
			return false;
		}
		Debug.Log("GUI click: " + el.name);
		if (el.listener_click != null) {
			el.listener_click();
			if (el.listener_only_once) {
				el.listener_click = null;
			}
		}
		return true;
	}
	
	// copying
	public GJGUIScene Clone() {
		GJGUIScene scene = CreateInstance<GJGUIScene>();

		foreach (var e in elements) {
			scene.elements.Add(e.Clone());
		}
		foreach (var a in animations) {
			scene.animations.Add(a.Clone());
		}
		scene.scene_name = scene_name + "_";
		scene.scene_z_offset = scene_z_offset;
		scene.OnEnable();
		return scene;
	}

	bool _visible = true;
	
	public bool visible {
		get {
			return _visible;
		}
		// Toggles the main renderer of each element object to the new value; renderers of
		// tk2dSprite and tk2dSlicedSprite components on the same object are set to off in either
		// case.
		set {
			if (value == _visible) return;
			foreach (var el in elements) {
				if (el.go != null) {
					tk2dSprite tk = el.go.GetComponent<tk2dSprite>();
					if (tk != null) { tk.gameObject.GetComponent<Renderer>().enabled = false; }
					tk2dSlicedSprite tks = el.go.GetComponent<tk2dSlicedSprite>();
					if (tks != null) { tks.gameObject.GetComponent<Renderer>().enabled = false; }
					el.go.GetComponent<Renderer>().enabled = value;
				}
			}
			_visible = value;
		}
	}

	public void SetGroupVisible(string group_name, bool vis) {
		RefreshGroupNames();
		foreach (var element in elements) {
			if (element.cur_group_name == group_name) {
				element.visible = vis;
			}
		}
	}

	/// <summary>
	/// Each name must exist, since the lookup result is used without a null check.
	/// </summary>
	public void SetItemsVisible(string[] items, bool vis) {
		foreach (var item in items) {
			GetElementByName(item).visible = vis;
		}
	}
	
	/// <summary>
	/// Union of element rects, starting from an empty rect at (0, 0), so an empty scene returns a
	/// zero rect.
	/// </summary>
	public Rect GetBounds() {
		Rect bounds = new Rect(0, 0, 0, 0);
		foreach (var element in elements) {
			if (element.x < bounds.xMin) {
				bounds.xMin = element.x;
			}
			if (element.y < bounds.yMin) {
				bounds.yMin = element.y;
			}
			if (element.x + element.width > bounds.xMax) {
				bounds.xMax = element.x + element.width;
			}
			if (element.y + element.height > bounds.yMax) {
				bounds.yMax = element.y + element.height;
			}
		}
		return bounds;
	}
	
	protected void CreateCamera() {
		camera = new GJGUICamera();
		camera.z = -11f;
		SetLayer(camera.layer);
	}
	
	/// <summary>
	/// Moves the elements back to the prefab's layer once the zoom camera is gone.
	/// </summary>
	protected void KillCamera() {
		if (camera == null) {
			return;
		}
		
		camera.Destroy();
		camera = null;
		SetLayer(prefab.layer);
	}
	
	public void LinkScene(GJGUIScene scene) {
		if (!linked_scenes.Contains(scene)) linked_scenes.Add(scene);
		// The given scene is moved along with this one and unlinks itself from this one in
		// OnRemovedFromScreen.
		scene.linked_to_scene = this;
	}
	
	/// <summary>
	/// Iterates over an array copy so that linked_scenes may change while the scenes are removed.
	/// </summary>
	public void RemoveLinkedScenesFromScreen() {
		foreach (var scene in linked_scenes.ToArray()) {
			GJGUIEngine.RemoveScene(scene);
		}
		UnlinkAllScenes();
	}
	
	public void UnlinkScene(GJGUIScene scene) {
		linked_scenes.Remove(scene);
		scene._OnUnlinked();
	}
	
	public void UnlinkAllScenes() {
		linked_scenes = new List<GJGUIScene>();
	}
	
	public void _OnUnlinked() {
		linked_to_scene = null;
	}

	public void SetLayer(int layer_n) {
		foreach (var el in elements) {
			el.layer = layer_n;
		}
		_layer = layer_n;
	}
	
	float _scale = 1f;
	
	public float scale {
		get {
			return _scale;
		}
		set {
			_scale = value;
			foreach (var el in elements) {
				el.scale_x = el.scale_y = value;
			}
		}
	}
	
	float _alpha = 1f;
	
	/// <summary>
	/// Uses the same offset channel as keyframe animations, so a later animation overwrites it;
	/// has_custom_offset is true for any nonzero x or y.
	/// </summary>
	public void SetCustomOffset(float x, float y) {
		has_custom_offset = x != 0f || y != 0f;
		foreach (var el in elements) {
			el._SetAnimDiff(x, y);
		}
		UpdatePosition();
	}
	
	public float alpha {
		get {
			return _alpha;
		}
		set {
			// Negative values are clamped to 0; there is no upper clamp.
			if (value < 0f) value = 0f;
			_alpha = value;
			foreach (var el in elements) {
				el._SetAnimAlpha(value);
			}
		}
	}
	
	public void SetOnPositionChangedListener(Action listener) {
		scene_on_pos_changed = listener;
	}

	/// <summary>
	/// Copies resolved atlas indices by list position. It does nothing when the prefab scene is
	/// empty or its first element already has an index, and only logs an error when the counts
	/// differ.
	/// </summary>
	public void CopyIndexCacheToPrefabScene(GJGUIScene prefab_scene) {
		if (prefab_scene.elements.Count == 0) return;
		if (prefab_scene.elements.Count != elements.Count) { Debug.LogError("prefab CopyIndexCacheToPrefabScene elements count != current scene."); return; }
		if (prefab_scene.elements[0].atlas_idx != -1) return;

		int count = elements.Count;
		for (int i = 0; i < count; ++i) {
			prefab_scene.elements[i].atlas_idx = elements[i].atlas_idx;
		}
	}
	
	/// <summary>
	/// An empty name turns the mode off; any other name limits hit tests to that element.
	/// </summary>
	public void SetSingleInteractionMode(string element_name = "") {
		single_interaction_element = element_name;
	}

	public bool is_moving {
		get {
			return _is_moving;
		}
	}
	public int layer {
		get {
			return _layer;
		}
	}
}

#endregion
