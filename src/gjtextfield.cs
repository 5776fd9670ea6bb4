/*
 * Builds a text object from a GJGUIElement. It takes an id from the global counter, instantiates
 * the shared prefab through GJReusableGameObjects, applies the element's style through
 * SetToSpriteFont, and anchors and offsets the text by txt_align. The text setter wraps words to
 * el.width using glyph advances, tracking and kerning, and records the widest line in text_width.
 * It then tints the first occurrence of certain marker characters.
 */
using System;
using System.Text;

using UnityEngine;

public class GJTextField {
	
	public static GameObject general_prefab;
	
	private GJGUIElement el;
	
	[NonSerialized] public GameObject go;
	[NonSerialized] public exSpriteFont spr;

	public GJTextField(GJGUIElement gui_element, Vector3 pos, float rotation = 0)
	{
		el = gui_element;
		
		// On a missing style or font component the constructor returns early, leaving go or spr
		// unset.
		if (el.txt_properties == null) {
			Debug.LogError("Error instantiating GJTextField \""+gui_element.name+"\" - text txt_properties is null!");
			return;
		}

		gui_element.global_id = GJReusableGameObjects.global_id_counter;
		GJReusableGameObjects.global_id_counter++;

		go = GJReusableGameObjects.Instantiate(general_prefab, pos, new Vector3(0.0f, 0.0f, rotation), gui_element.global_id);
		spr = go.GetComponent<exSpriteFont>();
		
		if (spr == null) {
			Debug.LogError("Error instantiating GJTextField \""+gui_element.name+"\" - exSpriteFont component is null!");
			return;
		}

		el.txt_properties.SetToSpriteFont(spr);
		// The units digit picks the horizontal alignment (0 left, 1 center, 2 right) and the
		// hundreds pick the vertical one (0 top, 100 middle, 200 bottom); e.g. 201 gives center
		// alignment with BotCenter.
		spr.textAlign = (exSpriteFont.TextAlign) (el.txt_align % 10);

		Vector3 p = Vector3.zero;
		// Values outside these nine cases set only the text alignment and keep the prefab's
		// anchor.
		switch (el.txt_align) {

		case 0:
			spr.anchor = exPlane.Anchor.TopLeft;
			break;
		case 2:
			spr.anchor = exPlane.Anchor.TopRight;
			break;
		case 1:
			spr.anchor = exPlane.Anchor.TopCenter;
			break;
		
		case 100:
			spr.anchor = exPlane.Anchor.MidLeft;
			p = spr.transform.position;
			// Moves the text down by half its scaled height, rounded, e.g. text_height 30 with
			// multiplier 2 moves it 30 lower.
			p.y = pos.y - Mathf.Round((el.text_height/2) * GJGUIEngine.multiplier);
			spr.transform.position = p;
			break;
		case 102:
			spr.anchor = exPlane.Anchor.MidRight;
			p = spr.transform.position;
			p.y = pos.y - Mathf.Round((el.text_height/2) * GJGUIEngine.multiplier);
			spr.transform.position = p;
			break;
		case 101:
			spr.anchor = exPlane.Anchor.MidCenter;
			p = spr.transform.position;
			p.y = pos.y - Mathf.Round((el.text_height/2) * GJGUIEngine.multiplier);
			spr.transform.position = p;
			break;
		
		case 200:
			spr.anchor = exPlane.Anchor.BotLeft;
			p = spr.transform.position;
			// Bottom anchors move the text down by the full scaled height, without rounding.
			p.y = pos.y - el.text_height * GJGUIEngine.multiplier;
			spr.transform.position = p;
			break;
		case 202:
			spr.anchor = exPlane.Anchor.BotRight;
			p = spr.transform.position;
			p.y = pos.y - el.text_height * GJGUIEngine.multiplier;
			spr.transform.position = p;
			break;
		case 201:
			spr.anchor = exPlane.Anchor.BotCenter;
			p = spr.transform.position;
			p.y = pos.y - el.text_height * GJGUIEngine.multiplier;
			spr.transform.position = p;
			break;
		}
	}

	[NonSerialized]
	public int text_width;
	
