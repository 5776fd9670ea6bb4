// Stand-in for the Unity engine (UnityEngine.AssetBundle): a downloaded bundle is a JSON
// object mapping asset names to assets written as in Resources.cs; anything else is not a bundle (null).
using System;
using System.Text.Json;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		JsonElement assets;

		internal static AssetBundle FromBytes(byte[] data)
		{
			try
			{
				JsonElement root = JsonDocument.Parse(data).RootElement;
				return root.ValueKind == JsonValueKind.Object ? new AssetBundle { assets = root } : null;
			}
			catch (JsonException) { return null; }
		}

		public bool Contains(string name) => assets.TryGetProperty(name, out _);
		public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
		public Object LoadAsset(string name, Type type)
		{
			if (!assets.TryGetProperty(name, out JsonElement j)) return null;
			Object o = Resources.FromJson(j, type, name);
			return type.IsInstanceOfType(o) ? o : null;
		}
	}
}
