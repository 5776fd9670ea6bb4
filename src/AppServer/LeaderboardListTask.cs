/*
 * Fetches "/leaderboard/list" with platform and locale, and parses the "leaderboards" array into
 * LeaderBoardInfo items.
 */
using System.Collections.Generic;

namespace AppServer
{
    public sealed class LeaderboardListTask : AbstractGetListTask<LeaderBoardInfo>
    {
        public LeaderboardListTask() : base("/leaderboard/list", "leaderboards")
        {
        }

        protected override void performTask()
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload.Add("platform", RefFactory.Platform.ToString());
			payload.Add("locale", GJL.GetLocaleCode());
			sendRequest(buildBasicRequestData(payload));
		}
    }
}
