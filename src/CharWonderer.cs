/*
 * Wandering character that may turn on each tile, preferring roads and open neighbours. After a
 * random distance it picks one of its population houses and walks to a free tile beside it, then
 * fades out. When the fade ends it removes itself and lowers the character count.
 * OnMovedToOtherTile does the steering and OnTotalWalkedTilesChanged checks the distance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*Wondering character have no route - they wonder just randomly on town street tiles
and dissapear once reach total_dist tiles. Character dissapears by fading*/
public class CharWonderer : CharWalker {
	public const int OBJ_ID = 60000;
	const int CHAR_LIFE_DIST = 25;
	const int CHANCE_GO_FORWARD = 90;
	const int CHANCE_GO_ON_ROAD = 95;/*Chance to stick to road*/
	
	protected int char_total_dist = 0;
	
	public CharWonderer(int obj_id) : base(){
		id = obj_id;
		List<int> g_types = new List<int>();
		g_types.Add(51);
		InitGETypes(g_types);
		size_x = size_y = 1.0f;/*Wanderer is just a single tile*/
		// The range is 17.5 to 32.5 tiles, truncated to 17..32.
		char_total_dist = (int)UnityEngine.Random.Range(0.7f*CHAR_LIFE_DIST,1.3f*CHAR_LIFE_DIST);

		// Looks up its data by OBJ_ID plus id and takes its step size from that speed.
		WalkingCharData wc = MainGame.game_data.GetWalkingChar(OBJ_ID+id);
		CHAR_MOVE_PIX = wc.speed;

	}
	
	protected override void DoAfterConstruct(){
		// Called from the base constructor, so this is set before the constructor body above runs.
		time_to_idle = 5.0f;/*Wanderer dwarf wander around for five seconds them goes idle <-used for victory*/
	}
	
	protected override void OnMovedToOtherTile(){
		if (state == STATE_WALKING_TO_DEST) {
			// While heading home, each tile only pops the next path node; the empty path ends in a
			// fade-out.
			MoveByPath(); /*It will make char die once reached home*/
			return;
		}
		
		GJIsoEngine.ResortSingleObject(this);
		
		if (CheckIdleState()) return;
		
		// 29% chance per tile (values 71..99) to rotate, split 49 to 51 between the two ways.
		if (UnityEngine.Random.Range(0, 100) > 70) {
			if (UnityEngine.Random.Range(0, 100) > 50) {
				RotateCW();
			}else{
				RotateCCW();
			}
		}
			
		PlayerMap map= MainGame.player.GetCurrentMap();
        bool cur_road = map.IsRoadAt(x, y);
        Vector2 dir = GJIsoMovingUtil.GetIsometricDirVector(_direction);
        bool forward_can_walk = map.IsFreeToWalk(x + dir.x, y + dir.y);
        bool forward_road = map.IsRoadAt(x + dir.x, y + dir.y);
		dir = GJIsoMovingUtil.GetIsometricDirVector(_direction+1);
		bool ccw_can_walk = map.IsFreeToWalk(x + dir.x, y + dir.y);
        bool ccw_road = map.IsRoadAt(x + dir.x, y + dir.y);
		dir = GJIsoMovingUtil.GetIsometricDirVector(_direction-1);
		bool cw_can_walk = map.IsFreeToWalk(x +dir.x, y + dir.y);
        bool cw_road = map.IsRoadAt(x +dir.x, y + dir.y);
		dir = GJIsoMovingUtil.GetIsometricDirVector(_direction+2);
		bool can_return_back = map.IsFreeToWalk(x + dir.x,y + dir.y);
			
		while (true){
			// A single open way, or only the way back, is taken without any chance roll.
			if (forward_can_walk && !cw_can_walk && !ccw_can_walk){
				break;/*Just go forward*/
			}else if (!forward_can_walk && cw_can_walk && !ccw_can_walk){
				direction = direction-1;
				break;
			}else if (!forward_can_walk && !cw_can_walk && ccw_can_walk){
				direction = direction+1;
				break;
			}else if(!forward_can_walk && !cw_can_walk && !ccw_can_walk && can_return_back){
				direction = direction-2;
				break;
			}
			
			List<int> possible_dirs = new List<int>();
			// 95% of the time on a road, road neighbours become candidates; a forward road keeps
			// the current heading with 9% odds (values 91..99).
			if (cur_road && UnityEngine.Random.Range(0, 100) < CHANCE_GO_ON_ROAD) {/*We stick to roads*/
				if (forward_road && UnityEngine.Random.Range(0, 100) > CHANCE_GO_FORWARD) {
					break;/*Just continue moving right side*/
				}
				if (forward_road) possible_dirs.Add(direction);
				if (cw_road) possible_dirs.Add(direction-1);
				if (ccw_road) possible_dirs.Add(direction+1);
			}
			
			// If no road candidate was added, every walkable neighbour becomes a candidate
			// instead.
			if (possible_dirs.Count==0){
				if (forward_can_walk) possible_dirs.Add(direction);
				if (cw_can_walk) possible_dirs.Add(direction-1);
				if (ccw_can_walk) possible_dirs.Add(direction+1);
			}
			// An open forward tile is kept 90% of the time; otherwise a random candidate is
			// chosen, and with none the heading stays.
			if (forward_can_walk && UnityEngine.Random.Range(0, 100) < CHANCE_GO_FORWARD) {
				break;/*Just continue moving right side*/
			}
			
			if (possible_dirs.Count==0){
                break;
			}
			
			direction = possible_dirs[UnityEngine.Random.Range(0, possible_dirs.Count)];	
			break;
		}
	}
	
