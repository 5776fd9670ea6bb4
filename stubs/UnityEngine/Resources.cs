// Stand-in for the Unity engine (UnityEngine.Resources, UnityEngine.TextAsset): assets are read from
// <Resources.Root>/<path>.json (Root is a public setter for the host, not in Unity; default <app dir>/Resources).
// A loaded asset is cached: the same path gives the same object, as in Unity.
//
// Data asset (ScriptableObject or other data class): {"$type":"GameData", "field":value, ...}
//   "$type" is optional when the caller names the type; fields follow Unity's rules (public or [SerializeField],
//   not [NonSerialized]); nested classes are objects, arrays and List<T> are arrays, enums an int or a name,
//   Vector2/3/4, Quaternion, Color, Rect an array [x, y, ...] or an object {"x":..}.
// Prefab (GameObject; also the default for an untyped Load of a file without "$type"):
//   {"name":"Quest Icon Prefab", "active":true, "layer":0, "tag":"Untagged",
//    "position":[x,y,z], "rotation":[ex,ey,ez], "scale":[x,y,z],       (local; rotation as Euler degrees)
//    "components":[{"type":"ClassName", "enabled":true, "field":value, ...}],
//    "children":[{...a GameObject like this one...}]}
//   Component types are looked up by class name (or full name) in the loaded non-framework assemblies; engine and plug-in stand-in types
//   (Camera, exSprite...) take their public or [SerializeField] fields and settable public properties by name.
// A field holding an engine object: "Some/Path" loads that resource with the field's type; {"ref":"Child/Sub"}
//   is an object of the same prefab by path from its root ("" = the root), giving the GameObject, or its
//   component of the field's type, or of {"ref":..., "component":"ClassName"}.
// TextAsset: <path>.txt, .json, .bytes, .xml or .csv, read as is.
// Art (textures, materials, shaders, audio clips, fonts, atlases: engine or plug-in types) with no file: a blank
// placeholder named after the path. A game data type or a prefab with no file: null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		// An asset read from a file is kept by its path, a placeholder by path and type. Asked for a component
		// type, a prefab answers with its root's component.
		public static Object Load(string path, Type type)
		{
			string key = path + "|" + type.FullName;
			Object Pick(Object o) => o is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : type.IsInstanceOfType(o) ? o : null;
			lock (cache)
			{
				if (cache.TryGetValue(path, out Object hit) && hit && Pick(hit) != null) return Pick(hit);
				if (cache.TryGetValue(key, out hit) && hit) return hit;
			}
			Object o = Read(path, type, out bool file);
			lock (cache) if (o != null) cache[file ? path : key] = o;
			return o == null ? null : Pick(o);
		}

		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
		internal static void Clear() { lock (cache) cache.Clear(); }

		static Object Read(string path, Type type, out bool from_file)
		{
			string file = Path.Combine(Root, path);
			string name = Path.GetFileName(path);
			from_file = false;
			if (typeof(TextAsset).IsAssignableFrom(type))
			{
				foreach (string ext in new[] { ".txt", ".json", ".bytes", ".xml", ".csv" })
					if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = name };
				return new TextAsset(new byte[0]) { name = name };
			}
			from_file = File.Exists(file + ".json");
			if (!from_file)
			{
				bool art = type.Assembly == typeof(Object).Assembly ? type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && type != typeof(ScriptableObject)
					: type.Assembly.GetName().Name == "Plugins";
				if (!art) return null;
				Object p = Object.NewInstance(type);
				p.name = name;
				return p;
			}
			using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file + ".json"), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
			return FromJson(doc.RootElement, type, name);
		}

		// An asset from its JSON (also used for asset bundle entries).
		internal static Object FromJson(JsonElement json, Type type, string name)
		{
			Type t = json.ValueKind == JsonValueKind.Object && json.TryGetProperty("$type", out JsonElement tn) ? FindType(tn.GetString()) : null;
			if (t == null) t = type == typeof(Object) || typeof(Component).IsAssignableFrom(type) ? typeof(GameObject) : type;
			if (t == typeof(GameObject)) return Prefab(json, name);
			Object o = Object.NewInstance(t);
			o.name = name;
			if (Serialization.IsStandIn(t)) Serialization.SetMembers(o, json, Asset);
			else Serialization.Fill(o, json, Asset);
			if (o is ScriptableObject so) so.Created();
			return o;
		}

		static Object Asset(JsonElement v, Type t) => v.ValueKind == JsonValueKind.String ? Load(v.GetString(), t) : null;

		internal static Type FindType(string name)
		{
			lock (types)
			{
				if (types.TryGetValue(name, out Type t)) return t;
				foreach (Assembly a in System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Resources).Assembly).Assemblies)  // this app's load
				{
					string an = a.GetName().Name;
					if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "netstandard" || an == "mscorlib") continue;
					Type[] all;
					try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = Array.FindAll(e.Types, x => x != null); }
					foreach (Type x in all) if (x.Name == name || x.FullName == name) { t = x; break; }
					if (t != null) break;
				}
				if (t != null) types[name] = t;  // not found: maybe its assembly is not loaded yet
				return t;
			}
		}


		// Builds the template out of the scene, then fills the fields once every object of it exists.
		static GameObject Prefab(JsonElement json, string name)
		{
			var fills = new List<(Component, JsonElement)>();
			GameObject root = Node(json, null, fills);
			if (!json.TryGetProperty("name", out _)) root.name = name;
			Object Ref(JsonElement v, Type t)
			{
				if (v.ValueKind != JsonValueKind.Object) return Asset(v, t);
				string path = v.GetProperty("ref").GetString();
				Transform tr = path.Length == 0 ? root.transform : root.transform.Find(path);
				if (tr == null) return null;
				if (v.TryGetProperty("component", out JsonElement cn)) return tr.gameObject.GetComponent(FindType(cn.GetString()));
				return typeof(Component).IsAssignableFrom(t) ? tr.gameObject.GetComponent(t) : tr.gameObject;
			}
			foreach (var (c, j) in fills)
			{
				if (Serialization.IsStandIn(c.GetType())) Serialization.SetMembers(c, j, Ref);
				else Serialization.Fill(c, j, Ref);
			}
			return root;
		}

		static GameObject Node(JsonElement j, Transform parent, List<(Component, JsonElement)> fills)
		{
			var g = new GameObject(j.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject", false);
			if (j.TryGetProperty("active", out JsonElement a)) g.active_self = a.GetBoolean();
			if (j.TryGetProperty("layer", out JsonElement l)) g.layer = l.GetInt32();
			if (j.TryGetProperty("tag", out JsonElement tg)) g.tag = tg.GetString();
			Transform t = g.transform;
			if (j.TryGetProperty("position", out JsonElement p)) t.local_pos = (Vector3)Serialization.Read(p, typeof(Vector3), null);
			if (j.TryGetProperty("rotation", out JsonElement r)) t.local_rot = Quaternion.Euler((Vector3)Serialization.Read(r, typeof(Vector3), null));
			if (j.TryGetProperty("scale", out JsonElement s)) t.local_scale = (Vector3)Serialization.Read(s, typeof(Vector3), null);
			if (parent != null) { t.parent_tr = parent; parent.children.Add(t); }
			if (j.TryGetProperty("components", out JsonElement cs))
				foreach (JsonElement cj in cs.EnumerateArray())
				{
					string tn = cj.GetProperty("type").GetString();
					Type ct = FindType(tn) ?? throw new TypeLoadException("Prefab " + g.name + ": no component type " + tn);
					Component c = ct == typeof(Transform) ? t : g.AddComponent(ct);
					if (c is Behaviour b && cj.TryGetProperty("enabled", out JsonElement en)) b.enabled_flag = en.GetBoolean();
					fills.Add((c, cj));
				}
			if (j.TryGetProperty("children", out JsonElement ch))
				foreach (JsonElement cj in ch.EnumerateArray()) Node(cj, t, fills);
			return g;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] data) { this.data = data; }
		public string text => Encoding.UTF8.GetString(data);
		public byte[] bytes => data;
	}
}
