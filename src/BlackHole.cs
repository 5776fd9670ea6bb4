/*
 * Shows a translucent hole sprite over the current tutorial target. Static arrow callbacks set
 * flags and activate the single instance. LateUpdate then picks a position, and AppearAt or
 * Disappear set up a 0.2 second tween that Update plays on alpha and scale, or on position alone.
 * The shown flag separates a fresh fade-in from a slide between targets, and a finished fade-out
 * deactivates the object again.
 */
using UnityEngine;

[System.Serializable]
public class BlackHole  : MonoBehaviour {
	
	const float MAX_ALPHA = 0.36328125f;
	const float ANIM_DURATION = 0.2f;
	/// <summary>
	/// Static guard: repeated shown calls start the hole only once, and a hide call with no prior
	/// show does nothing.
	/// </summary>
	static bool arrow_shown = false;

	public static bool ignore_black_hole = false;
	
	/// <summary>
	/// Set in Start; the static arrow callbacks reach the instance through it, so Start must have
	/// run before they are called.
	/// </summary>
	public static BlackHole me;
	
	public tk2dSprite spr;
	
	bool animating = false;
	int easing_type = 0;
	float time = 0;
	float from_alpha = 0;
	float to_alpha = 0;
	float from_scale = 0;
	float to_scale = 0;
	
	bool shown=false;/*Used to remember, that we are already animating a fadein of hole*/
	Vector3 pos_to;
	Vector3 pos_from;
	bool animating_move =false;
	bool treeExpired = false;
	bool hintExpired = false;
	
	const float TO_SCALE_RETINA = 2.0f;
	const float TO_SCALE = 1.2f;
	
	public void Start() {
		me = this;
		// Stays hidden until OnTutorialArrowShown reactivates the object.
		gameObject.SetActive(false);
	}
	
	public void AppearAt(float x, float y) {
		// Outside the tutorial the call is ignored and all tween state is left as it was.
		if (!MainGame.player.tutorial_active) return;
		if (shown) {
			// Already visible: the same target is a no-op; any other target slides from the
			// current position, and Update then animates only position while alpha and scale stay
			// as they are.
			if (pos_to.x == x && pos_to.y == y) return;
			pos_from = transform.position;
			animating_move = true;
		}else{
			animating_move = false;
			// Fresh appearance: jump straight to the target at z -3.5 with alpha 0 so the fade-in
			// starts invisible.
			transform.position = new Vector3(x,y,-3.5f);
			from_alpha = 0;
			Color color = spr.color;
			color.a = 0;
			spr.color = color;
		}
		pos_to = new Vector3(x,y,-3.5f);
		animating = true;
		easing_type = 2;
		time = GJCommon.ticks_in_seconds;
		to_alpha = MAX_ALPHA;
		from_scale = 10;
		// Parsed as retina 2, or (iPhone scene path and retina 1); either case grows to
		// TO_SCALE_RETINA, otherwise TO_SCALE, and the fade starts from scale 10 and shrinks to
		// that target.
		if(GlobalPrefs.retina_factor == 2f || (MainGame.prefs.GUI_SCENES_PATH == "iPhone/" 
			|| MainGame.prefs.GUI_SCENES_PATH_ROOT == "iPhone/") && GlobalPrefs.retina_factor == 1.0f  )
		{																					   
			to_scale = TO_SCALE_RETINA;
		}else{
			to_scale = TO_SCALE;
		}
		
		gameObject.SetActive(true);
		shown = true;
	}
	
	public void Disappear() {
		
		if (!shown) return;
		
		// Starts from the current scale and alpha, so an interrupted fade-in reverses from where
		// it stopped.
		from_scale = transform.localScale.x;
		from_alpha = spr.color.a;
		to_alpha = 0;
		to_scale = 10;
		easing_type = 1;
		// A running tween keeps its start time, so the fade-out only gets what is left of 0.2 s:
		// called 0.15 s into a fade-in, ratio is already 0.75 and it finishes in 0.05 s.
		if (!animating) time = GJCommon.ticks_in_seconds;
		animating = true;
	}
	
