/// <summary>
/// One entry of GameData.levels: xp is the threshold of the next level, levelup_income the reward.
/// </summary>
[System.Serializable]
public class PlayerLevel
{
	public int xp;
	public GameRes levelup_income = new GameRes();
}
