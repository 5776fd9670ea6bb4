/*
 * Fetches "/reftype/list" and parses the "reftypes" array into RefData items. Only the locale is
 * sent; unlike the other list tasks, no platform is sent.
 */
using System.Collections.Generic;
using Commons;
using HTTP;
using AppServer;
using UniSeks.Utilities;
using Tasks;
using UnityEngine;

namespace AppServer
{
    public sealed class ReftypeListTask : AbstractGetListTask<RefData>
    {
        public ReftypeListTask() : base("/reftype/list", "reftypes")
        {
        }

        protected override void performTask()
        {
            Dictionary<string, object> payload = new Dictionary<string, object>();

            payload.Add("locale", GJL.GetLocaleCode());

            this.sendRequest(buildBasicRequestData(payload));
        }
    }
}
