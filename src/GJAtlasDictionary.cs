using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The GUI atlases in load order and a cache of sprite name to atlas. A sprite is taken from the
/// first loaded atlas that has it, so atlases from bundles, loaded first, win over Resources ones.
/// </summary>
public class GJAtlasDictionary
{
	private List<exAtlas> atlases = new List<exAtlas>();
	private Dictionary<string, GJAtlasDictItem> cache = new Dictionary<string, GJAtlasDictItem>();

	public void LoadAtlas(string name, bool pvr, bool etc)
	{
		LoadAtlas(GJCommons.LoadAtlasResource(name, pvr, etc));
	}

	public void LoadAtlas(exAtlas atlas)
	{
		if (atlas == null || atlases.Contains(atlas)) return;
		atlases.Add(atlas);
	}

	public GJAtlasDictItem GetSprite(string name)
	{
		GJAtlasDictItem item;
		if (name != null && cache.TryGetValue(name, out item)) return item;
		if (name != null)
		{
			foreach (exAtlas a in atlases)
			{
				int i = a.GetIndexByName(name);
				if (i != -1)
				{
					item = new GJAtlasDictItem(a, i);
					cache[name] = item;
					return item;
				}
			}
		}
		return new GJAtlasDictItem(null, -1);
	}

	public exAtlas GetAtlasForSprite(string name)
	{
		return GetSprite(name).atlas;
	}

	public void SetSprite(exSprite spr, string name)
	{
		GJAtlasDictItem item = GetSprite(name);
		if (item.atlas == null)
		{
			Debug.LogWarning("GJAtlasDictionary.SetSprite: sprite '" + name + "' is in no loaded atlas");
			return;
		}
		spr.SetSprite(item.atlas, item.index);
	}
}
