using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UniSeks.Utilities
{
	/// <summary>
	/// Typed reads from decoded JSON tables (numbers arrive as double, arrays as ArrayList).
	/// A missing key or a value that does not convert gives the default.
	/// </summary>
	public static class DictionaryExtensions
	{
		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		private static object Val(IDictionary<string, object> d, string key)
		{
			object v;
			return d.TryGetValue(key, out v) ? v : null;
		}

		private static string ToStr(object v)
		{
			if (v == null || v is string)
				return (string)v;
			if (v is bool)
				return (bool)v ? "true" : "false";
			return Convert.ToString(v, Inv);
		}

		public static string GetString(this IDictionary<string, object> d, string key, string def = null)
		{
			object v = Val(d, key);
			return v == null ? def : ToStr(v);
		}

		public static int GetInt(this IDictionary<string, object> d, string key, int def = 0)
		{
			object v = Val(d, key);
			try { return v == null ? def : Convert.ToInt32(v, Inv); }
			catch (Exception) { return def; }
		}

		public static long GetLong(this IDictionary<string, object> d, string key, long def = 0)
		{
			object v = Val(d, key);
			try { return v == null ? def : Convert.ToInt64(v, Inv); }
			catch (Exception) { return def; }
		}

		public static float GetFloat(this IDictionary<string, object> d, string key, float def = 0f)
		{
			object v = Val(d, key);
			try { return v == null ? def : Convert.ToSingle(v, Inv); }
			catch (Exception) { return def; }
		}

		public static bool GetBool(this IDictionary<string, object> d, string key, bool def = false)
		{
			object v = Val(d, key);
			if (v == null)
				return def;
			if (v is string)
			{
				string s = (string)v;
				return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
			}
			try { return Convert.ToBoolean(v, Inv); }
			catch (Exception) { return def; }
		}

		public static ArrayList GetArray(this IDictionary<string, object> d, string key)
		{
			object v = Val(d, key);
			if (v is ArrayList)
				return (ArrayList)v;
			return v is ICollection && !(v is IDictionary) ? new ArrayList((ICollection)v) : null;
		}

		// The list under key (any collection, e.g. a Graph API result's List<object>); empty when missing.
		public static IEnumerable GetCollection(this IDictionary<string, object> d, string key)
		{
			return Val(d, key) as ICollection ?? new ArrayList();
		}

		public static Dictionary<string, object> GetDict(this IDictionary<string, object> d, string key)
		{
			return Val(d, key) as Dictionary<string, object>;
		}

		// The table under key with every value read as int; empty when the key is missing.
		public static Dictionary<string, int> GetDictionaryInt(this IDictionary<string, object> d, string key)
		{
			var result = new Dictionary<string, int>();
			IDictionary src = Val(d, key) as IDictionary;
			if (src != null)
				foreach (DictionaryEntry e in src)
					result[ToStr(e.Key)] = e.Value == null ? 0 : Convert.ToInt32(e.Value, Inv);
			return result;
		}

		// The table under key with every value read as text; empty when the key is missing.
		public static Dictionary<string, string> GetDictionaryString(this IDictionary<string, object> d, string key)
		{
			var result = new Dictionary<string, string>();
			IDictionary src = Val(d, key) as IDictionary;
			if (src != null)
				foreach (DictionaryEntry e in src)
					result[ToStr(e.Key)] = ToStr(e.Value);
			return result;
		}
	}
}
