using System.Collections.Generic;

/// <summary>
/// What a market order asks for: one of counts of item_id, rewarded by one of rew_ids. weight is
/// its share in the random pick; unlock_data and start_triggers gate it.
/// </summary>
[System.Serializable]
public class MarketOrderPrice
{
	public int id;
	public int item_id;
	public List<int> counts = new List<int>();
	public int weight = 1;
	public List<int> rew_ids = new List<int>(); // MarketOrderRew ids, one picked at random per order
	public UnlockData unlock_data = new UnlockData();
	public bool use_or_trigers;
	public List<GameTrigger> start_triggers = new List<GameTrigger>();

	public int GetRndreward()
	{
		return rew_ids.Count == 0 ? id : rew_ids[UnityEngine.Random.Range(0, rew_ids.Count)];
	}

	// With no triggers the order is always ready; otherwise all (or, with use_or_trigers, any).
	public bool is_ready_to_start
	{
		get
		{
			if (start_triggers.Count == 0) return true;
			bool ok = !use_or_trigers;
			foreach (GameTrigger t in start_triggers)
			{
				GameTrigger pt = MainGame.player.triggers.TryToAddTrigerIfItAlreadyExistThenJustLink(t);
				ok = use_or_trigers ? ok || pt.is_on : ok && pt.is_on;
			}
			return ok;
		}
	}
}
