/// <summary>
/// Reward for places start_place..end_place of a leaderboard (score_count points needed).
/// </summary>
[System.Serializable]
public class LeaderRew
{
	public int id;
	public int start_place;
	public int end_place;
	public int score_count;
	public GameRes rew = new GameRes();
	public string rew_txt = string.Empty;
	public string rew_icon = string.Empty;
}
