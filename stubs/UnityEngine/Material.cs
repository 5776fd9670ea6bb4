// Stand-in for the Unity engine (UnityEngine.Material, UnityEngine.Shader): named shader placeholders and material properties kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		// every shader name resolves to one placeholder of that name
		public static Shader Find(string name)
		{
			// Unity's Shader.Find returns null for a name with no such shader, but here every name
			// gets a placeholder, so a caller's null branch never runs.
			if (!found.TryGetValue(name, out Shader s) || s == null) found[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		Dictionary<string, object> props;
		Dictionary<string, object> P => props ?? (props = new Dictionary<string, object>());
		public Shader shader { get; set; }
		public int renderQueue { get; set; }

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source) { shader = source.shader; name = source.name; renderQueue = source.renderQueue; if (source.props != null) props = new Dictionary<string, object>(source.props); }

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		// a property counts as present once it has been set (shaders here declare nothing)
		public bool HasProperty(string name) => props != null && props.ContainsKey(name);
		T Get<T>(string name, T def) => props != null && props.TryGetValue(name, out object v) && v is T t ? t : def;
		public void SetColor(string name, Color value) => P[name] = value;
		public Color GetColor(string name) => Get(name, Color.white);
		public void SetVector(string name, Vector4 value) => P[name] = value;
		public Vector4 GetVector(string name) => Get(name, Vector4.zero);
		public void SetFloat(string name, float value) => P[name] = value;
		public float GetFloat(string name) => Get(name, 0f);
		public void SetInt(string name, int value) => P[name] = (float)value;
		public int GetInt(string name) => (int)Get(name, 0f);
		public void SetTexture(string name, Texture value) => P[name] = value;
		public Texture GetTexture(string name) => Get<Texture>(name, null);
	}
}
