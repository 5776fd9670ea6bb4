/*
 * Marks an offer as used through /offer/use, sending the offer id and platform. A success code
 * completes without reading the payload, and any other code faults.
 */
using Commons;
using System.Collections.Generic;
using NorteNia.Utilities;

namespace AppServer
{
    public class OfferUseTask : AbstractClientTask
    {
        private int offerId;

        public OfferUseTask(int offerId) : base("/offer/use")
        {
            this.offerId = offerId;
        }

        protected override void performTask()
        {
            var postParams = new Dictionary<string, object>();
            postParams.Add("offerId", offerId);
            postParams.Add("platform", RefFactory.Platform.ToString());

            this.sendRequest(this.buildBasicRequestData(postParams));
        }

        protected override void processResult(string result)
        {
            var decoded = new StreamingJsonDecoder().Decode(result);
            var table = decoded as Dictionary<string, object>;
            var resp = this.parseAppServerResponse(table);
            // Stored before the branch, so callers can read the server's code whether the task
            // completes or faults.
            this.ResultCode = resp.code;
            if (resp.code == ResultCode.SUCCESS)
            {
                this.complete();
                return;
            }
            processFault("Offer use on server failed: " + resp.code + "[" + resp.msg + "]");
        }
    }
}
