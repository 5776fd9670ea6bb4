/*
 * Reachability check against any server. It sends a GET to serverUrl + "/blind-ping" with a 5
 * second timeout. It completes only on status 200 with a body of exactly "OK"; anything else
 * faults, including a null response.
 */
using Tasks;
using UnityEngine;

namespace AppServer
{
	public sealed class BlindPingTask : Task
	{
		private const string BLIND_PING = "/blind-ping";

		private readonly string serverUrl;

		private readonly string customThreadId;

		public BlindPingTask (string serverUrl, string customThreadId = null)
		{
			this.serverUrl = serverUrl;

			this.customThreadId = customThreadId;
		}

		protected override void performTask ()
		{
			HTTP.Request req = new HTTP.Request ("get", this.serverUrl + BLIND_PING);
			// Without a custom id, the server url itself becomes the thread id, so pings to the
			// same server get the same id.
			req.CustomThreadId = string.IsNullOrEmpty(customThreadId) ? serverUrl : customThreadId;
			req.defaultTimeoutMs = 5000;

			ValneLinLogger.LogWarning(this, "Sending to", serverUrl);

			req.Send (onResult);
		}

		private void onResult(HTTP.Request req)
		{
			HTTP.Response response = req.response;
			ValneLinLogger.LogWarning(this, serverUrl, "Responds with", response == null ? "null" : response.status.ToString());

			if (response != null && response.status == 200 && !string.IsNullOrEmpty(response.Text) && response.Text.Equals("OK")) {
				complete();
			}
			else {
				fault();
			}
		}
	}
}
