/*
 * Fetches a PvP league for a pvp id and name from /pvp/league, storing the league type and each
 * listed user as a PVPPositionInfo. A success reply must carry a payload dictionary with a "users"
 * list, or the task faults.
 */
using System.Collections;
using System.Collections.Generic;
using NorteNia.Utilities;

namespace AppServer
{
	public sealed class PVPLeagueTask : AbstractClientTask
	{
		public int LeagueType;
		public readonly List<PVPPositionInfo> Users = new List<PVPPositionInfo>();
	    private readonly int pvpId;
	    private readonly string username;

		public PVPLeagueTask(int pvpId, string username) : base("/pvp/league")
		{
		    this.pvpId = pvpId;
		    this.username = username;
		}

		protected override void performTask()
		{
			var postParams = new Dictionary<string, object>();
			postParams.Add("pvpId", this.pvpId);
			postParams.Add("name", this.username);
			this.sendRequest(this.buildBasicRequestData(postParams));
		}

		protected override void processResult(string result)
		{
			var decoded = new Commons.StreamingJsonDecoder().Decode(result);
			var table = decoded as Dictionary<string, object>;
			var resp = this.parseAppServerResponse(table);
			if (resp.code == ResultCode.SUCCESS)
			{
				Dictionary<string, object> payload = resp.payload as Dictionary<string, object>;
                if (payload == null)
                {
                    this.processFault("Failed to get league with empty payload");
                    return;
                }

				// Set before the users list is checked, so it can hold the reply's value even when
				// the task then faults for a missing list.
				this.LeagueType = payload.GetInt("leagueType");
				ArrayList list = payload.GetArray("users");
                if (list == null)
                {
                    this.processFault("No leagues returned");
                    return;
                }

                // Items whose conversion yields null are left out, so Users can be shorter than
                // the list. Users is appended to, not replaced.
                for (int i = 0; i < list.Count; i++)
				{
					var info = (PVPPositionInfo)(list[i] as Dictionary<string, object>);
				    if (info != null)
				    {
				        this.Users.Add(info);
				    }
				}

				this.complete();
			}
			else
			{
				this.processFault("PVPLeagueTask call failed with code: " + resp.code + "[" + resp.msg + "]", resp.code != ResultCode.SESSION_NOT_FOUND);
			}
		}
	}
}
