/*
 * Keeps the number of wandering characters in line with the ready pop houses that call for them.
 * Recalc, run by Init, counts houses per character index and must run before Update. Update then
 * spawns at most one character per index per call, next to one of its houses, and re-sorts the
 * engine once if any character spawned.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class WalkingChars {
	public static int[] total_chars = new int[16];
	
	static int[] need_chars;
	
	public static Dictionary<int, List<CityObject>> char_id_to_house_cop = new Dictionary<int, List<CityObject>>();
	
	public static void Init() {
		Recalc();
	}
	
	public static void Recalc() {
		need_chars = new int[16];
		char_id_to_house_cop.Clear();
		PlayerMap pm = MainGame.player.GetCurrentMap();
		
		for (int i=pm.map_pophouse.Count-1; i>=0; i--) {
			COPopHouse pophouse_cop = (pm.map_pophouse[i] as COPopHouse);
			if (pophouse_cop.is_charmed || !pophouse_cop.is_build_ready)
				continue;
			int char_id = pophouse_cop.data.pophouse_char_id;
			if (char_id <= 0)
				continue;
			// Character ids start at 60000, so 60003 becomes index 3 into the 16-slot arrays;
			// TrySpawnChar adds 60000 back.
			char_id -= 60000;
			if (!char_id_to_house_cop.ContainsKey(char_id))
				char_id_to_house_cop.Add(char_id, new List<CityObject>());
			char_id_to_house_cop[char_id].Add(pophouse_cop);
			need_chars[char_id]++;
		}
	}
	
	static bool TrySpawnChar(float x, float y, int i) {
		
		if (!MainGame.player.GetCurrentMap().CheckPointFit((int)x, (int)y)) {
			return false;
		}
		
		CharWonderer cw = MainGame.player.PlaceMovingObject(60000 + i, new Vector2(x, y)) as CharWonderer;			
		cw.FadeIn();
		
		return true;
	}
	
	public static void Update() {
		bool need_sort = false;
		for (int i=need_chars.Length-1; i>=0; i--) {
			if (total_chars[i] < need_chars[i]) {
				// здания с которых может спавниться жилец есть
				if (UnityEngine.Random.Range(0, 500) <= 2) {
					if (!char_id_to_house_cop.ContainsKey(i) || char_id_to_house_cop[i].Count == 0) {
						Debug.LogWarning("No house to spawn char #" + i);
					} else {
						int count = char_id_to_house_cop[i].Count;
						CityObject co = char_id_to_house_cop[i][UnityEngine.Random.Range(0, count)];
						// Tries six tiles around the house in turn: right edge, left edge, far y
						// edge, near y edge, then two corners. If none fits, the count is not
						// raised.
						if (!TrySpawnChar(co.x + co.size_x, Mathf.Floor(co.y + co.size_y / 2f), i))
						if (!TrySpawnChar(co.x - 1, Mathf.Floor(co.y + co.size_y / 2f), i))
						if (!TrySpawnChar(Mathf.Floor(co.x + co.size_x / 2f), co.y + co.size_y, i))
						if (!TrySpawnChar(Mathf.Floor(co.x + co.size_x / 2f), co.y - 1, i))
						if (!TrySpawnChar(co.x + co.size_x, co.y + co.size_y - 1, i))
						if (!TrySpawnChar(co.x + co.size_x - 1, co.y + co.size_y, i))						
							continue;
					}
					need_sort = true;
					total_chars[i]++;
				}
			}
		}
		if (need_sort)
			GJIsoEngine.Sort();
	}
}
