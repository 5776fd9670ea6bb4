/*
 * Static wrapper around one renderer's material that feeds a bonus-range shader. Awake captures
 * the renderer, and Init pushes map and screen constants and hides it. Later calls update the
 * range, the current tile and visibility.
 */
using UnityEngine;

public class BonusGrid : MonoBehaviour {
	public static BonusGrid me=null;/*Pseudo single-ton*/
	private static Renderer _renderer;
	
	public static void Init(){
		// Awake must have run first, since _renderer is only assigned there.
		_renderer.material.SetVector("_MapOffset", new Vector4(70, 70, 512, 512));
		_renderer.material.SetVector("_IsoTileSize", new Vector4(GJIsoEngine.GetMe().cell_size.x,
			GJIsoEngine.GetMe().cell_size.y, GJIsoEngine.GetMe().cell_size.x*GJIsoEngine.GetMe().cell_size.y*2, 0));
		_renderer.material.SetVector("_HalfScreenSize", new Vector4(GlobalPrefs.screen_width/2, 
			                            GlobalPrefs.screen_height/2, 0, 0));
		
		Hide();
	}
	
	public static void SetBonusRange(int r){
		_renderer.material.SetFloat("_BonusRange", r);
	}
	
	public static void OnObjectXYChange(int x, int y){
		_renderer.material.SetVector("_CurrentPos", new Vector4(x, y, 0, 0));
	}
	
	public static void Show(){
		visible = _renderer.enabled = true;
	}
	
	public static void Hide(){
		_renderer.enabled = false;
		visible = false;
	}
	
	public static void OnCameraPosChanged(){
		/*NOT USED SHADER computes offset programmatically*/
	}
	
	public static void OnCameraZoomChanged(){
		/*NOT USED SHADER computes offset programmatically*/
	}
	
	private static bool visible = false;
	
	public void Awake() {
		me = this;
		_renderer = me.GetComponent<Renderer>();
	}
	
}
