using System.Collections.Generic;
using NorteNia.Utilities;

/// <summary>
/// A referral code type from the app server (/reftype/list, /settings/get): {id, title, description,
/// useReward, ownerReward} where the rewards are GameRes tables (c, w, f, a, o, x, cr, it).
/// use_rew goes to the player who uses a code, owner_rew to the code's owner for each use.
/// </summary>
public class RefData : AppServer.IValueObject
{
	public string id = string.Empty;
	public string txt_title = string.Empty;
	public string txt_description = string.Empty;
	public GameRes use_rew = new GameRes();
	public GameRes owner_rew = new GameRes();

	public void Init(Dictionary<string, object> d)
	{
		id = d.GetString("id", string.Empty);
		txt_title = d.GetString("title", string.Empty);
		txt_description = d.GetString("description", string.Empty);
		use_rew = Res(d.GetDict("useReward"));
		owner_rew = Res(d.GetDict("ownerReward"));
	}

	private static GameRes Res(Dictionary<string, object> table)
	{
		return table != null ? new GameRes(table) : new GameRes();
	}

	// The type used for a code whose type is unknown: no texts, no rewards.
	public static RefData GetEmptyRefTypes()
	{
		return new RefData();
	}
}
