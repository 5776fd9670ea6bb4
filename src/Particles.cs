/*
 * Keeps particle prefabs loaded by LoadGameParticles and spawns them at world positions.
 * LoadGameParticles must run first, because the castle, puff and fireworks helpers return without
 * spawning while their prefab is null. Only fireworks instances are tracked in temp_gos, so
 * KillTempParticles can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Particles {
	public static GameObject star_blast  			= null;
	
	private static GameObject build_dust_blast 		= null;
	private static GameObject fog_of_war 			= null;
	private static GameObject castle_fx_prefab 		= null;

	private static GameObject new_quest_puff		= null;
	
	private static GameObject fireworks				= null;
	
	private static List<GameObject> temp_gos = new List<GameObject>();
	
	/// <summary>
	/// Uses z = 2, and Start tilts every instance -90 degrees about X.
	/// </summary>
	public static GameObject Start (GameObject particle_prefab ,float x,float y) {
		return Start (particle_prefab, x, y, 2f);
	}
	
	public static GameObject Start(GameObject particle_prefab, float x, float y, float z) {
		GameObject g = GameObject.Instantiate(particle_prefab,new Vector3(x,y,z),Quaternion.Euler(new Vector3(-90f,0,0))) as GameObject;
		return g;
	}
	
	/// <summary>
	/// Places the dust at the object's iso origin, lowered by its height in cells, just in front of
	/// its first sprite (z minus 0.001).
	/// </summary>
	public static void StartBuildDustBlast (CityObject co) {
		Vector2 v2 = GJIsoEngine.GetMe().GetIsoCoords(-co.y,-co.x);
		Start(build_dust_blast, v2.x,v2.y - co.size_y*GJIsoEngine.GetMe().cell_size.y,co.spr[0].transform.position.z-0.001f);
	}
	
	public static GameObject StartCastleUpgrade (GameObject castle_sprite) {
		if(castle_fx_prefab == null)
			return null;
		
		// Spawns 420 units below the castle sprite, at z -300.
		GameObject g = GameObject.Instantiate(castle_fx_prefab,new Vector3(castle_sprite.transform.position.x,castle_sprite.transform.position.y-420.0f,-300f),Quaternion.Euler(Vector3.zero)) as GameObject;
		return g;
	}
	
	
	public static void NewQuestIconPuff (QuestIcon qi) {
		if (qi == null || qi.back_spr == null || qi.back_spr.transform == null) {
			return;
		}
		// Aims at the sprite's centre (x + width/2, y - height/2) and divides by retina_factor.
		NewQuestIconPuff ((qi.back_spr.transform.position.x + qi.back_spr.width / 2) / GlobalPrefs.retina_factor, (qi.back_spr.transform.position.y - qi.back_spr.height / 2) / GlobalPrefs.retina_factor);
	}
	
	public static void NewGuiPuff (GJGUIElement qi) {
		if (qi == null || qi.spr == null || qi.spr.transform == null) {
			return;
		}
		NewQuestIconPuff ((qi.spr.transform.position.x + qi.spr.width / 2) / GlobalPrefs.retina_factor, (qi.spr.transform.position.y - qi.spr.height / 2) / GlobalPrefs.retina_factor);
	}
	
	public static void NewQuestIconPuff (float x, float y) {
		if ( new_quest_puff == null)
		{
			return;
		}
		// Overrides the depth and tilt that Start applied: z becomes -50 and the rotation becomes
		// identity.
		GameObject g = Start (new_quest_puff, x, y);
		Vector3 v3 = g.transform.position;
		v3.z = -50f;
		g.transform.position = v3;
		g.transform.rotation = Quaternion.Euler (0, 0, 0);
	}

	public static void KillTempParticles() {
		foreach(var g in temp_gos) {
			GameObject.Destroy(g);
		}
		
		temp_gos.Clear();
	}
	
	public static void LevelUpFireworks() {
		if(fireworks == null)
			return;
		
		// Spawns two bursts at random x across the screen width and y between -height/2 and
		// height/5, all at z -200.
		for(int i=0;i<2;i++) {
			GameObject g = GameObject.Instantiate(fireworks,new Vector3(Random.Range(-GlobalPrefs.screen_width/2,GlobalPrefs.screen_width/2),Random.Range(-GlobalPrefs.screen_height/2,GlobalPrefs.screen_height/5),-200f),Quaternion.Euler(new Vector3(-90f,0,0))) as GameObject;
			temp_gos.Add(g);
		}
		
	}
	
	public static void LoadGameParticles() {
		star_blast 			= GJCommons.LoadResource<GameObject>("Particle Star Blast"+MainGame.prefs.star_blast_suffix);
		build_dust_blast 	= GJCommons.LoadResource<GameObject>("Build Dust Particle Blast");
		castle_fx_prefab	= GJCommons.LoadResource<GameObject>("CastleChange");

		new_quest_puff	= GJCommons.LoadResource<GameObject>("Quest Icon Particle Puff");

		fireworks			= GJCommons.LoadResource<GameObject>("GUI Fireworks");

		// Fog particles load only when the prefs option is on, and the star blast name takes a
		// suffix from prefs.
		if(MainGame.prefs.particle_fog_of_war) {
			fog_of_war			= GJCommons.LoadResource<GameObject>("Fog Of War Particles");
		}
	}

}
