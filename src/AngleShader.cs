using UnityEngine;

/// <summary>
/// Feeds the "GameJam/AngleShader" of a sprite: the sector angle (radians, 0..2 PI) the round
/// progress bar shows, and the sprite's UV rectangle in its atlas so the shader can find the centre.
/// </summary>
public class AngleShader : MonoBehaviour
{
	private exSprite spr;
	private float _angle;

	public void OnSetSprite(exSprite s)
	{
		spr = s;
		Material m = GetMaterial();
		if (m == null || s == null || s.atlas == null || s.index < 0 || s.index >= s.atlas.elements.Count) return;
		Rect r = s.atlas.elements[s.index].coords;
		m.SetVector("_UVRect", new Vector4(r.x, r.y, r.width, r.height));
	}

	public float angle
	{
		get { return _angle; }
		set
		{
			_angle = value;
			Material m = GetMaterial();
			if (m != null) m.SetFloat("_Angle", value);
		}
	}

	private Material GetMaterial()
	{
		Renderer r = spr != null ? spr.GetComponent<Renderer>() : GetComponent<Renderer>();
		return r != null ? r.material : null;
	}
}
