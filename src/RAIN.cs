/*
 * Runs rain as a state machine. After at least 120 dry seconds, each Update has a small random
 * chance to start a fade in. After at least 30 seconds of rain, each Update has a chance to start
 * a fade out. Fades step the shared instance's alpha by 0.01 per Update. Each drop's random size
 * also sets its opacity and speed.
 */
using System;
using UnityEngine;

[Serializable]
public class Rain : GJParticleSystem 
{
	private const int MIN_NO_RAIN_PERIOD = 120; // seconds
	private const int MIN_RAIN_PERIOD = 30; // seconds
	
	/// <summary>
	/// Shared across instances; this timer restarts whenever a fade ends.
	/// </summary>
	private static float time_started;
	private static bool fading;
	private static float cur_fade;

	private float angle;
	private float part_speed;

	/// <summary>
	/// The sign sets the fade direction and the magnitude stays 0.01, so a full fade takes about
	/// 100 updates.
	/// </summary>
	private static float fade = 0.01f;	
	
	public static bool ractive;

	private static Rain r;
	
	public Rain(int max_part, string sprite_name) : base(max_part, sprite_name) {
		part_speed = 200;
       	angle = 200 * Mathf.Deg2Rad;
	
       	CreateDrops();
    }
	
	private static void DestroyRain() {
        if (!GlobalPrefs.rain) {
            return;
        }
        r.Destroy();
    }

	public static Rain Instance {
		get {
			return r;
		}
	}

	public override void Update() {
        if (!GlobalPrefs.rain) {
            return;
        }

        if (fading) {
            cur_fade += fade;
            r.SetAlpha(cur_fade);

            // SetAlpha clamps its input, so overshooting 0 or 1 by one step is harmless.
            if (cur_fade <= 0f || cur_fade >= 1f) {
                fading = false;
                time_started = GJCommon.ticks_in_seconds;
            }
        } else {
            if (!ractive) {
                if (GJCommon.ticks_in_seconds - time_started > MIN_NO_RAIN_PERIOD) {
                    // Only values 0, 1 and 2 pass, which is a 3 in 4500 chance per Update once the
                    // dry period has elapsed.
                    if (UnityEngine.Random.Range(0, 4500) > 2 || r == null) {
                        return;
                    }
                    ractive = true;
                    fading = true;
                    cur_fade = 0;
                    fade = Mathf.Abs(fade);
                }
            } else {
                if (GJCommon.ticks_in_seconds - time_started > MIN_RAIN_PERIOD) {
                    // A 3 in 1000 chance per Update once the rain period has elapsed.
                    if (UnityEngine.Random.Range(0, 1000) > 2 || r == null) {
                        return;
                    }
                    ractive = false;
                    fading = true;
                    cur_fade = 1;
                    fade = -Mathf.Abs(fade);
                }
            }
        }
	}
	
	public static void Create() {
        if (!GlobalPrefs.rain) {
            return;
        }
	}
	
	private void CreateDrops() {
       	// At 200 degrees and speed 200, vx is about -68.4 and vy about -187.9.
       	float vx = Mathf.Sin(angle) * part_speed;
       	float vy = Mathf.Cos(angle) * part_speed;

       	foreach (GJParticle p in particles) {
			p.SetRandomPos();
			
			// Integer Range gives 400 to 999, so alpha runs from 0.4 to 0.999.
			float alpha = UnityEngine.Random.Range(400, 1000) / 1000f;
			p.alpha = alpha;
			alpha /= 4;
				
			p.scale = alpha;
			// Speed scales with the square of the size: alpha 0.8 gives scale 0.2 and a factor of
			// 0.04, so about -2.7 and -7.5 per step.
			p.vx = alpha * alpha * vx;
			p.vy = alpha * alpha * vy;

			p.rotation = angle;
       	}
	}
	
	public override void OnSetCameraOffset(float x, float y) {
       	foreach (GJParticle p in particles) {
			// Only x moves, in proportion to drop size: scale 0.2 with offset 5 shifts a drop by
			// 10. No wrapping is applied here.
			p.x += x*p.scale*10f;
       	}
		base.OnSetCameraOffset(x, y);
    }
}
