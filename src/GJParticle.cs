/*
 * Wraps one sprite GameObject with a velocity and a cached position. The constructor instantiates
 * the prefab, and the x, y and SetXY members keep the cache and the transform in step. Move and
 * MoveBy shift the particle and wrap it across the screen area widened by a padding, reporting
 * whether it wrapped. param1, param2 and param_str are free slots for the owning system.
 */
using System;
using UnityEngine;

[Serializable]
public class GJParticle 
{
    public exSprite spr;
    public GameObject go;

    public float vx;
    public float vy;

    public int param1;
    public int param2;

    public string param_str = string.Empty;

    public Transform transform;

    /// <summary>
    /// Cached position; Move and FixCoordinates read these instead of the transform, so moving the
    /// transform directly is invisible to them.
    /// </summary>
    protected float _x;
    protected float _y;
    protected float _z;

    private float scale_x = 1f;
    private float scale_y = 1f;

    public GJParticle(GameObject prefab, string sprite_name, float x, float y, float z) {
        // Leaves go, transform and spr null, so any later positioning of this particle would fail.
        if (prefab == null) {
            Debug.LogError("Trying to create particle with null prefab!");
            return;
        }

        go = GameObject.Instantiate(prefab, new Vector3(x, y, z),
                Quaternion.Euler(Vector3.zero)) as GameObject;
        transform = go.transform;

        _x = x;
        _y = y;
        _z = z;

        spr = go.GetComponent<exSprite>();
        if (spr != null) {
            // An empty name keeps the prefab's own sprite.
            if (sprite_name != string.Empty) {
                int idx = spr.atlas.GetIndexByName(sprite_name);
                spr.SetSprite(spr.atlas, idx, false);
            }
        }
    }

    public float x {
        get { return this._x; }
        set {
            this._x = value;
            transform.position = new Vector3(value, transform.position.y, transform.position.z);
        }
    }

    public float y {
        get { return this._y; }
        set {
            this._y = value;
            transform.position = new Vector3(transform.position.x, value, transform.position.z);
        }
    }

    public void SetXY(float x, float y) {
        // Keeps the z given at construction, which the particle system sets per index.
        transform.position = new Vector3(x, y, this._z);
        this._x = x;
        this._y = y;
    }

    public float alpha {
        set {
            spr.color = new Color(spr.color.r, spr.color.g, spr.color.b, value);
        }
    }

    public float rotation {
        set {
            float angle = value;
            // Turns radians into degrees mirrored around pi: pi gives 0, 0 gives 180, and 200
            // degrees in radians gives -20. Transform.Rotate adds to the current rotation, so each
            // assignment turns the particle further.
            angle = -((angle - Mathf.PI) / Mathf.PI) * 180;
            transform.Rotate(0, 0, angle);
        }
    }


    public void SetRandomPos(float padding) {
        // The range covers the screen plus the padding on each side, centred on 0.
        x = UnityEngine.Random.Range(-GJParticleSystem.scr_w2 - padding,
            GJParticleSystem.scr_w2 + padding);
        y = UnityEngine.Random.Range(-GJParticleSystem.scr_h2 - padding,
            GJParticleSystem.scr_h2 + padding);
    }
    public void SetRandomPos() {
        SetRandomPos(0);
    }
    
    public bool FixCoordinates(float padding2) {
        bool is_outscreen = false;

        // Each axis jumps by the screen size plus the padding: with screen width 1000 and padding
        // 1000, x = 1501 becomes -499. Each bound is checked once per call, so a move larger than
        // the span can still leave the particle outside.
        if (_x > GJParticleSystem.scr_w2 + padding2) {
            x -= GlobalPrefs.screen_width + padding2;
            is_outscreen = true;
        }
        if (_y > GJParticleSystem.scr_h2 + padding2) {
            y -= GlobalPrefs.screen_height + padding2;
            is_outscreen = true;
        }
        if (_x < -GJParticleSystem.scr_w2 - padding2) {
            x += GlobalPrefs.screen_width + padding2;
            is_outscreen = true;
        }
        if (_y < -GJParticleSystem.scr_h2 - padding2) {
            y += (GlobalPrefs.screen_height) + padding2;
            is_outscreen = true;
        }
        return is_outscreen;
    }
    public void FixCoordinates() {
        FixCoordinates(0);
    }

    public void MoveBy(float dx, float dy) {
        MoveBy(dx, dy, 0);
    }
    public void MoveBy(float dx, float dy, float padding2) {
        SetXY(_x + dx, _y + dy);
        FixCoordinates(padding2);
    }

    public bool Move() {
        return Move(0);
    }
    public bool Move(float padding2) {
        SetXY(_x + vx, _y + vy);
        return FixCoordinates(padding2);
    }

    public float scale {
        get { return scale_x; }
        set {
            // Both stored scales follow the new value; the getter returns only scale_x.
            scale_x = scale_y = value;
            spr.scale = new Vector2(value, value);
        }
    }

}
