using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// tk2d sprite collections added while the game runs (the sprite packs' dynamic atlases, e.g. the
/// castle of the current level), searched after GJGfxCore's loaded ones, and the material fix-up
/// for ETC textures.
/// </summary>
public class DynAtlasLibrary
{
	public static bool USE_ETC = false;

	private static List<tk2dSpriteCollectionData> atlases = new List<tk2dSpriteCollectionData>();

	public static void AddAtlas(tk2dSpriteCollectionData d)
	{
		if (d != null && !atlases.Contains(d)) atlases.Add(d);
	}

	public static void RemoveAtlas(tk2dSpriteCollectionData d)
	{
		atlases.Remove(d);
	}

	public static tk2dSpriteCollectionData GetAtlasForSprite(string name)
	{
		foreach (tk2dSpriteCollectionData d in atlases)
			if (d != null && d.GetSpriteIdByName(name, -1) != -1)
				return d;
		return null;
	}

	/// <summary>
	/// With ETC textures the collection's materials are drawn by the ETC shader
	/// (GJCommon.DEFAULT_SHADER_NAME); otherwise they are left as they are.
	/// </summary>
	public static void SubstituteMaterial(tk2dSpriteCollectionData d, string name)
	{
		if (!USE_ETC || d == null || d.materials == null) return;
		Shader sh = Shader.Find(GJCommon.DEFAULT_SHADER_NAME);
		foreach (Material m in d.materials)
			if (m != null) m.shader = sh;
	}

	/// <summary>
	/// Puts the given materials (ETC versions from a bundle) in place of the collection's first two.
	/// </summary>
	public static void SubstituteMaterial(tk2dSpriteCollectionData d, Material m1, Material m2)
	{
		if (d == null || d.materials == null) return;
		if (m1 != null && d.materials.Length > 0) d.materials[0] = m1;
		if (m2 != null && d.materials.Length > 1) d.materials[1] = m2;
	}
}
