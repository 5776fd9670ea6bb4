/*
 * Drifts cloud particles built from a prefab with child Unity particle systems. Create loads the
 * prefab and a shared material, and the constructor sets velocities and random positions. Camera
 * offsets move the first clouds faster than the rest.
 */
using System;
using UnityEngine;

[Serializable]
public class Clouds : GJParticleSystem {
	public static Material material;
	private static GameObject cloud_prefab;
	
	private static int PADDING = 500;
	/// <summary>
	/// The entries sum to 5, which sets the particle count; the first entry is how many clouds keep
	/// full speed.
	/// </summary>
	protected static int[] MAX_CLOUDS = new int[]{2, 0, 0, 3};
	
	protected static Clouds me;
			
	public Clouds(int max_part, GameObject pf): base(max_part, pf) {
		for(int i=0;i<particles.Count;i++) {
			GJParticle p = particles[i];
			Component[] particle_systems = p.go.GetComponentsInChildren<ParticleSystem>();
			for(int k=particle_systems.Length-1;k>=0;k--) {
				// Reads the static material, so Create must load it before constructing.
				particle_systems[k].GetComponent<Renderer>().sharedMaterial = material;
			}

			p.vx = 0.25f;
			p.vy = -0.1f;
			
			if(i >= MAX_CLOUDS[0]) {
				// Clouds after the first two move at half speed: 0.125 and -0.05.
				p.vx /= 2;
				p.vy /= 2;
			}

			p.SetRandomPos(PADDING);
		}
		
		me = this;
	}
	
	public static void Create() {
        if (!GlobalPrefs.clouds) {
            return;
        }
		
		cloud_prefab = UnityEngine.Resources.Load("Clouds/FK_cloud_1") as GameObject;
		material = UnityEngine.Resources.Load("Clouds/cloud_material") as Material;
        new Clouds(MAX_CLOUDS[0] + MAX_CLOUDS[1] + MAX_CLOUDS[2] + MAX_CLOUDS[3], cloud_prefab);
    }
	
	public static void SetAlpha(float alpha) {
	}

	public override void OnSetCameraOffset(float x, float y) {
        int i = 0;
        float padding = PADDING * 2;
        foreach (GJParticle p in particles) {
            // Indices 0 to 2 use k = 2 and later ones use 1; for example x = 10, retina factor 2
            // and k = 2 moves a cloud by 20.
            float k = i > MAX_CLOUDS[0] ? 1 : 2;
            p.MoveBy((x * k * 2) / GlobalPrefs.retina_factor, y * k * 2/ GlobalPrefs.retina_factor, padding);
            i++;
        }
        base.OnSetCameraOffset(x, y);
    }

    public override void Update() {
        float padding = PADDING * 2;
        for (int i = particles.Count - 1; i >= 0; i--) {
            particles[i].Move(padding);
        }
        if (fading_alpha != 0) {
            UpdateAlpha();
        }
    }
}