	/// <summary>
	/// Characters collect into mword, and a space closes the word into curstr; when line width plus
	/// word width would pass el.width, a line break is inserted.
	/// </summary>
	private string WrapText(string s)
	{
		StringBuilder curstr = new StringBuilder();
		StringBuilder mword = new StringBuilder();

		int mword_width = 0;
		int this_line_width = 0;
		this.text_width = 0;
		for (int i=0;i<s.Length;i++)
		{
			char c = s[i];

			// An explicit newline flushes the word, records the line width and starts a new line.
			if (c == '\n') {
				curstr.Append(mword.ToString()).Append(c);
				mword.Length = 0;
				this_line_width += mword_width;

				if (this_line_width > this.text_width)
					text_width = this_line_width;
				mword_width = this_line_width = 0;
				continue;
			}

			if (spr == null || spr.fontInfo == null) {
				Debug.LogError("Set text field error! spr = "+spr);
				return string.Empty;
			}
			exBitmapFont.CharInfo cinfo = spr.fontInfo.GetCharInfo(c);
			// Characters with no glyph in the font are dropped from the output.
			if (cinfo == null) continue;

			int word_width = mword_width;
			// Each character adds its advance plus tracking, truncated to int, plus any kerning
			// amount with the next character.
			mword_width += (int) (cinfo.xadvance + spr.tracking);
			if (spr.useKerning && i < s.Length-1) {
				foreach (exBitmapFont.KerningInfo ki in spr.fontInfo.kernings) {
					if (ki.first == c && ki.second == s[i+1]) {
						mword_width += ki.amount;
						break;
					}
				}
			}

			if (this_line_width + mword_width > el.width) {
				// On overflow at a space, the line breaks after the word and the space is dropped;
				// word_width excludes the space.
				if (c==' ') {
					curstr.Append(mword.ToString()).Append("\n");
					mword.Length = 0;
					this_line_width += word_width;

					if (this_line_width > this.text_width)
						text_width = this_line_width;
					this_line_width = mword_width = 0;
				} else {
					// On overflow inside a word, the break goes before the word so it moves down;
					// a word already alone on its line just keeps growing past the width.
					if (this_line_width > 0) {
						curstr.Append("\n");

						if (this_line_width > this.text_width)
							text_width = this_line_width;
						this_line_width = 0;
					}
					mword.Append(c);
				}

				continue;
			}

			mword.Append(c);

			if (c==' ') {
				curstr.Append(mword.ToString());
				mword.Length = 0;

				this_line_width += mword_width;
				mword_width = 0;
			}
		}
		
		// Flushes the last word, which has no trailing space.
		if (mword.Length > 0) {
			curstr.Append(mword.ToString());
		this_line_width += mword_width;
		}

		if (this_line_width > this.text_width)
			text_width = this_line_width;

		return curstr.ToString();
	}

	/// <summary>
	/// Setting both top and bottom to the same color gives flat text.
	/// </summary>
	public Color color { set { spr.topColor = spr.botColor = value; } }
	
	public void SetOutline(Color c, float width) {
		// A width of 0 turns the outline off and leaves the old color and width in place.
		spr.useOutline = width != 0f;
		if (spr.useOutline) {
			spr.outlineColor = c;
			spr.outlineWidth = width;
		}
	}
	
	public float rotation { set { go.transform.rotation = Quaternion.Euler(0, 0, value); } }
	
	private void SetColorForChar(string ch, Color c)
	{
		// Only the first occurrence is tinted, found by index in the wrapped text actually shown.
		int i = spr.text.IndexOf(ch);
		if (i == -1) return;
		spr.SetCustomCharColor(i, c, c, new Color(0.265625f, 0.1640625f, 0.0f, 0.5f), new Color(0,0,0,0));
	}
	
	public string text { 
		get { return txt; } 
		set { 
			// The sprite gets the wrapped text, while txt keeps the original, so the getter
			// returns unwrapped text.
			spr.text = WrapText(value);
			txt = value;

			SetColorForChar(GJL.CHAR_COINS, new Color(0.5f, 0.5f, 0.5f, 1.0f));
			SetColorForChar(GJL.CHAR_CRI, new Color(0.5f, 0.5f, 0.5f, 1.0f));
			SetColorForChar(GJL.CHAR_LB_TOKEN, new Color(0.5f, 0.5f, 0.5f, 1.0f));
		} 
	}
	/// <summary>
	/// Returned by the getter until text is first set.
	/// </summary>
	private string txt = "Dummy text";
}
