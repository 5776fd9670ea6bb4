using System.Collections.Generic;
using System.Text;

/// <summary>
/// Quests given by "give_qdate" server presets, with the preset's dates; kept in PlayerPrefs.
/// </summary>
public class NoBalanceQuests
{
	public List<PresetsQuest> list = new List<PresetsQuest>();

	public PresetsQuest GetNBQuest(int id)
	{
		foreach (PresetsQuest q in list)
			if (q.quest_id == id) return q;
		return null;
	}

	// Records each preset's dates and gives its quest when not yet taken, done or expired.
	public void AddFromPresets(List<GamePreset> presets)
	{
		PlayerQuests pq = MainGame.player.quests;
		foreach (GamePreset gp in presets)
		{
			if (!gp.IsTargetLocaleOk()) continue;
			PresetsQuest q = GetNBQuest(gp.quest_id);
			if (q == null) list.Add(q = new PresetsQuest(gp.quest_id, 0, 0));
			q.start_date = (int)gp.StartDate;
			q.end_date = (int)gp.EndDate;
			if (!pq.IsQuestActive(gp.quest_id) && !pq.IsQuestComplete(gp.quest_id) && !pq.IsQuestExp(gp.quest_id))
				pq.AddQuestByID(gp.quest_id);
		}
		QuestBar.Redraw();
	}

	// "id,start,end;id,start,end"
	public void ToGJCode(StringBuilder sb)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (i > 0) sb.Append(";");
			sb.Append(list[i].quest_id).Append(",").Append(list[i].start_date).Append(",").Append(list[i].end_date);
		}
	}

	public void FromGJCode(string s)
	{
		list.Clear();
		foreach (string e in s.Split(';'))
		{
			string[] p = e.Split(',');
			int id, st, en;
			if (p.Length == 3 && int.TryParse(p[0], out id) && int.TryParse(p[1], out st) && int.TryParse(p[2], out en))
				list.Add(new PresetsQuest(id, st, en));
		}
	}
}
