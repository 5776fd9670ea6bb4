using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorteNia.Utilities;

/// <summary>
/// The player's active quests (or, in PlayerAch, achievements) with the ids of done and expired
/// ones. Quests start from their start triggers (CheckTriggerQuest), from scripts, items and
/// presets (AddQuestByID); CheckQuestObjective counts events into the objectives and completes a
/// quest once all of them pass. Achievements instead open NewAchievement for each objective
/// (star) reached.
/// </summary>
[Serializable]
public class PlayerQuests
{
	public List<Quest> quests = new List<Quest>();
	public List<int> quest_done = new List<int>();
	public List<int> quest_expired = new List<int>();
	public bool is_achievments;

	[NonSerialized] List<int> delayed = new List<int>();

	public QuestDescription GetDescription(int id)
	{
		return is_achievments ? MainGame.game_data.GetAch(id) : MainGame.game_data.GetQuest(id);
	}

	#region state queries
	public Quest GetQuest(int id)
	{
		foreach (Quest q in quests)
			if (q.id == id) return q;
		return null;
	}

	public bool IsQuestActive(int id) { return GetQuest(id) != null; }
	public bool IsQuestComplete(int id) { return quest_done.Contains(id); }
	public bool IsQuestExp(int id) { return quest_expired.Contains(id); }
	public bool QuestIsAlreadyTake(int id) { return IsQuestActive(id) || IsQuestComplete(id); }

	public bool IsQuestObjectiveComplete(int quest_id, int obj_n)
	{
		Quest q = GetQuest(quest_id);
		return q != null && q.description != null && obj_n < q.progress.Count && q.IsObjectiveReady(obj_n);
	}

	// Market orders that an active quest asks to be made (objective ACT_MARKET_ORDER_GARANT).
	public List<MarketOrderPrice> GetGarantMarketOrder()
	{
		List<MarketOrderPrice> res = new List<MarketOrderPrice>();
		foreach (Quest q in quests)
		{
			if (q.description == null) continue;
			for (int i = 0; i < q.description.objectives.Count; i++)
			{
				QuestObjective o = q.description.objectives[i];
				if (o.type != QuestObjective.ACT_MARKET_ORDER_GARANT || q.IsObjectiveReady(i)) continue;
				foreach (int id in o.target_id)
				{
					MarketOrderPrice mo = MainGame.game_data.GetMarketOrder(id);
					if (mo != null && !res.Contains(mo)) res.Add(mo);
				}
			}
		}
		return res;
	}
	#endregion

	#region start
	// Links every quest not yet taken to its start triggers and drops quests missing from the data.
	public void InitQuestSystem()
	{
		quests.RemoveAll(q => q.description == null);
		foreach (QuestDescription d in MainGame.game_data.quest_description)
		{
			if (d.ignore || QuestIsAlreadyTake(d.id) || IsQuestExp(d.id)) continue;
			foreach (GameTrigger t in d.start_triggers)
			{
				GameTrigger pt = MainGame.player.triggers.TryToAddTrigerIfItAlreadyExistThenJustLink(t);
				if (!pt.linked_quest.Contains(d.id)) pt.linked_quest.Add(d.id);
			}
		}
	}

	// Runs once the game has started: drops expired quests, starts the quests whose triggers
	// already hold and re-checks the objectives of the active ones.
	public void DoFinalQuestsInit()
	{
		foreach (Quest q in quests.ToArray())
			if (q.description != null) q.IsQuestLifeTimeOk();
		foreach (QuestDescription d in MainGame.game_data.quest_description)
			TryStartQuest(d);
		foreach (Quest q in quests.ToArray())
		{
			if (!quests.Contains(q) || q.description == null) continue;
			q.CheckForExpansionOrb(MainGame.player.GetCurrentMap());
			q.CheckStartObjectives();
			TryComplete(q);
		}
		QuestBar.Redraw();
	}

	public void CheckTriggerQuest(List<int> quest_ids)
	{
		foreach (int id in quest_ids.ToArray())
		{
			QuestDescription d = GetDescription(id);
			if (d != null) TryStartQuest(d);
		}
	}

	void TryStartQuest(QuestDescription d)
	{
		if (d.ignore || QuestIsAlreadyTake(d.id) || IsQuestExp(d.id) || d.start_triggers.Count == 0) return;
		foreach (GameTrigger t in d.start_triggers) MainGame.player.triggers.TryToAddTrigerIfItAlreadyExistThenJustLink(t);
		if (d.is_ready_to_start)
		{
			AddQuestByID(d.id);
			QuestBar.Redraw();
		}
	}

