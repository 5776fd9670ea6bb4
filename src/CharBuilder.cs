/*
 * Builder character that walks within radius tiles of its start and sometimes stops to hammer. On
 * each tile it advances its linked object's build animation, and once the build is ready it calls
 * KillCharacter on that object.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharBuilder : CharWalker {
	public int radius = 3;
	public const int OBJ_ID = 60001;
	
	private bool prev_dir_right = true;
	
	/*Builder has two phases build_0 (destroyed objects) and build_1 (things that are built)*/
	private string build_anim_phase="build_0";/*Currently invisible build phase is 0**/
	protected const float HAMMER_TIME = 2.5f;/*Time for building animation*/
	protected float hammering_time = 0;
	
	public CharBuilder() : base() {
		List<int> g_types = new List<int>();
		g_types.Add(50);
		InitGETypes(g_types);
		
		// Takes larger steps than the base 0.5 pixel default.
		CHAR_MOVE_PIX = 0.8f;
	}
	
	public override void SetZDuringSort(float z){
	}
	
	public override void  OnUpdate(float time_elapsed) {
		if (hammering_time > 0) {
			hammering_time -= time_elapsed;
			if (hammering_time <= 0) {
				// Reassigning runs the direction setter, which restarts the walk animation once
				// hammering ends.
				direction = direction;
			}
		} else {
			base.OnUpdate(time_elapsed);
		}
	}
	
	protected override void OnAwake(){
		direction = 1;
		base.OnAwake();
	}
	
	protected override void OnMovedToOtherTile(){
		// With radius 3, reaching tile_dx -2 turns to direction 3 and reaching tile_dy -2 turns to
		// direction 2, both of which step back toward larger coordinates.
		if (tile_dx <= -(radius-1)) {
			direction = 3;
		
		}else if (tile_dy <= -(radius-1)) {
			direction = 2;
						
		} else {
			if (tile_dx < 0 || tile_dy < 0) {
				// Values 71..99 out of 0..99, a 29% chance per tile, start 2.5 s of hammering; the
				// return skips the phase check for this tile.
				if (Random.Range(0, 100) > 70) {
					hammering_time = HAMMER_TIME;
					PlayAnimation("build_ul");
					flipped = (direction == 0 ||
					           direction == 2);
					return;
				}
			}
			
			if (tile_dx >= 0 && tile_dy >=0){
				if (prev_dir_right){
					// Switches to the other of directions 0 and 1 with 81% odds (values 0..80) and
					// repeats the previous one with 19%.
					direction = Random.Range(0, 100) > 80 ? 1 : 0;
				}else{
					direction = Random.Range(0, 100) > 80 ? 0 : 1;
				}
				prev_dir_right = (direction==1);
			}
		}
		
		if (char_linked_co==null) {
			Debug.LogError ("CharBuilder.OnMovedToOtherTile: char_linked_co in null!");
			return;
		}

		string new_phase = char_linked_co.GetDwarfBuildPhaseName();
		// The animation name joins the old and new phase, e.g. build_0-build_1.
		if (build_anim_phase != new_phase){/*build_0 - built_0 or build_1 - built_1 */
			char_linked_co.PlayAnimation(build_anim_phase+"-"+new_phase);
			build_anim_phase = new_phase;/*{build_1,built_1} {build_N,built_N} {build_0, built_0}*/	
		}
		if (char_linked_co.is_build_ready) char_linked_co.KillCharacter();
	}
}
