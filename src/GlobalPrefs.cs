/*
 * Process-wide static settings shared as mutable fields. They cover display scale factors, a
 * default 200×200 screen size, weather toggles, and dialog scale and offset values.
 */
using UnityEngine;

public static class GlobalPrefs {
	public static float retina_factor = 1.0f;
	
	public static int retina_int_factor = 1;
	
	public static int screen_width = 200;
	public static int screen_height = 200;
	
	public static bool clouds = true;
	public static bool rain = true;
	public static float picture_1024_scale = 1;
	
	public static float maskot_dialog_scale = 1;
	public static float maskot_dialog_scale_x = 1;
	public static float maskot_dialog_scale_y = 1;
	public static float maskot_dialog_dy;
	
	public static bool retina_phone;
}
