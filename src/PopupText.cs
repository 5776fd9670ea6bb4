/*
 * Creates short-lived floating text labels from a shared prefab and animates them all from one
 * static list. Each instance adds itself to objs when created. Each call to the static Update
 * moves every label up, fades it, and destroys it after LIFE_FRAMES steps.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupText
{
	public static float POPUP_DELAY = 1.3f;

	static int LIFE_FRAMES = 85;
	static float DEFAULT_Z = 0;
	static float SPEED = 0.6f;

	int life;
	public static GameObject prefab = null;

	GameObject go;
	exSpriteFont fnt;

	static List<PopupText> objs = new List<PopupText>();

	public PopupText( string txt , float x , float y )
	{
		Init(txt, x, y, true);
	}
	public PopupText( string txt , float x , float y, bool is_income )
	{
		Init(txt, x, y, is_income);
	}
	
	public static PopupText DrawPopUp( string txt , float x , float y , bool is_income = false )
	{
		PopupText ptext = new PopupText (txt, x, y, is_income);

		return ptext;
	}

	public static void InitPrefab()
	{
		if (prefab != null) {
			return;
		}

		prefab = GJCommons.LoadResource<GameObject>(MainGame.prefs.popup_prefab_name); 
		MainGame.FixTextPrefab( prefab );
	}

	void Init(string txt, float x, float y, bool is_income)
	{
		Debug.Log("DrawPopUp: " + txt + " at (" + x + "," + y + "), is_income = " + is_income);
		
		if (prefab == null) {
			InitPrefab();
		}

		// Adds a random depth offset of 0 to 0.0999 so overlapping popups rarely share a z.
		Vector3 pos = new Vector3(Mathf.Round(x), Mathf.Round(y), DEFAULT_Z+Random.Range(0,1000)/10000f);
		go = Object.Instantiate(prefab, pos, Quaternion.Euler (Vector3.zero) ) as GameObject;

		go.name = "PopUpText "+txt;

		fnt = go.GetComponent<exSpriteFont>();

		// is_income picks which of the two bottom colours the text gets.
		fnt.botColor = is_income?new Color(1, 0.745098f,0, 1):new Color(0f, 0.5f, 1, 1);

		life = LIFE_FRAMES;
		this.text = txt;
		objs.Add(this);
	}

	public static void Update()
	{
		// Runs backwards because Destroy removes the entry from objs during the loop.
		for( int i = objs.Count-1 ; i >=0 ; i-- )
		{
			objs[i].OnUpdate();
		}
	}

	public void Destroy()
	{
		Object.Destroy(go);
		objs.Remove(this);
	}

	protected void OnUpdate()
	{
		// Checks the value before decrementing: starting at 85, the label moves 85 times and is
		// destroyed on the 86th call.
		if( life--<=0 )
		{
			Destroy();
			return;
		}

		Vector3 pos = go.transform.position;
		pos.y+=SPEED*GlobalPrefs.retina_factor;
		go.transform.position = pos;

		Color c = fnt.topColor;
		Color c2 = fnt.botColor;

		float clr = c2.a = c.a =  GJTween.GetEasedParameter(2,0.4f,0,1, ((float)life) /LIFE_FRAMES);

		fnt.topColor = c;
		fnt.botColor = c2;

		Color sc = fnt.shadowColor;
		Color co = fnt.outlineColor;

		// Shadow and outline alpha is the square of the text alpha, so they fade faster: 0.5 gives
		// 0.25.
		co.a = sc.a = fnt.topColor.a*fnt.topColor.a;

		fnt.shadowColor = sc;
		fnt.outlineColor = co;
	}

	public float z
	{
		set{
			Vector3 pos = go.transform.position;
			pos.z = value;
			go.transform.position = pos;
		}
	}

	public string text
	{
		set{
			fnt.text = value;
		}
	}
}
