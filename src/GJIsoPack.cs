using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sprite pack of the iso engine, an asset under RESOURCES_PATH (or "isoobjs_N" in the gfx bundle):
/// the objects it describes and the tk2d collections their frames are drawn from. A collection name
/// starting with DYNAMIC_PREFIX is resolved when the pack is initialised by the dynamic atlas
/// listener (the game answers with the castle atlas of the current level, loaded as its tk2d collection
/// TK2D_PREFIX + name).
/// </summary>
public class GJIsoPack : ScriptableObject
{
	public const string RESOURCES_PATH = "GJ_Iso_Packs";
	public const string DYNAMIC_PREFIX = "$";
	public const string TK2D_PREFIX = "t"; // the tk2d collection of an atlas name, as MainGame's "tcastle_N"

	public List<string> pack_name = new List<string>();
	public List<GJIsoObject> objects = new List<GJIsoObject>();
	public List<string> tk2d_atlases = new List<string>();

	[NonSerialized] private Dictionary<int, GJIsoObject> by_id;

	private static Func<string, GJIsoPack, string> dynamic_atlas_listener;
	private static HashSet<string> loaded_atlases = new HashSet<string>();

	public static void SetDynamicAtlasListener(Func<string, GJIsoPack, string> listener)
	{
		dynamic_atlas_listener = listener;
	}

	public void Init()
	{
		BuildIndex();
		foreach (string a in tk2d_atlases)
		{
			if (string.IsNullOrEmpty(a)) continue;
			if (a.StartsWith(DYNAMIC_PREFIX))
			{
				string real = dynamic_atlas_listener != null ? dynamic_atlas_listener(a.Substring(DYNAMIC_PREFIX.Length), this) : null;
				if (!string.IsNullOrEmpty(real))
					DynAtlasLibrary.AddAtlas(GJGfxCore.LoadTK2DAtlas(TK2D_PREFIX + real, true));
			}
			else if (loaded_atlases.Add(a))
			{
				GJGfxCore.LoadTK2DAtlas(a, false);
			}
		}
	}

	public bool TryFindObject(int id, out GJIsoObject obj)
	{
		if (by_id == null) BuildIndex();
		return by_id.TryGetValue(id, out obj);
	}

	private void BuildIndex()
	{
		by_id = new Dictionary<int, GJIsoObject>();
		foreach (GJIsoObject o in objects)
			if (o != null && !by_id.ContainsKey(o.id)) by_id[o.id] = o;
	}

	/// <summary>
	/// Makes the sprites of an ex2D atlas of city objects known to the iso engine by texture name.
	/// </summary>
	public static void InitSpriteAtlas(string name, exAtlas atlas)
	{
		if (atlas == null) return;
		foreach (exAtlas.Element e in atlas.elements)
			GJIsoEngineBase.atlas_dict[e.name] = atlas;
		if (!GJIsoEngineBase.loaded_spr_atlases_names.Contains(name))
		{
			GJIsoEngineBase.loaded_spr_atlases.Add(atlas);
			GJIsoEngineBase.loaded_spr_atlases_names.Add(name);
		}
	}
}
