/*
 * Fetches payment options from /android-payment/list with no extra parameters and exposes the raw
 * payload dictionary as PaymentOptions. On a non-success code it sets _responseFailed, then faults
 * with the code and response text.
 */
using System.Collections.Generic;

namespace AppServer
{
	public class PaymentListTask : AbstractClientTask
	{
		private const string endpoint = "/android-payment/list";

		/// <summary>
		/// Payment options in JSON.
		/// </summary>
		public Dictionary<string, object> PaymentOptions;

		public PaymentListTask() : base("/android-payment/list")
		{
		}

		/// <summary>
		/// Isolate network communication as stated by the Task interface.
		/// </summary>
		protected override void performTask()
		{
			this.sendRequest(this.buildBasicRequestData(null));
		}

        protected override void processResult(string result)
        {
            var decoded = new Commons.StreamingJsonDecoder().Decode(result);
            var table = decoded as Dictionary<string, object>;
            var resp = this.parseAppServerResponse(table);
            if (resp.code == ResultCode.SUCCESS)
            {
                // A success whose payload is not a dictionary still completes, leaving
                // PaymentOptions null.
                this.PaymentOptions = resp.payload as Dictionary<string, object>;
                this.complete();
            }
            else
            {
                // Set before processFault, so the flag is already true when the fault is raised.
                _responseFailed = true;
                this.processFault("App server FAILED to list payments with code " + resp.code + ". Response text: " + response.Text);
            }
        }
	}
}
