using System.Collections.Generic;

/// <summary>
/// Rewards given once to players who update: each entry newer than the version of the last save
/// and not newer than the running build.
/// </summary>
[System.Serializable]
public class VersionRewardData
{
	public List<OneVersionRewData> rews = new List<OneVersionRewData>();

	public List<OneVersionRewData> GetRewByVersion()
	{
		List<OneVersionRewData> res = new List<OneVersionRewData>();
		float last = MainGame.player.last_build_version, cur = MainGame.cfg.build_ver;
		if (last <= 0) return res; // a new player has nothing to catch up
		foreach (OneVersionRewData r in rews)
			if (r.ver > last && r.ver <= cur) res.Add(r);
		return res;
	}
}
