/*
 * Posts a storage id as "id" to /storage/delete/older. A success code completes the task; any
 * other code faults it with the code and the raw response text.
 */
using Commons;
using System.Collections.Generic;
using AppServer;

namespace AppServer
{
    public class DeleteOlderStoragesTask : AbstractClientTask
	{
        private string storageId;

        /// <summary>
        /// The second base argument is passed as true here, unlike the other AbstractClientTask
        /// subclasses in this set, which call the one-argument base constructor.
        /// </summary>
        public DeleteOlderStoragesTask(string storageId) : base("/storage/delete/older", true)
        {
            this.storageId = storageId;
        }

        protected override void performTask()
        {
            Dictionary<string, object> postParams = new Dictionary<string, object>();
            postParams.Add("id", storageId);

            this.sendRequest(this.buildBasicRequestData(postParams));
        }

        protected override void processResult(string result)
        {
            var decoder = new StreamingJsonDecoder();
            var resultDict = decoder.Decode(result) as Dictionary<string, object>;

            var appServerResp = this.parseAppServerResponse(resultDict);
            if (appServerResp.code == ResultCode.SUCCESS)
            {
                this.complete();
            }
            else
            {
                this.processFault("Failed to fetch storage with code " + appServerResp.code + ". Response text: " + response.Text);
            }
        }
    }
}
