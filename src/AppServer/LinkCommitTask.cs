/*
 * Posts a link commit to /link/commit. It sends the link type and resolve method as enum names and
 * the caller's extra values under "params". Only the result code is checked; the payload is
 * ignored.
 */
using System.Collections.Generic;
using Commons;

namespace AppServer
{
	public sealed class LinkCommitTask : AbstractClientTask
	{
		private LinkType _type;
        private string _uuid;
        private Dictionary<string, object> _additions;
        private LinkCommitResolveMethod _resolveMethod;

		public LinkCommitTask(LinkType type, string uuid, Dictionary<string, object> addition, LinkCommitResolveMethod resolveMethod) : base("/link/commit")
		{
			this._type = type;
            this._uuid = uuid;
            this._additions = addition;
		    this._resolveMethod = resolveMethod;
        }

		protected override void performTask()
		{
			var postParams = new Dictionary<string, object>();
			postParams.Add("linkType", this._type.ToString());
            postParams.Add("socialId", this._uuid);
            postParams.Add("params", this._additions);
			postParams.Add("resolveMethod", this._resolveMethod.ToString());
			this.sendRequest(this.buildBasicRequestData(postParams));
		}

		protected override void processResult(string result)
		{
			var decoded = new StreamingJsonDecoder().Decode(result);
			var table = decoded as Dictionary<string, object>;
			var resp = this.parseAppServerResponse(table);
			if (resp.code == ResultCode.SUCCESS)
			{
				this.complete();
			}
			else
			{
				// Unlike most tasks here, processFault gets no second argument, so
				// SESSION_NOT_FOUND gets no separate treatment.
				this.processFault("LinkCommit call failed with code: " + resp.code + "[" + resp.msg + "]");
			}
		}
	}
}
