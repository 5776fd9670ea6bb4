using UnityEngine;
using System.Collections.Generic;

namespace AppServer
{
	/// <summary>
	/// The Task giving out the possibility to confirm payment at the App Server. 
	/// </summary>
	public class PaymentConfirmTask : AbstractClientTask
	{
		/// <summary>
		/// Confirms one payment by its id. No payload is read on success.
		/// </summary>
		private const string endpoint = "/android-payment/confirm";

		/// <summary>
		/// Contains the payment ID.
		/// </summary>
		protected string paymentId;

		/// <summary>
		/// Initializes a new instance of the
		/// PaymentConfirmTask class.
		/// </summary>
		/// <param name="paymentId">ID of the payment to be confirmed.</param>
		public PaymentConfirmTask(string paymentId) : base("/android-payment/confirm")
		{
            this.paymentId = paymentId;
		}

		/// <summary>
		/// Isolate network communication as stated by the Task interface.
		/// </summary>
		protected override void performTask()
		{
			Dictionary<string, object> postParams = new Dictionary<string, object>();
            postParams.Add("paymentId", this.paymentId);

            this.sendRequest(this.buildBasicRequestData(postParams));
		}

        protected override void processResult(string result)
        {
            var decoded = new Commons.StreamingJsonDecoder().Decode(result);
            var table = decoded as Dictionary<string, object>;
            var resp = this.parseAppServerResponse(table);
            if (resp.code == ResultCode.SUCCESS)
            {
                Debug.Log("OK. App server confirm payment.");
                this.complete();
            }
            else
            {
                // The flag is set before processFault, so it is already true while fault handling
                // runs.
                _responseFailed = true;
                // The raw response text goes into the fault message so the server's reason shows
                // in logs.
                this.processFault("App server FAILED to confirm payment with code " + resp.code + ". Response text: " + response.Text);
            }
        }
	}
}