	public void AddQuestByID(int id)
	{
		if (IsQuestActive(id)) return;
		QuestDescription d = GetDescription(id);
		if (d == null)
		{
			UnityEngine.Debug.LogError("AddQuestByID: quest " + id + " not found");
			return;
		}
		Quest q = new Quest(d);
		q.is_achievments = is_achievments;
		q.start_time = GJCommon.current_timestamp;
		q.just_given = true;
		quests.Add(q);
		MainGame.player.SetDirty();
		if (is_achievments) return;

		AppServer.StatisticsHelper.RegisterQuest(id.ToString(), false);
		q.OnQuestAdded(MainGame.player);
		if (d.script_start != -1) GameScriptEngine.ExecuteScriptByID(d.script_start);
		q.CheckStartObjectives();
		TryComplete(q);
	}
	#endregion

	#region objectives
	public void CheckQuestObjective(int type) { CheckQuestObjective(type, -1, int.MinValue, 1); }
	public void CheckQuestObjective(int type, int target_id) { CheckQuestObjective(type, target_id, int.MinValue, 1); }
	public void CheckQuestObjective(int type, int target_id, int count) { CheckQuestObjective(type, target_id, int.MinValue, count); }
	// Constant holders that are enums land here.
	public void CheckQuestObjective(Enum type) { CheckQuestObjective(Convert.ToInt32(type)); }
	public void CheckQuestObjective(Enum type, int target_id) { CheckQuestObjective(Convert.ToInt32(type), target_id); }
	public void CheckQuestObjective(Enum type, int target_id, int count) { CheckQuestObjective(Convert.ToInt32(type), target_id, count); }
	public void CheckQuestObjective(Enum type, int target_id, int sub_id, int count) { CheckQuestObjective(Convert.ToInt32(type), target_id, sub_id, count); }

	/// <summary>
	/// Adds count to every matching objective of the active quests. An objective matches when its
	/// type is equal and it has no targets, lists target_id, or target_id is -1 (an untargeted
	/// event or a state re-check); with a sub_id, the sub target at the same index must match.
	/// Calls on the main quest list are passed on to the achievements.
	/// </summary>
	public void CheckQuestObjective(int type, int target_id, int sub_id, int count)
	{
		Player p = MainGame.player;
		if (p == null) return;
		if (!is_achievments && this == p.quests && p.achievments != null)
			p.achievments.CheckQuestObjective(type, target_id, sub_id, count);

		bool any = false;
		foreach (Quest q in quests.ToArray())
		{
			QuestDescription d = q.description;
			if (d == null || q.is_finished) continue;
			bool hit = false;
			for (int i = 0; i < d.objectives.Count && i < q.progress.Count; i++)
			{
				QuestObjective o = d.objectives[i];
				if (o.type != type || q.progress[i] == QuestObjective.IS_DONATED) continue;
				int idx = o.target_id.IndexOf(target_id);
				if (!(o.target_id.Count == 0 || idx >= 0 || target_id == -1 || o.target_id.Contains(-1))) continue;
				if (sub_id != int.MinValue && idx >= 0 && idx < o.sub_target_id.Count && o.sub_target_id[idx] != sub_id) continue;
				bool was = o.CheckObjective(q.progress[i]);
				if (target_id != -1 || o.target_id.Count == 0) q.progress[i] += count;
				if (!was && o.CheckObjective(q.progress[i])) q.shown_complete[i] = true;
				hit = true;
			}
			if (!hit) continue;
			any = true;
			p.SetDirty();
			if (is_achievments) CheckAchievement(q);
			else TryComplete(q);
		}
		if (any && !is_achievments) QuestBar.Redraw();
	}

	// An untargeted objective (rate us, visit a page...) counted when the player comes back.
	public void DelayQuestObjective(int type)
	{
		if (!delayed.Contains(type)) delayed.Add(type);
	}

	public void CompleteDelayedQuestObjectives()
	{
		List<int> l = new List<int>(delayed);
		delayed.Clear();
		foreach (int t in l) CheckQuestObjective(t);
	}

	// Opens NewAchievement for each objective newly reached.
	void CheckAchievement(Quest q)
	{
		for (int i = 0; i < q.description.objectives.Count; i++)
		{
			if (q.ach_ready[i] != 0 || !q.IsObjectiveReady(i)) continue;
			q.ach_ready[i] = 1;
			int grade = i;
			WindowStacker.OpenWindow(() => NewAchievement.OpenWindow(grade, q));
		}
	}
	#endregion

	#region completion
	// Completes a normal quest whose objectives all pass; manual ones (expansion, castle, offer)
	// wait for their dialogs.
	void TryComplete(Quest q)
	{
		if (!quests.Contains(q) || q.description == null) return;
		if (q.is_manually_complete_quest)
		{
			if (q.description.upgrade_castle_lvl != -1) CheckCastleUpgradeQuest();
			return;
		}
		if (q.CheckQuest(MainGame.player)) ProcessRemoveQuestAndComplete(q);
	}