	protected override void OnFadeOutDone(){
		Destroy ();
	}
	
	protected void StartWalkingHome(){
		List<CityObject> house_to_go = null;
		try {
			// A lookup failure is logged and leaves house_to_go null, which is handled like an
			// empty list below.
			house_to_go = WalkingChars.char_id_to_house_cop[id - CharWonderer.OBJ_ID];
		} catch (Exception e) {
			Debug.LogError ("Error for id: " + id + "\n" + e);
		}
		
		if (house_to_go == null || house_to_go.Count==0){
			Debug.LogWarning ("No destination house for char #"+id);
			FadeOut();
			return;
		}
		
		// Picks one house at random. The four scans below try tiles past the far x edge, past the
		// far y edge, at x-1 and at y-1, and take the first free one.
		COPopHouse cop_home = house_to_go[new System.Random().Next(0, house_to_go.Count)] as COPopHouse;
		/*Now we should find tile near house but BEYOND house*/
		/*like top-left beyond top-left or bottom-right ebyond bottom-right*/
		int near_x = 0;
		int near_y = 0;
		bool find_place = false;
		
		PlayerMap map = MainGame.player.GetCurrentMap();
		for (int i=0; i<cop_home.size_x;i++){
			near_x = (int)(cop_home.x+cop_home.size_x);
			near_y = (int)(cop_home.y+i);
			if (map.IsFreeToWalk(near_x, near_y)){
				find_place = true;
				break;
			}
		}
		if (!find_place){
			for (int i=0; i<cop_home.size_y;i++){
				near_x = (int)(cop_home.x+i);
				near_y = (int)(cop_home.y+cop_home.size_y);
				if (map.IsFreeToWalk(near_x, near_y)){
					find_place = true;
					break;
				}
			}
		}
		if (!find_place){
			for (int i=0; i<cop_home.size_x;i++){
				near_x = (int)(cop_home.x-1);
				near_y = (int)(cop_home.y+i);
				if (map.IsFreeToWalk(near_x, near_y)){
					find_place = true;
					break;
				}
			}
		}
		if (!find_place){
			for (int i=0; i<cop_home.size_y;i++){
				near_x = (int)(cop_home.x+i);
				near_y = (int)(cop_home.y-1);
				if (map.IsFreeToWalk(near_x, near_y)){
					find_place = true;
					break;
				}
			}
		}
		if (!find_place){
			Debug.LogWarning ("Area around home CO (#"+cop_home.id+") is busy");
		}
		// Cleared so that a missing spot and a failed search both end in a fade-out.
		r_path = null;
		if (find_place) StartWalkToAndDie(near_x, near_y);
		if (r_path==null) FadeOut();
	}
	
	protected override void OnTotalWalkedTilesChanged(){
		// Walking home or fading moves state off normal, so later tiles do not trigger this again.
		if (total_path >= char_total_dist && state==STATE_NORMAL){
			StartWalkingHome();
		}
	}
	
	protected void Destroy(){
		WalkingChars.total_chars[id - CharWonderer.OBJ_ID]--;
			MainGame.player.GetCurrentMap().RemoveObject(this);
	}
	
	protected override void  OnAwake() {
		direction = 3;
		base.OnAwake();
	}
}
