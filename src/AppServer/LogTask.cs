/*
 * Sends a log entry, with an optional save snapshot, to the app server's /log endpoint through its
 * own HTTP request rather than AbstractClientTask. performTask fills in the version, platform,
 * user, time and device. sendRequest posts the data with the constructor's synchronous flag, and
 * onRequestComplete looks only at the HTTP status.
 */
using System.Collections.Generic;
using Commons;

namespace AppServer
{
	public sealed class LogTask : Tasks.Task
	{
		private readonly RefFactory networking;
		private readonly bool synchronous;
		private readonly string method;

		public string logString;
		private string localSave;
		public string appVersion;
		private long localTime;

		public LogTask(string logString, string localSave, RefFactory networking, bool synchronous, string appVersion = null, long localTime = 0)
		{
			this.networking = networking;
			this.synchronous = synchronous;
			this.method = "/log";
			this.logString = logString;
			this.localSave = localSave;
			this.appVersion = appVersion;
			this.localTime = localTime;
		}

		protected override void performTask()
		{
			// A null or empty version falls back to RefFactory.ApplicationVersion, resolved when
			// the task runs.
			this.appVersion = string.IsNullOrEmpty(appVersion) ?  RefFactory.ApplicationVersion : appVersion;
			Dictionary<string, object> postParams;
			// A localTime of 0 means "now", taken in milliseconds when the task runs. userId is
			// null when there is no player.
			postParams = new Dictionary<string, object>()
			{
				{ "appId", "fk" },
				{ "appVersion", this.appVersion },
				{ "platform", RefFactory.Platform.ToString() },
				{ "userId", MainGame.player != null ? MainGame.player.unique_id : null },
				{ "time", localTime != 0 ? this.localTime : GJCommon.GetNowTimestampInMilliseconds() },
				{ "log", this.logString },
				{ "gameSave", this.localSave },
				{ "device", RefFactory.DeviceVersion },
				{ "payload", null }
			};

			this.sendRequest(postParams);
		}

		private void sendRequest(Dictionary<string, object> data = null, string uri = null, string httpMethod = "post")
		{
			// When no uri is given, the target is AppServerUrl plus "/log".
			uri = string.IsNullOrEmpty(uri) ?  (networking.AppServerUrl + this.method) : uri;
			var request = new HTTP.Request(httpMethod, uri, data);
			request.synchronous = synchronous;
			request.Send(this.onRequestComplete);
		}

		private void onRequestComplete(HTTP.Request req)
		{
			// Any HTTP 200 completes the task; the response body is not read.
			if (req.response == null || req.response.status != 200)
			{
				this.fault();
			}
			else
			{
				this.complete();
			}
		}
	}
}
