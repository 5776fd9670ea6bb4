/*
 * Holds one player's runtime state for a quest or achievement: per-objective progress,
 * shown-complete and achievement-ready lists sized to the objective count of its QuestDescription,
 * plus new, read and finished flags and a start time. The state is loaded from a key/value table,
 * a flag-prefixed binary record or a caret-separated string, and is written back through the
 * matching ToEncode, ToBinary and ToGJCode methods. The description is resolved lazily from
 * MainGame.game_data and cached, and the timing, objective checks and achievement star counts all
 * read its objectives and timers. Donating, spending, rewards and expansion orbs act on
 * MainGame.player and the UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;
//using GJCommands;
using AppServer;
using NorteNia.Utilities;

[Serializable]
public class Quest
{
	public const int QUEST_REMIND_INTERVAL = 25;
	
	public int id;
	public List<int> progress = new List<int>();
	public List<bool> shown_complete = new List<bool>();
	public bool is_new = true;
	public bool is_read;
	public bool is_finished;
	public int start_time;
	public bool just_given;
	public bool is_achievments;
	/// <summary>
	/// Parallel to progress and shown_complete, with one entry per objective. ToEncode and ToBinary
	/// index all three lists by progress.Count, so the lists must stay the same length.
	/// </summary>
	public List<int> ach_ready = new List<int>();
	
	[SerializeField]
	private int _icon_main;
	
	/// <summary>
	/// Cached description, filled by a constructor or by GetDescription. It stays null when the id
	/// is not found in the game data.
	/// </summary>
	private QuestDescription _description;
	
	/// <summary>
	/// Reads short keys that mirror what ToEncode writes: "n" is 0 for a new quest, and "r" and
	/// "fin" are 1 when set.
	/// </summary>
	public Quest(Dictionary<string, object> table,bool isAchievment)
	{
		id = table.GetInt("id");
		is_new = table.GetInt("n") == 0;
		is_read = table.GetInt("r") == 1;
		is_finished = table.GetInt("fin") == 1;
		// is_achievments must be set before GetDescription runs, because GetDescription uses it to
		// choose the achievement table or the quest table.
		is_achievments = isAchievment;
		
		_description = this.GetDescription();
		if (_description == null)
		{
			Debug.LogError("new Quest(" + id + ") - id not found");
			// With no description the three lists stay empty, so the objective-indexed methods on
			// this instance have no entries to read.
			return;
		}
		
		// One zeroed slot per objective is created first, so the stored arrays below can overwrite
		// entries by index.
		for (int i = 0, len = description.objectives.Count; i < len; i++)
		{
			progress.Add(0);
			ach_ready.Add(0);
			shown_complete.Add(false);
		}
		
		int counter;
		if (table.ContainsKey("pr"))
		{
			counter = 0;
			ArrayList progress_array = table.GetArray("pr");
			if (progress_array != null)
			{
				// Each entry is read as a double and converted. When the array is longer than the
				// objective list, each extra entry is logged and ignored rather than growing the
				// list.
				foreach (double element in progress_array)
				{
					if (counter == progress.Count)
					{
						Debug.LogError("Progresses more than objectives " + this.id);
						continue;
					}
					
					progress[counter++] = Convert.ToInt32(element);
				}
			}
		}
		
		if (table.ContainsKey("sc"))
		{
			counter = 0;
			ArrayList shown_complete_array = table.GetArray("sc");
			if (shown_complete_array != null)
			{
				foreach (double element in shown_complete_array)
				{
					// Compared against progress.Count, which equals shown_complete's length after
					// the filling loop above.
					if (counter == progress.Count)
					{
						Debug.LogError("shown_complete more than objectives " + this.id);
						continue;
					}
					
					// The value 1 means true, and any other number reads as false.
					shown_complete[counter++] = (Convert.ToInt32(element) == 1);
				}
			}
		}
		
		if(table.ContainsKey("ar"))
		{
			counter = 0;
			ArrayList ach_ready_array = table.GetArray("ar");
			if (ach_ready_array != null)
			{
				foreach (double element in ach_ready_array)
				{
					if (counter == progress.Count)
					{
						Debug.LogError("ach_ready more than objectives " + this.id);
						continue;
					}
					
					ach_ready[counter++] = Convert.ToInt32(element);
				}
			}
		}

		if(table.ContainsKey("gc"))
		{
			counter = 0;
			ArrayList progress_array = table.GetArray("gc");
		
			foreach (double element in progress_array)
			{
				if (counter == progress.Count)
				{
					Debug.LogError("is_send_to_gc more than objectives " + this.id);
					continue;
				}
			}
		}
		
		start_time = table.GetInt("st", start_time);
	}
	
	/// <summary>
	/// Reads a record in ToBinary's layout: the id, a flag byte, then optional blocks present only
	/// when their flag is set. Flag 8 adds progress (a byte count plus that many ints), 16 a
	/// shown_complete bitmask, 32 an ach_ready bitmask and 64 start_time.
	/// </summary>
	public Quest(BinaryReader reader,bool isAchievment)
	{
		this.id = reader.ReadInt32();
		
		byte flags = reader.ReadByte();
		// Bit 1 marks a quest that is no longer new, so a clear bit means is_new.
		is_new = ((flags & 1) == 0);
		is_read = ((flags & 2) != 0);
		is_finished = ((flags & 4) != 0);
		is_achievments = isAchievment;
		
		_description = this.GetDescription();
		if (_description == null)
		{
			Debug.LogError("new Quest(" + id + ") - id not found");
			
			// Even with no description, the optional blocks are still read and discarded, so the
			// reader is left at the start of the next record.
			if ((flags & 8) != 0)
			{
				int length = reader.ReadByte();
				for (int i = 0; i < length; i++)
					reader.ReadInt32();
			}
			if ((flags & 16) != 0)
				reader.ReadInt32();
			if ((flags & 32) != 0)
				reader.ReadInt32();
			if ((flags & 64) != 0)
				reader.ReadInt32();
			
			return;
		}
		
		for (int i = 0, len = description.objectives.Count; i < len; i++)
		{
			progress.Add(0);
			ach_ready.Add(0);
			shown_complete.Add(false);
		}
		
		if ((flags & 8) != 0)
		{
			int length = reader.ReadByte();
			for (int i = 0; i < length; i++)
			{
				// Progress values beyond the objective count are read and dropped, which keeps the
				// reader aligned for the same reason.
				if (i == progress.Count)
				{
					Debug.LogError("Progresses more than objectives " + this.id);
					for (; i < length; i++)
						reader.ReadInt32();
					break;
				}
				
				progress[i] = reader.ReadInt32();
			}
		}
		
		if ((flags & 16) != 0)
		{
			int bits = reader.ReadInt32();
			// Only the first 32 objectives fit in the int mask. For example, a bits value of 5
			// (binary 101) marks objectives 0 and 2 as shown.
			for (int i = 0, maxi = Math.Min(shown_complete.Count, 32); i < maxi; i++)
			{
				if ((bits & (1 << i)) != 0)
					shown_complete[i] = true;
			}
		}

		if((flags & 32) != 0)
		{
			int bits = reader.ReadInt32();
			for (int i = 0, maxi = Math.Min(ach_ready.Count, 32); i < maxi; i++)
			{
				// A set bit restores the value 1, and clear bits keep the 0 filled in above.
				if ((bits & (1 << i)) != 0)
					ach_ready[i] = 1;
			}
		}
		
		if ((flags & 64) != 0)
			start_time = reader.ReadInt32();
	}
	
	/// <summary>
	/// Builds fresh zeroed state from the quest table only, and is_achievments keeps its default of
	/// false.
	/// </summary>
	public Quest(int quest_id)
	{
		id = quest_id;
		
		_description = MainGame.game_data.GetQuest(quest_id);
		
		if (_description == null)
		{
			Debug.LogError("new Quest(" + id + ") - id not found");
			return;
		}
		
		for (int i = 0, len = description.objectives.Count; i < len; i++)
		{
			progress.Add(0);
			ach_ready.Add(0);
			shown_complete.Add(false);
		}
	}
	
	/// <summary>
	/// Leaves every list empty. FromGJCode appends to these lists, so it expects to run on an
	/// instance like this one.
	/// </summary>
	public Quest() { }

	/// <summary>
	/// Takes the id, description and achievement flag straight from quest_desc, so no game-data
	/// lookup happens.
	/// </summary>
	public Quest(QuestDescription quest_desc)
	{
		id = quest_desc.id;
		_description = quest_desc;
		is_achievments = quest_desc.is_achievment;

		for(int i = 0, len = description.objectives.Count; i < len; i++)
		{
			progress.Add(0);
			ach_ready.Add(0);
			shown_complete.Add(false);
		}
	}
	
	/// <summary>
	/// True when the description has none of the manual-completion settings, which makes it the
	/// exact negation of is_manually_complete_quest.
	/// </summary>
	public bool is_normal
	{
		get { return _description.unlock_exp_id == -1 && _description.upgrade_castle_lvl == -1 && _description.one_time_offers == -1; }
	}

	/// <summary>
	/// Not a pure check: when the life time has run out, it asks the player's quest list to remove
	/// this quest before returning false. Local-timer quests must also have time left counted from
	/// their own start_time.
	/// </summary>
	public bool IsQuestLifeTimeOk()
	{
		if (_description.quest_time_ok && (_description.timer_type != QuestDescription.TIMER_LOCAL || QuestLocalTimeLeft() > 0))
		{
			return true;
		}
		else
		{
			MainGame.player.quests.ProcessRemoveQuestExpired(this);
			return false;
		}
	}

	/// <summary>
	/// The time left depends on the timer type. Global timers use the description's end date, local
	/// timers count from this quest's start_time, and no timer gives 0.
	/// </summary>
	public int time_left
	{
		get 
		{
			if(_description.timer_type == QuestDescription.TIMER_GLOBAL)
				return _description.QuestLifeTimeLeft();
			else if(_description.timer_type == QuestDescription.TIMER_LOCAL)
				return QuestLocalTimeLeft();
			
			return 0;
		}
	}

	/// <summary>
	/// For local timers QuestLifeTimeLeft returns the duration timer_v1, so the elapsed time is
	/// subtracted from it. With timer_v1 at 3600, start_time at 1000 and now at 1600, the result is
	/// 3000; it never goes below 0.
	/// </summary>
	private int QuestLocalTimeLeft()
	{
		int remain = _description.QuestLifeTimeLeft() - (GJCommon.current_timestamp - start_time);
		if(remain < 0)
		   remain = 0;

		return remain;
	}
	
	/// <summary>
	/// Uses the first objective that IsEqual matches, and returns false when none matches.
	/// </summary>
	public bool IsQuestObjectiveDone(QuestObjective q_obj)
	{
		for(int obj_i = 0; obj_i < _description.objectives.Count; obj_i++)
		{
			if(_description.objectives[obj_i].IsEqual(q_obj))
			{
				return _description.objectives[obj_i].CheckObjective(progress[obj_i]);
			}
		}
		
		return false;
	}

	/// <summary>
	/// The loop does not stop at a match, so the last matching objective wins. Returns (current
	/// progress, required count), or Vector2.zero when nothing matches.
	/// </summary>
	public Vector2 GetQuestObjectiveProgress(QuestObjective q_obj)
	{
		Vector2 res = Vector2.zero;
		
		for(int obj_i = 0; obj_i < _description.objectives.Count; obj_i++)
		{
			if(_description.objectives[obj_i].IsEqual(q_obj))
			{
				res = new Vector2(  _description.objectives[obj_i].GetCurrentProgress(progress[obj_i]), 
									_description.objectives[obj_i].count);
			}
		}
		
		return res;
	}
	
	/// <summary>
	/// Emits only fields that differ from their defaults, so a fresh quest encodes to just its id.
	/// The keys match those the dictionary constructor reads.
	/// </summary>
	public Dictionary<string, object> ToEncode()
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		result.Add("id", id);
		if (!is_new)
			result.Add("n", 1);
		if (is_read)
			result.Add("r", 1);
		if (is_finished)
			result.Add("fin", 1);
		
		bool progress_changed = false;
		bool shown_complete_changed = false;
		bool is_achievemt_ready_changed=false;
		for (int i = 0; i < progress.Count; i++)
		{
			progress_changed = progress_changed || (progress[i] != 0);
			shown_complete_changed = shown_complete_changed || (shown_complete[i] != false);
			is_achievemt_ready_changed = is_achievemt_ready_changed || (ach_ready[i] != 0);
		}
		
		// The progress and ach_ready lists themselves are stored rather than copies, so changing
		// them afterwards also changes this result.
		if (progress_changed)
			result.Add("pr", progress);
		
		if (shown_complete_changed)
		{
			List<int> shown_complete_as_int = new List<int>();
			foreach (bool shown in shown_complete)
				shown_complete_as_int.Add(shown ? 1 : 0);
			result.Add("sc", shown_complete_as_int);
		}
		
		if (is_achievemt_ready_changed)
			result.Add("ar", ach_ready);
		
		if (start_time != 0)
			result.Add("st", start_time);
		
		return result;
	}
	
	/// <summary>
	/// Writes the layout the binary constructor reads, so the field order and flag bits must be
	/// changed together in both places.
	/// </summary>
	public void ToBinary(BinaryWriter writer)
	{
		writer.Write(id);
		
		byte flags = 0;
		if (!is_new)
			flags |= 1;
		if (is_read)
			flags |= 2;
		if (is_finished)
			flags |= 4;
		
		bool progress_changed = false;
		bool shown_complete_changed = false;
		bool is_achievemt_ready_changed=false;
		for (int i = 0; i < progress.Count; i++)
		{
			progress_changed = progress_changed || (progress[i] != 0);
			shown_complete_changed = shown_complete_changed || (shown_complete[i] != false);
			is_achievemt_ready_changed = is_achievemt_ready_changed || (ach_ready[i] != 0);
		}
		
		if (progress_changed)
			flags |= 8;
		if (shown_complete_changed)
			flags |= 16;
		if (is_achievemt_ready_changed)
			flags |= 32;
		if (start_time != 0)
			flags |= 64;
		
		writer.Write(flags);
		
		if (progress_changed)
		{
			// The count is cast to a byte, matching the single byte the reader takes.
			writer.Write((byte)progress.Count);
			for (int i = 0, len = progress.Count; i < len; i++)
				writer.Write(progress[i]);
		}
		if (shown_complete_changed)
		{
			
			int bits = 0;
			for (int i = 0, maxi = Math.Min(shown_complete.Count, 32); i < maxi; i++)
			{
				if (shown_complete[i])
					bits |= (1 << i);
			}
			writer.Write(bits);
		}

		if(is_achievemt_ready_changed)
		{
			int bits = 0;
			// Only entries exactly equal to 1 set a bit, and on read a set bit restores only the
			// value 1.
			for (int i = 0, maxi = Math.Min(ach_ready.Count, 32); i < maxi; i++)
			{
				if (ach_ready[i] == 1)
					bits |= (1 << i);
			}
			writer.Write(bits);
		}
		if (start_time != 0)
			writer.Write(start_time);
	}
	
	/// <summary>
	/// Writes caret-separated fields with dollar-separated lists: id, new, read, finished,
	/// progress, shown_complete, the achievement flag, ach_ready, an empty field, then start_time.
	/// This places start_time at index 9, where FromGJCode looks for it.
	/// </summary>
	public void ToGJCode(StringBuilder sb)
	{
		sb.Append(id);
		sb.Append("^");

		sb.Append(is_new ? "1" : "0");
		sb.Append("^");

		sb.Append(is_read ? "1" : "0");
		sb.Append("^");

		sb.Append(is_finished ? "1" : "0");
		sb.Append("^");

		bool byItem = true;
		foreach (var e in progress)
		{
			if (!byItem)
				sb.Append("$");
			byItem = false;
			sb.Append(e);
		}

		sb.Append("^");
		byItem = true;
		foreach (var e in shown_complete)
		{
			if (!byItem)
				sb.Append("$");
			byItem = false;
			sb.Append(e ? "1" : "0");
		}

		sb.Append("^");
		sb.Append(is_achievments ? "1" : "0");

		sb.Append("^");
		byItem = true;
		foreach (var e in ach_ready)
		{
			if (!byItem)
				sb.Append("$");
			byItem = false;
			sb.Append(e);
		}
		
		sb.Append("^");
		byItem = true;
		sb.Append("^");
		sb.Append(start_time);
	}
	
	/// <summary>
	/// Parses ToGJCode's format, appending to the existing lists and skipping empty list items.
	/// Fields from index 6 onward are optional; when field 7 is absent, ach_ready is filled with
	/// zeros up to progress's length.
	/// </summary>
	public void FromGJCode(string input)
	{
		string[] split = input.Split(new char[] { '^' });
		
		id = int.Parse( split[0] );
		
		is_new = split[1] == "1";
		is_read = split[2] == "1";
		is_finished = split[3] == "1";
		string[] sp2 = split[4].Split(new char[] { '$' });

		foreach(string s in sp2)
		{
			if(s.Length > 0)
			{
				int k;
				k = int.Parse(s);
				progress.Add(k);
			}
		}

		sp2 = split[5].Split(new char[] { '$' });

		foreach(string s in sp2)
		{
			if(s.Length > 0)
				shown_complete.Add(s=="1");
		}

		if(split.Length >= 7)
			is_achievments = (split[6] == "1");

		if(split.Length >= 8)
		{
			sp2 = split[7].Split(new char[]{'$'});
			foreach(string s in sp2)
			{
				if(s.Length > 0)
					ach_ready.Add(int.Parse(s));
			}

			if(split.Length > 8)
				sp2 = split[8].Split(new char[]{'$'});
		}
		else
		{
			for(int i=0; i<progress.Count; i++)
			{
				ach_ready.Add(0);
			}
		}
		
		// start_time sits at index 9, after the empty field at index 8.
		if(split.Length > 9)
			start_time = int.Parse( split[9] );
	}
	
	public void CheckStartObjectives()
	{
		foreach (QuestObjective obj in description.objectives)
			obj.CheckMe();
	}

	public QuestDescription description
	{
		get { return GetDescription(); }
	}

	/// <summary>
	/// Looks the description up only while the cache is null, so a missing id is retried on every
	/// call. is_achievments picks the achievement table or the quest table.
	/// </summary>
	public QuestDescription GetDescription()
	{
		if (_description == null)
		{
			if (is_achievments)
				_description = MainGame.game_data.GetAch(id);
			else
				_description = MainGame.game_data.GetQuest(id);
		}

		return _description;
	}

	public bool is_manually_complete_quest
	{
		get { return description.unlock_exp_id != -1 || description.upgrade_castle_lvl != -1 || description.one_time_offers != -1; }
	}

	/// <summary>
	/// Auto quests pass at once; otherwise every objective must pass CheckObjective against its
	/// progress. Special rules run here only for quests that are not completed manually, while
	/// manual quests run them in OnQuestComplete.
	/// </summary>
	public bool CheckQuest(Player player)
	{
		if (description.is_auto)
			return true;

		int i;
		for(i=0; i<description.objectives.Count; i++)
		{
			if (!description.objectives[i].CheckObjective(progress[i]))
			{
				return false;
			}
		}

		if (!is_manually_complete_quest)
			ActSpecialRules();

		return true;
	}

	public void OnQuestComplete()
	{
		if (is_manually_complete_quest)
			ActSpecialRules();
	}

	public void ActSpecialRules()
	{
		for (int i = 0; i < description.objectives.Count; ++i)
			description.objectives[i].ActSpecialRules(progress[i]);
	}
	
	public bool IsObjectiveReady(int i)
	{
		return description.objectives[i].CheckObjective(this.progress[i]);
	}
	
	/// <summary>
	/// Charges the objective's price through SpendRes, with DoneDonate as its callback. The
	/// statistics and the castle-upgrade check run straight after the request, not inside the
	/// callback.
	/// </summary>
	public void DonateObjective(int obj_n)
	{
		GameRes spend = _description.objectives[obj_n].price;
		
		MainGame.player.SpendRes(new StatCriSpend("buyquesttarget_" + description.id + "_" + obj_n, 1), spend, () => { DoneDonate(obj_n); });

		// Statistics
		StatisticsHelper.RegisterGameCurrencySpend(MainGame.player.level, "SkipQuest_" + this.id, spend, 1);

		// квест на апгрейд замка надо обновить
		PlayerQuests.CheckCastleUpgradeQuest();
	}
	
	public void SpendObjective(int obj_n)
	{
		QuestObjective obj = _description.objectives[obj_n];

		obj.ActRule_1(() => { DoneDonate(obj_n); });

		// квест на апгрейд замка надо обновить
		PlayerQuests.CheckCastleUpgradeQuest();
	}
	
	/// <summary>
	/// Shared completion step for donating and spending: it marks the objective's progress with
	/// -99, plays the donate sound and refreshes the quest dialog if one is open.
	/// </summary>
	private void DoneDonate(int obj_n)
	{
		progress[obj_n] = -99;

		Sound.Play(Sound.SND_QUEST_DONATE);
		if (QuestDialog.me != null)
         	QuestDialog.me.FillDialogWithQuest();
	}

	/// <summary>
	/// Acts only for the local player and not while the game is starting. It fires the quest-taken
	/// triggers, places the expansion orb and queues the one-time-offer window when the quest has
	/// one.
	/// </summary>
	public void OnQuestAdded(Player from)
	{
		if (!MainGame.game_starting && from == MainGame.player)
		{
			from.triggers.CheckGameTrigger(GameTrigger.TR_QUEST_TAKEN, this.id);
			from.triggers.CheckGameTrigger(GameTrigger.TR_LANGUAGE_SPECICIFIC_QUEST_TAKEN);

            CheckForExpansionOrb(from.GetCurrentMap());

			if (this.description != null && this.description.one_time_offers != -1)
			{
				WindowStacker.OpenWindow(ShowOneOfferDialog);
			}
		}
	}
	
	public void OnQuestAdded()
	{
		this.OnQuestAdded(MainGame.player);
	}

	public void ShowOneOfferDialog()
	{
		OneTimeOfferDialog.OpenWindow(this);
	}

	/// <summary>
	/// Applies only when unlock_exp_id is positive. In that case a null map throws, while a missing
	/// expansion object is logged and skipped.
	/// </summary>
	public void CheckForExpansionOrb(PlayerMap map)
	{
		if (this.description == null)
		{
			Debug.LogError("CheckForExpansionOrb error: quest id = " + this.id + " not found!");
			return;
		}
		
		if (this.description.unlock_exp_id > 0)
		{
			if (map == null)
				throw new Exception("OnQuestAdded error: player map is null!");
            
			COExpansion ex = map.GetCenterExpansionCO(this._description.unlock_exp_id);
		            
			if (ex == null)
			{
				Debug.LogError("CheckForExpansionOrb error: quest id = " + this.id + ", COExpansion is null");
				return;
			}
            
			ex.SetBubble((GlobalPrefs.retina_phone ? "i_":string.Empty) + "new_territory_orb", -100f);
			ex.bubble_spr.transform.localPosition = new Vector3(0, -150, -200);
			ex.bubble_weaving = false;
		}
	}
	
	/// <summary>
	/// Removes the unlocked expansion and reports it as a bought expansion, starts any castle
	/// upgrade, then adds the reward and refreshes the header.
	/// </summary>
	public void GiveReward()
	{
		// give expansion
		if (this._description.unlock_exp_id > 0)
		{
			MainGame.player.GetCurrentMap().RemoveExpansion(this._description.unlock_exp_id);
	
			MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_BUY_EXPANSION, this._description.unlock_exp_id);
		}
		
		if (this._description.upgrade_castle_lvl != -1)
		{
			// Sets the level to one below the target and upgrades from there. For example, an
			// upgrade_castle_lvl of 3 sets level 2 and starts a 2-to-3 upgrade.
			MainGame.player.cur_castle_lvl = this._description.upgrade_castle_lvl - 1;
			
			MainGame.instance.StartCastleUpgrade(this._description.upgrade_castle_lvl - 1, this._description.upgrade_castle_lvl);
			
			CastleBook.SetCastleUpgradeQuestDone(false);
		}
		
		// выдаем награду
		MainGame.player.AddRes(this._description.reward);
		
		GameGUI.UpdateHeaderStats();
	}


	/// <summary>
	/// With several objectives, returns the index of the first unfinished one, or 3 when all are
	/// done; with one objective, returns -1 or 4. For example, three objectives with the first two
	/// ready give 2.
	/// </summary>
	public int GetAchStars()
	{
		//starts from zero!
		for (int i = 0; i < description.objectives.Count; i++)
		{
			if (!IsObjectiveReady(i))
			{
				if (description.objectives.Count > 1)
					return i;
				else
					return -1;
			}
		}
		
		if (description.objectives.Count > 1)
			return 3;
		else
			return 4;
	}
	
	/// <summary>
	/// Returns (progress, count) of the first unfinished objective, or of the last objective when
	/// all are done.
	/// </summary>
	public Vector2 GetAchProgres()
	{
		for (int i = 0; i < description.objectives.Count; i++)
		{
			if (!IsObjectiveReady(i))
			{
				return new Vector2(progress[i],description.objectives[i].count);
			}
		}
		return new Vector2(progress[description.objectives.Count - 1], 
		                   description.objectives[description.objectives.Count - 1].count);
	}

	public int icon_main
	{
		get { return _icon_main; }
	}
}
