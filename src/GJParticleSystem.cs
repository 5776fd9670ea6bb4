/*
 * Base for pooled sprite effects: each instance creates a fixed list of particles and registers
 * itself in a static list. Static methods pass camera offsets, fades and per-frame updates on to
 * every registered system. Fades step alpha by 0.1 per Update until it is clamped. A system that
 * reaches alpha 0 is marked inactive, and UpdateParticleSystems then stops updating it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GJParticleSystem {
    protected static float DEFAULT_Z = 0f;

    /// <summary>
    /// Shared default prefab, loaded the first time a system is built without one; the string
    /// constructor passes it even while it is still null.
    /// </summary>
    protected static GameObject prefab;
    protected int max_particles;

    private static List<GJParticleSystem> particle_systems = new List<GJParticleSystem>();

    protected List<GJParticle> particles = new List<GJParticle>();

    protected int last_offset_x;
    protected int last_offset_y;

    /// <summary>
    /// Half the screen size, overwritten from GlobalPrefs each time a system is built.
    /// </summary>
    public static float scr_w2 = 1000f;
    public static float scr_h2 = 1000f;

    protected float fading_alpha;
    protected float cur_alpha = 1f;
    public bool active = true;

    public static bool is_enabled = true;

    public GJParticleSystem(int max_part, string sprite_name) {
        InitParticleSystem(prefab, max_part, sprite_name);
    }

    public GJParticleSystem(int max_part, GameObject _prefab) {
        InitParticleSystem(_prefab, max_part, string.Empty);
    }

    protected void InitParticleSystem(GameObject _prefab, int max_part, string sprite_name) {
        if (_prefab == null) {
            // Stores the loaded default in the static field for later systems.
            _prefab = prefab = GJCommons.LoadResource<GameObject>("GJParticlePrefab");
        }
        
        scr_w2 = GlobalPrefs.screen_width/2;
        scr_h2 = GlobalPrefs.screen_height/2;

        max_particles = max_part;
        for (int i = 0; i < max_part; ++i) {
            // Offsets z by i/1000 so each particle gets its own depth; particle 3, for example,
            // sits at 0.003.
            particles.Add(new GJParticle(_prefab, sprite_name, 0, 0, DEFAULT_Z + (i / 1000f)));
        }

        particle_systems.Add(this);
    }

    public void Destroy() {
        // Removes the system from the registry and destroys each GameObject; the particle list
        // itself is kept.
        particle_systems.Remove(this);

        foreach (GJParticle p in particles) {
            GameObject.Destroy(p.go);
        }
    }

    public virtual void Update() {
        // While globally disabled, updates continue only until a running fade ends.
        if (!is_enabled && fading_alpha == 0) {
            return;
        }

        for (int i = particles.Count - 1; i >= 0; i--) {
            GJParticle p = particles[i];
            p.Move(0);
        }

        if (fading_alpha != 0)
            UpdateAlpha();
    }

    public void FadeIn() {
        fading_alpha = 0.1f;
        // Starts just above 0 so the system is active and visible again; ten steps of 0.1 then
        // reach the clamp at 1.
        SetAlpha(0.001f);
    }

    public void FadeOut() {
        fading_alpha = -0.1f;
    }

    protected void UpdateAlpha() {
        if (fading_alpha == 0) {
            return;
        }

        cur_alpha += fading_alpha;
        if (cur_alpha >= 1f) {
            cur_alpha = 1f;
            fading_alpha = 0f;
        } else if (cur_alpha <= 0f) {
            cur_alpha = 0f;
            fading_alpha = 0f;
        }

        SetAlpha(cur_alpha);
    }

    public void SetAlpha(float alpha) {
        if (alpha < 0f) {
            alpha = 0f;
        } else if (alpha > 1f) {
            alpha = 1f;
        }

        cur_alpha = alpha;

        foreach (GJParticle p in particles) {
            if (p.spr != null) {
                Color col = p.spr.color;
                p.spr.color = new Color(col.r, col.g, col.b, alpha);
                // At exactly 0 the renderers are hidden, not just made transparent.
                p.spr.GetComponent<Renderer>().enabled = (alpha == 0f) ? false : true;
            }
        }
        // UpdateParticleSystems skips inactive systems, so after a fade out only FadeIn or
        // SetAlpha above 0 restarts updates.
        active = (alpha > 0f) ? true : false;
    }

    public virtual void OnSetCameraOffset(float x, float y) {
        // Offsets are truncated toward zero.
        last_offset_x = (int)x;
        last_offset_y = (int)y;
    }

    public static void OnCameraOffset(float x, float y) {
        foreach (GJParticleSystem ps in particle_systems) {
            ps.OnSetCameraOffset(x, y);
        }
    }

    public static void FadeInAllParticleSystems() {
        foreach (GJParticleSystem ps in particle_systems) {
            ps.FadeIn();
        }
        is_enabled = true;
    }

    public static void FadeOutAllParticleSystems() {
        foreach (GJParticleSystem ps in particle_systems) {
            ps.FadeOut();
        }
        is_enabled = false;
    }

    public static void UpdateParticleSystems() {
        foreach (GJParticleSystem ps in particle_systems) {
            if (ps.active)
                ps.Update();
        }
    }
}
