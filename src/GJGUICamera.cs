/*
 * Gives each GUI camera its own render layer: an orthographic Camera that draws only that layer
 * and clears nothing, so it paints over the cameras before it. Each layer number is held by one
 * registered camera until Destroy frees it for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

public class GJGUICamera {
	public const int RENDER_TEXTURE_LAYER = 20;
		
	private GameObject _go;
	private Camera _camera;
	private int _layer;
	
	public GJGUICamera() {
		_layer = GetFreeLayer();
		
		Debug.Log("Created GJGUICamera layer = " + _layer);
		
		_go = new GameObject("GJ GUI Camera #" + _layer);
		
		_camera = _go.AddComponent<Camera>();
		_camera.orthographic = true;
		_camera.orthographicSize = GlobalPrefs.screen_height/2 / MainGame.prefs.cam_size_divider;
		
		// Depth and z grow with the layer, so a camera made later draws on top.
		_camera.cullingMask = 1 << _layer;
		_camera.depth = 0.1f + _layer/100f;
        _camera.transform.position = new Vector3( 0, 0, _layer/100f );		
		_camera.clearFlags = CameraClearFlags.Nothing;
		
		cameras.Add(this);
		
		// refresh camera position
		GJScreenCore.SubpixelShiftAllCameras();
	}
	
	public void Destroy() {
		GameObject.Destroy(_go);
		cameras.Remove(this);
	}
	
	/// <summary>
	/// Starts at RENDER_TEXTURE_LAYER and rescans after each clash; with cameras on 20 and 21 it
	/// returns 22.
	/// </summary>
	private static int GetFreeLayer() {
		int my_layer = RENDER_TEXTURE_LAYER;
		bool found = true;
		
		while (found) {
			found = false;
			foreach (var camera in GJGUICamera.cameras) {
				if (my_layer == camera.layer) {
					my_layer ++;
					found = true;
					break;
				}
			}
		}
		
		return my_layer;
	}
	
	public float scale {
		set {
            float kn = value;
			// With screen height 720, a scale of 2 gives size 180, showing the screen at double
			// size.
			_camera.orthographicSize = ((float)GlobalPrefs.screen_height/2) / kn;
		}
	}
	
	public float z {
		set {
			float z = value;
			var p = _go.transform.position;
			p.z = z + _layer/100f;
			_go.transform.position = p;
		}
	}
	
	public int layer {
		get {
			return _layer;
		}
	}
	
	public Camera camera {
		get {
			return _camera;
		}
	}
	
	private static List<GJGUICamera> cameras = new List<GJGUICamera>();
}
