/*
 * Achievement list built on PlayerQuests: InitAchSystem puts a new Quest at the front for each
 * achievement description not yet taken, and the totals are read from that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerAch : PlayerQuests
{
	public PlayerAch ()
	{
		is_achievments = true;
	}
	
	public int total_ach { 
		get {
			// Cached in a static on first read, so it is shared by all instances and does not
			// follow later changes to quests.
			if (_total_ach == -1) _total_ach = quests.Count;
			return _total_ach;
		}
	}

	public int ready_ach { 
		get {
			int i = 0;
			foreach (Quest q in quests) {
				// Recomputed on every read by checking each quest against MainGame.player.
				if (q.CheckQuest(MainGame.player)) i++;
			}
			return i;
		}
	}
	
	public void InitAchSystem()
	{
		List<QuestDescription> new_achieve = new List<QuestDescription>();
		foreach (QuestDescription q in MainGame.game_data.achievments_desc) {
			if (!this.QuestIsAlreadyTake(q.id)) {
				new_achieve.Add(q);
				Quest q2 = new Quest(q);
				quests.Insert(0, q2);
			}
		}
		Debug.Log("!!!find new achievments count ="+new_achieve.Count);
		MainGame.player.SetDirty();
	}

	private static int _total_ach = -1;
}
