using UnityEngine;

/// <summary>
/// A downloaded picture as a one-sprite atlas (sprite index 0) and the scale to draw it with.
/// </summary>
public class GJAtlasFromWWW
{
	public exAtlas atlas;
	public Vector2 scale = Vector2.one;

	public GJAtlasFromWWW(exAtlas atlas, Vector2 scale)
	{
		this.atlas = atlas;
		this.scale = scale;
	}

	// Frees the downloaded texture and the atlas made for it.
	public void Unload()
	{
		if (atlas == null) return;
		if (atlas.texture != null) Object.Destroy(atlas.texture);
		Object.Destroy(atlas);
		atlas = null;
	}
}
