/*
 * Fetches one leaderboard's top scores, with the endpoint chosen by LeaderboardTopType, and turns
 * each returned entry into a LeaderBoardScore in Scores. A success that lacks a payload dictionary
 * or a "scores" list faults instead of completing.
 */
using System.Collections;
using System.Collections.Generic;
using NorteNia.Utilities;

namespace AppServer
{
	public sealed class LeaderboardGetTask : AbstractClientTask
	{
		public LeaderBoardScore[] Scores;

	    private readonly int leaderboardId;

		/// <summary>
		/// The enum name is appended as written, so GLOBAL gives "/leaderboard/GLOBAL".
		/// </summary>
		public LeaderboardGetTask(int leaderboardId, LeaderboardTopType top) : base("/leaderboard/" + top)
		{
		    this.leaderboardId = leaderboardId;
		}

		protected override void performTask()
		{
			var postParams = new Dictionary<string, object>();
			postParams.Add("leaderboardId", this.leaderboardId);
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
                    this.processFault("Failed to get leaderboard top with empty payload");
                    return;
                }

				ArrayList list = payload.GetArray("scores");
                if (list == null)
                {
                    this.processFault("No scores returned");
                    return;
                }

                // Scores matches the server list in order and length. Each entry goes through
                // LeaderBoardScore's explicit conversion from a dictionary, and non-dictionary
                // items are passed to it as null.
                this.Scores = new LeaderBoardScore[list.Count];
				for (int i = 0; i < list.Count; i++)
				{
					LeaderBoardScore lbs = (LeaderBoardScore)(list[i] as Dictionary<string, object>);
					this.Scores[i] = lbs;
				}

				this.complete();
			}
			else
			{
				this.processFault("LeaderboardGetTask call failed with code: " + resp.code + "[" + resp.msg + "]", resp.code != ResultCode.SESSION_NOT_FOUND);
			}
		}
	}

	/// <summary>
	/// These member names become the last path segment of the request URI, so renaming one changes
	/// the endpoint.
	/// </summary>
	public enum LeaderboardTopType
	{
		GLOBAL,
		FRIEND,
		DAILY
	}
}
