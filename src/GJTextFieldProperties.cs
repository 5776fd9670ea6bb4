/*
 * ScriptableObject that stores text style settings. FromSpriteFont copies them out of an
 * exSpriteFont, and SetToSpriteFont writes them back and loads the font resource by name, using a
 * retina variant when GlobalPrefs.retina_factor is above 1.
 */
using System;
using UnityEngine;

[Serializable]
public class GJTextFieldProperties : ScriptableObject {
	public GJTextFieldProperties ()
	{
	}

	public Color color_top;
	public Color color_bot;
	public string font_name;
	public bool outline = false;
	public float outline_width;
	public Color outline_color;
	public bool shadow = false;
	public Vector2 shadow_bias;
	public Color shadow_color;
	public bool kerning = true;
	public float tracking = 0.0f;
	public bool multiline = true;
	public float line_spacing = 0;
	
	public void FromSpriteFont(exSpriteFont f)
	{
		shadow = f.useShadow;
		shadow_bias = f.shadowBias;
		shadow_color = f.shadowColor;
		
		outline = f.useOutline;
		outline_width = f.outlineWidth;
		outline_color = f.outlineColor;
		
		kerning = f.useKerning;
		tracking = f.tracking;
		multiline = f.useMultiline;

		color_top = f.topColor;
		color_bot = f.botColor;
		
		// Only the font's name is stored; SetToSpriteFont loads the font again by that name.
		font_name = f.fontInfo.name;
		line_spacing = f.lineSpacing / GlobalPrefs.retina_factor;
	}
	
	public void SetToSpriteFont(exSpriteFont f)
	{
		f.useShadow = shadow;
		f.shadowBias = shadow_bias;
		f.shadowColor = shadow_color;

		f.useOutline = outline;
		f.outlineWidth = outline_width;
		f.outlineColor = outline_color;

		f.useKerning = kerning;
		f.tracking = tracking;
		f.useMultiline = multiline;

		f.topColor = color_top;
		f.botColor = color_bot;

		// Stored spacing is multiplied on apply, and FromSpriteFont divides it back out,
		// e.g. 4 at factor 2 is applied as 8 and saved again as 4.
		f.lineSpacing = line_spacing * GlobalPrefs.retina_factor;

		bool is_retina = GlobalPrefs.retina_factor > 1.0f;
		
		// For example, font_name "Main - 24" loads "SpriteAtlases/retina/Main_retina - 24" on
		// retina and "SpriteAtlases/Main - 24" otherwise.
		string path = "SpriteAtlases/" + (is_retina ? "retina/" : string.Empty) +
			(!is_retina ? font_name : font_name.Replace(" - ", "_retina - "));
		
		f.fontInfo = GJCommons.LoadResource<exBitmapFont>(path);
	}
}
