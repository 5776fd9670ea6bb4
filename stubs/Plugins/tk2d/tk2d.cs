// Stand-in for 2D Toolkit (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dSpriteCollectionData):
// components that keep the state the game sets and reads and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class tk2dSpriteDefinition
{
	public string name;
	public Vector3[] untrimmedBoundsData = { Vector3.zero, Vector3.zero }; // centre, size
}

public class tk2dSpriteCollectionData : ScriptableObject
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
	public Material[] materials = new Material[0];
	public bool texturesLoaded = true;
	public List<string> spriteNames { get { return spriteDefinitions.Select(d => d.name).ToList(); } }

	public int GetSpriteIdByName(string name) { return GetSpriteIdByName(name, 0); }
	// An unknown name answers the default, as tk2d does.
	public int GetSpriteIdByName(string name, int defaultValue)
	{
		int i = Array.FindIndex(spriteDefinitions, d => d.name == name);
		return i >= 0 ? i : defaultValue;
	}
	public void UnloadTextures() { texturesLoaded = false; foreach (Material m in materials) if (m != null) m.mainTexture = null; }
}

public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }
	public tk2dSpriteCollectionData Collection;
	public int spriteId;
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public Anchor anchor = Anchor.MiddleCenter;
	public void SetSprite(tk2dSpriteCollectionData collection, int id) { Collection = collection; spriteId = id; }
	public void SetSprite(tk2dSpriteCollectionData collection, string name) { SetSprite(collection, collection.GetSpriteIdByName(name)); }
	// tk2d sprites need a mesh renderer on their object
	protected void Awake() { if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>(); }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50, 50);
}
