/*
 * Tests general reachability by sending a HEAD request to the given URL, or to the URL constant
 * when none is given. A 200 reply is reported through RefFactory.SendException as "reachable while
 * the stat and app server is not" and then completes the task; anything else faults it.
 */
using HTTP;
using Tasks;

namespace AppServer
{
	public sealed class CheckConnectionPingTask : Task
	{
		private const string URL = "http://org.org";
		private readonly string serverUrl;

		public CheckConnectionPingTask(string url = null)
		{
			this.serverUrl = url ?? URL;
		}

		protected override void performTask()
		{
			var request = new Request("head", this.serverUrl);
			request.Send(this.onResult);
		}

		private void onResult(Request req)
		{
			var response = req.response;
			if (response != null && response.status == 200)
			{
				MainGame.RefFactory.SendException($"{serverUrl} is available, while stat and app server is not");
				this.complete();
			}
			else
			{
				this.fault();
			}
		}
	}
}
