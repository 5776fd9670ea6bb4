// Stand-in for the Unity engine (UnityEngine.Transform): position, rotation and scale of a GameObject relative to
// its parent; world values are composed through the parent chain (translate * rotate * scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 local_pos = Vector3.zero, local_scale = Vector3.one;
		internal Quaternion local_rot = Quaternion.identity;
		internal Transform parent_tr;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get => local_pos; set => local_pos = value; }
		public Quaternion localRotation { get => local_rot; set => local_rot = value; }
		public Vector3 localScale { get => local_scale; set => local_scale = value; }
		public Vector3 localEulerAngles { get => local_rot.eulerAngles; set => local_rot = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => parent_tr == null ? local_pos : parent_tr.TransformPoint(local_pos);
			set => local_pos = parent_tr == null ? value : parent_tr.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parent_tr == null ? local_rot : parent_tr.rotation * local_rot;
			set => local_rot = parent_tr == null ? value : Quaternion.Inverse(parent_tr.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parent_tr == null ? local_scale : Vector3.Scale(parent_tr.lossyScale, local_scale);
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = local_pos + local_rot * Vector3.Scale(local_scale, p);
			return parent_tr == null ? v : parent_tr.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = (parent_tr == null ? p : parent_tr.InverseTransformPoint(p)) - local_pos;
			v = Quaternion.Inverse(local_rot) * v;
			return new Vector3(Div(v.x, local_scale.x), Div(v.y, local_scale.y), Div(v.z, local_scale.z));
		}
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public void Rotate(Vector3 eulers) => local_rot = local_rot * Quaternion.Euler(eulers);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

		public Transform parent { get => parent_tr; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		/// <summary>
		/// Nothing stops the new parent from being this transform or one below it, while Unity
		/// refuses such a parent.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parent_tr) return;
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			if (parent_tr != null) parent_tr.children.Remove(this); else if (go.in_scene) PlayerLoop.roots.Remove(go);
			parent_tr = p;
			if (p != null) p.children.Add(this); else if (go.in_scene) PlayerLoop.roots.Add(go);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				local_scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			if (p != null && p.go.in_scene != go.in_scene && !go.in_scene) go.EnterScene();
			else if (was != go.activeInHierarchy) PlayerLoop.ActivationChanged(go, !was);
		}

		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		// Finds a child by name, or by a "a/b/c" path of names below this transform.
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
	}
}
