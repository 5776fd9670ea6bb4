/*
 * Shows the building placement grid. Init loads the shader constants. Show and Hide toggle the
 * grid together with a dimming square and the map bubbles. While the grid is visible,
 * OnMapGridChanged uploads the occupancy map as a 512 by 512 texture.
 */
using UnityEngine;

public class BuildGrid: MonoBehaviour {
	public static BuildGrid me=null;/*Pseudo single-ton*/
	
	public static void Init(){
		me.GetComponent<Renderer>().material.SetVector("_MapOffset", new Vector4(70, 70, 512, 512));
		me.GetComponent<Renderer>().material.SetVector("_IsoTileSize", new Vector4(GJIsoEngine.GetMe().cell_size.x,
			GJIsoEngine.GetMe().cell_size.y, GJIsoEngine.GetMe().cell_size.x*GJIsoEngine.GetMe().cell_size.y*2, 0));
		me.GetComponent<Renderer>().material.SetVector("_HalfScreenSize", new Vector4(GlobalPrefs.screen_width/2, 
			                            GlobalPrefs.screen_height/2, 0, 0));
		
		Hide();
	}
	
	public static void Show(){
		MainGame.build_dim_square.GetComponent<Renderer>().enabled = visible = true;
		me.GetComponent<Renderer>().enabled = true;
		MainGame.HideAllBubbles();
	}
	
	public static void Hide(){
		me.GetComponent<Renderer>().enabled = false;
		visible = false;
		
		BonusGrid.Hide();
		MainGame.build_dim_square.GetComponent<Renderer>().enabled = false;
		// Hiding also turns off the bonus grid and the GUI build-house grid, so callers need only
		// this one call.
		MainGame.ShowAllBubbles();
		GameGUI.HideBuildHouseGrid();
		
	}
	
	
	public static void OnMapGridChanged(byte[,] map_grid){
		// Map changes that arrive while the grid is hidden are not uploaded.
		if (!visible) return;
		Texture2D map_grid_tex 
			= (me.GetComponent<Renderer>().material.GetTexture("_MapTex") as Texture2D);
		
		// Reuses the material's existing texture when present; Alpha8 holds one byte per pixel,
		// matching the 512*512 byte array.
		if (map_grid_tex==null){
			map_grid_tex = new Texture2D(512, 512, TextureFormat.Alpha8, false);
			map_grid_tex.filterMode = FilterMode.Point;
		}
		byte red = 0xFF;byte green = 0;
		byte[] colors = new byte[512*512];
		
		for (int i=0;i<512;i++) {
			for(int j=0;j<512;j++) {
				// Free cells (0) become 0 and any other value becomes 0xFF; map_grid[i,j] lands in
				// row j, column i, e.g. [3,1] goes to index 515.
				colors[j*512+i] = (map_grid[i,j]==0)?green:red;
			}
		}
		
		map_grid_tex.LoadRawTextureData(colors);
		map_grid_tex.Apply();
		me.GetComponent<Renderer>().material.SetTexture("_MapTex",map_grid_tex);
	}
	
	public static void OnCameraPosChanged(){
	}
	
	public static void OnCameraZoomChanged(){
	}
	
	private static bool visible = false;
	
	public void Awake() {
		me = this;
	}
}
