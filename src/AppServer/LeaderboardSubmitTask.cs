/*
 * Submits one new leaderboard value for a named user to /leaderboard/submit, along with the
 * platform and a checksum. The score entry is built once in the constructor, so the checksum uses
 * the player and auth token present at that moment. Success completes; any other code faults.
 */
using System.Collections.Generic;
using System.Text;
using NorteNia.Utilities;

namespace AppServer
{
	public sealed class LeaderboardSubmitTask : AbstractClientTask
	{
		private readonly List<Dictionary<string, object>> values = new List<Dictionary<string, object>>();

		public LeaderboardSubmitTask(string username, int leaderboardId, int oldValue, int newValue) : base("/leaderboard/submit")
		{
		    RequestTimeoutMs = 2500;
			this.values.Add(new Dictionary<string, object>
			{
				{ "name", username },
				{ "key", leaderboardId },
				{ "value", newValue },
				{ "check", this.generateChecksum(oldValue, newValue) }
			});
		}

		protected override void performTask()
		{
			var postParams = new Dictionary<string, object>();
			postParams.Add("platform", RefFactory.Platform.ToString());
			// Sent as a list even though the constructor adds exactly one entry.
			postParams.Add("scores", this.values);
			this.sendRequest(this.buildBasicRequestData(postParams));
		}

		protected override void processResult(string result)
		{
			var decoded = new Commons.StreamingJsonDecoder().Decode(result);
			var table = decoded as Dictionary<string, object>;
			var resp = this.parseAppServerResponse(table);
			if (resp.code == ResultCode.SUCCESS)
			{
				this.complete();
			}
			else
			{
				this.processFault("SubmitLeaderboardTask call failed with code: " + resp.code + "[" + resp.msg + "]", resp.code != ResultCode.SESSION_NOT_FOUND);
			}
		}

		/// <summary>
		/// Returns null, which is sent as "check", when there is no player, player id or auth
		/// token. Otherwise it joins unique_id, time, AuthToken, oldValue and newValue with no
		/// separators and hashes the result with GJCommons.MD5Sum. For example, id "a1", time 7,
		/// token "t" and 3 → 5 give "a17t35".
		/// </summary>
		private string generateChecksum(int oldValue, int newValue)
		{
		    if (MainGame.player == null ||
                string.IsNullOrEmpty(MainGame.player.unique_id) || 
                string.IsNullOrEmpty(networking.AuthToken))
		    {
                return null;
            }

			var sb = new StringBuilder()
				.Append(MainGame.player.unique_id)
				.Append(time)
                .Append(networking.AuthToken)
				.Append(oldValue)
				.Append(newValue);

			return GJCommons.MD5Sum(sb.ToString());
		}
	}
}
