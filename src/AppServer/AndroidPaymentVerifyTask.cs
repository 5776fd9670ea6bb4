/*
 * Android payment verification. The key is expected as three "$:=$"-separated parts; the second
 * and third are kept as the signed data and its signature. performTask posts them, with level,
 * source and offer id, to "/android-payment/verify".
 */
using System.Collections.Generic;
using Commons;
using HTTP;
using UnityEngine;
using UniSeks.Utilities;

namespace AppServer
{
    public sealed class AndroidPaymentVerifyTask : AbstractPaymentVerifyTask
    {
        public AndroidPaymentVerifyTask(int level, string productId_signedData_signature, string specialOfferId) : base(level, productId_signedData_signature, specialOfferId, "/android-payment/verify")
        {
        }

        string signedData;

        string dataSignature;

        protected override void parseKey(string[] splitted)
        {
            // The first part is ignored. A key with fewer than three parts throws
            // IndexOutOfRangeException from the constructor.
            signedData = splitted[1];
            dataSignature = splitted[2];
        }

        protected override void performTask()
        {
            // "offerId" is sent even when it is null, as for Bank purchases.
            var data = new Dictionary<string, object>
                           {
                                { "level", playerLevel },
                                { "signedData", signedData },
                                { "dataSignature", dataSignature },
	                            { "from", From },
	                            { "offerId", OfferId },
                           };

            this.sendRequest(buildBasicRequestData(data));
        }
    }
}
