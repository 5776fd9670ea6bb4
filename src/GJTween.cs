using UnityEngine;

/// <summary>
/// Easing curves. Tween types index GJGUIAnimation.EASE_NAMES: 0 linear, 1 ease in, 2 ease out,
/// 3 in/out. The parameter is the power of the ease in/out curves. Progress is clamped to [0; 1].
/// </summary>
public class GJTween
{
	public const int LINEAR = 0;
	public const int EASE_IN = 1;
	public const int EASE_OUT = 2;
	public const int IN_OUT = 3;

	public static float GetLinearTween(float from, float to, float t)
	{
		return from + (to - from) * Mathf.Clamp01(t);
	}

	public static float GetEasedParameter(int tween, float param, float from, float to, float t)
	{
		t = Mathf.Clamp01(t);
		float k;
		switch (tween)
		{
			case EASE_IN: k = Mathf.Pow(t, param); break;
			case EASE_OUT: k = 1f - Mathf.Pow(1f - t, param); break;
			case IN_OUT: k = t * t * (3f - 2f * t); break;
			default: k = t; break;
		}
		return from + (to - from) * k;
	}

	/// <summary>
	/// Scale for a zoom-in: grows from 0, overshoots to about 1.1 and settles at 1 when t reaches 1.
	/// </summary>
	public static float GetZoomInBounceParameter(float t)
	{
		t = Mathf.Clamp01(t) - 1f;
		const float s = 1.70158f;
		return t * t * ((s + 1f) * t + s) + 1f;
	}
}
