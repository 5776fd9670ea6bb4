using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Logical screen size (device pixels divided by the zoom divider) and the cameras that move with
/// the map: the main camera and the ones added to follow it. Cameras are shifted by half a pixel along an odd screen side so sprites fall on whole
/// pixels.
/// </summary>
public class GJScreenCore
{
	public static int width = 1024;
	public static int height = 768;
	public static float zoom_divider = 1f;

	private static List<Camera> moving_cameras = new List<Camera>();
	private static Camera main_camera;
	private static Vector2 main_xy = Vector2.zero;

	public static void Init()
	{
		zoom_divider = 1f;
		width = Screen.width;
		height = Screen.height;
		moving_cameras.Clear();
		main_xy = Vector2.zero;
		main_camera = Camera.main;
		if (main_camera != null)
		{
			moving_cameras.Add(main_camera);
			main_xy = main_camera.transform.position;
		}
	}

	/// <summary>
	/// GUI and map are drawn divider times bigger: the logical screen is the device screen divided by it.
	/// </summary>
	public static void InitZoomScreenMode(float divider)
	{
		if (divider <= 0) divider = 1f;
		zoom_divider = divider;
		width = Mathf.RoundToInt(Screen.width / divider);
		height = Mathf.RoundToInt(Screen.height / divider);
	}

	/// <summary>
	/// Screen diagonal in inches (160 dpi assumed when the device does not tell).
	/// </summary>
	public static float GetDialonalSize()
	{
		float dpi = Screen.dpi > 0 ? Screen.dpi : 160f;
		return Mathf.Sqrt((float)Screen.width * Screen.width + (float)Screen.height * Screen.height) / dpi;
	}

	public static void AddMovingCamera(Camera cam)
	{
		if (cam == null || moving_cameras.Contains(cam)) return;
		moving_cameras.Add(cam);
	}

	public static Vector2 GetMainCameraXY()
	{
		if (main_camera != null)
			main_xy = (Vector2)main_camera.transform.position - GetSubpixelShift();
		return main_xy;
	}

	public static void SetMainCameraXY(Vector2 pos)
	{
		main_xy = pos;
		Vector2 shift = GetSubpixelShift();
		foreach (Camera c in moving_cameras)
		{
			if (c == null) continue;
			Vector3 p = c.transform.position;
			c.transform.position = new Vector3(pos.x + shift.x, pos.y + shift.y, p.z);
		}
	}

	/// <summary>
	/// Puts every camera on its pixel-aligned place: moving cameras at the main position, the others at
	/// the origin, both plus the subpixel shift.
	/// </summary>
	public static void SubpixelShiftAllCameras()
	{
		Vector2 shift = GetSubpixelShift();
		foreach (Camera c in Camera.allCameras)
		{
			if (moving_cameras.Contains(c)) continue;
			Vector3 p = c.transform.position;
			c.transform.position = new Vector3(Mathf.Round(p.x) + shift.x, Mathf.Round(p.y) + shift.y, p.z);
		}
		SetMainCameraXY(GetMainCameraXY());
	}

	private static Vector2 GetSubpixelShift()
	{
		return new Vector2(Screen.width % 2 == 1 ? 0.5f : 0f, Screen.height % 2 == 1 ? 0.5f : 0f) / zoom_divider;
	}
}
