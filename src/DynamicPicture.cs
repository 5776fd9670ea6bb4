using UnityEngine;

/// <summary>
/// A big picture loaded from Resources on demand (logos, backgrounds, mascots) and shown on the GUI
/// layer as a one-sprite ex2D atlas, centred on its position. Created centred on the GUI camera.
/// </summary>
public class DynamicPicture
{
	public static int prefab_layer = 0;
	public const float Z = -11f;

	public GameObject go;
	public exSprite spr;
	private Texture2D texture;
	private bool remove_file;
	private float _scale = 1f;

	/// <param name="path">Resources path of the texture.</param>
	/// <param name="suffix">Appended to the path (a variant of the picture).</param>
	/// <param name="remove_file">Unload the texture when the picture is destroyed.</param>
	/// <param name="size">Size of the picture in pixels.</param>
	public DynamicPicture(string path, string suffix, bool remove_file, Vector2 size)
	{
		this.remove_file = remove_file;
		texture = Resources.Load<Texture2D>(path + suffix);
		if (texture == null) Debug.LogError("DynamicPicture: texture '" + path + suffix + "' not found");

		exAtlas atlas = ScriptableObject.CreateInstance<exAtlas>();
		atlas.name = path + suffix;
		atlas.texture = texture;
		atlas.material = new Material(Shader.Find(GJCommon.DEFAULT_SHADER_NAME));
		atlas.material.mainTexture = texture;
		atlas.elements.Add(new exAtlas.Element { name = atlas.name, coords = new Rect(0, 0, 1, 1), originalWidth = (int)size.x, originalHeight = (int)size.y });

		go = new GameObject("DynamicPicture " + path + suffix);
		go.layer = prefab_layer;
		spr = go.AddComponent<exSprite>();
		spr.anchor = exPlane.Anchor.MidCenter;
		spr.SetSprite(atlas, 0);
		Vector3 c = MainGame.instance != null && MainGame.instance.gui_camera != null ? MainGame.instance.gui_camera.transform.position : Vector3.zero;
		go.transform.position = new Vector3(c.x, c.y, Z);
	}

	public float scale
	{
		get { return _scale; }
		set { _scale = value; spr.scale = new Vector2(value, value); }
	}

	/// <summary>
	/// Scale in percent: 100 draws the picture at its own size.
	/// </summary>
	public void SetScale(float percent)
	{
		scale = percent / 100f;
	}

	public void SetXY(float x, float y)
	{
		go.transform.position = new Vector3(x, y, go.transform.position.z);
	}

	public void SetY(float y)
	{
		SetXY(go.transform.position.x, y);
	}

	public void SetAlpha(float a)
	{
		Color c = spr.color;
		c.a = a;
		spr.color = c;
	}

	// Every-frame listener of a fade-in timer: t goes from 0 to 1.
	public void OnFadeIn(float t)
	{
		SetAlpha(Mathf.Clamp01(t));
	}

	public void OnFadeOut(float t)
	{
		SetAlpha(1f - Mathf.Clamp01(t));
	}

	public void Destroy(bool remove_texture = false)
	{
		if (go != null) Object.Destroy(go);
		go = null;
		bool unload = (remove_file || remove_texture) && texture != null;
		texture = null;
		// The texture came from Resources: with no reference left it goes with the unused assets.
		if (unload) Resources.UnloadUnusedAssets();
	}
}
