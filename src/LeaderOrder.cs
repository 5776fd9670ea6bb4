/// <summary>
/// A leaderboard order: pay price, get rew and rew_tokens leaderboard points.
/// </summary>
[System.Serializable]
public class LeaderOrder
{
	public int id;
	public int group_id;
	public GameRes price = new GameRes();
	public GameRes rew = new GameRes();
	public int rew_tokens;
}