	/// <summary>
	/// Moves the quest to quest_done and gives its reward. Normal quests then show
	/// QuestCompleteDialog, whose closing runs script_end and the finish-quest objectives; auto
	/// quests run those at once.
	/// </summary>
	public void ProcessRemoveQuestAndComplete(Quest q)
	{
		if (!quests.Remove(q)) return;
		q.is_finished = true;
		if (!quest_done.Contains(q.id)) quest_done.Add(q.id);
		Player p = MainGame.player;
		q.OnQuestComplete();
		q.GiveReward();
		AppServer.StatisticsHelper.RegisterQuest(q.id.ToString(), true);
		p.SetDirty();
		p.triggers.CheckGameTrigger(GameTrigger.TR_QUEST_COMPLETE, q.id);
		QuestDescription d = q.description;
		if (d.is_auto) d.OnQuestCompleteDialogClosed();
		else if (!q.is_manually_complete_quest)
		{
			QuestCompleteDialog.CloseWindowsCanToClose();
			WindowStacker.OpenWindow(() => QuestCompleteDialog.OpenWindow(d));
		}
		QuestBar.Redraw();
	}

	public void ProcessRemoveQuestExpired(Quest q)
	{
		if (!quests.Remove(q)) return;
		if (!quest_expired.Contains(q.id)) quest_expired.Add(q.id);
		MainGame.player.SetDirty();
		MainGame.player.triggers.CheckGameTrigger(GameTrigger.TR_QUEST_EXP, q.id);
		QuestBar.Redraw();
	}

	// Marks the castle upgrade quest done in the castle book once its objectives pass.
	public static void CheckCastleUpgradeQuest()
	{
		Quest q = CastleBook.GetCastleUpgradeQuest();
		if (q != null && q.CheckQuest(MainGame.player)) CastleBook.SetCastleUpgradeQuestDone(true);
	}
	#endregion

	#region save
	// {"q": [quest...], "d": [done ids], "e": [expired ids]}
	public Dictionary<string, object> ToEncode()
	{
		List<object> l = new List<object>();
		foreach (Quest q in quests) l.Add(q.ToEncode());
		Dictionary<string, object> d = new Dictionary<string, object>();
		d["q"] = l;
		if (quest_done.Count > 0) d["d"] = quest_done;
		if (quest_expired.Count > 0) d["e"] = quest_expired;
		return d;
	}

	public void ToDecode(Dictionary<string, object> table, Player from)
	{
		quests.Clear(); quest_done.Clear(); quest_expired.Clear();
		if (table == null) return;
		ArrayList a = table.GetArray("q");
		if (a != null)
			foreach (object o in a)
			{
				Quest q = new Quest((Dictionary<string, object>)o, is_achievments);
				if (q.description != null) quests.Add(q);
			}
		ReadIds(table.GetArray("d"), quest_done);
		ReadIds(table.GetArray("e"), quest_expired);
	}

	static void ReadIds(ArrayList a, List<int> to)
	{
		if (a == null) return;
		foreach (object o in a) to.Add(Convert.ToInt32(o));
	}

	public void ToBinary(BinaryWriter writer)
	{
		writer.Write((short)quests.Count);
		foreach (Quest q in quests) q.ToBinary(writer);
		writer.Write((short)quest_done.Count);
		foreach (int id in quest_done) writer.Write(id);
		writer.Write((short)quest_expired.Count);
		foreach (int id in quest_expired) writer.Write(id);
	}

	public void FromBinary(BinaryReader reader)
	{
		quests.Clear(); quest_done.Clear(); quest_expired.Clear();
		int cnt = reader.ReadInt16();
		for (int i = 0; i < cnt; i++)
		{
			Quest q = new Quest(reader, is_achievments);
			if (q.description != null) quests.Add(q);
		}
		cnt = reader.ReadInt16();
		for (int i = 0; i < cnt; i++) quest_done.Add(reader.ReadInt32());
		cnt = reader.ReadInt16();
		for (int i = 0; i < cnt; i++) quest_expired.Add(reader.ReadInt32());
	}

	// Text form: quests in Quest.ToGJCode form separated by '|', then '#' done ids ',' then '#'
	// expired ids ','.
	public bool FromGJCode(string s, Player from)
	{
		quests.Clear(); quest_done.Clear(); quest_expired.Clear();
		try
		{
			string[] parts = s.Split('#');
			foreach (string e in parts[0].Split('|'))
			{
				if (e.Length == 0) continue;
				Quest q = new Quest();
				q.FromGJCode(e);
				q.is_achievments = is_achievments;
				if (q.GetDescription() != null) quests.Add(q);
			}
			for (int k = 1; k < parts.Length && k < 3; k++)
				foreach (string id in parts[k].Split(','))
					if (id.Length > 0) (k == 1 ? quest_done : quest_expired).Add(int.Parse(id));
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("PlayerQuests.FromGJCode: " + e.Message);
			return false;
		}
		return true;
	}
	#endregion
}
