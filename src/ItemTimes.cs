/*
 * Tracks when each timed item the player holds runs out. times maps an item id to a list of expiry
 * timestamps, one per unit, kept sorted so index 0 is the next to expire. AddNewItemTime records a
 * unit as it is gained, and RemoveItemTime drops the earliest one. The static Update walks the
 * main player's lists and takes away units whose time has passed. The dictionary, binary and text
 * loaders all rebuild the lists through Add, so the sort order holds after loading.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorteNia.Utilities;

/// <summary>
/// Expiry timestamps of the player's items that have a life_time, one per item held, earliest
/// first. Update removes expired items from the main player.
/// </summary>
public class ItemTimes
{
	public Dictionary<int, List<int>> times = new Dictionary<int, List<int>>();

	/// <summary>
	/// Lists emptied by RemoveItemTime or Update stay in the dictionary, so this checks each list's
	/// count rather than times.Count.
	/// </summary>
	public bool NeedSave()
	{
		foreach (List<int> l in times.Values)
			if (l.Count > 0) return true;
		return false;
	}

	public void AddNewItemTime(int item_id)
	{
		GameItem gi = MainGame.game_data.GetItem(item_id);
		// A life_time of -1 marks an item that never expires; e.g. life_time 3600 at timestamp
		// 1000 stores 4600.
		if (gi == null || gi.life_time == -1) return;
		Add(item_id, GJCommon.current_timestamp + gi.life_time);
	}

	void Add(int item_id, int end)
	{
		List<int> l;
		if (!times.TryGetValue(item_id, out l)) times[item_id] = l = new List<int>();
		l.Add(end);
		// Sorting after each add keeps the earliest expiry at index 0, which RemoveItemTime and
		// Update rely on.
		l.Sort();
	}

	public void RemoveItemTime(int item_id)
	{
		List<int> l;
		if (times.TryGetValue(item_id, out l) && l.Count > 0) l.RemoveAt(0);
	}

	public int GetItemTimeLeft(int item_id, int n)
	{
		List<int> l;
		if (!times.TryGetValue(item_id, out l) || l.Count == 0) return 0;
		// An out-of-range index falls back to the earliest expiry, and the result is clamped at 0
		// once that time has passed.
		if (n < 0 || n >= l.Count) n = 0;
		int left = l[n] - GJCommon.current_timestamp;
		return left < 0 ? 0 : left;
	}

	// Removes every expired item from the main player's resources.
	public static void Update()
	{
		Player p = MainGame.player;
		if (p == null) return;
		int now = GJCommon.current_timestamp;
		bool changed = false;
		foreach (KeyValuePair<int, List<int>> kv in p.items_time.times)
		{
			List<int> l = kv.Value;
			while (l.Count > 0 && l[0] <= now)
			{
				l.RemoveAt(0);
				// The unit is subtracted only while the player still has one; the timestamp is
				// dropped either way.
				if (p.resources.GetItemsCount(kv.Key) > 0) p.resources.Substract(new GameRes(kv.Key, 1));
				changed = true;
			}
		}
		if (changed)
		{
			GameGUI.UpdateHeaderStats();
			p.SetDirty();
		}
	}

	public Dictionary<string, object> ToEncode()
	{
		Dictionary<string, object> d = new Dictionary<string, object>();
		foreach (KeyValuePair<int, List<int>> kv in times)
			if (kv.Value.Count > 0) d[kv.Key.ToString()] = new List<int>(kv.Value);
		return d;
	}

	public void ToDecode(Dictionary<string, object> table)
	{
		times.Clear();
		if (table == null) return;
		foreach (KeyValuePair<string, object> kv in table)
		{
			ArrayList a = kv.Value as ArrayList;
			if (a == null) continue;
			foreach (object o in a) Add(int.Parse(kv.Key), System.Convert.ToInt32(o));
		}
	}

	public void ToBinary(BinaryWriter writer)
	{
		List<int> keys = new List<int>();
		foreach (KeyValuePair<int, List<int>> kv in times)
			if (kv.Value.Count > 0) keys.Add(kv.Key);
		writer.Write((short)keys.Count);
		foreach (int k in keys)
		{
			writer.Write(k);
			writer.Write((short)times[k].Count);
			foreach (int t in times[k]) writer.Write(t);
		}
	}

	public void FromBinary(BinaryReader reader)
	{
		times.Clear();
		int cnt = reader.ReadInt16();
		for (int i = 0; i < cnt; i++)
		{
			int id = reader.ReadInt32();
			int n = reader.ReadInt16();
			for (int j = 0; j < n; j++) Add(id, reader.ReadInt32());
		}
	}

	// Text form "id:t,t;id:t".
	public void FromGJCode(string s)
	{
		times.Clear();
		if (string.IsNullOrEmpty(s)) return;
		foreach (string e in s.Split(';'))
		{
			string[] p = e.Split(':');
			if (p.Length != 2) continue;
			foreach (string t in p[1].Split(','))
				if (t.Length > 0) Add(int.Parse(p[0]), int.Parse(t));
		}
	}
}
