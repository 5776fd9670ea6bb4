/*
 * A seagull variant of Birds with four headings. OnInit swaps in its speeds, frame count and frame
 * length before the Birds constructor builds the sprite table. The overrides map the headings to
 * two sprite sets and zero-padded frame names.
 */
using System;
using UnityEngine;

[Serializable]
public class Seagulls : Birds
{
    public static new void Create()
    {
    }

    protected override void OnInit()
    {
        // Directions run 0 to 3 and frames 0 to 16, but only frames 0 to 14 are shown because
        // Update cycles modulo FRAME_MAX-1. Frames step every 1/30 second.
        MAX_DIRECTION = 3;
        FRAME_MAX = 16;
        SPEED_X = 0.6f;
        SPEED_Y = 0.4f;
        FRAME_LEN = 0.033333333f;
    }

    protected override string GetSpriteName(int dir, int nn)
    {
        // Direction 2 with frame 7 gives "seagull_2_00007".
        return string.Format("seagull_{0}_{1:D5}", GetSpriteNameByDirection(dir), nn);
    }

    protected override string GetSpriteNameByDirection(int d)
    {
        switch(d)
        {
            case 0:
            case 1:
                return "1";
            case 2:
            case 3:
                return "2";
        }
        // Any other direction logs an error and returns an empty name.
        Debug.LogError("no dir for d=" + d);
        return string.Empty;
    }

    protected override void RandomDirection(GJParticle p)
    {
        int direction_n = GenerateRandomDirN();

        switch(direction_n) 
        {
            case 0:
                // Heading 0 is right and down, 1 left and down, 2 right and up, 3 left and up; the
                // left headings flip the sprite horizontally.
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
                p.vy = -SPEED_Y;
                break;
            case 2:
                if(p.spr.isHFlipped) {
                    p.spr.HFlip();
                }
                p.vx = SPEED_X;
                p.vy = SPEED_Y;
                break;
            case 3:
                if(!p.spr.isHFlipped) {
                    p.spr.HFlip();
                }
                p.vx = -SPEED_X;
                p.vy = SPEED_Y;
                break;
        }

        p.param2 = direction_n;
    }
}
