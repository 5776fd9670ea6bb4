using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Resource and asset-bundle loading, hashing and small device/debug helpers.
/// </summary>
public class GJCommons
{
	public static T LoadResource<T>(string path) where T : UnityEngine.Object
	{
		T res = Resources.Load<T>(path);
		if (res == null)
			Debug.LogWarning("GJCommons.LoadResource: resource '" + path + "' (" + typeof(T).Name + ") not found");
		return res;
	}

	/// <summary>
	/// Loads an ex2D atlas, preferring its "_ETC" or "_PVR" variant when the device uses that texture
	/// format, and falling back to the plain one.
	/// </summary>
	public static exAtlas LoadAtlasResource(string path, bool pvr, bool etc)
	{
		exAtlas a = null;
		if (etc) a = Resources.Load<exAtlas>(path + "_ETC");
		if (a == null && pvr) a = Resources.Load<exAtlas>(path + "_PVR");
		if (a == null) a = Resources.Load<exAtlas>(path);
		if (a == null) Debug.LogError("GJCommons.LoadAtlasResource: atlas '" + path + "' not found");
		return a;
	}

	public static T LoadAssetOfType<T>(AssetBundle bundle, string name) where T : UnityEngine.Object
	{
		if (bundle == null) return null;
		T res = bundle.LoadAsset<T>(name);
		if (res == null)
			Debug.LogError("GJCommons.LoadAssetOfType: '" + name + "' (" + typeof(T).Name + ") not found in bundle");
		return res;
	}

	/// <summary>
	/// Wraps a downloaded picture into a one-sprite ex2D atlas (sprite index 0).
	/// </summary>
	public static GJAtlasFromWWW LoadSpriteFromWWWToAtlas(WWW www)
	{
		if (www == null || www.error != null) return null;
		Texture2D tex = www.texture;
		if (tex == null) return null;
		exAtlas atlas = ScriptableObject.CreateInstance<exAtlas>();
		atlas.name = tex.name = "www_" + www.url;
		atlas.texture = tex;
		atlas.material = new Material(Shader.Find(GJCommon.DEFAULT_SHADER_NAME));
		atlas.material.mainTexture = tex;
		atlas.elements.Add(new exAtlas.Element { name = atlas.name, coords = new Rect(0, 0, 1, 1), originalWidth = tex.width, originalHeight = tex.height });
		return new GJAtlasFromWWW(atlas, Vector2.one);
	}

	/// <summary>
	/// MD5 of the UTF-8 bytes as 32 lowercase hex digits.
	/// </summary>
	public static string MD5Sum(string s)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? string.Empty));
			var sb = new StringBuilder(32);
			foreach (byte b in hash) sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}

	/// <summary>
	/// False on the weakest device the game knows (the first iPad), which skips ambient sound,
	/// offers and presets.
	/// </summary>
	public static bool IsDeviceSupported()
	{
		return MainGame.prefs == null || !MainGame.prefs.is_ipad_1;
	}

	public static string GetFunctionName(Delegate d)
	{
		if (d == null) return "null";
		return (d.Method.DeclaringType != null ? d.Method.DeclaringType.Name + "." : string.Empty) + d.Method.Name;
	}
}
