using UnityEngine;

/// <summary>
/// A sprite of the game: a root object (with an ex2D sprite when made from the ex2D prefab) and child
/// tk2d sprites, a plain one (spr) and a sliced one (sliced_spr). Iso objects and GUI icons draw with
/// the tk2d sprite; its top-left corner sits at the offset given by SetOffset.
/// </summary>
public class GJSprite : MonoBehaviour
{
	public exSprite ex_spr;
	public tk2dSprite spr;
	public tk2dSlicedSprite sliced_spr;

	// Hide/Show of iso objects keep the real colour here while the sprite is made transparent.
	public Color savedColor = Color.white;
	public bool Hided = false;

	private bool visible = true;
	private bool sliced_mode = false;
	private bool flip_x = false;
	private Vector3 _scale = Vector3.one;
	private float offset_x, offset_y;
	private bool offset_flip;

	public void Init()
	{
		if (ex_spr == null) ex_spr = GetComponent<exSprite>();
		if (spr == null) spr = GetComponentInChildren<tk2dSprite>();
		if (spr == null) spr = MakeChild<tk2dSprite>("tk2d sprite");
		if (sliced_spr == null) sliced_spr = GetComponentInChildren<tk2dSlicedSprite>();
		if (sliced_spr == null) sliced_spr = MakeChild<tk2dSlicedSprite>("tk2d sliced sprite");
		spr.anchor = tk2dBaseSprite.Anchor.UpperLeft;
		Hided = false;
		flip_x = false;
		_scale = Vector3.one;
		ApplyScale();
	}

	private T MakeChild<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.layer = gameObject.layer;
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		return go.AddComponent<T>();
	}

	public Component GetSprite()
	{
		return sliced_mode ? (Component)sliced_spr : spr;
	}

	private tk2dBaseSprite Current { get { return sliced_mode ? (tk2dBaseSprite)sliced_spr : spr; } }

	public void SetSprite(tk2dSpriteCollectionData atlas, int index, bool sliced)
	{
		sliced_mode = sliced;
		if (atlas != null) Current.SetSprite(atlas, index);
	}

	/// <summary>
	/// Looks the sprite up among the loaded tk2d collections.
	/// </summary>
	public bool SetSprite(string name, bool sliced)
	{
		tk2dSpriteCollectionData d = GJGfxCore.FindAtlasForSprite(name);
		if (d == null)
		{
			Debug.LogWarning("GJSprite.SetSprite: no atlas for sprite '" + name + "'");
			return false;
		}
		SetSprite(d, d.GetSpriteIdByName(name, 0), sliced);
		return true;
	}

	public bool SetSprite(string name)
	{
		return SetSprite(name, false);
	}

	/// <summary>
	/// The first sprite of another collection (the castle atlas of the next level holds its picture).
	/// </summary>
	public void SetSprite(tk2dSpriteCollectionData atlas)
	{
		SetSprite(atlas, 0, sliced_mode);
	}

	public void SetVisible(bool v)
	{
		SetVisible(v, sliced_mode);
	}

	/// <summary>
	/// Shows either the plain or the sliced tk2d sprite (or neither).
	/// </summary>
	public void SetVisible(bool v, bool sliced)
	{
		visible = v;
		sliced_mode = sliced;
		SetRendererEnabled(spr, v && !sliced);
		SetRendererEnabled(sliced_spr, v && sliced);
	}

	private static void SetRendererEnabled(Component c, bool v)
	{
		if (c == null) return;
		Renderer r = c.GetComponent<Renderer>();
		if (r != null) r.enabled = v;
	}

	public bool isVisible { get { return visible && !Hided; } }

	public Color color
	{
		get { return Current.color; }
		set { Current.color = value; }
	}

	// Material of the shown tk2d sprite's renderer (an own copy, as Renderer.material gives).
	public Material material
	{
		get
		{
			Renderer r = Current.GetComponent<Renderer>();
			return r != null ? r.material : null;
		}
	}

	public void SetShader(Shader shader)
	{
		Material m = material;
		if (m != null) m.shader = shader;
	}

	public Color GetColor()
	{
		return color;
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; ApplyScale(); }
	}

	public void SetFlipX(bool flip)
	{
		flip_x = flip;
		ApplyScale();
	}

	private void ApplyScale()
	{
		if (spr == null) return;
		spr.scale = new Vector3(flip_x ? -Mathf.Abs(_scale.x) : Mathf.Abs(_scale.x), _scale.y, _scale.z);
	}

	/// <summary>
	/// Places the sprite's top-left corner at (x, y) from the root; flipped, the picture is mirrored
	/// around the root.
	/// </summary>
	public void SetOffset(float x, float y, bool flip)
	{
		offset_x = x;
		offset_y = y;
		offset_flip = flip;
		Transform t = Current.transform;
		t.localPosition = new Vector3(flip ? -x : x, y, t.localPosition.z);
	}

	/// <summary>
	/// After the castle picture changed: puts the new picture at the offset of the old one.
	/// </summary>
	public void FixCastleOffset()
	{
		SetOffset(offset_x, offset_y, offset_flip);
	}

	/// <summary>
	/// Size of the current sprite in world units (its untrimmed size times the scale).
	/// </summary>
	public int width { get { return (int)(SpriteSize().x * Mathf.Abs(_scale.x)); } }

	public int height { get { return (int)(SpriteSize().y * Mathf.Abs(_scale.y)); } }

	private Vector3 SpriteSize()
	{
		tk2dBaseSprite s = Current;
		if (sliced_mode) return sliced_spr.dimensions;
		if (s.Collection == null || s.Collection.spriteDefinitions == null || s.spriteId < 0 || s.spriteId >= s.Collection.spriteDefinitions.Length) return Vector3.zero;
		return s.Collection.spriteDefinitions[s.spriteId].untrimmedBoundsData[1];
	}

	/// <summary>
	/// Makes the bubble of an object follow this sprite.
	/// </summary>
	public void LinkBubble(GameObject bubble)
	{
		if (bubble != null) bubble.transform.parent = transform;
	}

	/// <summary>
	/// Shows the shop picture of a building (the first frame of its iso object) centred in a GUI
	/// element. False when the object has no picture to show.
	/// </summary>
	public bool SetShopIcon(GJGUIElement el, CityObjectData cod, float scale)
	{
		if (spr == null) Init();
		GJIsoObject obj = cod != null ? GJIsoEngineBase.GetGJIsoObject(cod.all_id) : null;
		if (obj == null || !obj.shop_icon || obj.rotations.Count == 0 || string.IsNullOrEmpty(obj.rotations[0].texture_name))
		{
			SetVisible(false, false);
			return false;
		}
		if (!SetSprite(obj.rotations[0].texture_name, false))
		{
			SetVisible(false, false);
			return false;
		}
		SetVisible(true, false);
		spr.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
		this.scale = Vector3.one * scale * obj.shop_icon_scale * GlobalPrefs.retina_factor;
		spr.transform.localPosition = new Vector3(el.width / 2f, -el.height / 2f, spr.transform.localPosition.z);
		return true;
	}

	/// <summary>
	/// Clips the sprite by a scrolling pane of the GUI.
	/// </summary>
	public void AddToClipPane(exClipping clip)
	{
		if (clip != null && ex_spr != null) clip.AddPlane(ex_spr);
	}

	public void DestroyMe()
	{
		Destroy(gameObject);
	}
}
