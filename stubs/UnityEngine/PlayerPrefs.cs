// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): int, float and string values by key, loaded lazily
// from <Application.persistentDataPath>/PlayerPrefs.json and written there by Save() (also on quit and pause).
// File format: {"ints":{"k":1}, "floats":{"k":1.5}, "strings":{"k":"v"}}.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}
		static Store store;
		static readonly object gate = new object();
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Store S
		{
			get
			{
				if (store == null)
					store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
				return store;
			}
		}
		internal static void Reset() { lock (gate) store = null; }

		/// <summary>
		/// Any thread may call these under the lock, while Unity lets PlayerPrefs be called only
		/// from the main thread.
		/// </summary>
		public static bool HasKey(string key) { lock (gate) return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (gate) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); } }

		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) { lock (gate) return S.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) { lock (gate) return S.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) { lock (gate) return S.strings.TryGetValue(key, out string v) ? v : defaultValue; }

		// A key holds one value: setting it with another type replaces the old one.
		public static void SetInt(string key, int value) { lock (gate) { DeleteKey(key); S.ints[key] = value; } }
		public static void SetFloat(string key, float value) { lock (gate) { DeleteKey(key); S.floats[key] = value; } }
		public static void SetString(string key, string value) { lock (gate) { DeleteKey(key); S.strings[key] = value; } }

		public static void Save()
		{
			lock (gate)
			{
				if (store == null) return;
				File.WriteAllText(FilePath, JsonSerializer.Serialize(store, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
			}
		}
	}
}
