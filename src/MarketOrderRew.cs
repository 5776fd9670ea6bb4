/// <summary>
/// Reward of a market order: rew per unit sold, plus a universal drop; icon_chance lists the
/// possible random item icons ("id;id;...").
/// </summary>
[System.Serializable]
public class MarketOrderRew
{
	public int id;
	public GameRes rew = new GameRes();
	public UniversalDrop universal_drop = new UniversalDrop();
	public string icon_chance = string.Empty;
}
