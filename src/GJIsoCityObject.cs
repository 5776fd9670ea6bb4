/*
 * Drives the on-screen look of one object on the isometric city map: one sprite per layer of the
 * current animation, an optional floating bubble and bonus text parented to the first layer
 * sprite, and particle effects. Init resets display state and calls UpdateSprite, which picks the
 * rotation data from co, starts its first animation and lets OnAnimationChanged resize the sprite
 * list, drawing on a static pool of pre-made GameObjects, before UpdateAnimationFrames assigns
 * textures, offsets and alpha and SetZ sets depth. Update steps the animation each frame while any
 * layer is visible, follows the global bubble switch, and runs the alpha tween and the
 * click-bounce tint. Static lists track objects with bubbles, objects with text and objects
 * showing the tutorial arrow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class GJIsoCityObject : GJGameObject
{
	/// <summary>
	/// Value DoClickBounce stores in playing_fx; Update compares playing_fx against the literal 1.
	/// </summary>
	protected const int FX_CLICK_BOUNCE = 1;

	[NonSerialized]
	public GameObject bubble_go;

	private bool bubble_has_parent;

	private bool txt_has_parent;

	[NonSerialized]
	public bool bubble_weaving = true;

	/// <summary>
	/// Set by InitBubble so a second call creates no second bubble; SetBubble and
	/// GetBubbleBoundingRect check it before using the bubble.
	/// </summary>
	protected bool bubble_go_present;

	[NonSerialized]
	public exSprite bubble_spr;

	/// <summary>
	/// Last renderer state Update applied to the bubble, so the renderer is written only when the
	/// static bubbles_enabled flag changes.
	/// </summary>
	private bool bubble_enabled_vis = true;

	/// <summary>
	/// Zero means unset: SetZ then places the bubble relative to my_z instead of at this depth.
	/// </summary>
	[NonSerialized]
	public float bubble_custom_z;

	/// <summary>
	/// One GameObject per animation layer, kept index-aligned with spr and spr_coords;
	/// OnAnimationChanged grows and shrinks all three together.
	/// </summary>
	protected List<GameObject> go = new List<GameObject>();

	private GameObject back_go;

	[NonSerialized]
	public exSprite back_spr;

	[NonSerialized]
	public List<GJSprite> spr = new List<GJSprite>();

	protected string _bubble_spr_name = string.Empty;

	/// <summary>
	/// Last position MoveSprite wrote for each layer sprite; the scale setter puts sprites back at
	/// these positions after rescaling.
	/// </summary>
	protected List<Vector2> spr_coords = new List<Vector2>();

	[NonSerialized]
	public GJIsoObject co;

	/// <summary>
	/// Particle effects alive for this object; InstantiateParticleEffectsFP destroys and refills
	/// the whole list.
	/// </summary>
	protected List<GJParticleEffect> fxs = new List<GJParticleEffect>();

	[NonSerialized]
	public GJIsoObjectAnimationProgress anim;

	private GameObject text_go;

	[NonSerialized]
	public exSpriteFont text_spr;

	private int _bubble_type;

	protected GJIsoObjectRotation current_rt;

	/// <summary>
	/// Reference point for the particle effects; UpdateParticleEffectsPosition moves every effect
	/// by the difference from this point.
	/// </summary>
	protected Vector2 cur_coords;

	protected GJIsoObjectAnimation cur_anim;

	protected GJIsoLayerDescription _layer;

	/// <summary>
	/// Name last passed to PlayAnimation; a hyphen marks a phase-change animation and the substring
	/// "tending" selects tending-phase effects.
	/// </summary>
	protected string cur_anim_name = string.Empty;

	public float my_z;

	protected bool playing_changing_animation;

	protected string current_text = "100500 shitty texT";

	protected float bubble_dy;

	protected bool do_not_change_bubble;

	protected int flip_sign = 1;

	protected bool _flipped;

	protected float _scale = 1f;

	/// <summary>
	/// 0 means no effect running; 1 is the click bounce, the only effect Update animates.
	/// </summary>
	protected int playing_fx;

	protected float playing_fx_time_start;

	protected float cur_alpha = 1f;

	protected bool animating_alpha;

	protected float animating_alpha_from;

	protected float animating_alpha_to;

	protected float animating_alpha_time_start;

	protected float animating_alpha_time_len;

	protected bool need_text = true;

	protected bool showing_tutorial_arrow;

	protected bool bubble_visible;

	[NonSerialized]
	public int _iso_center_sort_y;

	/// <summary>
	/// When false, particle effects whose names contain neither "Build" nor "Tending" are skipped;
	/// a tending-phase instantiation sets it back to true.
	/// </summary>
	[NonSerialized]
	public bool _particle_fx_enabled = true;

	/// <summary>
	/// Offset already added to every sprite's x; the setter shifts sprites by the change only, so
	/// setting 5 then 8 moves them 3 further.
	/// </summary>
	protected float _x_offset;

	protected float _y_offset;

	[NonSerialized]
	public GJIsoCityObject _prev;

	[NonSerialized]
	public GJIsoCityObject _next;

	/// <summary>
	/// Cached results of the prev and next setters, kept in step with _prev and _next.
	/// </summary>
	[NonSerialized]
	public bool prev_is_null = true;

	[NonSerialized]
	public bool next_is_null = true;

	[NonSerialized]
	public bool ignore_iso_sort;

	/// <summary>
	/// While set, frame alpha is multiplied by TEMPORARY_DISABLED_ALPHA instead of cur_alpha, and
	/// Update skips the alpha tween and click bounce.
	/// </summary>
	[NonSerialized]
	public bool temporary_disabled;

	/// <summary>
	/// Every constructor calls the OnPreInit hook, so an override runs before any derived
	/// constructor body has run.
	/// </summary>
	public GJIsoCityObject()
	{
		this.OnPreInit();
	}

	public GJIsoCityObject(int id, Dictionary<string, object> table) : base(id, table)
	{
		this.OnPreInit();
	}

	public GJIsoCityObject(int id, BinaryReader reader, UInt16 version) : base(id, reader, version)
	{
		this.OnPreInit();
	}

	protected virtual void OnPreInit()
	{
	}

	/// <summary>
	/// Write-only; keeps prev_is_null in step with the stored reference.
	/// </summary>
	public GJIsoCityObject prev
	{
		set
		{
			this._prev = value;
			this.prev_is_null = (this._prev == null);
		}
	}

	public GJIsoCityObject next
	{
		set
		{
			this._next = value;
			this.next_is_null = (this._next == null);
		}
	}

	public virtual void Init()
	{
		this.Init(true);
	}

	/// <summary>
	/// Object definition that drives the sprites; PlayAnimation compares it before and after
	/// changing the animation name in case an override depends on that name.
	/// </summary>
	protected virtual GJIsoObject cur_co
	{
		get
		{
			return this.co;
		}
	}

	/// <summary>
	/// Setting this flips every layer sprite and then rebuilds frames, which recomputes flip and
	/// offsets from _flipped and the rotation.
	/// </summary>
	public bool flipped
	{
		get
		{
			return this._flipped;
		}
		set
		{
			this._flipped = value;
			this.flip_sign = ((!this._flipped) ? 1 : -1);
			foreach (GJSprite gjsprite in this.spr)
			{
				gjsprite.SetFlipX(this._flipped);
			}
			this.UpdateAnimationFrames();
		}
	}

	public float z
	{
		get
		{
			return this.my_z;
		}
	}

	/// <summary>
	/// Clears the sprite, object and effect lists and drops bubble and text references, so the next
	/// OnAnimationChanged builds the layer sprites from zero. A bubble created here has no sprite
	/// to attach to yet; OnAnimationChanged parents it to the new first sprite. The engine is
	/// notified even when no definition was found.
	/// </summary>
	public void Init(bool need_bubble)
	{
		this.anim = new GJIsoObjectAnimationProgress();
		this.go.Clear();
		this.spr.Clear();
		this.fxs.Clear();
		this.bubble_go = null;
		this.bubble_go_present = false;
		this.bubble_spr = null;
		this.back_go = null;
		this.back_spr = null;
		this.text_go = null;
		this.text_spr = null;
		this._bubble_type = 0;
		this._layer = null;
		this.showing_tutorial_arrow = false;
		if (need_bubble)
		{
			this.InitBubble();
		}
		this.UpdateSprite();
		if (this.cur_co == null)
		{
			UnityEngine.Debug.LogError("Init CO #" + this.id + " failed!");
		}
		GJIsoEngine.OnObjectAddedOnScreen(this);
	}

	/// <summary>
	/// Pre-instantiates 10 sprite prefabs into the static pool. The cap is checked once per pack,
	/// so with a cap of 25 and 20 pooled a call brings the count to 30; with the default cap of 0
	/// nothing is made.
	/// </summary>
	public static void GenerateDummyObjectsPack()
	{
		if (GJIsoCityObject.dummy_prefabs_n >= GJIsoCityObject.MAX_DUMMY_OBJECTS)
		{
			return;
		}
		for (int i = 0; i < 10; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(GJIsoEngine.sprite_prefab, Vector3.zero, Quaternion.Euler(Vector3.zero));
			GJIsoCityObject.dummy_prefabs.Push(gameObject);
			GJIsoCityObject.dummy_prefabs_n++;
		}
	}

	public static void GenerateDummyObjectsPack(int packs)
	{
		UnityEngine.Debug.Log("Start generating dummy objects");
		for (int i = 0; i < packs; i++)
		{
			GJIsoCityObject.GenerateDummyObjectsPack();
		}
		UnityEngine.Debug.Log("Stop generating dummy objects");
	}

	/// <summary>
	/// Tears down the bubble, effects, registrations and layer objects; pooled sprites are
	/// destroyed, not returned to the pool.
	/// </summary>
	public void KillMe()
	{
		if (this.bubble_go != null)
		{
			UnityEngine.Object.Destroy(this.bubble_go);
		}
		this.KillParticleEffects();
		MainGame.instance.RemoveObject(this);
		GJIsoEngine.RemoveObjOnScene(this);
		foreach (GameObject obj in this.go)
		{
			UnityEngine.Object.Destroy(obj);
		}
		this.go.Clear();
		this.spr.Clear();
		this.spr_coords.Clear();
		UnityEngine.Object.Destroy(this.text_go);
	}

	/// <summary>
	/// For mirrored definitions any nonzero rotation shows as a horizontal flip, as does the
	/// flipped flag.
	/// </summary>
	protected void OnFlippedRotationUpdate()
	{
		bool value = this._rotation != 0 || this._flipped;
		foreach (GJSprite gjsprite in this.spr)
		{
			gjsprite.SetFlipX(value);
		}
	}

	/// <summary>
	/// Texture of the first frame of the first layer of the first animation; UpdateSprite uses it
	/// to find the definition's atlas.
	/// </summary>
	protected virtual string GetCurFrame0TextureName()
	{
		return this.current_rt.anim[0].layers[0].frames[0].texture_name;
	}

	/// <summary>
	/// Mirrored definitions always use rotation 0 data and show the other rotation by flipping.
	/// Otherwise an out-of-range rotation is logged and reset to 0, e.g. rotation 3 with 2
	/// rotations uses rotation 0, and a definition with no rotations stops here.
	/// </summary>
	public void UpdateSprite()
	{
		if (this.cur_co == null)
		{
			UnityEngine.Debug.LogError("GJIsoCityObject.UpdateSprite() co error in null! id = " + this.id);
			return;
		}
		if (this.co.mirrored_rotations)
		{
			this.current_rt = this.cur_co.rotations[0];
		}
		else
		{
			if (this.cur_co.rotations.Count <= this.rotation)
			{
				UnityEngine.Debug.LogError(string.Concat(new object[]
				{
					"GJIsoCityObject.UpdateSprite() no error rotation #",
					this.rotation,
					" (",
					this.cur_co.rotations.Count,
					" total), coid #",
					this.id
				}));
				this._rotation = 0;
				if (this.cur_co.rotations.Count == 0)
				{
					return;
				}
			}
			this.current_rt = this.cur_co.rotations[this.rotation];
		}
		// The atlas is cached on the shared definition, so the lookup runs once per definition
		// rather than once per object.
		if (this.cur_co.tk_atlas == null)
		{
			string curFrame0TextureName = this.GetCurFrame0TextureName();
			this.cur_co.tk_atlas = GJGfxCore.FindAtlasForSprite(curFrame0TextureName);
			if (this.cur_co.tk_atlas == null && this.cur_co.id != 99999 && curFrame0TextureName != "waterfall_retina0001")
			{
				UnityEngine.Debug.LogError(string.Concat(new object[]
				{
					"Atlas for sprite '",
					curFrame0TextureName,
					"' is not found in the dictionary! (co: ",
					this.cur_co,
					")"
				}));
			}
		}
		// Always starts on the rotation's first animation; ResetAnimation is not called, so start
		// frames are whatever anim.Init sets.
		this.cur_anim = this.current_rt.anim[0];
		this.anim.Init(this.cur_anim);
		this.OnAnimationChanged();
		if (this.co.mirrored_rotations)
		{
			this.OnFlippedRotationUpdate();
		}
		this.InstantiateParticleEffects();
		this.UpdateBubblePos();
	}

	/// <summary>
	/// Runs whenever the layer count may have changed. Bubble and text are detached first because
	/// they are children of spr[0], which this may destroy; removal takes index 0 so go, spr and
	/// spr_coords stay aligned. New sprites come from the dummy pool when it has any, else are
	/// created, and then bubble and text are reattached to the new spr[0].
	/// </summary>
	protected virtual void OnAnimationChanged()
	{
		int count = this.anim.anim_link.layers.Count;
		if (this.go.Count != count)
		{
			if (this.bubble_go != null)
			{
				this.bubble_go.transform.parent = null;
			}
			if (this.text_spr != null)
			{
				this.text_spr.transform.parent = null;
			}
			while (this.go.Count > count)
			{
				UnityEngine.Object.Destroy(this.go[0]);
				this.go.RemoveAt(0);
				this.spr[0].DestroyMe();
				this.spr.RemoveAt(0);
				this.spr_coords.RemoveAt(0);
				GJIsoEngine.stats_objects--;
			}
			while (this.go.Count < count)
			{
				string name = "IsoCityObject " + this.id;
				GameObject gameObject;
				GJSprite gjsprite;
				if (GJIsoCityObject.dummy_prefabs_n > 0)
				{
					gameObject = GJIsoCityObject.dummy_prefabs.Pop();
					GJIsoCityObject.dummy_prefabs_n--;
					gameObject.name = name;
					gjsprite = gameObject.GetComponent<GJSprite>();
					gjsprite.Init();
				}
				else
				{
					gjsprite = GJex2D.CreateTK2DSprite(name);
					gameObject = gjsprite.gameObject;
				}
				this.go.Add(gameObject);
				this.spr.Add(gjsprite);
				this.spr_coords.Add(Vector2.zero);
				GJIsoEngine.stats_objects++;
			}
			if (this.bubble_go != null)
			{
				this.bubble_go.transform.parent = this.spr[0].transform;
				this.bubble_has_parent = true;
			}
			if (this.text_spr != null)
			{
				this.text_spr.transform.parent = this.spr[0].transform;
				this.txt_has_parent = true;
			}
		}
		this.UpdateAnimationFrames();
		this.UpdatePosition();
		this.SetZ(this.my_z);
		this.InstantiateParticleEffects(this.cur_coords);
	}

	protected void ResetAnimation()
	{
		int num = 0;
		foreach (GJIsoObjectLayer gjisoObjectLayer in this.anim.anim_link.layers)
		{
			// Layers marked random_start begin at a frame index from 0 to frames.Count - 1; others
			// start at 0.
			this.anim.layer_frame[num] = ((!gjisoObjectLayer.random_start) ? 0 : new System.Random().Next(gjisoObjectLayer.frames.Count));
			num++;
		}
	}

	protected virtual int GetCustomSpriteIndex()
	{
		return -1;
	}

	/// <summary>
	/// A layer-count mismatch hands off to OnAnimationChanged, which resizes the lists and calls
	/// back here. An out-of-range frame index falls back to frame 0; an empty layer is logged and
	/// skipped; an empty texture name hides that layer.
	/// </summary>
	protected virtual void UpdateAnimationFrames()
	{
		if (this.anim.anim_link.layers.Count != this.spr.Count)
		{
			this.OnAnimationChanged();
			return;
		}
		bool flipX = (this.co.mirrored_rotations && this._rotation != 0) || this._flipped;
		for (int i = 0; i < this.anim.anim_link.layers.Count; i++)
		{
			GJIsoObjectLayer gjisoObjectLayer = this.anim.anim_link.layers[i];
			GJSprite gjsprite = this.spr[i];
			gjsprite.Init();
			int num = this.anim.layer_frame[i];
			if (num >= gjisoObjectLayer.frames.Count)
			{
				num = 0;
				if (gjisoObjectLayer.frames.Count == 0)
				{
					UnityEngine.Debug.LogError("Iso Object #" + this.id + " has no frames in layer #" + i);
					continue;
				}
			}
			GJIsoObjectFrame gjisoObjectFrame = gjisoObjectLayer.frames[num];
			if (gjisoObjectFrame.texture_name == string.Empty)
			{
				gjsprite.SetVisible(false, false);
			}
			else
			{
				gjsprite.SetVisible(true, false);
				gjsprite.SetFlipX(flipX);
				// Atlas and sprite index are cached on the frame, so each frame is looked up by
				// name once.
				if (gjisoObjectFrame.spr_atlas == null)
				{
					gjisoObjectFrame.spr_atlas = GJGfxCore.FindAtlasForSprite(gjisoObjectFrame.texture_name);
					if (gjisoObjectFrame.spr_atlas != null)
					{
						gjisoObjectFrame.spr_index = gjisoObjectFrame.spr_atlas.GetSpriteIdByName(gjisoObjectFrame.texture_name, 0);
					}
				}
				if (gjisoObjectFrame.spr_atlas != null)
				{
					gjsprite.SetSprite(gjisoObjectFrame.spr_atlas, gjisoObjectFrame.spr_index, false);
				}
				// Offsets add rotation, frame and layer values and negate the y sum: offset_x 10,
				// frame x 2, layer x 3 gives 15; offset_y 5, frame y 1, layer y 0 gives -6.
				gjsprite.SetOffset((float)this.current_rt.offset_x + gjisoObjectFrame.x + gjisoObjectLayer.x, (float)(-(float)this.current_rt.offset_y - gjisoObjectFrame.y - gjisoObjectLayer.y), flipX);
				// Frame alpha 1 with cur_alpha 0.5 gives 0.5; when temporarily disabled the result
				// is frame alpha times 0.28 whatever cur_alpha is.
				float num2 = (this.cur_alpha != 1f) ? (gjisoObjectFrame.GetAlpha() * this.cur_alpha) : gjisoObjectFrame.GetAlpha();
				if (this.temporary_disabled)
				{
					num2 = gjisoObjectFrame.GetAlpha() * GJIsoCityObject.TEMPORARY_DISABLED_ALPHA;
				}
				Color color = gjsprite.GetColor();
				gjsprite.SetColor(new Color(color.r, color.g, color.b, num2));
			}
		}
	}

	/// <summary>
	/// Realigns every layer to layer 0's position and refreshes bubble and effects; needs at least
	/// one sprite.
	/// </summary>
	public void UpdatePosition()
	{
		Vector3 position = this.spr[0].transform.position;
		this.MoveSprite(new Vector2(position.x, position.y));
	}

	/// <summary>
	/// Moves all layers to one x and y but keeps each sprite's own z, so layer ordering set by SetZ
	/// survives.
	/// </summary>
	public void MoveSprite(Vector2 c)
	{
		int num = 0;
		foreach (GJSprite gjsprite in this.spr)
		{
			gjsprite.transform.position = new Vector3(c.x, c.y, gjsprite.transform.position.z);
			this.spr_coords[num] = c;
			num++;
		}
		this.UpdateBubblePos();
		this.UpdateEffectsPos();
	}

	protected virtual void UpdateEffectsPos()
	{
		if (this.spr.Count == 0)
		{
			UnityEngine.Debug.LogError("No sprites at IsoObject #" + this.id);
			return;
		}
		this.UpdateParticleEffectsPosition(this.spr[0].transform.position.x, this.spr[0].transform.position.y);
	}

	public void OnPreClick()
	{
		this.OnClick();
	}

	public void OnClick()
	{
		this._is_clicked = true;
	}

	public void SetText(string txt)
	{
		// Skipped when text is disabled for this object, unchanged, or no text sprite exists.
		if (!this.need_text || this.current_text == txt || this.text_spr == null)
		{
			return;
		}
		this.current_text = txt;
		if (txt == string.Empty)
		{
			this.text_go.GetComponent<Renderer>().enabled = false;
			GJIsoCityObject.texted_objects.Remove(this);
		}
		else
		{
			this.text_go.GetComponent<Renderer>().enabled = true;
			GJIsoCityObject.texted_objects.Add(this);
			this.text_spr.text = txt;
			this.text_spr.transform.localPosition = new Vector3(0f, 0f, this.text_spr.transform.localPosition.z);
		}
	}

	public virtual void SetBubble(string spr_name)
	{
		this.SetBubble(spr_name, 0f);
	}

	/// <summary>
	/// custom_z is stored even when the call returns early. A bubble is created lazily, and only
	/// for a non-empty name; an empty name hides it. With do_not_change_bubble set the sprite is
	/// left alone but the name is still recorded.
	/// </summary>
	public void SetBubble(string spr_name, float custom_z)
	{
		this.bubble_custom_z = custom_z;
		if (this.bubble_go_present && this._bubble_spr_name == spr_name)
		{
			return;
		}
		if (!this.bubble_go_present || this.bubble_spr == null || this.bubble_go == null)
		{
			if (spr_name == string.Empty)
			{
				return;
			}
			this.InitBubble();
		}
		if (spr_name == string.Empty)
		{
			this.bubble_visible = false;
			this.bubble_go.GetComponent<Renderer>().enabled = false;
			GJIsoCityObject.bubbled_objects.Remove(this);
		}
		else if (!this.do_not_change_bubble)
		{
			this.bubble_visible = true;
			try
			{
				GJGUIEngine.atlas_dict.SetSprite(this.bubble_spr, spr_name);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogError(string.Concat(new object[]
				{
					"co #",
					this.id,
					", error: ",
					ex
				}));
			}
			if (GJIsoCityObject.bubbles_enabled)
			{
				this.bubble_go.GetComponent<Renderer>().enabled = true;
			}
			else
			{
				this.bubble_go.GetComponent<Renderer>().enabled = this.bubble_enabled_vis;
			}
			GJIsoCityObject.bubbled_objects.Add(this);
		}
		this._bubble_spr_name = spr_name;
		// The tutorial arrow sits at fixed z -10; any other name calls SetZ with my_z minus
		// 0.0001, which also lowers my_z itself, e.g. 5 to 4.9999.
		if (spr_name == GJIsoCityObject.TUTORIAL_ARROW_NAME)
		{
			Vector3 position = this.bubble_go.transform.position;
			position.z = -10f;
			this.bubble_go.transform.position = position;
		}
		else
		{
			this.SetZ(this.my_z - 0.0001f);
		}
		if (spr_name != string.Empty)
		{
			GJIsoCityObject.UpdateAllBubbledObjects();
		}
	}

	/// <summary>
	/// The bubble is anchored bottom-centre, so x is shifted by half the scaled width: width 40 at
	/// zoom 0.5 gives a rect 20 wide starting 10 left of the bubble.
	/// </summary>
	public Rect GetBubbleBoundingRect()
	{
		if (!this.bubble_go_present || this.bubble_go == null || !this.bubble_visible)
		{
			return new Rect(0f, 0f, 0f, 0f);
		}
		float zoomFactor = GJIsoEngine.GetZoomFactor();
		return new Rect(this.bubble_go.transform.position.x - this.bubble_spr.width * zoomFactor / 2f, this.bubble_go.transform.position.y, this.bubble_spr.width * zoomFactor, this.bubble_spr.height * zoomFactor);
	}

	/// <summary>
	/// Built from layer 0's position and the same rotation and layer offsets UpdateAnimationFrames
	/// applies, with y moved down by the sprite height.
	/// </summary>
	public Rect GetBoundingRect()
	{
		GJSprite gjsprite;
		if (this.spr.Count == 0 || (gjsprite = this.spr[0]) == null)
		{
			UnityEngine.Debug.LogError("GetBoundingRect called for GJIsoCityObjects without sprites! (id=" + this.id + ")");
			return new Rect(0f, 0f, 0f, 0f);
		}
		Vector3 position = gjsprite.transform.position;
		GJIsoObjectLayer gjisoObjectLayer = this.cur_anim.layers[0];
		return new Rect(position.x + (float)this.current_rt.offset_x + gjisoObjectLayer.x, position.y - (float)gjsprite.height - (float)this.current_rt.offset_y - gjisoObjectLayer.y, (float)gjsprite.width, (float)gjsprite.height);
	}

	public int offset_x
	{
		get
		{
			return this.current_rt.offset_x;
		}
	}

	public int offset_y
	{
		get
		{
			return this.current_rt.offset_y;
		}
	}

	public virtual void SetZDuringSort(float z)
	{
		this.SetZ(z);
	}

	/// <summary>
	/// Skips the transform writes when the depth is unchanged.
	/// </summary>
	public void SetZDuringSortSmart(float z)
	{
		if (this.my_z != z)
		{
			this.SetZ(z);
		}
	}

	/// <summary>
	/// Layers are spaced by DIST_BETWEEN_SPR_LAYERS with the last layer at z: for 3 layers at z 2
	/// they get 2.0002, 2.0001 and 2. The bubble goes 0.0001 in front of its target depth, and the
	/// text one spacing in front of my_z.
	/// </summary>
	public virtual void SetZ(float z)
	{
		this.my_z = z;
		int num = 0;
		int num2 = this.spr.Count - 1;
		foreach (GJSprite gjsprite in this.spr)
		{
			Transform transform = gjsprite.transform;
			Vector3 position = transform.position;
			transform.position = new Vector3(position.x, position.y, z + GJIsoCityObject.DIST_BETWEEN_SPR_LAYERS * (float)(num2 - num));
			num++;
		}
		if (this.bubble_go != null)
		{
			float z2;
			if (this._bubble_spr_name == GJIsoCityObject.TUTORIAL_ARROW_NAME)
			{
				z2 = -10f;
			}
			else
			{
				z2 = ((this.bubble_custom_z != 0f) ? this.bubble_custom_z : (this.my_z - GJIsoCityObject.DIST_BETWEEN_SPR_LAYERS));
			}
			Transform transform2 = this.bubble_go.transform;
			Vector3 position2 = transform2.position;
			transform2.position = new Vector3(position2.x, position2.y, z2 - 0.0001f);
		}
		if (this.text_go != null)
		{
			Transform transform3 = this.text_go.transform;
			Vector3 position3 = transform3.position;
			transform3.position = new Vector3(position3.x, position3.y, this.my_z - GJIsoCityObject.DIST_BETWEEN_SPR_LAYERS);
		}
	}

	/// <summary>
	/// First bubbled object currently showing the tutorial arrow, or null.
	/// </summary>
	public static GJIsoCityObject getBubbleCO
	{
		get
		{
			foreach (GJIsoCityObject gjisoCityObject in GJIsoCityObject.bubbled_objects)
			{
				if (gjisoCityObject.showing_tutorial_arrow)
				{
					return gjisoCityObject;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Creates the bubble hidden; SetBubble shows it. The text prefab is loaded once for all
	/// objects, and text is made only when need_text is set. Bubble and text are parented only if
	/// layer sprites already exist.
	/// </summary>
	protected void InitBubble()
	{
		if (this.bubble_go_present)
		{
			return;
		}
		GJSpriteStruct gjspriteStruct = GJex2D.CreateEx2DSprite("Bubble CO #" + this.id);
		this.bubble_go = gjspriteStruct.go;
		this.bubble_spr = gjspriteStruct.spr;
		this.bubble_spr.anchor = exPlane.Anchor.BotCenter;
		this.bubble_spr.useTextureOffset = false;
		this.bubble_go_present = true;
		this.bubble_go.GetComponent<Renderer>().enabled = false;
		this.bubble_visible = false;
		if (this.spr.Count > 0)
		{
			this.bubble_go.transform.parent = this.spr[0].transform;
		}
		if (GJIsoCityObject.txt_prefab == null)
		{
			GJIsoCityObject.txt_prefab = GJCommons.LoadResource<GameObject>(MainGame.prefs.bonus_prefab_name);
			MainGame.FixTextPrefab(GJIsoCityObject.txt_prefab);
		}
		if (this.need_text)
		{
			this.text_go = UnityEngine.Object.Instantiate<GameObject>(GJIsoCityObject.txt_prefab, Vector3.zero, Quaternion.Euler(Vector3.zero));
			this.text_spr = this.text_go.GetComponent<exSpriteFont>();
			this.text_go.GetComponent<Renderer>().enabled = false;
			this.text_go.name = "Bonus text CO #" + this.id;
			if (this.spr.Count > 0)
			{
				this.text_spr.transform.parent = this.spr[0].transform;
				this.text_spr.transform.localPosition = new Vector3(0f, 0f, this.text_spr.transform.localPosition.z);
			}
		}
		if (this.bubble_go == null)
		{
			UnityEngine.Debug.LogError("Couldn't init bubble! It is impossable.");
			return;
		}
		this.UpdateBubblePos();
	}

	/// <summary>
	/// Computes the sign from rotation and flip directly rather than reading flip_sign.
	/// </summary>
	protected int GetFlipSign()
	{
		bool flag = (this.co.mirrored_rotations && this._rotation != 0) || this._flipped;
		return (!flag) ? 1 : -1;
	}

	public virtual void MakeLinks()
	{
	}

	/// <summary>
	/// With no definition the MakeLinks hook gets a chance to set one. Two definition ids get fixed
	/// local positions. Otherwise the bubble offset plus rotation offset is mirrored by flip:
	/// bubble (20,30), offset (10,5), flipped gives x -30, y -35, keeping the current z.
	/// </summary>
	public void UpdateBubblePos()
	{
		if (this.co == null)
		{
			this.MakeLinks();
		}
		if (this.co != null && this.co.id == 0xf)
		{
			if (this.bubble_spr == null)
			{
				this.InitBubble();
			}
			this.bubble_spr.transform.localPosition = new Vector3(65f, -73f, -0.1f);
		}
		else if (this.bubble_spr != null)
		{
			if (this.co != null && this.co.id == 0x2388)
			{
				this.bubble_spr.transform.localPosition = new Vector3(0f, -150f, -200f);
			}
			else if (this.current_rt != null)
			{
				Vector2 bubbleOffset = this.GetBubbleOffset();
				this.bubble_spr.transform.localPosition = new Vector3((bubbleOffset.x + (float)this.current_rt.offset_x) * (float)this.GetFlipSign(), -bubbleOffset.y - (float)this.current_rt.offset_y, this.bubble_spr.transform.localPosition.z);
			}
		}
	}

	public virtual Vector2 GetBubbleOffset()
	{
		return this.current_rt.bubble_pos;
	}

	public Vector2 spr_0_offset
	{
		get
		{
			return new Vector2((float)this.cur_anim.layers[0].x, (float)this.cur_anim.layers[0].y);
		}
	}

	/// <summary>
	/// Falls back to zero when the bubble sprite is missing and reading its transform throws.
	/// </summary>
	public Vector2 bubble_pos
	{
		get
		{
			Vector2 result;
			try
			{
				result = this.bubble_spr.transform.position;
			}
			catch
			{
				result = Vector2.zero;
			}
			return result;
		}
	}

	/// <summary>
	/// Half a layer spacing in front of the object's depth.
	/// </summary>
	public float GetParticlesZ()
	{
		return this.GetZ() - GJIsoCityObject.DIST_BETWEEN_SPR_LAYERS / 2f;
	}

	public void InstantiateParticleEffects(Vector2 coords)
	{
		this.cur_coords = coords;
		// A hyphen in the animation name selects build-phase effects and "tending" selects tending
		// effects; flipping is applied using this object.
		GJIsoCityObject.InstantiateParticleEffectsFP(this.cur_anim_name.IndexOf("-") != -1, this.current_rt, this.fxs, new Vector3(coords.x, coords.y, this.GetParticlesZ()), true, this, this.cur_anim_name.IndexOf("tending") != -1);
	}

	/// <summary>
	/// Effects are made at zero and then shifted to layer 0's position by UpdateEffectsPos, since
	/// cur_coords is now zero.
	/// </summary>
	public void InstantiateParticleEffects()
	{
		this.InstantiateParticleEffects(Vector2.zero);
		this.UpdateEffectsPos();
	}

	public static void InstantiateParticleEffects(GJIsoObjectRotation current_rt, List<GJParticleEffect> fxs, Vector3 coords)
	{
		GJIsoCityObject.InstantiateParticleEffectsFP(false, current_rt, fxs, coords, false, null, false);
	}

	public static void InstantiateParticleEffects(bool trans_phase, GJIsoObjectRotation current_rt, List<GJParticleEffect> fxs, Vector3 coords)
	{
		GJIsoCityObject.InstantiateParticleEffectsFP(trans_phase, current_rt, fxs, coords, false, null, false);
	}

	public static void InstantiateParticleEffects(bool trans_phase, GJIsoObjectRotation current_rt, List<GJParticleEffect> fxs, Vector3 coords, bool flip, GJIsoCityObject co)
	{
		GJIsoCityObject.InstantiateParticleEffectsFP(trans_phase, current_rt, fxs, coords, flip, co, false);
	}

	/// <summary>
	/// Existing effects are destroyed first, so a rotation with no effect descriptions still clears
	/// them. An effect is made only when having "Build" in its name matches trans_phase and having
	/// "Tending" matches tend_phase; plain effects also need _particle_fx_enabled. tend_phase and
	/// flip both read co, so callers passing null pass false for them.
	/// </summary>
	private static void InstantiateParticleEffectsFP(bool trans_phase, GJIsoObjectRotation current_rt, List<GJParticleEffect> fxs, Vector3 coords, bool flip, GJIsoCityObject co, bool tend_phase)
	{
		GJIsoCityObject.KillParticleEffects(fxs);
		if (current_rt.particle_fx.Count == 0)
		{
			return;
		}
		if (tend_phase)
		{
			co._particle_fx_enabled = true;
		}
		foreach (GJParticleEffectDescription gjparticleEffectDescription in current_rt.particle_fx)
		{
			if (gjparticleEffectDescription == null)
			{
				UnityEngine.Debug.LogError("null particle effect at house " + co);
			}
			else
			{
				bool flag = gjparticleEffectDescription.name.IndexOf("Build") != -1;
				bool flag2 = gjparticleEffectDescription.name.IndexOf("Tending") != -1;
				if (flag == trans_phase)
				{
					if (flag2 == tend_phase)
					{
						if (flag2 || flag || co == null || co._particle_fx_enabled)
						{
							GJParticleEffect gjparticleEffect = new GJParticleEffect(gjparticleEffectDescription, new Vector3(coords.x + (float)current_rt.offset_x, coords.y - (float)current_rt.offset_y, coords.z));
							if (flip)
							{
								bool flag3 = co.co.mirrored_rotations && co.rotation > 0;
								if (co.spr.Count > 0)
								{
									// Mirrors around half the sprite width minus offset_x: width
									// 100, offset_x 10 gives 40.
									gjparticleEffect.SetFlip(flag3, (!flag3) ? 0 : (co.spr[0].width / 2 - current_rt.offset_x));
								}
							}
							fxs.Add(gjparticleEffect);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves each effect by the change from cur_coords: from (0,0) to (100,50) shifts every effect
	/// by (100,50).
	/// </summary>
	public void UpdateParticleEffectsPosition(float x, float y)
	{
		if (this.fxs.Count != 0)
		{
			foreach (GJParticleEffect gjparticleEffect in this.fxs)
			{
				Vector3 position = gjparticleEffect.go.transform.position;
				position.x += x - this.cur_coords.x;
				position.y += y - this.cur_coords.y;
				gjparticleEffect.go.transform.position = position;
			}
		}
		this.cur_coords = new Vector2(x, y);
	}

	public void KillParticleEffects()
	{
		if (this.fxs.Count == 0)
		{
			return;
		}
		GJIsoCityObject.KillParticleEffects(this.fxs);
	}

	public static void KillParticleEffects(List<GJParticleEffect> fxs)
	{
		foreach (GJParticleEffect gjparticleEffect in fxs)
		{
			gjparticleEffect.Destroy();
		}
		fxs.Clear();
	}

	/// <summary>
	/// Shared bob for all bubbles: amplitude 7 scaled by zoom and retina factor, one cycle about
	/// every 1.96 seconds (2π / 3.2).
	/// </summary>
	public static float GetBubbleY()
	{
		return Mathf.Cos(GJCommon.ticks_in_seconds * GJIsoCityObject.BUBBLE_WAVING_SPEED) * GJIsoCityObject.BUBBLE_WAVING_AMPLITUDE * GJIsoEngine.GetZoomFactor() * GlobalPrefs.retina_factor;
	}

	public override void Update()
	{
		bool flag = false;
		// Animation advances only while at least one layer sprite is visible; off-screen objects
		// keep their frame.
		for (int i = this.spr.Count - 1; i >= 0; i--)
		{
			if (this.spr[i].isVisible)
			{
				flag = true;
				break;
			}
		}
		if (flag)
		{
			if (this.anim.playing && this.anim.is_anim && this.anim.Step())
			{
				this.UpdateAnimationFrames();
			}
			// Chains to the animation named by play_after_end once the current one has reached its
			// end.
			if (this.anim.do_play_anim_after_end && this.anim.IsReachedEnd())
			{
				this.PlayAnimation(this.anim.anim_link.play_after_end);
			}
		}
		if (this.bubble_go_present && this.bubble_visible && this.bubble_go != null)
		{
			if (!GJIsoCityObject.bubbles_enabled)
			{
				if (this.bubble_enabled_vis)
				{
					this.bubble_spr.GetComponent<Renderer>().enabled = (this.bubble_enabled_vis = false);
				}
			}
			else if (!this.bubble_enabled_vis)
			{
				this.bubble_spr.GetComponent<Renderer>().enabled = (this.bubble_enabled_vis = true);
			}
		}
		if (!this.temporary_disabled && this.animating_alpha)
		{
			// Tween progress runs from 0 at the start time to 1 after the set length; the tween
			// stops once progress reaches 1.
			float num = (GJCommon.ticks_in_seconds - this.animating_alpha_time_start) / this.animating_alpha_time_len;
			this.alpha = GJTween.GetLinearTween(this.animating_alpha_from, this.animating_alpha_to, num);
			if (num >= 1f)
			{
				this.animating_alpha = false;
			}
		}
		if (this.playing_fx == 0 || this.temporary_disabled)
		{
			return;
		}
		float num2 = GJCommon.ticks_in_seconds - this.playing_fx_time_start;
		int num3 = this.playing_fx;
		if (num3 != 1)
		{
			return;
		}
		if (num2 > GJIsoCityObject.CLICK_BOUNCE_TIME_SECS)
		{
			this.playing_fx = 0;
			this.tint = Color.white;
			this.SetTendingMode(true);
		}
		float num4 = num2 / GJIsoCityObject.CLICK_BOUNCE_TIME_SECS;
		// Brightness rises above 1 during the bounce: progress 0 gives about 1.25, 0.5 about 1.96,
		// 1 about 1.75.
		float num5 = Mathf.Sin((num4 * 0.8f + 0.1f) * 3.1415927f * 0.81f) + 1f;
		Color color = new Color(num5, num5, num5, 1f);
		this.tint = color;
	}

	public float scale
	{
		get
		{
			return this._scale;
		}
		// Applies a uniform scale, then restores each sprite's position from spr_coords.
		set
		{
			Vector2 b = new Vector2(value, value);
			this._scale = value;
			int num = this.spr.Count;
			int i = 0;
			while (i < num)
			{
				GJSprite gjsprite = this.spr[i];
				gjsprite.scale = b;
				gjsprite.transform.position = new Vector3(this.spr_coords[i].x, this.spr_coords[i].y, gjsprite.transform.position.z);
				i++;
			}
		}
	}

	public Color tint
	{
		// Replaces colour but keeps each sprite's own alpha, so frame and fade alpha survive
		// tinting.
		set
		{
			Color color = value;
			foreach (GJSprite gjsprite in this.spr)
			{
				gjsprite.SetColor(new Color(color.r, color.g, color.b, gjsprite.color.a));
			}
		}
	}

	/// <summary>
	/// The Hided flag stops a repeated Hide from overwriting the saved colour with transparent
	/// black.
	/// </summary>
	public virtual void Hide()
	{
		for (int i = this.spr.Count - 1; i >= 0; i--)
		{
			GJSprite gjsprite = this.spr[i];
			if (!gjsprite.Hided)
			{
				gjsprite.savedColor = gjsprite.color;
				gjsprite.color = new Color(0f, 0f, 0f, 0f);
				gjsprite.Hided = true;
			}
		}
	}

	public virtual void Show()
	{
		for (int i = this.spr.Count - 1; i >= 0; i--)
		{
			GJSprite gjsprite = this.spr[i];
			if (gjsprite.Hided)
			{
				gjsprite.color = gjsprite.savedColor;
				gjsprite.Hided = false;
			}
		}
	}

	/// <summary>
	/// Returns false for the name already playing. An empty name replays the current animation from
	/// its start, which SetRotation relies on; if no animation was played yet, empty equals the
	/// current name and nothing happens. The name is stored before the lookup, so a missing
	/// animation still changes cur_anim_name.
	/// </summary>
	public virtual bool PlayAnimation(string name = "")
	{
		if (name == this.cur_anim_name)
		{
			return false;
		}
		if (string.IsNullOrEmpty(name))
		{
			name = this.cur_anim_name;
		}
		GJIsoObject gjisoObject = this.cur_co;
		this.cur_anim_name = name;
		if (this.cur_co != gjisoObject)
		{
			this.UpdateSprite();
		}
		this.playing_changing_animation = (name.IndexOf("-"[0]) != -1);
		GJIsoObjectAnimation animationByName = this.current_rt.GetAnimationByName(name);
		if (animationByName == null)
		{
			UnityEngine.Debug.LogWarning("couldn PlayAnimation't find animation '" + name + ((this.cur_co == null) ? "', cur_co = NULL" : ("' in object id #" + this.cur_co.id + ", name: " + this.cur_co.name)));
			return false;
		}
		this.cur_anim = animationByName;
		this.anim.Init(this.cur_anim);
		this.anim.playing = true;
		this.ResetAnimation();
		this.OnAnimationChanged();
		return true;
	}

	/// <summary>
	/// Tries the transition animation "from-to", e.g. "a-b", and falls back to playing the target
	/// phase directly.
	/// </summary>
	public void PlayPhaseChangeAnimation(string phase_from, string phase_to)
	{
		string text = phase_from + "-" + phase_to;
		UnityEngine.Debug.Log("PlayPhaseChangeAnimation: " + text);
		GJIsoObjectAnimation animationByName = this.current_rt.GetAnimationByName(text);
		if (animationByName == null)
		{
			this.PlayAnimation(phase_to);
		}
		else
		{
			this.PlayAnimation(text);
		}
	}

	/// <summary>
	/// Looked up from the engine once and cached; a failed lookup is logged and retried on the next
	/// read.
	/// </summary>
	public GJIsoLayerDescription layer
	{
		get
		{
			if (this._layer != null)
			{
				return this._layer;
			}
			if (this.co == null)
			{
				UnityEngine.Debug.LogError("CO is null at GJIsoCityObject id " + this.id);
				return null;
			}
			this._layer = GJIsoEngine.GetLayerDescriptionByID(this.co.layer);
			if (this._layer == null)
			{
				UnityEngine.Debug.LogError(string.Concat(new object[]
				{
					"No layer at GJIsoCityObject id ",
					this.id,
					", name: ",
					this.co.name
				}));
			}
			return this._layer;
		}
	}

	public Vector2 GetGraphicCoords()
	{
		return GJIsoEngine.GetMe().GetIsoCoords(this.x, this.y);
	}

	/// <summary>
	/// Mirrored definitions accept only rotations 0 and 1, others only indices below the rotation
	/// count; anything else becomes 0. Then sprites are rebuilt and the current animation is
	/// replayed for the new rotation.
	/// </summary>
	public override void SetRotation(int value)
	{
		this._rotation = value;
		if (this.cur_co == null || this.cur_co.rotations == null)
		{
			return;
		}
		if (this.co.mirrored_rotations)
		{
			if (value >= 2)
			{
				this._rotation = 0;
			}
		}
		else if (value >= this.cur_co.rotations.Count)
		{
			this._rotation = 0;
		}
		this.UpdateSprite();
		if (this.cur_co == null)
		{
			UnityEngine.Debug.LogError(string.Concat(new object[]
			{
				"CO is null at SetRotation, id = ",
				this.id,
				", rotation = ",
				this._rotation
			}));
		}
		this.PlayAnimation(string.Empty);
		this.UpdateAnimationFrames();
	}

	/// <summary>
	/// A rotation without hit polygons is clickable everywhere.
	/// </summary>
	public bool IsClickablePoint(int x, int y)
	{
		if (this.current_rt.hitzone_polygons.Count == 0)
		{
			return true;
		}
		foreach (GJPolygon gjpolygon in this.current_rt.hitzone_polygons)
		{
			if (gjpolygon.IsPointInside((float)x, (float)y))
			{
				return true;
			}
		}
		return false;
	}

	public void SetTendingMode(bool is_tending)
	{
		if (is_tending)
		{
			// Colour values above 1 brighten the sprites.
			this.tint = new Color(1.5f, 1.5f, 1.5f, 1f);
		}
		else
		{
			this.tint = Color.white;
		}
	}

	public void DoClickBounce()
	{
		this.playing_fx = 1;
		this.playing_fx_time_start = GJCommon.GetTicksInSeconds();
	}

	public float x_offset
	{
		get
		{
			return this._x_offset;
		}
		set
		{
			foreach (GJSprite gjsprite in this.spr)
			{
				Vector3 position = gjsprite.transform.position;
				position.x += value - this._x_offset;
				gjsprite.transform.position = position;
			}
			this._x_offset = value;
		}
	}

	public float y_offset
	{
		get
		{
			return this._y_offset;
		}
		set
		{
			foreach (GJSprite gjsprite in this.spr)
			{
				Vector3 position = gjsprite.transform.position;
				position.y += value - this._y_offset;
				gjsprite.transform.position = position;
			}
			this._y_offset = value;
		}
	}

	/// <summary>
	/// Reads from layer 0, so an object without sprites cannot answer.
	/// </summary>
	public float scale_x
	{
		get
		{
			return this.spr[0].scale.x;
		}
		set
		{
			foreach (GJSprite gjsprite in this.spr)
			{
				Vector3 scale = gjsprite.scale;
				scale.x = value;
				gjsprite.scale = scale;
			}
		}
	}

	public float scale_y
	{
		get
		{
			return this.spr[0].scale.y;
		}
		set
		{
			foreach (GJSprite gjsprite in this.spr)
			{
				Vector3 scale = gjsprite.scale;
				scale.y = value;
				gjsprite.scale = scale;
			}
		}
	}

	/// <summary>
	/// Keeps every bubble at the current zoom; SetBubble calls it after showing a bubble.
	/// </summary>
	public static void UpdateAllBubbledObjects()
	{
		Vector2 b = new Vector2(GJIsoEngine.GetZoomFactor(), GJIsoEngine.GetZoomFactor());
		foreach (GJIsoCityObject gjisoCityObject in GJIsoCityObject.bubbled_objects)
		{
			if (gjisoCityObject.bubble_go_present)
			{
				gjisoCityObject.bubble_spr.scale = b;
			}
		}
	}

	public float alpha
	{
		// Each sprite's alpha becomes its current frame's alpha times the new value; sprite i uses
		// layer i.
		set
		{
			this.cur_alpha = value;
			int num = 0;
			foreach (GJSprite gjsprite in this.spr)
			{
				GJIsoObjectFrame gjisoObjectFrame = this.anim.anim_link.layers[num].frames[this.anim.layer_frame[num]];
				Color color = gjsprite.GetColor();
				gjsprite.SetColor(new Color(color.r, color.g, color.b, gjisoObjectFrame.GetAlpha() * this.cur_alpha));
				num++;
			}
		}
	}

	public override void SetVisible(bool value)
	{
		base.SetVisible(value);
		foreach (GJSprite gjsprite in this.spr)
		{
			gjsprite.SetVisible(value, false);
		}
	}

	/// <summary>
	/// Update drives the fade from the next frame on, measured against GJCommon.ticks_in_seconds.
	/// </summary>
	public void StartAlphaAnimation(float from, float to, float seconds)
	{
		this.animating_alpha = true;
		this.animating_alpha_from = from;
		this.animating_alpha_to = to;
		this.animating_alpha_time_start = GJCommon.ticks_in_seconds;
		this.animating_alpha_time_len = seconds;
	}

	public GJIsoObjectRotation GetCurrentRealRotation()
	{
		if (this.co.mirrored_rotations)
		{
			return this.co.rotations[0];
		}
		return this.co.rotations[this._rotation];
	}

	/// <summary>
	/// Layer 0's position is truncated to whole units for the camera move.
	/// </summary>
	public virtual void ScrollMapToMe(Action on_scroll_done_listener)
	{
		GJIsoMouseInput.CameraAutoMove((int)this.spr[0].transform.position.x, (int)this.spr[0].transform.position.y, on_scroll_done_listener);
	}

	public void ScrollMapToMe()
	{
		this.ScrollMapToMe(null);
	}

	public override void UnClick()
	{
		// Only an object that was clicked is unclicked, and clicking away also removes its
		// tutorial arrow.
		if (this._is_clicked)
		{
			base.UnClick();
			this.HideTutorialArrow();
		}
	}

	public static void HideCurrentTutorialArrow()
	{
		if (GJIsoCityObject.cur_tutorial_arrow.Count != 0)
		{
			// Works on a copy because HideTutorialArrow removes objects from cur_tutorial_arrow,
			// and changing a List during foreach throws.
			List<GJIsoCityObject> list = new List<GJIsoCityObject>();
			foreach (GJIsoCityObject o in GJIsoCityObject.cur_tutorial_arrow)
			{
				list.Add(o);
			}
			foreach (GJIsoCityObject gjisoCityObject in list)
			{
				gjisoCityObject.HideTutorialArrow();
			}
			GJIsoCityObject.cur_tutorial_arrow.Clear();
		}
	}

	public void HideTutorialArrow()
	{
		if (!this.showing_tutorial_arrow)
		{
			return;
		}
		// The definition named "hut" does not notify BlackHole.
		if (this.co.name != "hut")
		{
			BlackHole.OnTutorialArrowHide();
		}
		this.SetBubble(string.Empty);
		this.showing_tutorial_arrow = false;
		GJIsoCityObject.cur_tutorial_arrow.Remove(this);
		Fairy.Hide();
	}

	public void ShowTutorialArrow()
	{
		this.ShowTutorialArrow(true);
	}

	/// <summary>
	/// Does nothing if already showing. A zero force_coords means no forced position and shows the
	/// arrow as this object's bubble; any other value shows a GUI arrow there instead.
	/// do_not_change_bubble is cleared first so SetBubble can swap the sprite.
	/// </summary>
	public void ShowTutorialArrow(bool hide_previous, Vector3 force_coords)
	{
		if (this.showing_tutorial_arrow)
		{
			return;
		}
		if (hide_previous)
		{
			GJIsoCityObject.HideCurrentTutorialArrow();
		}
		this.showing_tutorial_arrow = true;
		GJIsoCityObject.cur_tutorial_arrow.Add(this);
		this.do_not_change_bubble = false;
		if (force_coords == Vector3.zero)
		{
			this.SetBubble(GJIsoCityObject.TUTORIAL_ARROW_NAME);
			BlackHole.OnTutorialArrowShown();
		}
		else
		{
			GameGUI.ShowTutorialArrowCoords(force_coords, "u");
		}
		Fairy.OrbitAround(this);
	}

	public void ShowTutorialArrow(bool hide_previous)
	{
		this.ShowTutorialArrow(hide_previous, Vector3.zero);
	}

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"[GJIsoCityObject id=",
			this.id,
			", xy: ",
			this._x,
			", ",
			this._y,
			"]"
		});
	}

	/// <summary>
	/// Same choice as GetCurrentRealRotation but indexes by the rotation property.
	/// </summary>
	public GJIsoObjectRotation current_rot
	{
		get
		{
			return this.co.rotations[(!this.co.mirrored_rotations) ? this.rotation : 0];
		}
	}

	public int quick_sort_value
	{
		get
		{
			// Orders by y, then x, while x stays below 500000: y 3, x 7 gives 1500007. The value
			// fits an int only while y stays under about 4294.
			return (int)(this.y * 500000f + this.x);
		}
	}

	public exAtlas atlas
	{
		get
		{
			return this.cur_co.atlas;
		}
	}

	public Texture texture
	{
		get
		{
			return this.current_rt.texture;
		}
	}

	public float GetZ()
	{
		return this.my_z;
	}

	private static float BUBBLE_WAVING_SPEED = 3.2f;

	private static float BUBBLE_WAVING_AMPLITUDE = 7f;

	private static float CLICK_BOUNCE_TIME_SECS = 0.2f;

	public static List<GJIsoCityObject> bubbled_objects = new List<GJIsoCityObject>();

	public static List<GJIsoCityObject> texted_objects = new List<GJIsoCityObject>();

	private static GameObject txt_prefab = null;

	private static GJTextFieldProperties bonus_txt_prop = null;

	protected static List<GJIsoCityObject> cur_tutorial_arrow = new List<GJIsoCityObject>();

	public static string TUTORIAL_ARROW_NAME = "tutorial_arrow_down";

	/// <summary>
	/// Depth step between layer sprites, also used for bubble, text and particle placement.
	/// </summary>
	public static float DIST_BETWEEN_SPR_LAYERS = 0.0001f;

	/// <summary>
	/// Cap on the dummy pool; at 0, GenerateDummyObjectsPack returns at once.
	/// </summary>
	public static int MAX_DUMMY_OBJECTS = 0;

	public static Stack<GameObject> dummy_prefabs = new Stack<GameObject>();

	/// <summary>
	/// Kept equal to the number of GameObjects in dummy_prefabs by every push and pop.
	/// </summary>
	private static int dummy_prefabs_n = 0;

	/// <summary>
	/// Global bubble switch; each object's Update applies it to its own bubble renderer.
	/// </summary>
	public static bool bubbles_enabled = true;

	public static float TEMPORARY_DISABLED_ALPHA = 0.28f;
}
