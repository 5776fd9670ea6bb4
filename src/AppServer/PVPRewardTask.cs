/*
 * Posts a pvp id to /pvp/reward and checks only the result code. Success completes the task; any
 * other code faults it.
 */
using System.Collections.Generic;

namespace AppServer
{
	public sealed class PVPRewardTask : AbstractClientTask
	{
	    private readonly int pvpId;

		public PVPRewardTask(int pvpId) : base("/pvp/reward")
		{
		    this.pvpId = pvpId;
		}

		protected override void performTask()
		{
			var postParams = new Dictionary<string, object>();
			postParams.Add("pvpId", this.pvpId);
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
				// The second argument is false only for SESSION_NOT_FOUND.
				this.processFault("PVPRewardTask call failed with code: " + resp.code + "[" + resp.msg + "]", resp.code != ResultCode.SESSION_NOT_FOUND);
			}
		}
	}
}
