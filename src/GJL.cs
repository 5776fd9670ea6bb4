using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Localisation table of one locale, an asset "Locales/lng_&lt;locale&gt;" (or "lng_&lt;locale&gt;" in the
/// balance bundle). L(key) looks a key up in the table of the current locale; an unknown key gives
/// the key itself.
/// </summary>
public class GJL : ScriptableObject
{
	[Serializable]
	public class Item
	{
		public string key;
		public string text;
	}

	public string locale = string.Empty;
	public List<Item> strings = new List<Item>();

	// Icon characters of the game fonts, put into texts in front of prices.
	public const string CHAR_COINS = "$";
	public const string CHAR_CRI = "#";
	public const string CHAR_LB_TOKEN = "@";

	public const string DEFAULT_LOCALE = "en";
	public static readonly string[] AVAILABLE_LOCALES = { "en", "ru", "de", "fr", "es" };

	// Loaded tables by locale code; filled by AssetsVer.
	public static Dictionary<string, GJL> langs = new Dictionary<string, GJL>();

	private static Dictionary<string, string> table;

	/// <summary>
	/// GameData.override_locale when set, else the device language, else "en" when the game has no
	/// table for it.
	/// </summary>
	public static string GetLocaleCode()
	{
		if (MainGame.game_data != null && !string.IsNullOrEmpty(MainGame.game_data.override_locale))
			return MainGame.game_data.override_locale;
		string code;
		switch (Application.systemLanguage)
		{
			case SystemLanguage.Russian: code = "ru"; break;
			case SystemLanguage.German: code = "de"; break;
			case SystemLanguage.French: code = "fr"; break;
			case SystemLanguage.Spanish: code = "es"; break;
			default: code = DEFAULT_LOCALE; break;
		}
		return Array.IndexOf(AVAILABLE_LOCALES, code) >= 0 ? code : DEFAULT_LOCALE;
	}

	/// <summary>
	/// Makes the table of the current locale the one L reads, loading it from Resources if nobody has;
	/// falls back to English when the locale has no table.
	/// </summary>
	public static void LoadLangugage()
	{
		GJL lng = GetLang(GetLocaleCode());
		if (lng == null) lng = GetLang(DEFAULT_LOCALE);
		table = new Dictionary<string, string>();
		if (lng == null)
		{
			Debug.LogError("GJL: no localisation table loaded");
			return;
		}
		foreach (Item it in lng.strings)
			if (it != null && it.key != null) table[it.key] = it.text;
	}

	private static GJL GetLang(string code)
	{
		GJL lng;
		if (!langs.TryGetValue(code, out lng) || lng == null)
		{
			lng = Resources.Load<GJL>("Locales/lng_" + code);
			if (lng != null) langs[code] = lng;
		}
		return lng;
	}

	public static string L(string key)
	{
		if (key == null) return string.Empty;
		if (table == null) LoadLangugage();
		string s;
		return table.TryGetValue(key, out s) && s != null ? s : key;
	}

	/// <summary>
	/// The text with {0}, {1}... replaced by args.
	/// </summary>
	public static string L(string key, params object[] args)
	{
		return string.Format(L(key), args);
	}

	// The two texts below show while the tables are still being loaded, so they are built in.
	public static string GetLoadingContentString()
	{
		return GetLocaleCode() == "ru" ? "Загрузка данных..." : "Loading content...";
	}

	public static string GetTryingToConnectString()
	{
		return GetLocaleCode() == "ru" ? "Подключение к серверу..." : "Trying to connect to the server...";
	}
}
