/*
 * Downloads an image on its own GameObject and polls the download each frame. When it finishes, it
 * puts the image into a GUI element's sprite scaled to a target size. It destroys itself when done
 * or on error.
 */
using UnityEngine;
using System;
using SimpleJSON;

[System.Serializable]
public class WWWIconLoader : MonoBehaviour {
	public const float PIC_SIZE = 66.5f;
	WWW www;
	protected GJAtlasFromWWW icon_img;

	public bool loaded = false;
	protected GJGUIElement _pic;
	protected Action _update_circle_pos;
	public Action on_loaded;
	protected float _scale = 1;
	
	public static WWWIconLoader Create(string url, GJGUIElement pic, Action update_circle_pos, float scale = 1f) {
		Debug.Log("WWWIconLoader " + url);
		WWWIconLoader ifw = new GameObject("WWWIconLoader").AddComponent<WWWIconLoader>();
		ifw.www = new WWW(url);
		ifw.icon_img = null;

		ifw.loaded = false;
		ifw._pic = pic;
		ifw._update_circle_pos = update_circle_pos;
		ifw._scale = scale;
		// A scale of 0 means the default icon size PIC_SIZE.
		if(ifw._scale == 0) ifw._scale = PIC_SIZE;
		if(update_circle_pos != null) update_circle_pos();
		return ifw;
	}

	public GJGUIElement GetGUIElement(){
		return _pic;
	}

	public void KillMe(){
		Destroy(gameObject);
		www = null;
		_pic = null;
		icon_img = null;
	}

	public void Update () {
		if(www == null) return;
		if(www.error != null) {
			Debug.LogWarning("ERROR : " + www.error);
			www = null;
			loaded = true;
			Destroy(gameObject);
			return;
		}

		if(_update_circle_pos != null) _update_circle_pos();
	
	if(!www.isDone) return;
		icon_img = GJCommons.LoadSpriteFromWWWToAtlas(www);
		_pic.SetSpriteFromAtlas(icon_img);
		_pic.visible = true;
		// Dividing by the texture width keeps the shown size independent of the source width, e.g.
		// _scale 66.5 with a 133-pixel texture gives 0.5 times retina_factor.
		_pic.spr.gameObject.transform.localScale = Vector3.one * _scale / icon_img.atlas.texture.width * GlobalPrefs.retina_factor;
		Debug.Log("texture width = " + icon_img.atlas.texture.width);
		www = null;
		
		loaded = true;
		if(_update_circle_pos != null) _update_circle_pos();
		Destroy(gameObject);

		// Destroy takes effect at the end of the frame, so this callback still runs. On error it
		// is never called.
		if(on_loaded != null) on_loaded();
	}
}
