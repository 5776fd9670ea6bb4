// Stand-in for the Unity engine (UnityEngine.Component, UnityEngine.Behaviour): a part of a GameObject;
// forwards the GameObject's lookups. Behaviour adds `enabled`, which sends OnEnable/OnDisable like Unity.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get => go.tag; set => go.tag = value; }
		public bool CompareTag(string t) => go.tag == t;

		public Component GetComponent(Type t) => go?.GetComponent(t);
		public T GetComponent<T>() => go == null ? default : go.GetComponent<T>();
		public Component GetComponent(string type) => go?.GetComponent(type);
		public Component[] GetComponents(Type t) => go.GetComponents(t);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public Component GetComponentInChildren(Type t) => go.GetComponentInChildren(t);
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type t) => go.GetComponentsInChildren(t);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName) => go.SendMessage(methodName, null);
		public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);

		internal override void DestroyNow()
		{
			if (destroyed) return;
			// A Transform is skipped here without any message, whereas Unity also logs an error
			// when asked to destroy one.
			if (this is Transform) return;  // Unity refuses to destroy a Transform alone
			if (go == null) { destroyed = true; return; }
			PlayerLoop.Destroyed(this);
			go.components.Remove(this);
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		internal bool enabled_flag = true;
		public bool enabled
		{
			get => enabled_flag;
			set
			{
				if (value == enabled_flag) return;
				enabled_flag = value;
				if (this is MonoBehaviour mb && go != null && go.activeInHierarchy) PlayerLoop.EnabledChanged(mb, value);
			}
		}
		public bool isActiveAndEnabled => enabled_flag && go != null && go.activeInHierarchy;
	}
}
