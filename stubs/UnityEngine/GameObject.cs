// Stand-in for the Unity engine (UnityEngine.GameObject): a named node holding components (Transform first),
// active state, layer and tag; Find by name among active scene objects. Objects loaded as prefabs are templates
// kept out of the scene (no messages, not found) until Instantiate clones them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool in_scene, active_self = true;
		/// <summary>
		/// Any int is accepted as a layer here, while Unity accepts only 0 to 31 and reports an
		/// error for any other value.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string is accepted as a tag here and CompareTag just compares strings, while Unity
		/// rejects a tag that is not defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true) { foreach (Type t in components) AddComponent(t); }
		internal GameObject(string name, bool scene)
		{
			this.name = name;
			AttachNew(new Transform());
			if (scene) { in_scene = true; PlayerLoop.roots.Add(this); }
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => active_self;
		public bool activeInHierarchy => in_scene && !destroyed && active_self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			if (value == active_self) return;
			bool was = activeInHierarchy;
			active_self = value;
			if (was != activeInHierarchy) PlayerLoop.ActivationChanged(this, !was);
		}

		public Component AddComponent(Type t)
		{
			var c = (Component)NewInstance(t);
			AttachNew(c);
			if (in_scene) PlayerLoop.Added(c);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		void AttachNew(Component c) { c.go = this; components.Add(c); }

		public Component GetComponent(Type t) { foreach (Component c in components) if (t.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(string type) { foreach (Component c in components) if (c.GetType().Name == type && !c.destroyed) return c; return null; }
		public Component[] GetComponents(Type t) => Collect(t, false, true).ToArray();
		public T[] GetComponents<T>() => Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c);
		public Component GetComponentInChildren(Type t) => GetComponentInChildren(t, false);
		public Component GetComponentInChildren(Type t, bool includeInactive) { var l = Collect(t, true, includeInactive); return l.Count > 0 ? l[0] : null; }
		public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component[] GetComponentsInChildren(Type t) => GetComponentsInChildren(t, false);
		public Component[] GetComponentsInChildren(Type t, bool includeInactive) => Collect(t, true, includeInactive).ToArray();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect(typeof(T), true, includeInactive).ConvertAll(c => (T)(object)c).ToArray();

		// Depth-first, this object first; inactive objects skipped unless asked (like Unity).
		internal List<Component> Collect(Type t, bool children, bool includeInactive, List<Component> into = null)
		{
			into = into ?? new List<Component>();
			if (!includeInactive && !active_self) return into;
			foreach (Component c in components) if (t.IsInstanceOfType(c) && !c.destroyed) into.Add(c);
			if (children) foreach (Transform ch in transform.children) ch.gameObject.Collect(t, true, includeInactive, into);
			return into;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject g in PlayerLoop.AllSceneObjects())
				if (g.name == name && g.activeInHierarchy) return g;
			if (name.Contains("/"))
				foreach (GameObject g in PlayerLoop.roots)
				{
					Transform t = g.activeInHierarchy ? g.transform.Find(name.TrimStart('/')) : null;
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			return null;
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null);
		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb) PlayerLoop.Call(mb, methodName, value);
		}

		// Deep copy of the hierarchy (fields are filled afterwards, once every clone exists).
		internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(name, false) { layer = layer, tag = tag, active_self = active_self };
			map[this] = g;
			map[transform] = g.transform;
			Transform t = transform, n = g.transform;
			n.local_pos = t.local_pos; n.local_rot = t.local_rot; n.local_scale = t.local_scale;
			if (parent != null) { n.parent_tr = parent; parent.children.Add(n); }
			for (int i = 1; i < components.Count; i++)
			{
				Component c = NewInstance(components[i].GetType()) as Component;
				g.AttachNew(c);
				if (components[i] is Behaviour b) ((Behaviour)c).enabled_flag = b.enabled_flag;
				map[components[i]] = c;
			}
			foreach (Transform ch in t.children) ch.gameObject.CloneTree(n, map);
			return g;
		}

		// A template (or a fresh clone) joins the scene: Awake/OnEnable for its active behaviours.
		internal void EnterScene()
		{
			if (transform.parent == null) PlayerLoop.roots.Add(this);
			MarkInScene();
			PlayerLoop.Entered(this);
			if (activeInHierarchy) PlayerLoop.ActivationChanged(this, true);
		}
		void MarkInScene() { in_scene = true; foreach (Transform ch in transform.children) ch.gameObject.MarkInScene(); }

		internal override void DestroyNow()
		{
			if (destroyed) return;
			if (activeInHierarchy) PlayerLoop.ActivationChanged(this, false);
			foreach (Transform ch in transform.children.ToArray()) ch.gameObject.DestroyNow();
			foreach (Component c in components.ToArray()) PlayerLoop.Destroyed(c);
			Transform p = transform.parent;
			if (p != null) p.children.Remove(transform); else PlayerLoop.roots.Remove(this);
			destroyed = true;
			foreach (Component c in components) c.destroyed = true;
		}
	}
}
