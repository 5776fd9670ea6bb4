/*
 * Animates a flock of sprite birds on top of GJParticleSystem. The constructor builds a table of
 * atlas indexes by direction and frame. Update moves each bird and gives it a new random heading
 * when it wraps off screen. It also steps each bird's animation frame on a fixed timer. Camera
 * offsets shift the birds by a parallax factor, and subclasses change the tunables in OnInit,
 * which runs before the table is built.
 */
using System;
using UnityEngine;

[Serializable]
public class Birds : GJParticleSystem 
{
	protected static int MAX_BIRDS = 10;

    public static float PARALLAX_K = 1.4f;

    protected int counter;
    protected int FRAME_0 = 0;
	
    protected float last_time;
	
	/// <summary>
	/// Rows are direction indexes and columns are frame numbers; at 20 by 50, MAX_DIRECTION must
	/// stay below 20 and FRAME_MAX below 50.
	/// </summary>
	protected int[,] sprite_indexes = new int[20,50];

    protected int PADDING = 500;

    protected int FRAME_MAX = 10;

    protected float FRAME_LEN = 0.05f; // seconds
    protected float SPEED_X = 0.6f;
    protected float SPEED_Y = 0.15f;
    
    protected int MAX_DIRECTION = 4;

    /// <summary>
    /// The base string constructor creates MAX_BIRDS particles from the shared prefab before this
    /// body runs.
    /// </summary>
    public Birds(): base(MAX_BIRDS, string.Empty) {
		last_time = GJCommon.ticks_in_seconds;

        // Runs before the sprite lookup and direction setup, so a subclass's speeds, frame count
        // and direction count are the ones used below.
        OnInit();

        exAtlas atlas = GJCommons.LoadResource<exAtlas>("SpriteAtlases/flying_objects");

        for (int i = (particles.Count), k = 0; k < i; ++k) {
			GJParticle p = particles[k];			
            // Every bird gets the same atlas, which is why the name lookup below can read it from
            // particles[0].
            p.spr.SetSprite(atlas, 0, false);
            p.SetRandomPos(PADDING);
            RandomDirection(p);
            // A random phase of 0 to 6 is added to the shared frame counter so the birds do not
            // flap in step.
            p.param1 = UnityEngine.Random.Range(0, 7);
        }
		
		for(int d = 0; d <= MAX_DIRECTION; d++) {
			for(int n = FRAME_0; n <= FRAME_MAX; n++) {
				int index = particles[0].spr.atlas.GetIndexByName(GetSpriteName(d, n));
				// A missing name is only logged; -1 is still stored in the table.
				if(index == -1) {
					Debug.LogError("Couldn't find sprite for a bird dir: " + d + ", n: " + n + ", spr_name: " + GetSpriteName(d, n));
				}
				
				sprite_indexes[d, n] = index;
			}
		}
    }
	
	public static void Create() {				
        new Birds();
    }

    protected virtual void OnInit() { }

    protected virtual string GetSpriteName(int dir, int nn) {
        string n = string.Format("{0}", nn);
        // Pads the frame to two digits: direction 0 with frame 7 gives "bird_r_0007", and frame 12
        // gives "bird_r_0012".
        if (nn < 10) {
            n = "0" + n;
        }
        return "bird_" + GetSpriteNameByDirection(dir) + "_00" + n;
    }
	
	protected virtual string GetSpriteNameByDirection(int d) {
		string ret = string.Empty;
		switch(d) {
			case 0:
                ret = "r";
				break;
			case 1:
                ret = "r";
                break;
            case 2:
				ret = "up_r";
                break;
			case 3:
    			ret = "down_r";
				break;
			case 4:
				ret = "up_r";
                break;
			}
		
		return ret;
	}
	
	protected int GenerateRandomDirN() {
		int ret = 0;
		do {
			// Integer Range excludes its upper bound, so results run from 0 to MAX_DIRECTION.
			ret = UnityEngine.Random.Range(0, MAX_DIRECTION + 1);
		} while(ret > MAX_DIRECTION);

		return ret;
	}
	
	protected virtual void RandomDirection(GJParticle p) {
		int direction_n = GenerateRandomDirN();
		
		switch(direction_n) {
		case 0: // front right such down
			// Directions 0, 2 and 3 leave the sprite unflipped (facing right), while 1 and 4 flip
			// it to face left.
			if(p.spr.isHFlipped) {
				p.spr.HFlip();
			}
			p.vx = SPEED_X;
			p.vy = -SPEED_Y;
			break;
		case 1:
			if(!p.spr.isHFlipped) {
				p.spr.HFlip();
			}
			p.vx = -SPEED_X;
			p.vy = SPEED_Y;
			break;
		case 2: // front right such up
			if(p.spr.isHFlipped) {
				p.spr.HFlip();
			}
			p.vx = SPEED_X;
			p.vy = SPEED_X;
			break;
			
		case 3: // front right such down
			if(p.spr.isHFlipped) {
				p.spr.HFlip();
			}
			p.vx = SPEED_X;
			p.vy = -SPEED_X;
			break;
		case 4:
			if(!p.spr.isHFlipped) {
				p.spr.HFlip();
			}
			p.vx = -SPEED_X;
			p.vy = SPEED_X;
			break;
		}
		
		// Kept as the row into sprite_indexes that Update uses for animation.
		p.param2 = direction_n;
	}
	
	public override void OnSetCameraOffset(float x, float y) {
        int i = 0;
        float num = PADDING * 2;
        foreach (GJParticle p in particles) {
            // Birds shift by 1.4 times the camera offset and wrap with a padding of 1000.
            p.MoveBy(x * PARALLAX_K, y * PARALLAX_K, num);
            ++i;
        }
        base.OnSetCameraOffset(x, y);
    }

    public override void Update() {
        float padding = PADDING * 2;
        // True at most once per Update, when more than FRAME_LEN seconds have passed since the
        // last frame step.
        bool of = (GJCommon.ticks_in_seconds - last_time > FRAME_LEN);
		
        if (of) {
            counter++;
            last_time = GJCommon.ticks_in_seconds;
        }

        for (int i = particles.Count - 1; i >= 0; i--) {
            GJParticle p = particles[i];

            // Move returns true when the bird wrapped to the other side, and that is what triggers
            // a new heading.
            if (p.Move(padding)) {
				RandomDirection(p);
            }

            if (of) {
                // Frames cycle over 0 to FRAME_MAX-2: with FRAME_MAX 10, counter 15 and param1 4,
                // n = 19 % 9 = 1.
                int n = (counter + p.param1) % (FRAME_MAX-1);
				p.spr.SetSprite(p.spr.atlas, sprite_indexes[p.param2, n], false);
            }
        }

        if (fading_alpha != 0)
            UpdateAlpha();
    }
}
