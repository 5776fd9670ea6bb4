/*
 * Gets a PvP standing from /pvp/score for a pvp id and name and converts the payload into
 * positionInfo. PVPPositionInfo holds score, position, name, country and the rewarded and owner
 * flags. It is built by an explicit conversion from a reply dictionary, which PVPLeagueTask also
 * uses.
 */
using System.Collections.Generic;
using NorteNia.Utilities;

namespace AppServer
{
	public sealed class PVPScoreTask : AbstractClientTask
	{
		private readonly string username;
	    private readonly int pvpId;

		public PVPPositionInfo positionInfo;

		public PVPScoreTask(int pvpId, string username) : base("/pvp/score")
		{
		    this.username = username;
		    this.pvpId = pvpId;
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
				var payload = resp.payload as Dictionary<string, object>;
				if (payload == null)
				{
					this.processFault("Failed to get pvp score with empty payload");
					return;
				}

				// The payload is non-null here, so the conversion always returns an object.
				this.positionInfo = (PVPPositionInfo)payload;

				this.complete();
			}
			else
			{
				this.processFault("PVPScoreTask call failed with code: " + resp.code + "[" + resp.msg + "]", resp.code != ResultCode.SESSION_NOT_FOUND);
			}
		}
		
	}

	public class PVPPositionInfo
	{
		public int score;
		public int position;
		public string name;
		public string country;
		public bool isRewarded;
	    public bool isOwner;

		/// <summary>
		/// Returns null for a null table. Otherwise each field comes from the key of the same name,
		/// except that "rewarded" and "owner" fill isRewarded and isOwner. Missing keys get
		/// whatever GetInt, GetString and GetBool return for them.
		/// </summary>
		public static explicit operator PVPPositionInfo(Dictionary<string, object> table)
		{
		    if (table == null)
		    {
		        return null;
		    }
			return new PVPPositionInfo
			{
				position = table.GetInt("position"),
				score = table.GetInt("score"),
				name = table.GetString("name"),
				country = table.GetString("country"),
				isRewarded = table.GetBool("rewarded"),
                isOwner = table.GetBool("owner"),
			};
		}
	}
}
