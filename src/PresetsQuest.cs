/// <summary>
/// A quest whose time window comes from a server preset rather than the balance data.
/// </summary>
public class PresetsQuest
{
	public int quest_id;
	public int start_date;
	public int end_date;

	public PresetsQuest(int quest_id, int start_date, int end_date)
	{
		this.quest_id = quest_id;
		this.start_date = start_date;
		this.end_date = end_date;
	}
}
