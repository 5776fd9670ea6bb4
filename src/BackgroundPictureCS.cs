using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the full-screen story picture (BackgroundPicture): the one shown picture, the mascots
/// shown over it, and the fade out that ends it.
/// </summary>
public class BackgroundPictureCS
{
	public const float FADE_TIME = 0.3f;

	public static BackgroundPictureCS me;
	public static bool visible = false;
	// True while the picture fades out; input waits for it.
	public static bool doing_animation = false;
	public static bool two_maskot_mode = false;
	public static Dictionary<string, DynamicPicture> all_maskots = new Dictionary<string, DynamicPicture>();
	public static bool map_enabled_before = true;
	public static Vector2 txtr_size = new Vector2(1024, 1024);
	public static int MASKOT_X_POS = 0;

	protected DynamicPicture pic;
	// Tick time of the last caption change, for the "next" prompt blink.
	public float last_time;

	public virtual void ResetTime()
	{
		last_time = GJCommon.GetTicksInSeconds();
	}

	/// <summary>
	/// Fades the picture out, then destroys it.
	/// </summary>
	public virtual void DoHide()
	{
		if (doing_animation) return;
		doing_animation = true;
		if (pic != null)
			GJTimer.AddTimerEveryFrame(FADE_TIME, pic.OnFadeOut, Destroy);
		else
			Destroy();
	}

	public virtual void Destroy()
	{
		DoDestroy();
		doing_animation = false;
	}

	/// <summary>
	/// Removes the picture and the mascots at once.
	/// </summary>
	public virtual void DoDestroy()
	{
		if (pic != null) pic.Destroy(true);
		pic = null;
		DestroyMaskots();
		visible = false;
		if (me == this) me = null;
	}

	public void OnMaskotDisappearedFinal()
	{
		DoHide();
	}

	/// <summary>
	/// Fades all mascots out, removes them and then calls on_done.
	/// </summary>
	public static void DissappearMaskot(Action on_done)
	{
		if (all_maskots == null || all_maskots.Count == 0)
		{
			if (on_done != null) on_done();
			return;
		}
		var list = new List<DynamicPicture>(all_maskots.Values);
		GJTimer.AddTimerEveryFrame(FADE_TIME, t => { foreach (var m in list) m.OnFadeOut(t); }, () =>
		{
			DestroyMaskots();
			if (on_done != null) on_done();
		});
	}

	private static void DestroyMaskots()
	{
		if (all_maskots == null) return;
		foreach (var m in all_maskots.Values) m.Destroy(true);
		all_maskots.Clear();
		two_maskot_mode = false;
	}
}
