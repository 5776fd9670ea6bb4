/*
 * Keeps a list of progress entries, each identified by an achievement id together with a state,
 * and converts that list to and from three forms: a list of dictionaries, a compact binary stream
 * and a comma-and-colon text string. SetAchievementProgress updates the matching entry or appends
 * a new one. It then marks the entry not uploaded and the list dirty, and reports every entry
 * still not uploaded to GJGameCenter. The dirty flag only controls whether ToGJCode writes
 * anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UniSeks.Utilities;

[Serializable]
public class AchievementsProgress {
	public AchievementsProgress ()
	{
	}

	public List<AchievementsProgressItem> items = new List<AchievementsProgressItem>();
	/// <summary>
	/// Starts true, so the first ToGJCode call writes output; FromGJCode and SetAchievementProgress
	/// set it again.
	/// </summary>
	private bool is_dirty = true;

	public List<object> ToEncode()
	{
		List<object> result = new List<object>();
		foreach (AchievementsProgressItem item in items) {
			result.Add(item.ToEncode());
		}
		return result;
	}

	public void ToBinary(BinaryWriter writer)
	{
		// The count is written as a 16-bit short, and FromBinary reads it back with ReadInt16.
		writer.Write((short)items.Count);
		for (int i = 0, n = items.Count; i < n; i++) {
			items[i].ToBinary(writer);
		}
	}

	public void FromBinary(BinaryReader reader)
	{
		// Read entries are appended to whatever items already holds; the list is not cleared
		// first.
		int count = reader.ReadInt16();
		for (int i = 0; i < count; i++) {
			items.Add(new AchievementsProgressItem(reader));
		}
	}

	public void ToDecode(ArrayList list)
	{
		if (list == null) return;
		// Each element of the list is cast to a dictionary by the foreach, so other element types
		// throw.
		foreach (Dictionary<string, object> table in list) {
			items.Add(new AchievementsProgressItem(table));
		}
	}

	/// <summary>
	/// Writes entries joined by commas, e.g. "3:1:0.5:0,7:0:1:1"; after one write, later calls
	/// append nothing until the list is marked dirty again.
	/// </summary>
	public void ToGJCode(StringBuilder sb)
	{
		if (!is_dirty) return;

		bool first = true;
		foreach (AchievementsProgressItem item in items) {
			if (!first) sb.Append(",");
			sb.Append(item.ToGJCode());
			first = false;
		}
		is_dirty = false;
	}

	public bool FromGJCode(string s)
	{
		// The list is cleared up front, so on a bad part it keeps the entries parsed before it and
		// returns false; an empty string yields an empty list and true without touching the dirty
		// flag.
		items.Clear();
		if (s == string.Empty) return true;

		// RemoveEmptyEntries drops empty pieces, such as one after a trailing comma.
		string[] parts = s.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < parts.Length; i++) {
			AchievementsProgressItem item = new AchievementsProgressItem();
			if (!item.FromGJCode(parts[i])) return false;
			items.Add(item);
		}
		is_dirty = true;
		return true;
	}

	/// <summary>
	/// Linear search that needs both id and state to match; returns null when nothing matches.
	/// </summary>
	public AchievementsProgressItem GetAchievementByID(int id, int state)
	{
		foreach (AchievementsProgressItem item in items) {
			if (item.id == id && item.state == state) return item;
		}
		return null;
	}

	public void SetAchievementProgress(int id, int state, float percent)
	{
		AchievementsProgressItem item = GetAchievementByID(id, state);
		if (item != null) {
			// An unchanged percent returns early, so nothing is marked or reported.
			if (item.percent == percent) return;
			item.percent = percent;
		} else {
			item = new AchievementsProgressItem();
			item.id = id;
			item.percent = percent;
			item.state = state;
			items.Add(item);
		}
		item.uploaded = false;
		is_dirty = true;
		// Upload reports every entry not yet uploaded, not just this one.
		Upload();
	}

	private void ReportAchievementToGameCenter(AchievementsProgressItem item)
	{
		// For example, id 5 and state 2 give "fkach_5_2", and percent 0.757 is sent as 75 because
		// the int cast truncates.
		string ach_id = "fkach_" + item.id + "_" + item.state;
		GJGameCenter.ReportAchievement(ach_id, (int)(item.percent * 100f));
	}

	protected void Upload()
	{
		foreach (AchievementsProgressItem item in items) {
			if (!item.uploaded) ReportAchievementToGameCenter(item);
		}
	}
}

[Serializable]
public class AchievementsProgressItem {
	public int id;
	public int state;
	public float percent;
	public bool uploaded;

	public AchievementsProgressItem ()
	{
	}

	/// <summary>
	/// State and percent fall back to their current values, which are 0 here; uploaded is true only
	/// when "u" reads as 1.
	/// </summary>
	public AchievementsProgressItem(Dictionary<string, object> table)
	{
		id = DictionaryExtensions.GetInt(table, "id");
		state = DictionaryExtensions.GetInt(table, "s", state);
		percent = DictionaryExtensions.GetFloat(table, "p", percent);
		uploaded = DictionaryExtensions.GetInt(table, "u") == 1;
	}

	public AchievementsProgressItem(BinaryReader reader)
	{
		id = reader.ReadInt32();
		// Flag bits: 1 means a state follows, 2 means a percent follows, 4 means uploaded; fields
		// that are not present stay 0.
		byte flags = reader.ReadByte();
		if ((flags & 1) != 0) state = reader.ReadInt32();
		if ((flags & 2) != 0) percent = reader.ReadSingle();
		uploaded = (flags & 4) != 0;
	}

	public Dictionary<string, object> ToEncode()
	{
		Dictionary<string, object> table = new Dictionary<string, object>();
		table.Add("id", id);
		// Zero or false fields are left out, and the dictionary constructor reads them back as 0
		// or false.
		if (state != 0) table.Add("s", state);
		if (percent != 0f) table.Add("p", percent);
		if (uploaded) table.Add("u", 1);
		return table;
	}

	public void ToBinary(BinaryWriter writer)
	{
		writer.Write(id);
		// For example, state 0, percent 0.5 and uploaded give flags 6, and only the float follows
		// the id and flags.
		byte flags = 0;
		if (state != 0) flags |= 1;
		if (percent != 0f) flags |= 2;
		if (uploaded) flags |= 4;
		writer.Write(flags);
		if (state != 0) writer.Write(state);
		if (percent != 0f) writer.Write(percent);
	}

	public string ToGJCode()
	{
		// Invariant culture keeps '.' as the decimal separator, e.g. "5:2:0.75:1", which
		// FromGJCode parses the same way.
		return id + ":" + state + ":" + percent.ToString(CultureInfo.InvariantCulture) + ":" + (uploaded ? "1" : "0");
	}

	public bool FromGJCode(string s)
	{
		// Fewer than three colon-separated parts is logged and rejected; a missing fourth part
		// means not uploaded, and non-numeric fields make Parse throw rather than return false.
		string[] parts = s.Split(new char[] {':'});
		if (parts.Length < 3) {
			Debug.LogError("AchievementsProgressItem.FromGJCode error: " + s);
			return false;
		}
		id = int.Parse(parts[0]);
		state = int.Parse(parts[1]);
		percent = float.Parse(parts[2], CultureInfo.InvariantCulture);
		uploaded = parts.Length > 3 && parts[3] == "1";
		return true;
	}
}
