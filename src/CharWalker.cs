/*
 * Base movement for walking characters. OnUpdate accumulates time and calls DoWalk, which nudges
 * the first sprite in screen steps. Once the horizontal offset reaches a cell width, DoWalk moves
 * the object one tile and calls hooks that subclasses use to steer. StartWalkToAndDie runs a path
 * search, and MoveByPath then pops one node per tile, fading out at the end; fades tween alpha
 * over one second before calling their done hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class CharWalker : CityObject {
	
	/*Public characteristics*/
	public float CHAR_MOVE_TIME = 0.05f;
	public float CHAR_MOVE_PIX = 0.5f;
	
	protected const int STATE_NORMAL = 0;
	protected const int STATE_FADE_IN = 1;
	protected const int STATE_FADE_OUT = 2;
	protected const int STATE_WALKING_TO_DEST = 3;
	
	const int A_STAR_MAX_ITERATIONS = 200;

	/*Protected propeties*/
	protected float total_dx = 0;
	protected float total_dy = 0;
	protected float elapsed = 0;
	
	/*Stats*/
	protected int total_path=0;
	protected int tile_dx = 0;
	protected int tile_dy = 0;
	
	protected int state = STATE_NORMAL;
	protected float fade_start_time = 0;
	protected const float FADE_IN_TIME = 1.0f;
	protected Stack<GJPathFinderNode> r_path = null;
	
	/*Following timer counts time whille char is walking
	 *after char_time_to_idle time goes idle
	 * time_to_idle is way to prevent victroy silos to be idle :)
	*/ 
	protected float current_noidle_time = 0;
	protected bool is_idling = false;
	protected int _direction = 3;/*Right bottom in terms of centered screen*/
	protected float time_to_idle = -1;

	/// <summary>
	/// Returns false, so callers that check it always carry on walking.
	/// </summary>
	protected bool CheckIdleState(){
		return false;
	}
	protected virtual void DoAfterConstruct(){
		
	}
	/// <summary>
	/// DoAfterConstruct is virtual, so a subclass override runs here, before that subclass's own
	/// constructor body.
	/// </summary>
	public CharWalker() : base() {
		DoAfterConstruct();
	}
	
	public int direction{
		get{
			return _direction;
		}set{
			_direction = value;
			// Wraps one step out of range, e.g. 4 becomes 0 and -1 becomes 3, so callers may pass
			// direction plus or minus 1 or 2.
			if (_direction > 3){
				_direction -= 4;
			}else if (_direction < 0){
				_direction += 4;
			}
			string anim = string.Empty;
			// Directions 3 and 2 share walk_dl, and 0 and 1 share walk_ul; flipping tells each
			// pair apart.
			switch (_direction) {
				case 3:
					anim = "dl";
					flipped = false;
					break;
				case 2:
					anim = "dl";
					flipped = true;
					break;
				case 0:
					anim = "ul";
					flipped = false;
					break;
				case 1:
					anim = "ul";
					flipped = true;
					break;
			}
			PlayAnimation("walk_" + anim);
			flipped = flipped;
		}
	}
	
	public void StartWalkToAndDie(int x, int y){
		GJPathFinder path_finder = new GJPathFinder(MainGame.player.GetCurrentMap().map_walk, 
			                     null, 512, 512, 70, 70,
			                     0/**No layer, walk is z=0*/, true);
		path_finder.StartNewSearch((int)this.x, (int)this.y, x,  y, A_STAR_MAX_ITERATIONS);
		r_path = path_finder.DoSearch();
		
		// On a failed search the state is left unchanged and r_path stays null, which callers
		// test.
		if (r_path==null) {
			Debug.LogWarning ("Char #"+id+" couldn't find a path home :(");
			return;
		}
		state = STATE_WALKING_TO_DEST;
		MoveByPath();	
	}
	
	protected bool DoWalk(){
		if (spr==null||spr.Count == 0) return false;
		bool retVal = false;
		Vector2 screen_dir;
		Vector2 iso_dir;
		// Counts the whole steps owed since the last call, e.g. 0.12 s elapsed at 0.05 s per step
		// gives 2 steps and leaves 0.02 s for next time.
		int time_to_tile_movement = (int)Mathf.Floor(elapsed/CHAR_MOVE_TIME);
			
		if (time_to_tile_movement > 0){
			screen_dir = GJIsoMovingUtil.GetScreenDirVector(_direction) * time_to_tile_movement;
			iso_dir = GJIsoMovingUtil.GetIsometricDirVector(_direction);
			Vector3 spr_pos = spr[0].transform.position;
			spr_pos.x += screen_dir.x*CHAR_MOVE_PIX;
			spr_pos.y += screen_dir.y*CHAR_MOVE_PIX;
			spr[0].transform.position = spr_pos;
			total_dx += screen_dir.x*CHAR_MOVE_PIX; 
			total_dy += screen_dir.y*CHAR_MOVE_PIX ;
			// Only the horizontal offset is measured against the cell width; both offsets reset
			// after the tile move.
			if (Mathf.Floor(Mathf.Abs(total_dx)) >= GJIsoEngine.GetMe().cell_size.x){
				MoveBy(iso_dir.x,iso_dir.y);
				tile_dx+=(int)iso_dir.x;
				tile_dy+=(int)iso_dir.y;
				total_dx = total_dy = 0;
				retVal = true;
				OnMovedToOtherTile();
				total_path++;
				OnTotalWalkedTilesChanged();
			}
			elapsed -= time_to_tile_movement*CHAR_MOVE_TIME;
		}
		return retVal;
	}
	
	protected virtual void OnTotalWalkedTilesChanged(){
		
	}
	public void RotateCW(){
		_direction ++;
		if (_direction > 3){
			_direction = 0;
		}
		direction = _direction;
	}
	
	public void RotateCCW(){
		_direction --;
		if (_direction < 0){
			_direction = 3;
		}
		direction = _direction;
	}
	
	protected virtual void OnMovedToOtherTile(){
		RotateCW();
	}
	
	protected void OnFadeInDone(){
		
	}
	
	protected virtual void OnFadeOutDone(){
		
	}
	
	public void FadeIn(){
		state = STATE_FADE_IN;
		fade_start_time = GJCommon.ticks_in_seconds;
		alpha = 0;
	}
	
	public void FadeOut(){
		state = STATE_FADE_OUT;
		fade_start_time = GJCommon.ticks_in_seconds;
	}
	
    protected void MoveByPath() {
		// An empty path means arrival, so the character fades out.
		if (r_path.Count==0) {
			Debug.Log("Reached destination");
			FadeOut();
			return;
		}
		GJPathFinderNode nd = r_path.Pop();
		// Turns toward the popped neighbour: y+1 gives 2, y-1 gives 0, x+1 gives 3 and x-1 gives
		// 1.
		if (x== nd.x && y+1==nd.y){
			direction = 2;
		}else if (x== nd.x && y-1==nd.y){
			direction = 0;
		}else if (x+1== nd.x && y==nd.y){
			direction = 3;
		}else if (x-1== nd.x && y==nd.y){
			direction = 1;
		}else {
			// A node on the current tile is skipped by recursing, as long as more nodes remain.
			if (x == nd.x && y == nd.y && r_path.Count>0){
				MoveByPath(); /*Skip one move*/
				return;
			}else{
				Debug.LogWarning ("Something wrong in char path #"+id);
			}
		}	
	}
	protected virtual void OnAwake(){
		
	}
	public virtual void OnUpdate(float time_elapsed){
		// Time accumulates even while idling, and walking continues during fades because DoWalk
		// runs before the fade step.
		elapsed += time_elapsed;
		if (is_idling) return;/*Idling has no animation*/
		DoWalk();
		switch (state){
		case STATE_FADE_IN:
		case STATE_FADE_OUT:
			float delta_t = GJCommon.ticks_in_seconds - fade_start_time;
			
			// Both fades ease over FADE_IN_TIME, e.g. 0.5 s into a fade-in gives ratio 0.5.
			alpha = GJTween.GetEasedParameter(2, 2f,
				state == STATE_FADE_IN?0:1, 
				state == STATE_FADE_IN?1:0, delta_t/FADE_IN_TIME);
			if (delta_t >= FADE_IN_TIME){
				int st = state;/// state is changed InOnFadedInOut()
				// State is reset to normal before the callback, so a callback that changes state
				// is not overwritten.
				state = STATE_NORMAL;
				if (st == STATE_FADE_IN) {
					OnFadeInDone();
				}
				else {
					OnFadeOutDone();
				}
			}
			break;

		}	
	}
}
