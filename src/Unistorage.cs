using System.Collections.Generic;

/// <summary>
/// The player's loose text values by key (spin and video counters, social flags...). Player writes the
/// values it keeps into its saves and sets them back on load; a missing key reads as "".
/// </summary>
public class Unistorage
{
	private readonly Dictionary<string, string> values = new Dictionary<string, string>();

	public string GetValue(string key)
	{
		string v;
		return values.TryGetValue(key, out v) && v != null ? v : string.Empty;
	}

	public string GetValueOrDefault(string key, string def)
	{
		string v = GetValue(key);
		return v.Length > 0 ? v : def;
	}

	public int GetIntValueOrDefault(string key, int def)
	{
		int v;
		return int.TryParse(GetValue(key), out v) ? v : def;
	}

	public void SetValue(string key, string value)
	{
		values[key] = value;
	}

	// Legacy text save: entries "key=value" joined by '~'.
	public void FromGJCode(string s)
	{
		values.Clear();
		foreach (string entry in s.Split('~'))
		{
			int eq = entry.IndexOf('=');
			if (eq > 0)
				values[entry.Substring(0, eq)] = entry.Substring(eq + 1);
		}
	}
}
