// Stand-in for the Unity engine (UnityEngine.Camera): projection math only, nothing is drawn. Screen origin is bottom-left;
// an orthographic camera sees 2*orthographicSize world units vertically around its transform's position, looking along +z.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public sealed class Camera : Behaviour
	{
		float aspect_set = -1f;

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		// viewport rectangle in normalised screen coordinates
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public Rect pixelRect
		{
			get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		public float aspect
		{
			get { if (aspect_set > 0f) return aspect_set; Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
			set => aspect_set = value;
		}

		// camera space: x right, y up, z forward (distance in front of the camera)
		Vector3 ToCamera(Vector3 w) => Quaternion.Inverse(transform.rotation) * (w - transform.position);
		Vector3 FromCamera(Vector3 c) => transform.position + transform.rotation * c;
		// half extents of the view at camera-space depth z
		Vector2 Half(float z)
		{
			float h = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = ToCamera(position); Vector2 h = Half(c.z);
			return new Vector3((c.x / h.x + 1f) * 0.5f, (c.y / h.y + 1f) * 0.5f, c.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 h = Half(position.z);
			return FromCamera(new Vector3((position.x * 2f - 1f) * h.x, (position.y * 2f - 1f) * h.y, position.z));
		}
		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		bool Usable => enabled && gameObject != null && gameObject.activeInHierarchy;
		static Camera main_cache;
		static int main_frame = -1;

		// the first enabled camera tagged "MainCamera", else the first enabled camera
		public static Camera main
		{
			get
			{
				if (main_frame == Time.frameCount && main_cache != null && main_cache.Usable) return main_cache;
				Camera first = null, tagged = null;
				foreach (Camera c in allCameras)
				{
					if (first == null) first = c;
					if (c.CompareTag("MainCamera")) { tagged = c; break; }
				}
				main_cache = tagged ?? first;
				main_frame = Time.frameCount;
				return main_cache;
			}
		}
		public static Camera[] allCameras
		{
			get
			{
				var l = new List<Camera>();
				foreach (Camera c in FindObjectsOfType<Camera>()) if (c.Usable) l.Add(c);
				return l.ToArray();
			}
		}
	}
}
