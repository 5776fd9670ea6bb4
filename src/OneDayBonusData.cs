[System.Serializable]
public class OneDayBonusData
{
	public System.Collections.Generic.List<GameRes> bonuses_list = new System.Collections.Generic.List<GameRes>();

	// The day's prize: one of the listed bonuses at random.
	public GameRes GetBonus()
	{
		if (bonuses_list.Count == 0) return new GameRes();
		return bonuses_list[UnityEngine.Random.Range(0, bonuses_list.Count)];
	}
}
