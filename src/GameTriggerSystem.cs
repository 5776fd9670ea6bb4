using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorteNia.Utilities;

/// <summary>
/// The player's triggers: one instance per distinct trigger definition (GameTrigger.IsEqualTo),
/// linked to the quests that start from it. CheckGameTrigger re-reads the matching triggers so
/// that an off-to-on change starts the linked quests.
/// </summary>
public class GameTriggerSystem
{
	public List<GameTrigger> ingame_trigger = new List<GameTrigger>();

	public GameTrigger GetTrigger(GameTrigger trigger)
	{
		foreach (GameTrigger t in ingame_trigger)
			if (t.IsEqualTo(trigger)) return t;
		return null;
	}

	// Returns the player's copy of the trigger, adding a clone first when there is none.
	public GameTrigger TryToAddTrigerIfItAlreadyExistThenJustLink(GameTrigger trigger)
	{
		GameTrigger t = GetTrigger(trigger);
		if (t == null)
		{
			t = trigger.Clone();
			ingame_trigger.Add(t);
		}
		return t;
	}

	public void CheckGameTrigger(int type)
	{
		CheckGameTrigger(type, -1);
	}

	// obj_id -1 checks every trigger of the type.
	public void CheckGameTrigger(int type, int obj_id)
	{
		GameTrigger[] copy = ingame_trigger.ToArray();
		foreach (GameTrigger t in copy)
		{
			if (!t.IsEqualTo(type, obj_id)) continue;
			bool on = t.is_on; // reading re-evaluates and fires the linked quests on a change
		}
	}

	public void ClearAllTriggersLink()
	{
		foreach (GameTrigger t in ingame_trigger) t.linked_quest.Clear();
	}

	// {"<type>": [trigger, ...], ...}
	public Dictionary<string, object> ToEncode()
	{
		Dictionary<string, object> d = new Dictionary<string, object>();
		foreach (GameTrigger t in ingame_trigger)
		{
			object l;
			if (!d.TryGetValue(t.type.ToString(), out l)) d[t.type.ToString()] = l = new List<object>();
			((List<object>)l).Add(t.ToEncode());
		}
		return d;
	}

	public void ToDecode(Dictionary<string, object> table)
	{
		ingame_trigger.Clear();
		if (table == null) return;
		foreach (KeyValuePair<string, object> kv in table)
		{
			ArrayList a = kv.Value as ArrayList;
			if (a == null) continue;
			int type = int.Parse(kv.Key);
			foreach (object o in a)
			{
				Dictionary<string, object> td = o as Dictionary<string, object>;
				if (td != null) ingame_trigger.Add(new GameTrigger(type, td));
			}
		}
	}

	public void ToBinary(BinaryWriter writer)
	{
		writer.Write((short)ingame_trigger.Count);
		foreach (GameTrigger t in ingame_trigger)
		{
			writer.Write((short)t.type);
			t.ToBinary(writer);
		}
	}

	public void FromBinary(BinaryReader reader)
	{
		ingame_trigger.Clear();
		int cnt = reader.ReadInt16();
		for (int i = 0; i < cnt; i++)
		{
			int type = reader.ReadInt16();
			ingame_trigger.Add(new GameTrigger(type, reader));
		}
	}

	// Triggers in GameTrigger.ToGJCode form, separated by '}'.
	public bool FromGJCode(string s)
	{
		ingame_trigger.Clear();
		foreach (string e in s.Split('}'))
		{
			if (e.Length == 0) continue;
			GameTrigger t = new GameTrigger();
			if (!t.FromGJCode(e)) return false;
			ingame_trigger.Add(t);
		}
		return true;
	}
}
