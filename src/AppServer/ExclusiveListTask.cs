/*
 * Fetches special offers from "/exclusive/list", sending the platform and locale. The base class
 * parses the "exclusives" array into SpecialOffer items in List.
 */
using System.Collections.Generic;
using UnityEngine;
using UniSeks.Utilities;

namespace AppServer
{
    public sealed class ExclusiveListTask : AbstractGetListTask<SpecialOffer>
    {
        public ExclusiveListTask() : base("/exclusive/list", "exclusives")
        {
        }

        protected override void performTask()
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload.Add("platform", RefFactory.Platform.ToString());
			payload.Add("locale", GJL.GetLocaleCode());
			sendRequest(buildBasicRequestData(payload));
		}
    }
}
