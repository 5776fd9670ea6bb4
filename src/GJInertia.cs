/*
 * Tracks a one-dimensional scroll position with momentum. Assigning pos during a drag records the
 * movement as speed. Update, called once per frame, decays that speed, moves the position, pulls
 * it back inside [_min, _max] and wraps it when a cycle is set. When the speed falls below the
 * threshold, or MouseUp is called while speed is zero and a quant is set, Update instead steps
 * toward the nearest multiple of _quant. Update returns true while it changes state.
 */
using System;
using UnityEngine;

[Serializable]
public class GJInertia
{
	public GJInertia(float stopped_theshold) 
	{ this.stopped_theshold = stopped_theshold;
	}
	public GJInertia() 
	{
	}

	public void SetQuant(float quant, float span_speed)
	{
		_quant = quant;
		_quant_span_speed = span_speed;
	}

	public void SetQuant(float quant)
	{
		_quant = quant;
	}

	public void SetCycle(float cycle)
	{
		_cycle = cycle;
	}
	
	public void SetRangeNoPosChange(float min, float max)
	{
		_max = max;
		_min = min;
		
		_speed = 0;
	}

	public Vector2 GetRange()
	{
		return new Vector2(_min, _max);
	}

	public void SetRangeAndPos(float min, float max, float? def_pos = null)
	{
		SetRangeNoPosChange(min, max);
		if (def_pos.HasValue) {
			_pos = def_pos.Value;
		} else {
			_pos = min;
		}
	}
	
	public float decay { set { _decay = value; } }
	public float speed { get { return _speed; } }

	/// <summary>
	/// Sentinel meaning unset: no bound, or no previous position recorded yet.
	/// </summary>
	protected static float POS_NOT_DEFINED = 999999.1f;

	protected float _pos;
	
	protected float _speed;

	protected float _quant;
	protected float _cycle;
	
	protected float _prev_pos = POS_NOT_DEFINED;
	
	protected float _max = POS_NOT_DEFINED;
	protected float _min = POS_NOT_DEFINED;
	
	protected float _decay = 0.9f;
	
	protected float stopped_theshold = 0.2f;
	protected float _quant_span_speed = 3.0f;

	private bool spanning = false;
	private int span_sign = 0;
	
	/// <summary>
	/// Wraps into [-cycle/2, cycle/2]; e.g. cycle 10 and pos 7 give -3, and _prev_pos is reset so
	/// the jump is not read as speed.
	/// </summary>
	protected void FixPositionCycle()
	{
		if (_cycle == 0) return;
		bool fixed_pos = false;
		float half_c = _cycle / 2;
		while (_pos < -half_c) {
			_pos = _pos + _cycle;
			fixed_pos = true;
		}
		while (_pos > half_c) {
			_pos = _pos - _cycle;
			fixed_pos = true;
		}
		if (fixed_pos) _prev_pos = _pos;
	}
	protected void FixPosition()
	{
		float dpos;
		// Overshoot is halved on each call, e.g. max 100 and pos 110 give 105; under 2 it snaps to
		// the bound and stops.
		if (_max != POS_NOT_DEFINED && _pos > _max) {
			_speed = -1;
			dpos = _pos - _max;
			if (dpos < 2.0f) {
				dpos = 0;
				_speed = 0;
			}
			_pos = _max + dpos / 2;
		}
		if (_min != POS_NOT_DEFINED && _pos < _min) {
			_speed = 1;
			dpos = _min - _pos;
			if (dpos < 2.0f) {
				dpos = 0;
				_speed = 0;
			}
			_pos = _min - dpos / 2;
		}
		FixPositionCycle();
	}

	public void MouseUp()
	{
		if (_speed == 0 && _quant != 0f) {
			spanning = true;
		}
	}

	public bool Update()
	{
		// With quant 50, pos 62 and span speed 3, the target is 50 and the sign is -1, so pos goes
		// 59, 56, 53, then snaps to 50.
		if (spanning && _quant!=0) {
			// A zero sign means pos already sits on a multiple, so nothing moves and false is
			// returned.
			if (span_sign == 0) return false;

			float qres = Mathf.Round(_pos / _quant);
			float d = qres * _quant - _pos;
			if (Mathf.Abs(d) <= _quant_span_speed) {
				span_sign = 0;
				
				_pos = qres * _quant;
				
				_speed = 0;
				
				return true;
			}
			
			_pos += span_sign * _quant_span_speed;
			FixPosition();
			
			d = qres * _quant - _pos;
			
			if (Mathf.Abs(d) <= _quant_span_speed) {
				span_sign = 0;
				
				_pos = qres * _quant;
				
				_speed = 0;
			}
			
			return true;
		}
		
		if (_speed == 0) return false;
		
		_speed *= _decay;
		
		// Once slow enough, motion stops, the position is clamped and snapping begins on the next
		// call.
		if (Mathf.Abs(_speed) < stopped_theshold) {
			_speed = 0;
			FixPosition();
			
			spanning = true;
			
			CalculateSpanSign();
			
			return true;
		};
		
		_pos += _speed;

		FixPosition();
		
		CalculateSpanSign();
		
		return true;
	}
	
	public void KickToPos(float pos)
	{
		KickPosDiff(pos - _pos);
	}

	public void KickPosDiff(float dpos)
	{
		spanning = false;
		
		// For example, dpos 100 with decay 0.9 and threshold 0.2 gives 100 * -0.0458 / -0.8 / 2,
		// about 2.86.
		_speed = dpos * Mathf.Log10(_decay) / (stopped_theshold-1) / 2;
		Debug.Log("KickPosDiff("+dpos+")");
	}
	public void Kick(float force)
	{
		spanning = false;
		
		_speed = force;
	}
	
	private void CalculateSpanSign()
	{
		if (_quant != 0) {
			float qres = _pos / _quant;
			
			// A zero fractional part means pos is an exact multiple of _quant.
			if ((int)qres - qres == 0) {
				span_sign = 0;
			} else {
				// A fraction below one half snaps down and anything else snaps up; e.g. 1.24 gives
				// -1.
				span_sign = (qres - Mathf.Floor(qres) < 0.5f) ? (-1) : (+1);
			}
		}
	}

	public float pos { 
		get { return _pos; }
		set {
			// The first assignment sets _prev_pos to the same value, so the initial speed is 0.
			if (_prev_pos == POS_NOT_DEFINED) {
				_prev_pos = value;
			} else {
				_prev_pos = _pos;
			}
			_pos = value;

			FixPositionCycle();

			// Speed becomes the last drag step, so after release Update keeps moving by that
			// amount and decays it.
			_speed = _pos - _prev_pos;
			spanning = false;
			CalculateSpanSign();
		}
	}

	/// <summary>
	/// Zeroes speed and syncs _prev_pos, so the next assignment measures movement from here.
	/// </summary>
	public void SetPosImmidiate(float value)
	{
		pos = value;
		_speed = 0;
		_prev_pos = value;
	}
}
