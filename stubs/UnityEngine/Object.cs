// Stand-in for the Unity engine (UnityEngine.Object): base of every engine object; name, instance id,
// Instantiate (deep clone of a GameObject hierarchy with inner references remapped), Destroy at the end of the
// frame, and Unity's "destroyed object == null" semantics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int next_id;
		internal int id = ++next_id;
		internal bool destroyed;
		string obj_name = "";

		public virtual string name { get => obj_name; set => obj_name = value; }
		public int GetInstanceID() => id;
		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object o) => o is Object ob ? this == ob : o == null && destroyed;
		public override int GetHashCode() => id;

		static bool IsNull(Object o) => o is null || o.destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static Object Instantiate(Object original) => Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj)) PlayerLoop.ScheduleDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
		/// <summary>
		/// This stub's body is empty and marks nothing, whereas Unity keeps the target's root
		/// object alive when a new scene is loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static Object FindObjectOfType(Type type) { foreach (Object o in PlayerLoop.SceneObjects(type)) return o; return null; }
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>(PlayerLoop.SceneObjects(type));
			var a = (Object[])Array.CreateInstance(type, list.Count);
			list.CopyTo(a);
			return a;
		}
		public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));

		// Destruction proper (end of frame or immediate); GameObject and Component override it.
		internal virtual void DestroyNow() { destroyed = true; }

		static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object copy = NewInstance(original.GetType());
				CopyFields(original, copy, null);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so) so.Created();
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject go = src.CloneTree(null, map);
			foreach (var kv in map) CopyFields(kv.Key, kv.Value, map);
			go.name = src.name + "(Clone)";
			if (pos.HasValue) go.transform.position = pos.Value;
			if (rot.HasValue) go.transform.rotation = rot.Value;
			go.EnterScene();
			return map[original];
		}

		internal static Object NewInstance(Type t)
		{
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return (Object)Activator.CreateInstance(t, true);
			var o = (Object)RuntimeHelpers.GetUninitializedObject(t);
			o.id = ++next_id;
			o.obj_name = "";
			if (o is Behaviour b) b.enabled_flag = true;
			return o;
		}

		// Copies the fields below the object model's own bookkeeping: every field of an engine or plug-in stand-in
		// type (their native state), the serialised fields (Unity's rules) of a game type; references into the clone
		// are remapped.
		internal static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			to.obj_name = from.obj_name;
			for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(GameObject) && t != typeof(Transform); t = t.BaseType)
			{
				bool stand_in = Serialization.IsStandIn(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (stand_in || Serialization.IsSerialized(f))
						f.SetValue(to, CloneValue(f.GetValue(from), map));
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map) => v is Object o && map != null && map.TryGetValue(o, out var r) ? r : v;

		// Deep copy of serialised data (arrays, lists, plain classes); engine objects are remapped or shared.
		static object CloneValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object) return Remap(v, map);
			Type t = v.GetType();
			if (v is Array a)
			{
				var c = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) c.SetValue(CloneValue(a.GetValue(i), map), i);
				return c;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) l.Add(CloneValue(e, map));
				return l;
			}
			if (Serialization.IsStandIn(t) || typeof(Delegate).IsAssignableFrom(t) || t.Namespace != null && t.Namespace.StartsWith("System")) return v;
			object n = Serialization.New(t);
			foreach (FieldInfo f in Serialization.Fields(t)) f.SetValue(n, CloneValue(f.GetValue(v), map));
			return n;
		}
	}
}
