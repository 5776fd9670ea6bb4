/*
 * Buys an offer through /offer/buy, sending the offer id and platform, and reads the offer's
 * useCount from the reply. ResultCode is copied before any check, so callers can read it after a
 * fault too. Completion needs a success code plus a payload dictionary that contains an "offer"
 * dictionary; anything less faults.
 */
using Commons;
using System.Collections.Generic;
using NorteNia.Utilities;

namespace AppServer
{
    public sealed class OfferBuyTask : AbstractClientTask
    {
        private int offerId;
        public int useCount;

        public OfferBuyTask(int offerId) : base("/offer/buy")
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
            this.ResultCode = resp.code;
            if (resp.code == ResultCode.SUCCESS && resp.payload != null)
            {
                var t = resp.payload as Dictionary<string, object>;
                if (t != null)
                {
                    var offer = t.GetDict("offer");
                    if (offer != null)
                    {
                        // Set only on completion; a fault leaves useCount at its previous value.
                        useCount = offer.GetInt("useCount");
                        complete();
                        return;
                    }
                }
            }
            processFault("Offer buy on server failed: " + resp.code + "[" + resp.msg + "]");
        }
    }
}
