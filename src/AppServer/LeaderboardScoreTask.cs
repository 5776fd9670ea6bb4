/*
 * Asks /leaderboard/score for a position and score on one leaderboard and stores them in Position
 * and Score. A non-success code, or a success without a dictionary payload, faults the task
 * instead.
 */
using System.Collections.Generic;
using NorteNia.Utilities;

namespace AppServer
{
	public sealed class LeaderboardScoreTask : AbstractClientTask
	{
		/// <summary>
		/// Both fields are written only on success. After a fault they keep their previous values,
		/// which are 0 for a new task.
		/// </summary>
		public int Position;
		public int Score;

	    private readonly int leaderboardId;

		public LeaderboardScoreTask(int leaderboardId) : base("/leaderboard/score")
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
				var payload = resp.payload as Dictionary<string, object>;
                if (payload == null)
                {
                    this.processFault("Failed to get leaderboard score with empty payload");
                    return;
                }

				this.Position = payload.GetInt("position");
				this.Score = payload.GetInt("score");

				this.complete();
			}
			else
			{
				this.processFault("LeaderboardScoreTask call failed with code: " + resp.code + "[" + resp.msg + "]", resp.code != ResultCode.SESSION_NOT_FOUND);
			}
		}
	}
}
