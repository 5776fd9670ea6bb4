// Stand-in for the Unity engine (UnityEngine.Renderer, MeshRenderer, Mesh, MeshFilter): keep what the game sets; nothing is drawn.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] shared;
		Material[] owned;             // per-renderer copies made by `material`/`materials`

		public bool enabled { get; set; } = true;
		public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get => shared != null && shared.Length > 0 ? shared[0] : null;
			set { shared = new[] { value }; owned = null; }
		}
		// Like Unity, the first read copies the shared material for this renderer (a blank one when there is none).
		public Material material
		{
			get { return materials.Length > 0 ? owned[0] : null; }
			set { sharedMaterial = value; owned = new[] { value }; }
		}
		public Material[] materials
		{
			get
			{
				if (owned == null)
				{
					if (shared == null || shared.Length == 0) shared = new[] { new Material(Shader.Find("Standard")) };
					owned = Array.ConvertAll(shared, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
				}
				return owned;
			}
			set { shared = (Material[])value.Clone(); owned = (Material[])value.Clone(); }
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class Mesh : Object
	{
		public Mesh() { }
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public void RecalculateBounds() { }
		// flat normals: each triangle's face normal, averaged per vertex
		public void RecalculateNormals()
		{
			var n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}
}
