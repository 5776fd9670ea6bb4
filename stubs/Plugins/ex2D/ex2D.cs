// Stand-in for the ex2D sprite plug-in (exPlane, exSprite, exAtlas, exSpriteFont, exBitmapFont, exClipping):
// components that keep the state the game sets and reads and draw nothing.
using System.Collections.Generic;
using UnityEngine;

public class exPlane : MonoBehaviour
{
	public enum Anchor { TopLeft, TopCenter, TopRight, MidLeft, MidCenter, MidRight, BotLeft, BotCenter, BotRight }
	public Anchor anchor = Anchor.MidCenter;
	public Vector2 offset;
	public float width, height;
	public Transform cachedTransform { get { return transform; } }
	// ex2D planes need a mesh renderer on their object (the game reads it right after AddComponent)
	protected void Awake() { if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>(); }
}

public class exAtlas : ScriptableObject
{
	[System.Serializable]
	public class Element { public string name; public Rect coords; public int originalWidth, originalHeight; }
	public List<Element> elements = new List<Element>();
	// an atlas asset comes with its texture and the material drawing it (blank here)
	public Texture2D texture = new Texture2D(1, 1);
	public Material material;
	public exAtlas() { material = new Material(Shader.Find("ex2D/Alpha Blended")) { mainTexture = texture }; }

	// A placeholder atlas knows every sprite it is asked for: an unknown name is added as a blank sprite.
	public int GetIndexByName(string name)
	{
		int i = elements.FindIndex(e => e.name == name);
		if (i >= 0) return i;
		elements.Add(new Element { name = name });
		return elements.Count - 1;
	}
}

public class exSprite : exPlane
{
	public exAtlas atlas;
	public int index = -1;
	public Color color = Color.white;
	public Vector2 scale = Vector2.one;
	public bool useTextureOffset = true;
	public bool isHFlipped, isVFlipped;
	public void HFlip() { isHFlipped = !isHFlipped; }
	public void SetSprite(exAtlas atlas) { SetSprite(atlas, index, true); } // new atlas, same sprite index
	public void SetSprite(exAtlas atlas, int index) { SetSprite(atlas, index, true); }
	// width/height follow the element's size (times scale) unless the element has none
	public void SetSprite(exAtlas atlas, int index, bool useSpriteSize)
	{
		this.atlas = atlas; this.index = index;
		if (!useSpriteSize || atlas == null || index < 0 || index >= atlas.elements.Count) return;
		exAtlas.Element e = atlas.elements[index];
		if (e.originalWidth > 0) { width = e.originalWidth * scale.x; height = e.originalHeight * scale.y; }
	}
}

public class exBitmapFont : ScriptableObject
{
	[System.Serializable]
	public class CharInfo { public int id; public int x, y, width, height, xoffset, yoffset, xadvance; }
	[System.Serializable]
	public class KerningInfo { public int first, second, amount; }
	public List<CharInfo> charInfos = new List<CharInfo>();
	public List<KerningInfo> kernings = new List<KerningInfo>();
	public int lineHeight = 32;

	// A placeholder font knows every character it is asked for, half a line wide.
	public CharInfo GetCharInfo(char c)
	{
		CharInfo ci = charInfos.Find(x => x.id == c);
		if (ci == null) { ci = new CharInfo { id = c, width = lineHeight / 2, height = lineHeight, xadvance = lineHeight / 2 }; charInfos.Add(ci); }
		return ci;
	}
}

public class exSpriteFont : exPlane
{
	public enum TextAlign { Left, Center, Right }
	public string text = "";
	public exBitmapFont fontInfo;
	public TextAlign textAlign;
	public Color topColor = Color.white, botColor = Color.white;
	public bool useOutline, useShadow, useKerning, useMultiline = true;
	public Color outlineColor = Color.black, shadowColor = Color.black;
	public float outlineWidth = 1f, tracking, lineSpacing;
	public Vector2 shadowBias = new Vector2(1f, -1f);
	public struct CharColor { public int index; public Color top, bot, outline, shadow; }
	public List<CharColor> customCharColors = new List<CharColor>();
	public void SetCustomCharColor(int index, Color top, Color bot, Color outline, Color shadow)
	{
		customCharColors.RemoveAll(c => c.index == index);
		customCharColors.Add(new CharColor { index = index, top = top, bot = bot, outline = outline, shadow = shadow });
	}
}

public class exClipping : exPlane
{
	public List<exPlane> planes = new List<exPlane>();
	public void AddPlane(exPlane p) { if (p != null && !planes.Contains(p)) planes.Add(p); }
	public void RemovePlane(exPlane p) { planes.Remove(p); }
	public void Clear() { planes.Clear(); }
	public void CommitMaterialProperties() { }
}
