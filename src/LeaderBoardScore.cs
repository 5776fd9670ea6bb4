using System.Collections.Generic;
using NorteNia.Utilities;

/// <summary>
/// One row of a leaderboard list (/leaderboard/top, /leaderboard/local): {name, position, score, country, owner}.
/// </summary>
public class LeaderBoardScore
{
	public string name;
	public int position;
	public int score;
	public string country;
	// The row is the player's own.
	public bool owner;

	public bool IsMe()
	{
		return owner;
	}

	// A "flag_<country>" sprite is in the loaded GUI atlases.
	public static bool HasFlag(string country)
	{
		return !string.IsNullOrEmpty(country) && GJGUIEngine.atlas_dict.GetAtlasForSprite("flag_" + country) != null;
	}

	public static explicit operator LeaderBoardScore(Dictionary<string, object> d)
	{
		if (d == null)
			return null;
		return new LeaderBoardScore
		{
			name = d.GetString("name", string.Empty),
			position = d.GetInt("position"),
			score = d.GetInt("score"),
			country = d.GetString("country", string.Empty),
			owner = d.GetBool("owner")
		};
	}
}
