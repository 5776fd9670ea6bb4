/*
 * Describes GUI animations within a GJGUIScene: a GJGUIAnimation holds a list of
 * GJGUIAnimationElement steps, each referring to a scene element by element_id with offsets,
 * timing, tween type, delay and alpha fade. Scene links are not serialized data, so after creating
 * or cloning, SetParentScene must be called to resolve each step's element.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GJGUIAnimation : GJNameId {
	
	public int id = 0;
	private GJGUIScene scene = null;	
	
	public List<GJGUIAnimationElement> objects = new List<GJGUIAnimationElement>();
	
	private string test_str = null;
	
	public GJGUIAnimation() {
	}
	
	/// <summary>
	/// Returns null for a null scene; otherwise id is re-rolled until no element of the scene has
	/// the same id.
	/// </summary>
	public static GJGUIAnimation Create( GJGUIScene scene ) {
		var anim = new GJGUIAnimation();
		anim.SetParentScene( scene );
		
		if (scene == null)
			return null;
		
		while (scene.GetElementByID(anim.id) != null) {
			anim.GenerateRandomID();
		}
		
		return anim;
	}
	
	// nesosni klon scene
	public GJGUIAnimation Clone() {
		// The copy has no scene; call SetParentScene before using its elements.
		var anim = new GJGUIAnimation();
		anim.name = this.name;
		anim.id = this.id;
		foreach (var o in this.objects) {
			anim.objects.Add( o.Clone() );
		}
		
		return anim;
	}
	
	protected void GenerateRandomID() {
		// Random.Range with ints excludes the upper bound, giving 0 to 99999998.
		id = Random.Range(0,99999999);
	}
		
	public static string[] EASE_NAMES = new string[]{
		"Linear",
		"Ease in",
		"Ease out",
		"In/out", // Van
	};

	public void SetParentScene( GJGUIScene scene ) {
		this.scene = scene;
		
		foreach (var o in objects) {
			o.SetParentScene( scene );
		}		
	}
	
	public override string idString () {
		return id.ToString();
	}
}

[System.Serializable]
public class GJGUIAnimationElement : GJNameId {
	
	public int id = 0;
	public int element_id = 0;
	
	public int dx0 = 0;
	public int dy0 = 0;
	public int dx = 0;
	public int dy = 0;
	
	public float time = 1f;
	
	public int tween = 0;
	public float tween_param = 1;
	public float delay = 0;
	
	public int alpha_fade = 0;
	
	protected GJGUIElement _element;
	private GJGUIScene scene = null;
	
	public GJGUIAnimationElement() {
	}
	
	public static GJGUIAnimationElement Create( GJGUIScene scene ) {
		var anim = new GJGUIAnimationElement();
		anim.SetParentScene( scene );
		
		return anim;
	}
	
	// nesosni klon scene
	public GJGUIAnimationElement Clone() {
		// Scene and cached element are not copied, so element stays null until SetParentScene
		// runs.
		var el = new GJGUIAnimationElement();
		el.id = this.id;
		el.element_id = this.element_id;
		el.dx0 = this.dx0;
		el.dy0 = this.dy0;
		el.dx = this.dx;
		el.dy = this.dy;
		
		el.time = this.time;
		
		el.tween = this.tween;
		el.tween_param = this.tween_param;
		el.delay = this.delay;
		
		el.alpha_fade = alpha_fade;
		
		return el;
	}
	
	
	public static GJGUIAnimationElement CreateFromElement(GJGUIScene scene, int element_id) {
		var anim = GJGUIAnimationElement.Create(scene);
		
		anim.element_id = element_id;
		// Called again because Create resolved the element while element_id was still 0; the
		// lookup must follow setting element_id.
		anim.SetParentScene( scene );
		
		return anim;
	}
	
	public string name {
		get {
			if (scene == null) return "[null scene]";
			var el = scene.GetElementByID(element_id);
			if (el == null) return "[animation element]";
			return el.name;
		}
	}
	
	public void SetParentScene( GJGUIScene scene ) {
		if (scene == null) {
			Debug.LogError("SetParentScene(null)");
			return;
		}
		this.scene = scene;
		
		// Caches the element, so a later change to element_id needs another SetParentScene call.
		_element = scene.GetElementByID(element_id);
	}
	
	public GJGUIElement element {
		get {
			return _element;
		}
	}
	
	// ease parameter is not used in linear movement
	public bool is_easing_param_used {
		get {
			if (tween == 0) // linear
				return false;
			
			if (tween == 3) // van
				return false;
			
			return true;
		}
	}
	
	public override string idString () {
		return id.ToString();
	}
}
