/*
 * Changes the PvP name through /pvp/rename, sending only the new name. The payload is not read: a
 * success code completes and any other code faults, with false as the second argument only for
 * SESSION_NOT_FOUND.
 */
using System.Collections.Generic;

namespace AppServer
{
	public sealed class PVPRenameTask : AbstractClientTask
	{
	    private readonly string newName;

		public PVPRenameTask(string newName) : base("/pvp/rename")
		{
		    this.newName = newName;
		}

		protected override void performTask()
		{
			var postParams = new Dictionary<string, object>();
			postParams.Add("name", this.newName);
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
				this.processFault("PVPRenameTask call failed with code: " + resp.code + "[" + resp.msg + "]", resp.code != ResultCode.SESSION_NOT_FOUND);
			}
		}
	}
}
