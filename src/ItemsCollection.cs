using System.Collections.Generic;

/// <summary>
/// A collection of items (one of each) that can be exchanged for rew.
/// </summary>
[System.Serializable]
public class ItemsCollection
{
	public int id;
	public List<int> items = new List<int>();
	public string name = string.Empty;
	public string rew_name = string.Empty;
	public string icon = string.Empty;
	public GameRes rew = new GameRes();

	[System.NonSerialized] public bool all_ingr_available;

	public GameRes ToGameRes()
	{
		return rew;
	}

	// Takes one of each item and gives the reward; does nothing while any item is missing.
	public void Exchange()
	{
		Player p = MainGame.player;
		GameRes price = new GameRes();
		foreach (int i in items)
		{
			if (p.resources.GetItemsCount(i) < 1) return;
			price.AddItem(i, 1);
		}
		p.SpendRes(null, price, () =>
		{
			rew.ProcessDrop();
			p.quests.CheckQuestObjective(QuestObjective.ACT_FINISH_ANY_COLLECTION, -1);
			p.quests.CheckQuestObjective(QuestObjective.ACT_FINISH_COLLECTION, id);
		}, null);
	}
}
