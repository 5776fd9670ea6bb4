/*
 * Pings /ping, passing "ping" as the custom thread for the request. A success code completes the
 * task; otherwise it faults with the ping count and the raw response text.
 */
using System.Collections.Generic;

namespace AppServer
{
    internal sealed class PingTask : AbstractClientTask
    {
        /// <summary>
        /// Static, so it counts pings across every PingTask instance. The fault message shows the
        /// running total, for example "#3" for the third ping sent.
        /// </summary>
        private static int count;

        public const string PING_CUSTOM_THREAD = "ping";
        // ReSharper disable once InconsistentNaming
        private const string PING = "/ping";

        public PingTask() :
            base(PING)
        {
        }

        protected override void performTask()
        {
            count++;

            this.sendRequest(this.buildBasicRequestData(null), customThread: PING_CUSTOM_THREAD);
        }

        protected override void processResult(string result)
        {
            var decoded = new Commons.StreamingJsonDecoder().Decode(result);
            var table = decoded as Dictionary<string, object>;
            var resp = this.parseAppServerResponse(table);

            if (resp.code == ResultCode.SUCCESS)
            {
                this.complete();
            }
            else
            {
                this.processFault("Logged Ping call #" + count + " failed: response text: " + response.Text);
            }
        }
    }
}
