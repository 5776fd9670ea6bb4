/*
 * Holds the static data for one quest or achievement: texts, unlock and reward settings,
 * objectives, start triggers and timer values. Its properties combine the start triggers with the
 * quest's time window, working out the time left from the timer type and from any preset dates the
 * player has for this id.
 */
using System;
using System.Collections.Generic;
//using GJCommands;
using NorteNia.Utilities;

[Serializable]
public class QuestDescription
{
	public const int SUBTYPE_REMINDER = 1;
	public const int TIMER_NONE = 0;
	public const int TIMER_GLOBAL = 1;
	public const int TIMER_LOCAL = 2;

	public int id;
	public string name = "";
	public string main_text = "";
	public string oo_stat_name;
	public int parent_quest_id;
	public int unlock_lvl;
	public int unlock_exp_id = -1;
	public int upgrade_castle_lvl = -1;
	public int one_time_offers = -1;
	public int script_start = -1;
	public int script_end = -1;
	public int is_main = 0;
	public GameRes reward;
	public string icon_tid;
	public int maskot;
	public string stat_id = "";
	public string gpgs_id = "";
	public bool is_achievment;
	public bool ignore;
	public bool is_auto;
	/// <summary>
	/// Holds one of the TIMER_ constants. QuestLifeTimeLeft switches on the literals 1 and 2, which
	/// match TIMER_GLOBAL and TIMER_LOCAL.
	/// </summary>
	public int timer_type;
	
	//NB - v1 setup this for local quests
	public int timer_v1;	// when quest will be active
	public int timer_v2;	// when quest will be unactive
	
	public bool use_or_trigers;	// использовать операторы ИЛИ вместо И для триггеров

	public int subtype;		//e.g. reminders
	public string[] language_specific;
    
	public List<QuestObjective> objectives = new List<QuestObjective>();
	public List<GameTrigger> start_triggers = new List<GameTrigger>();

	public QuestDescription()
	{
	}

	/// <summary>
	/// False when there are no triggers at all. Otherwise every trigger must be on, or any one of
	/// them when use_or_trigers is set, and the time window must be open.
	/// </summary>
	public bool is_ready_to_start
	{
		get
		{
			bool t = true;

			if(start_triggers.Count == 0 )
				return false;
				
			if(use_or_trigers)
				t = false;

			foreach(GameTrigger gtr in start_triggers)
			{
				if(use_or_trigers)
					t = t || MainGame.player.triggers.GetTrigger(gtr).is_on;
				else
					t = t && MainGame.player.triggers.GetTrigger(gtr).is_on;
			}
			
			t = t && quest_time_ok;

			return t;
		}
	}

	/// <summary>
	/// Collects the target ids of this quest's objectives of type t that the player has not
	/// completed. Each batch is inserted at the front, so the ids of later objectives come first.
	/// </summary>
	public List<int> GetObjectsForType(int t)
	{
		int i = 0;
		List<int> res = new List<int>();
		foreach (QuestObjective qobj in objectives)
		{
			if(qobj.type == t && !MainGame.player.quests.IsQuestObjectiveComplete(this.id, i))
				res.InsertRange(0, qobj.target_id);
			i++;
		}
		return res;
	}

	/// <summary>
	/// Always true with no timer. Otherwise the start time (the player's preset start_date for this
	/// id, or timer_v1 if there is none) must have passed and some life time must remain.
	/// </summary>
	public bool quest_time_ok
	{
		get
		{
			PresetsQuest pr_q = MainGame.player.nb_quests.GetNBQuest(id);
			int tstart = (pr_q != null) ? pr_q.start_date : timer_v1;

			if(timer_type == 0 || (tstart <= GJCommon.current_timestamp && (QuestLifeTimeLeft() > 0) ))
				return true;
			
			return false;
		}
	}
	
	/// <summary>
	/// For global timers, the end time (the preset end_date or timer_v2) minus now; for local
	/// timers, the duration timer_v1. The result never goes below 0.
	/// </summary>
	public int QuestLifeTimeLeft()
	{
		int remain = 0;

		switch(timer_type)
		{
			case 1:
				PresetsQuest pr_q = MainGame.player.nb_quests.GetNBQuest(id);
				int tend = (pr_q != null) ? pr_q.end_date : timer_v2;
				remain = tend - GJCommon.current_timestamp;
				break;
			case 2:
				remain = timer_v1;
				break;
		}
        
		if(remain <= 0)
			remain = 0;
		
		return remain;
	}
    
	/// <summary>
	/// A leading colon is stripped, so ":star" becomes "star"; otherwise "qi_" is prefixed, so
	/// "gold" becomes "qi_gold".
	/// </summary>
	public string GetQuestIconName()
	{
		return (icon_tid[0] == ':') ? icon_tid.Substring(1, icon_tid.Length-1) : "qi_" + icon_tid;
	}
	
	/// <summary>
	/// Runs the end script if one is set, then reports this quest's id to both finish-quest
	/// objective actions.
	/// </summary>
	public void OnQuestCompleteDialogClosed()
	{
		if(script_end != -1)
			GameScriptEngine.ExecuteScriptByID(script_end);

		UnityEngine.Debug.Log("--------------------------------------------------------------------------ACT_FINISH_QUEST id = " + id);
		MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_FINISH_QUEST, this.id);
		MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_FINISH_QUEST_REP, this.id);
	}
}