	public void Update() {
		if (!animating) return;
		// Progress runs over ANIM_DURATION, e.g. 0.1 s after the start gives 0.5; later frames
		// clamp to 1.
		float ratio = (GJCommon.ticks_in_seconds - time)/ANIM_DURATION;
		if (ratio > 1) ratio = 1;
		if (animating_move) {
			float new_x = GJTween.GetEasedParameter(easing_type, 3f, pos_from.x, pos_to.x, ratio);
			float new_y = GJTween.GetEasedParameter(easing_type, 3f, pos_from.y, pos_to.y, ratio);
			
			transform.position = new Vector3(new_x, new_y, transform.position.z);
		}else{
			Color color = spr.color;
			color.a = GJTween.GetEasedParameter(easing_type, 2f, from_alpha, to_alpha, ratio);
			spr.color = color;
		
			if(GlobalPrefs.retina_factor == 2f || (MainGame.prefs.GUI_SCENES_PATH == "iPhone/" 
				|| MainGame.prefs.GUI_SCENES_PATH_ROOT == "iPhone/" )  && GlobalPrefs.retina_factor == 1.0f) {
				transform.localScale = Vector3.one*2f*GJTween.GetEasedParameter(easing_type, 3f, from_scale, to_scale, ratio);
				if (transform.localScale.x>=2f ) 
				if (transform.localScale.x <=20f)
					transform.localScale = Vector3.one * GJTween.GetEasedParameter(easing_type, 3f, from_scale, to_scale, ratio);
			}else{
				transform.localScale = Vector3.one*TO_SCALE*GJTween.GetEasedParameter(easing_type, 3f, from_scale, to_scale, ratio);
			}
		}
		// When a fade-out completes, the object is deactivated and shown is cleared, so the next
		// AppearAt does a fresh fade-in instead of a slide.
		if (ratio == 1) {
			animating_move = false;
			animating = false;
			if (to_alpha == 0) {
				gameObject.SetActive(false);
				shown = false;
			}
		}
	}
	/// <summary>
	/// Set by OnTutorialArrowShown and consumed by the next LateUpdate, so placement reads the
	/// arrow's transform after that frame's Update calls.
	/// </summary>
	static bool on_tut_arrow_shown = false;
	
	public void LateUpdate() {
		if(on_tut_arrow_shown){
			on_tut_arrow_shown=false;
			DoShowHole();
		}
		// DoShowHole clears this flag, so a hint arrow repositions the hole once per activation.
		if (CityObjectHint.isArrowActive) {
			DoShowHole();
		}
	}
	
	public void DoShowHole() {
		// Candidate positions are tried in order and the last one that applies wins: below the
		// tutorial arrow, then above the bubble city object, then below the hint bubble. With
		// retina factor 2 the arrow offset is 50 units along its up axis.
		Vector2 pos = GameGUI.tutorial_arrow_spr.transform.position
		              -GameGUI.tutorial_arrow_spr.transform.up*50f*GlobalPrefs.retina_factor*0.5f;/*Place big hole just a little lower then arrow*/
		
		GJIsoCityObject co = GJIsoCityObject.getBubbleCO;
		if (co!=null){
			pos = Camera.main.transform.InverseTransformPoint(co.bubble_pos-
			                                                   new Vector2(0,100f*GlobalPrefs.retina_factor*0.5f));/*Yes, we should
			                                                   											divide coordinate to half as
			                                                   											 we are being aligned with tutorial arrow
			                                                   											  which is already retina-corrected*/
			if(co.co.name == "id_578") 
				pos = new Vector2(0,pos.y);
		}
		if (CityObjectHint.isArrowActive){
			GameObject go = GameObject.Find("Bubble(Clone)");
			pos = go.transform.position
			      -go.transform.up*50f*GlobalPrefs.retina_factor*0.5f;/*Place big hole just a little lower then arrow*/
			CityObjectHint.isArrowActive=false;
		}
		AppearAt(pos.x, pos.y);
	}
	
	public static void OnTutorialArrowHide(){
		if (!arrow_shown) return;
		arrow_shown = false;
		me.Disappear();
	}
	
	public static void OnTutorialArrowShown(){
		if (!MainGame.player.tutorial_active||ignore_black_hole) return;
		if (arrow_shown) return;	
		arrow_shown = true;
		// The object must be active for LateUpdate to run and consume on_tut_arrow_shown.
		me.gameObject.SetActive(true);
		Debug.Log ("OnTutorialArrowShown");		
		on_tut_arrow_shown=true;		
		MainGame.instance.black_hole.enabled = true;
	}
}
