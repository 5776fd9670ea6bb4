/*
 * Turns a bonus spec string into weighted GameResVariation entries and draws random amounts or
 * items from them. The list is not serialized, so each draw method rebuilds it from bonuses_str on
 * first use whenever it is empty. Numeric draws and one-of item draws walk cumulative chances and
 * take the first entry reached, while set-of item draws roll every entry independently.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
[Serializable]
public class GameResBonus
{
	[SerializeField] public bool is_set_of;
	[NonSerialized]
	public List<GameResVariation> bonuses = new List<GameResVariation>();
	[SerializeField]
	public string bonuses_str = string.Empty;
	public GameResBonus()
	{
		bonuses = new List<GameResVariation>();
	}
	/// <summary>
	/// Expects entries like "5:10,30;20,70": min[:max], then a percent chance divided by 100,
	/// giving a 5–10 range at 0.3 and a fixed 20 at 0.7. A malformed entry logs and stops parsing,
	/// keeping the entries already added; non-numeric parts throw from Parse.
	/// </summary>
	public void ParseResVariationFromString()
	{
		string[] splited_var = bonuses_str.Split(';');
		foreach (string s in splited_var)
		{
			if (s.Length == 0)
				continue;
			GameResVariation gvar = new GameResVariation();
			string[] stat = s.Split(',');
			if (stat.Length != 2)
			{
				Debug.LogError("Error parsing game res variation: " + bonuses_str);
				return;
			}
			string[] vars = stat[0].Split(':');
			if (vars.Length > 2)
			{
				Debug.LogError("Error parsing game res variation: " + bonuses_str);
				return;
			}
			gvar.min = int.Parse(vars[0]);
			if (vars.Length == 1)
				gvar.max = gvar.min;
			else
				gvar.max = int.Parse(vars[1]);
			gvar.chance = float.Parse(stat[1]) / 100;
			bonuses.Add(gvar);
		}

			
	}
	public int GetValue()
	{
		if (bonuses.Count == 0)
		{
			if (bonuses_str.Length > 0)
			{
				Debug.LogWarning(bonuses_str);
				ParseResVariationFromString();
			}
			else
				return 0;
		}
		Debug.Log(bonuses.Count);
		System.Random rand_gen = new System.Random();
		// With chances 0.3 and 0.7 and rand 0.45, the first running total of 0.3 is too low and
		// the second entry (total 1.0) is picked; if all chances sum below rand, val stays 0.
		float rand = rand_gen.Next(1000000) / 1000000f;
		float accum_chance = 0;
		int val = 0;
		foreach (GameResVariation gvar in bonuses)
		{
			accum_chance += gvar.chance;
			if (rand <= accum_chance)
			{
				val = gvar.GetValue();
				break;
			}
		}
		return val;
	}
	ItemsCount GetItemIdValueOneOf()
	{
		if (bonuses.Count == 0)
		{
			if (bonuses_str.Length > 0)
				GameRes.ParseItemsBonusFromString(bonuses_str, this, is_set_of);
			else
				return null;
		}
		System.Random rand_gen = new System.Random();
		float rand = rand_gen.Next(1000000) / 1000000f;
		float accum_chance = 0;
		ItemsCount id2val = null;
		foreach (GameResVariation gvar in bonuses)
		{
			accum_chance += gvar.chance;
			if (rand <= accum_chance)
			{
				id2val = gvar.GetItemIdValue();
				break;
			}
		}
		return id2val;
	}
	List<ItemsCount> GetItemIdValueSetOf()
	{
		List<ItemsCount> result = new List<ItemsCount>();
		if (bonuses.Count == 0)
		{
			if (bonuses_str.Length > 0)
				GameRes.ParseItemsBonusFromString(bonuses_str, this, is_set_of);
			else
				return result;
		}
		System.Random rand_gen = new System.Random();
		float rand;
		ItemsCount id2val;
		foreach (GameResVariation gvar in bonuses)
		{
			rand = rand_gen.Next(1000000) / 1000000f;
			// Each entry is kept with its own probability, so the result may be empty or hold
			// several items.
			if (rand <= gvar.chance)
			{
				id2val = gvar.GetItemIdValue();
				result.Add(id2val);
			}
		}
		return result;
	}
	public List<ItemsCount> GetItemIdValue(bool set_of)
	{
		List<ItemsCount> result = new List<ItemsCount>();
		if (set_of)
		{
			List<ItemsCount> lic = GetItemIdValueSetOf();
			foreach (ItemsCount s in lic)
			{
				result.Add(s);
			}
		}
		else
		{
			// A one-of draw adds a single element, which is null when no entry is reached or
			// nothing is configured.
			result.Add(GetItemIdValueOneOf());
		}
		return result;
	}
}
