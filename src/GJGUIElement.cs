/*
 * A serializable GUI element that can be a textured sprite, a text field or a group, placed
 * relative to the screen or to a parent element. Its screen position comes from GetX and GetY,
 * which combine alignment, spacing, animation and user offsets scaled by GJGUIEngine.multiplier,
 * and walk up the parent chain. The parent is found through the scene and cached in _parent.
 * _CalculateDefOffsets turns that top-left, y-down position into screen-centred, y-up coordinates,
 * and MoveToDefPos applies them to the sprite or text object. The scene must be attached through
 * Create or SetParentScene before x, y, alpha or parent are read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// standard clickable element
[Serializable]
public class GJGUIElement {

	// alignment for position
	public const int TXT_ALIGN_LEFT = 0;
	public const int TXT_ALIGN_CENTER = 1;
	public const int TXT_ALIGN_RIGHT = 2;

    /// <summary>
    /// Vertical codes are multiples of 100 and horizontal codes are 0 to 2, so txt_align stores
    /// their sum. For example, 100 + 2 = 102 is middle-right. txt_align % 10 recovers the
    /// horizontal part.
    /// </summary>
    public const int TXT_VALIGN_TOP = 0;
    public const int TXT_VALIGN_MIDDLE = 100;
    public const int TXT_VALIGN_BOTTOM = 200;

	/// <summary>
	/// Values stored in additional_fx_playing by PlayGlowEffect and PlayUnGlowEffect.
	/// </summary>
	public const int AFX_GLOW = 1;
	public const int AFX_UNGLOW = 2;

	// alignment for children objects
	public int align_hor;
	/// <summary>
	/// For screen-anchored elements, 0 means left/top, 2 means right/bottom and anything else is
	/// centred. For parent-anchored elements, 1 means centred, 2 places the element past the
	/// parent's right/bottom edge, and anything else places it before the parent's left/top edge.
	/// </summary>
	public int align_vert;
	
	/// <summary>
	/// Unscaled units; GetX and GetY multiply them by GJGUIEngine.multiplier and truncate to int.
	/// </summary>
	public float spacing_hor;
	public float spacing_vert;
	[NonSerialized] Texture _texture;
	 
	public bool _scaled;

	/// <summary>
	/// Filled lazily by the parent getter and cleared by ChangeParent.
	/// </summary>
	[NonSerialized] GJGUIElement _parent;
	[NonSerialized] public bool blinking = false;
    
	public float rotation; // in degrees
	
	public int id;

	private GJGUIScene scene;

	// -1 - box, 0 - circle
	public int hitzone_type;
	public int hitzone_x;
	public int hitzone_y;
	public int hitzone_w;
	public int hitzone_h;

    // is this element text field?
    public bool		is_text_field;
    public GameObject txt_prefab;
	public GJTextFieldProperties txt_properties;

	// only for flash editor
	[SerializeField] string _texture_name;
	[SerializeField] string _texture_path;
	public int texture_width;
	public int texture_height;
	
	public float z_offset;
	
	// should this element light up when clicked?
	public bool hightlight_when_clicked = false;
	
	public bool mirror_h; // mirror like in photoshop.

	public bool is_group;

	[NonSerialized] public string overload_texture; // this texture(a part of atlas) shows by default, not the original one.
    [NonSerialized] public exAtlas overload_atlas; // only if overload texture is empty string!

	/// <summary>
	/// Already scaled by the multiplier when written through _SetAnimDiff.
	/// </summary>
	[NonSerialized] protected float _anim_dx, _anim_dy;
	
	[NonSerialized] public GameObject go;

	/* NEW STUFF */
	// sprite of the element
	[NonSerialized] public exSprite spr;
	
	// transform of the whole UnityObject of this element
	[NonSerialized] public Transform transform;

	// contents of this element
	[NonSerialized] public GJTextField txt;
	
	/// <summary>
	/// Screen-centred, y-up position computed by _CalculateDefOffsets and applied by MoveToDefPos.
	/// </summary>
	[NonSerialized] public int def_x, def_y;
	

	/// <summary>
	/// Kept alongside spr.scale; width and height read these values rather than the sprite.
	/// </summary>
	public float _scale_x = 1.0f;
	public float _scale_y = 1.0f;

	// not interactive, not visible, but still exist.
	[NonSerialized] bool _visible = true;
	public bool _visible_in_editor = true;

	// one single listener
	[NonSerialized] public Action listener_click;

	/// <summary>
	/// When true, the click listener is meant for a single use, as set by SetOneTimeListener.
	/// </summary>
	[NonSerialized] public bool listener_only_once;

	// for mouse down event
	[NonSerialized] public Action listener_mouse_down;
	public float scale = 1.0f;
	public int type = 1; // simple, text field, group, dynamic picture
	public int parent_id = -1;
	public string name = string.Empty;

	// retina-specific
	public int text_width = 120;
	public int text_height = 30;

	public int txt_align = 1;
    public string txt_prefab_name = string.Empty;
	
	// if this element has retina version - set to true
	public bool has_retina = true;

	// for group elements - which groups are currently on?
	[NonSerialized] public string cur_group_name = string.Empty;

	/// <summary>
	/// Own fade factor; the alpha getter multiplies it down the parent chain.
	/// </summary>
	[NonSerialized] protected float _anim_alpha = 1.0f;

	// new layer
	[NonSerialized] private int _layer;

	// current position on the screen
	[NonSerialized] public int cur_x, cur_y;
	
	// start user-defined position
	
	// real initial Y coordinate = text.txt.transform.position.y
	[NonSerialized] public float txt_initial_dy;
	
	/// <summary>
	/// Added to the animation offset before multiplier scaling in GetX and GetY.
	/// </summary>
	[NonSerialized] public int user_dx, user_dy;
	
	[NonSerialized] public int global_id;
	
	// additional fx

	[NonSerialized] public int additional_fx_playing;
	/// <summary>
	/// Effect length in seconds, measured from additional_fx_start_time taken from
	/// GJCommon.ticks_in_seconds.
	/// </summary>
	[NonSerialized] public float additional_fx_total_time;
	[NonSerialized] public float additional_fx_start_time;
	
	
	[NonSerialized] public int atlas_idx = -1; // index in global atlas array
	
	[NonSerialized] public bool reuse = true;

	// when scene.is_playing is false, we can freeze animation by keeping values for anim_dx and anim_dy here.
	[NonSerialized] float _anim_stopped_dx;
	/// <summary>
	/// Snapshot written by _StoreAnimDiffs and returned by GetAnimDX and GetAnimDY while the scene
	/// is stopped without a custom offset.
	/// </summary>
	[NonSerialized] float _anim_stopped_dy;

	/// <summary>
	/// The random id is not checked against the scene here; only Create retries until the id is
	/// free.
	/// </summary>
	public GJGUIElement() {
		GenerateRandomID();
	}

	public string texture_name {
		get { return _texture_name; }
		set { _texture_name = value;}
	}

	// only for editor usage
	public string texture_path {
		get { return _texture_path; }
		set { _texture_path = value;}
	}
	
	/// <summary>
	/// The setter writes through to spr.scale, so spr must be assigned before this is set.
	/// </summary>
	public float scale_x {
		get{ return _scale_x;}
		set{ 
            _scale_x = value;
            Vector2 s = this.spr.scale;            
            s.x = value;

            this.spr.scale = s;
        }
	}
	
	public float scale_y {
		get{ return _scale_y;}
		set{ 
            _scale_y = value;
            Vector2 s = this.spr.scale;
            
            s.y = value;

            this.spr.scale = s;
        }
	}
	
	public bool isScaled {
		get {return _scaled;}
		set {_scaled = value;}
	}
	
	/// <summary>
	/// Retina textures record their logical size. With multiplier 2, a 200-pixel-wide texture
	/// stores texture_width 100, and width later multiplies it back to 200.
	/// </summary>
	public Texture texture {
		get {
			return _texture;
		}
		set { 
			_texture = value;
			
			_texture_name = value==null?string.Empty:value.name;

			if(value!=null){
				texture_height = (int) (has_retina?(value.height / GJGUIEngine.multiplier):value.height);
				texture_width = (int) (has_retina?(value.width / GJGUIEngine.multiplier):value.width);
			}
		}
	}
	
	/// <summary>
	/// transform.position sits at the top-left, and world y grows upward. The centre is therefore
	/// half a width to the right and half a height below.
	/// </summary>
	public Vector2 GetCenterPoint(){
		return new Vector2 (transform.position.x + width/2, transform.position.y - height/2);
	}

	/// <summary>
	/// Only layout, metadata and scene are copied. Display objects, listeners, visibility, the
	/// parent cache and animation state start fresh. Because id is copied, the clone shares the
	/// source's id. The texture setter runs first, but the explicit texture_name, size and path
	/// assignments later in the initializer overwrite what it derived.
	/// </summary>
	public GJGUIElement Clone() {
		
		GJGUIElement new_el = new GJGUIElement (){
			align_hor = align_hor,
			align_vert = align_vert,
			spacing_hor = spacing_hor,
			spacing_vert = spacing_vert,
			texture = texture,
			rotation = rotation,
			scale = scale,
			type = type,
			parent_id = parent_id,
			name = name,
			id = id,
			scene = scene,
			z_offset = z_offset,
			atlas_idx = atlas_idx,
			is_group = is_group,
			hitzone_type = hitzone_type,
			hitzone_x = hitzone_x,
			hitzone_h = hitzone_h,
			hitzone_y = hitzone_y,
			hitzone_w = hitzone_w,
			is_text_field = is_text_field,
			txt_prefab = txt_prefab,
			txt_prefab_name = txt_prefab_name,
			txt_properties = txt_properties,
			txt_align = txt_align,
			hightlight_when_clicked = hightlight_when_clicked,

			// metadata
			texture_name = _texture_name,
			texture_path = _texture_path,
			texture_height = texture_height,
			texture_width = texture_width,
			text_height = text_height,
			text_width = text_width,
			has_retina = has_retina
		};

		return new_el;
	}
	
	protected void GenerateRandomID() {
		System.Random r = new System.Random ();
		// Next's upper bound is exclusive, so ids fall in 0 to 99999998.
		id = r.Next (0, 99999999);
	}
	
	/// <summary>
	/// Creates an element bound to scene and regenerates its id until GetElementByID finds no
	/// existing element with it.
	/// </summary>
	public static GJGUIElement Create(GJGUIScene scene) {
		GJGUIElement res = new GJGUIElement ();
		
		res.SetParentScene (scene);
		
		while (scene.GetElementByID (res.id)!=null)
			res.GenerateRandomID ();
		
		return res;
	}
	
	public void SetParentScene(GJGUIScene scene){
		this.scene = scene;
	}
	
	public float x{
		get {
			return GetX ();
		}
	}
	
	public float y{
		get {
			return GetY ();
		}
	}
	
	/// <summary>
	/// Attachment x on this element for a child, chosen by the child's align_hor: 1 gives the
	/// middle and 2 the right edge; any other value returns this element's left x.
	/// </summary>
	public float GetLinkX(GJGUIElement child) {
		float result = x;
		switch (child.align_hor) {
		case 1: // center				
			result += width/2;
			break;
		case 2: // right
			result += width;
			break;
		}
		
		return result;
	}

    /// <summary>
    /// Same as GetLinkX but vertical. Screen y grows downward, so 2 gives the bottom edge.
    /// </summary>
    public float GetLinkY(GJGUIElement child)
    {
		float result = y;
		switch (child.align_vert) {
		case 1: // center				
				result += height/2;
			break;
		case 2: // bottom
				result += height;
			break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Returns x in scaled screen pixels from the left edge. A parent_id whose element cannot be
	/// found falls back to screen alignment. Example, centred on screen: screen_width 1024, width
	/// 199, spacing 10, multiplier 1, no animation. (1024-199)/2 is integer division giving 412,
	/// Round keeps 412, and adding 10 gives 422.
	/// </summary>
	protected float GetX() {
		int anim_x = (int) ((GetAnimDX () + user_dx) * GJGUIEngine.multiplier);
        int spacing_x = (int) (spacing_hor * GJGUIEngine.multiplier);
		
		// if my parent is screen
		GJGUIElement screen_element = parent_id==-1?null:parent;
		
		if (parent_id == -1 || screen_element==null) {
			switch(align_hor) {
			    case 0: // left
				    return spacing_x + anim_x;		
			    case 2: // right
				    return (GlobalPrefs.screen_width - spacing_x - width + anim_x);
			    default: // center
				    return Mathf.Round((GlobalPrefs.screen_width - width)/2) + spacing_x + anim_x;	
    		}
		} else {
			
			int el_width = width;

			switch(align_hor) {
			    case 1: // center
				    // Reading screen_element.x recurses into the parent's GetX, so the chain
				    // resolves up to a screen-anchored ancestor.
				    return screen_element.x + Mathf.Round((screen_element.width - el_width)/2) + spacing_x + anim_x;	
			    case 2: // right
				    return (screen_element.x + screen_element.width + spacing_x + anim_x);
			    default: // left
				    return (screen_element.x - spacing_x - el_width + anim_x);
			}
			
		}
	}
	
	/// <summary>
	/// Vertical counterpart of GetX, measured downward from the top of the screen, with the same
	/// fallback when the parent is missing.
	/// </summary>
	public float GetY() {
		int anim_y = (int) ((GetAnimDY() + user_dy) * GJGUIEngine.multiplier);
        int spacing_y = (int) (spacing_vert * GJGUIEngine.multiplier);
		
		// if we belong to screen
		GJGUIElement screen_element = parent_id==-1?null:parent;
		
		if (parent_id == -1 || screen_element==null) {
			switch(align_vert) {
			    case 0: // top
				    return spacing_y + anim_y;		
			    case 2: // bottom
					return (GlobalPrefs.screen_height - spacing_y - height + anim_y);
			    default: // center					
					return Mathf.Round((GlobalPrefs.screen_height - height)/2) + spacing_y + anim_y;
			}
		} else {
			
			switch(align_vert) {
			    case 1: // center
				    return screen_element.y + Mathf.Round((screen_element.height  - height)/2) + spacing_y + anim_y;
			    case 2: // bottom
				    return (screen_element.y + screen_element.height + spacing_y + anim_y);
			    default: // top
				    return (screen_element.y - spacing_y - height + anim_y);
			}
			
		}
	}
	
	/// <summary>
	/// Always 1 while the scene is not playing. Otherwise it is the product of _anim_alpha along
	/// the parent chain. For example, 0.5 inside a parent at 0.5 gives 0.25.
	/// </summary>
	public float alpha {
		get{
			if( scene.is_playing==false )
				return 1.0f;
						
			if (parent == null)
				return _anim_alpha;
			else {
				return GetAlpha ();
			}
		}
	}
	
	protected float GetAlpha() {
		// recursively
		return _anim_alpha * parent.alpha;
	}
	
	/// <summary>
	/// When the scene is stopped without a custom offset, the frozen snapshot is used so animated
	/// elements hold still.
	/// </summary>
	public float GetAnimDX(){
       
		 return ((scene.is_playing == false && !scene.has_custom_offset) ? _anim_stopped_dx : _anim_dx);
	}
	
	public float GetAnimDY(){
		return ((scene.is_playing == false && !scene.has_custom_offset) ? _anim_stopped_dy : _anim_dy);
	}
	
	// called from scene.
	public float _GetAnimDiffDX(){
		return _anim_dx;
	}
	
	public float _GetAnimDiffDY(){
		return _anim_dy;
	}
	
	/// <summary>
	/// Stores offsets pre-scaled by the multiplier.
	/// </summary>
	public void _SetAnimDiff(float dx, float dy){
		_anim_dx = dx * GJGUIEngine.multiplier;
		_anim_dy = dy * GJGUIEngine.multiplier;
	}
	
	public void _SetAnimAlpha(float alpha){
		_anim_alpha = alpha;
	}
	
	public float scale_xy {
		set { scale_x = value; scale_y = value; }
	}
	
	/// <summary>
	/// Text fields use text_width, and elements with a texture name use texture_width; otherwise
	/// the result is a fixed 30, not scaled. Example: texture_width 100, scale_x 1.5, multiplier 2
	/// gives 300.
	/// </summary>
	public int width {
		get {
			if( is_text_field )
				return (int) (text_width*scale_x* GJGUIEngine.multiplier);
			
			if (_texture_name != string.Empty)
				return (int) (texture_width * scale_x * GJGUIEngine.multiplier);
			
			return 30;
		}
	}
	
	public int height {
		get {
			if( is_text_field )
				return (int) (text_height*scale_y* GJGUIEngine.multiplier);
			
			if (_texture_name != string.Empty)
				return (int) ((texture_height)* scale_y * GJGUIEngine.multiplier);
			
			return 30;
		}
	}
	
	public Vector2 spacing_vector {
		set {
			spacing_hor = value.x;
			spacing_vert = value.y;
		}
		get {
			return new Vector2 (spacing_hor, spacing_vert);
		}
	}
	
	/// <summary>
	/// Display label used instead of a name: "[screen]" for screen-anchored elements, "[not found]"
	/// when the id is not in the scene.
	/// </summary>
	public string parent_name {
		get {
			if (parent_id == -1)
				return "[screen]";
			GJGUIElement el = scene.GetElementByID(parent_id);
            if (el==null)
                return "[not found]";

            return el.name;
		}
	}
	
	/// <summary>
	/// A successful lookup is cached. A null result is not cached, so a missing parent is looked up
	/// again on each read.
	/// </summary>
	public GJGUIElement parent {		
		get {
			if (parent_id == -1)
				return null;
			
			if (_parent!=null)
				return _parent;
			
			_parent = scene.GetElementByID (parent_id);
			
			return _parent;
		}
	}
	
	#region Refactor for new Rendering 

    /// <summary>
    /// Converts the top-left, y-down screen position into screen-centred, y-up coordinates and adds
    /// the scene's draw and animation offsets. Example: screen 1024x768, x 100, y 50, zero offsets
    /// gives def_x = 100-512 = -412 and def_y = -50+384 = 334.
    /// </summary>
    public void _CalculateDefOffsets()
    {
    
		def_x = (scene.draw_offset_x + (int) x) - (GlobalPrefs.screen_width  / 2) + scene.scene_anim_x;
		def_y =  -(scene.draw_offset_y + (int) y) + (GlobalPrefs.screen_height / 2) + scene.scene_anim_y;

        if (this.is_text_field)
        {
			// Text anchors at its alignment point. For example, txt_align 102 gives 2 (right) and
			// shifts def_x by the full width.
			switch (txt_align % 10)
            {
                case GJGUIElement.TXT_ALIGN_CENTER:
                    this.def_x += (int)Mathf.Round(width / 2); break;
                case GJGUIElement.TXT_ALIGN_RIGHT:
                    this.def_x += (int)Mathf.Round(width); break;
            }
        }
    }
	#endregion
	
	/// <summary>
	/// Shifts only the current def offsets. The next _UpdatePosition recomputes them from x and y
	/// and drops this shift.
	/// </summary>
	public void MoveBy(int dx, int dy) {
		def_x += dx;
		def_y += dy;
		
		MoveToDefPos ();
	}
	
	/// <summary>
	/// Mirrored sprites are shifted left by width+1, and sprites rotated exactly 90 degrees are
	/// shifted down by their height. Text objects add txt_initial_dy. cur_x and cur_y record the
	/// applied position either way.
	/// </summary>
	void MoveToDefPos() {
		
		if (is_text_field) {
			// this is text field
			if(go != null)
				go.transform.position = new Vector3 (def_x, def_y + txt_initial_dy, go.transform.position.z);
		} else if (spr != null) {
			transform.position = new Vector3 (def_x - (mirror_h?(width+1):0),
			                                  def_y - (rotation==90?height:0), transform.position.z);
		}
		
		cur_x = def_x;
		cur_y = def_y;
	}
	
	// internal method. Called from Engine
	public void _UpdatePosition() {
		// Offsets must be recomputed before moving, or the old def_x and def_y are applied.
		_CalculateDefOffsets();
		MoveToDefPos();
	}
	
	/// <summary>
	/// Creates the text object at the rounded def position and remembers the y it ended up at as
	/// txt_initial_dy, which MoveToDefPos later adds to def_y.
	/// </summary>
	public void InstantiateTextField(float z) {
		
		txt = new GJTextField (this, 
		                       new Vector3(Mathf.Round(def_x), 
		                                   Mathf.Round(def_y), 
		                                   z), rotation);
		
		this.go = txt.go;
		
		txt_initial_dy = go.transform.position.y;

		cur_x = cur_y = 0;
	}

	/// <summary>
	/// A null atlas falls back to the sprite's current atlas. An unknown name logs a warning and
	/// leaves the sprite unchanged. Exceptions from the sprite are logged, not rethrown.
	/// </summary>
	public void SetSprite(string sprite_name, exAtlas atlas) {

        if (spr == null)
        {
            Debug.LogError("ERROR at GJGUIElement '" + this.name + "', (scene '" + this.scene.filename + "'): spr is null");
            return;
        }
        if (atlas == null)
            atlas = spr.atlas;
        
        int spr_idx = atlas.GetIndexByName(sprite_name);

        if (spr_idx == -1)
        {
        	Debug.LogWarning ("GJGUIElement.SetSprite('" + sprite_name + "') error. Sprite not found in atlas '" + atlas.texture.name + "'");
			return;
		}

		try {
			spr.SetSprite(atlas, spr_idx);
        } catch (Exception ex)
        {
            Debug.LogError("ERROR at GJGUIElement '" + name + "', (scene '" + this.scene.filename + "'): \n" + ex);
        }
	}

    /// <summary>
    /// Tries the sprite's current atlas first. Otherwise it asks the dictionary, which defaults to
    /// GJGUIEngine.atlas_dict, for the atlas holding the name. If the index lookup still fails, it
    /// scans the atlas elements by name and logs every name it saw.
    /// </summary>
    public void SetSprite(string sprite_name, GJAtlasDictionary icons_dict)
    {
        if (spr == null)
        {
            Debug.LogError("ERROR at GJGUIElement '" + name + "', (scene '" + this.scene.filename + "'): spr is null");
            return;
        }

        if (icons_dict == null)
            icons_dict = GJGUIEngine.atlas_dict;

        exAtlas atlas = spr.atlas;
        int spr_idx = atlas == null ? -1 : atlas.GetIndexByName(sprite_name);

		if (spr_idx == -1) {

            // find atlas
            atlas = icons_dict.GetAtlasForSprite(sprite_name);

			if (atlas == null) {
				Debug.LogWarning ("GJGUIElement.SetSprite('" + sprite_name + "') error. Atlas for sprite was not found.");
				return;
			}
			
			spr_idx = atlas.GetIndexByName(sprite_name);

			if (spr_idx == -1) {
				Debug.LogError("Sprite '"+sprite_name+"' not found in atlas " + atlas.name);
				string ss = string.Empty;
				int ss_idx = -1;
				// ss_idx tracks each element's position, so spr_idx ends at the last element whose
				// name matches.
				foreach(exAtlas.Element e in atlas.elements) {
					ss_idx++;
					ss += e.name + ", ";
					if (e.name == sprite_name) {
						Debug.Log ("Fixing spr");
						spr_idx = ss_idx;
					}
				}
				Debug.Log("Elements = " + ss);
				Debug.LogError("ERROR at GJGUIElement '" + name + "', (scene '" + this.scene.filename + "'):");
				if (spr_idx == -1)
					return;
				
				
			}
		}
		
		try {
			spr.SetSprite(atlas, spr_idx);
        }
        catch (Exception ex)
        {
            Debug.LogError("ERROR at GJGUIElement '" + name + "', (scene '" + this.scene.filename + "'): \n" + ex);
        }

    }
	

	/// <summary>
	/// Hides the exSprite renderer and shows the GJSprite child with the element's texture name, at
	/// the element's centre with the exSprite's z and layer. Any exception becomes a warning.
	/// </summary>
	static void UpdateSpriteForElementTrytk2d(GJGUIElement e) {
		try {
			string icon = e.texture_name;
			
			GJSprite spr_tk2d = e.go.GetComponent<GJSprite> ();
			Debug.Log ("Setting icon = "+ icon);			
			e.SetSprite ("coi_400"); // coi_400 could be temp sprite
			
			((exSprite)e.spr).GetComponent<exSprite>().gameObject.GetComponent<Renderer>().enabled = false;
			
			spr_tk2d.SetVisible(true, false);
			spr_tk2d.SetSprite(icon, false);

			spr_tk2d.spr.scale = Vector3.one * 1.0f * (MainGame.prefs.minimalistic_hud?1.3f:1.0f) * GlobalPrefs.retina_factor;

			
			spr_tk2d.spr.scale = spr_tk2d.spr.scale + new Vector3 (100, 100, 0);
			
			// fix object's z coordinate
			Vector3 pos = spr_tk2d.spr.transform.position;
			pos.z = ((exSprite)e.spr).transform.position.z;
			spr_tk2d.spr.transform.position = pos;

			spr_tk2d.spr.transform.localPosition = new Vector3 (
				e.width / 2,
				-e.height * 0.5f,
				spr_tk2d.spr.transform.localPosition.z);
			
			spr_tk2d.spr.gameObject.layer = e.spr.gameObject.layer;
			
			spr_tk2d.spr.GetComponent<Renderer>().enabled=true;
			
			((tk2dSprite)((exSprite)e.spr).gameObject.GetComponentInChildren<tk2dSprite>()).GetComponent<Renderer>().enabled = true;
		} catch {
			Debug.LogWarning ("Atlas is null in GJGUIElement '" + e.name + "', texture = '"+e.texture_name+"'");
		}
	}

	/// <summary>
	/// Always uses the first sprite of the downloaded atlas and takes its scale.
	/// </summary>
	public void SetSpriteFromAtlas(GJAtlasFromWWW atlas) {
		if (atlas == null) {
			Debug.LogWarning("atlas is null at SetSpriteFromAtlas");
			return;
		}
		spr.SetSprite(atlas.atlas, 0);
		spr.scale = atlas.scale;
	}
	
	public void SetSprite(string sprite_name) {
        this.SetSprite(sprite_name, (GJAtlasDictionary)null);
	}
	
	/// <summary>
	/// Does nothing for elements that are not text fields.
	/// </summary>
	public void SetText(string s) {
		
		if (!is_text_field)
			return;
		
		try {
			if (txt == null) {
				Debug.LogError("SetText error. Field: "+name+", txt is null, txt prefab: "+this.txt_prefab);
			} else {
				txt.text = s;
			}
		} catch (Exception ex) {
			Debug.LogError ("SetText error. Field: " + name + ", txt prefab: " + this.txt_prefab + "\n" + ex);
		}
	}
	
	public GJGUIScene GetParentScene() {
		return scene;
	}
	
	
	/// <summary>
	/// Shared by all elements. PlayGlowEffect appends without checking for duplicates, and
	/// GJGUIEngine.UnGlowAllElements plays the unglow and empties the list.
	/// </summary>
	public static List<GJGUIElement> glown_elemets = new List<GJGUIElement>();
	
	/// <summary>
	/// The getter refreshes the cached value from go when it exists. The setter also moves the
	/// first tk2dSprite child, so it renders on the same layer as the exSprite.
	/// </summary>
	public int layer {
		get{
			if (go != null)
				_layer = go.layer;
			return _layer;
		}
		
		set{
			_layer = value;
			
			if( go!=null ) {
				go.layer = value;
				// we need to set tk2dSprite and all its child visual objects to different layers
				// to make it synchronized with exSprite.
				tk2dSprite spr = go.GetComponentInChildren(typeof(tk2dSprite)) as tk2dSprite;
				if (spr!=null)
					spr.gameObject.layer = value;
			}
		}
	}
	
	/// <summary>
	/// Decodes the summed txt_align into a TextAnchor value, for example 101 gives MiddleCenter.
	/// Any of the nine valid combinations is mapped; anything else gives -1.
	/// </summary>
	public int txt_align_as_anchor {
		get{
			switch(txt_align) {
			  case TXT_VALIGN_TOP + TXT_ALIGN_LEFT : return (int)TextAnchor.UpperLeft;
			  case TXT_VALIGN_TOP + TXT_ALIGN_CENTER : return (int)TextAnchor.UpperCenter;
			  case TXT_VALIGN_TOP + TXT_ALIGN_RIGHT : return (int)TextAnchor.UpperRight;
			  case TXT_VALIGN_BOTTOM + TXT_ALIGN_LEFT : return (int)TextAnchor.LowerLeft;
			  case TXT_VALIGN_BOTTOM + TXT_ALIGN_CENTER : return (int)TextAnchor.LowerCenter;
			  case TXT_VALIGN_BOTTOM + TXT_ALIGN_RIGHT : return (int)TextAnchor.LowerRight;
			  case TXT_ALIGN_LEFT + TXT_VALIGN_MIDDLE : return (int)TextAnchor.MiddleLeft;
			  case TXT_ALIGN_CENTER + TXT_VALIGN_MIDDLE : return (int)TextAnchor.MiddleCenter;
			  case TXT_ALIGN_RIGHT + TXT_VALIGN_MIDDLE : return (int)TextAnchor.MiddleRight;
			  default:return -1;
            }
		}
	}

	/// <summary>
	/// Hiding disables the Renderer on go but keeps the element in place.
	/// </summary>
	public bool visible {
		get {
			return _visible;
		}
		set {
			_visible = value;
			if (go != null)
				go.GetComponent<Renderer>().enabled = value;
		}
	}
	
	/// <summary>
	/// Clears the cached parent so the next parent read looks up the new id.
	/// </summary>
	public void ChangeParent(int new_parent_id) {
		parent_id = new_parent_id;
		_parent = null;
	}
	
	/// <summary>
	/// Text fields expose their text's plane, and other elements their sprite.
	/// </summary>
	public exPlane plane{
		get {
			if(!is_text_field)
				return spr;
			return txt.spr;
		}
	}
	
	public void SetListener(Action listener)  {
		listener_click = listener;
		listener_only_once = false;
	}
	
	public void SetOneTimeListener(Action listener) {
		listener_click = listener;
		listener_only_once = true;
	}
	
	public void SetListenerMouseDown(Action listener) {
		listener_mouse_down = listener;
	}
	
	/// <summary>
	/// Starts a 0.12 s glow, registers the element for the next UnGlowAllElements, and plays the
	/// click sound.
	/// </summary>
	public void PlayGlowEffect() {
		additional_fx_playing = AFX_GLOW;
		additional_fx_start_time = GJCommon.ticks_in_seconds;
		additional_fx_total_time = 0.12f;
		
		glown_elemets.Add (this);
		
		Sound.Play(Sound.SND_CLICK);
	}
	
	/// <summary>
	/// Starts a 0.1 s fade back. Removal from glown_elemets is left to UnGlowAllElements.
	/// </summary>
	public void PlayUnGlowEffect() {
		additional_fx_playing = AFX_UNGLOW;
		additional_fx_start_time = GJCommon.ticks_in_seconds;
		additional_fx_total_time = 0.1f;
	}
	
	// internal method. only called by scene.StopAnim()
	public void _StoreAnimDiffs() {
		_anim_stopped_dx = _anim_dx;
		_anim_stopped_dy = _anim_dy;
	}
	
	public override string ToString() {
		return "[GJGUIElement id="+id+", name: "+name+"]";
	}
	
	public void SetShader(Shader shader) {
		((exSprite)spr).GetComponent<Renderer>().material.shader = shader;
	}

	public void SetItemIcon(string icon_name, int item_id, exClipping exclip) {
		SetItemIcon (icon_name, item_id, exclip, false);
	}

    /// <summary>
    /// With item_id 0, an icon named like "item_25" supplies the id 25. Ids above 10000 that are
    /// not present as items are shown as city objects: 10025 looks up object 25 and uses the
    /// GJSprite shop icon. Any other id uses the exSprite via SetSprite, with the GJSprite hidden.
    /// </summary>
    public void SetItemIcon(string icon_name, int item_id, exClipping exclip, bool is_inventory)
    {
		GJSprite tkspr = ((exSprite)spr).GetComponentInChildren<GJSprite>();

		// get item_id from icon
		if (item_id == 0 && icon_name.Length > 5 && icon_name.Substring(0, 5)=="item_") {
			int new_item_id = 0;
			if (int.TryParse(icon_name.Substring(5, icon_name.Length-5), out new_item_id))
				item_id = new_item_id;
		}
		
        if (item_id > 10000 && MainGame.game_data.IsItemPresent(item_id) == false)
        {
			CityObjectData cod = MainGame.game_data.GetCOD(item_id % 10000);

			if( cod == null )
            {
                Debug.LogError("Item house id = " + item_id + " not found!");
                return;
            }

            tkspr.Init();

			tkspr.SetVisible (true, false);
			float scale = 0.59f; // not 0.6f because in this case small houses occur bigger than bigger houses
			
			// set shop icon returns false if texture was not found
			if (tkspr.SetShopIcon(this, cod, scale) == true && exclip != null)
				tkspr.AddToClipPane(exclip);
			
			tkspr.transform.localScale = new Vector3(scale, scale, scale);
		} else {
			
			((exSprite)spr).GetComponent<Renderer>().enabled = true;
			tkspr.SetVisible(false);
			
			SetSprite (icon_name);
			if (exclip != null)
				exclip.AddPlane (plane);
			
			// Resets the scale the city-object branch may have left on the shared GJSprite.
			tkspr.transform.localScale = Vector3.one;
		}
	}
	
	/// <summary>
	/// Items go through SetItemIcon without clipping; other resources look up the global atlas
	/// dictionary.
	/// </summary>
	public void SetIcon(GameResDescription grd) {
		if (grd.type == GameResDescription.T_ITEM) {
			SetItemIcon(grd.icon, grd.item_id, null);
		} else {
			SetSprite(grd.icon, GJGUIEngine.atlas_dict);
		}
	}
	
	/// <summary>
	/// Restores opaque white so the sprite stops showing a blink tint.
	/// </summary>
	public void SetBlinkingOff() {
		blinking = false;
		((exSprite)spr).color = new Color (1,1,1,1);
	}
	
	/// <summary>
	/// Dark text when the player has enough of need_res, red otherwise.
	/// </summary>
	public void SetTextEnoughColor(GameRes need_res) {
		if (txt == null) {
            Debug.LogError("No text in GJGUIElement " + name);
			return;
		}
		bool enough = MainGame.player.IsEnoughRes(need_res);
		txt.color = enough?new Color(44.0f/255.0f, 29.0f/255.0f, 7.0f/255.0f,1):new Color(0.7f, 0.0f, 0.0f, 1);
	}
}
