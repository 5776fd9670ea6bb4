/*
 * Adds typed reads on string-keyed object dictionaries by forwarding each call unchanged, key and
 * default included, to the same-named method of the class aliased as E and returning its result.
 */
using System.Collections;
using System.Collections.Generic;
using E = UniSeks.Utilities.DictionaryExtensions;

namespace NorteNia.Utilities
{
	// The same typed reads as UniSeks.Utilities.DictionaryExtensions, for the files that import this namespace.
	public static class DictionaryExtensions
	{
		/// <summary>
		/// The defaults declared here are what gets handed to E when a caller omits one, so
		/// changing them changes the default for every caller that imports this namespace.
		/// </summary>
		public static string GetString(this IDictionary<string, object> d, string key, string def = null) { return E.GetString(d, key, def); }
		public static int GetInt(this IDictionary<string, object> d, string key, int def = 0) { return E.GetInt(d, key, def); }
		public static long GetLong(this IDictionary<string, object> d, string key, long def = 0) { return E.GetLong(d, key, def); }
		public static float GetFloat(this IDictionary<string, object> d, string key, float def = 0f) { return E.GetFloat(d, key, def); }
		public static bool GetBool(this IDictionary<string, object> d, string key, bool def = false) { return E.GetBool(d, key, def); }
		/// <summary>
		/// The collection reads take no default, so whatever E returns for an absent key reaches
		/// the caller as is.
		/// </summary>
		public static ArrayList GetArray(this IDictionary<string, object> d, string key) { return E.GetArray(d, key); }
		public static IEnumerable GetCollection(this IDictionary<string, object> d, string key) { return E.GetCollection(d, key); }
		public static Dictionary<string, object> GetDict(this IDictionary<string, object> d, string key) { return E.GetDict(d, key); }
		public static Dictionary<string, int> GetDictionaryInt(this IDictionary<string, object> d, string key) { return E.GetDictionaryInt(d, key); }
		public static Dictionary<string, string> GetDictionaryString(this IDictionary<string, object> d, string key) { return E.GetDictionaryString(d, key); }
	}
}
