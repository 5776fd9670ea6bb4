/*
 * Asks /link/check for the owner tied to a social id of a given link type and stores the returned
 * "ownerId" in OwnerId. Success also requires a dictionary payload; otherwise the task faults with
 * the code and message.
 */
using System.Collections.Generic;
using Commons;
using NorteNia.Utilities;

namespace AppServer
{
	public sealed class LinkCheckTask : AbstractClientTask
	{
		private LinkType _type;
		private string _uuid;
		public string OwnerId;
		public LinkCheckTask(LinkType type, string uuid) : base("/link/check")
		{
			this._type = type;
			this._uuid = uuid;
		}

		protected override void performTask()
		{
			var postParams = new Dictionary<string, object>();
			// The link type is sent by its enum name, as LinkCommitTask also does.
			postParams.Add("linkType", this._type.ToString());
			postParams.Add("socialId", this._uuid);
			this.sendRequest(this.buildBasicRequestData(postParams));
		}

		protected override void processResult(string result)
		{
			var decoded = new StreamingJsonDecoder().Decode(result);
			var table = decoded as Dictionary<string, object>;
			var resp = this.parseAppServerResponse(table);
			var payload = resp.payload as Dictionary<string, object>;
			if (resp.code == ResultCode.SUCCESS && payload != null)
			{
				this.OwnerId = payload.GetString("ownerId");
				this.complete();
			}
			else
			{
				this.processFault("LinkCheck call failed with code: " + resp.code + "[" + resp.msg + "]", resp.code != ResultCode.SESSION_NOT_FOUND);
			}
		}
	}
}
