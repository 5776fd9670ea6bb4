/*
 * Static helpers that register timers with the engine instance from GJGameEngine.GetMe. Each adds
 * nothing when its required callback is null, though on_end may be null.
 */
using UnityEngine;
using System;

public class GJTimer {

	public static void AddTimer( float time, System.Action on_end ) {
		if( on_end != null ) {
			GJGameEngine.GetMe().AddTimer( time, null, on_end );
		}
	}

	public static void AddTimerEveryFrame( float time, System.Action<float> on_every_frame, System.Action on_end ) {
		if( on_every_frame != null ) {
			GJGameEngine.GetMe().AddTimer( time, on_every_frame, delegate() {
				if( on_end != null ) {
					on_end();
				}
				return;
			} );
		}
	}
}
