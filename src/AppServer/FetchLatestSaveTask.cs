/*
 * Requests the latest save from /storage/get for one owner. The base storage task receives the
 * field list and the endpoint, and this class only supplies the "ownerId" payload.
 */
using Commons;
using HTTP;
using System.Collections.Generic;

namespace AppServer
{
    public class FetchLatestSaveTask : BaseStorageTask
	{
        private string ownerId;

        public FetchLatestSaveTask(List<string> fields, string ownerId = null) : base(fields, "/storage/get")
        {
            this.ownerId = ownerId;
        }

        protected override Dictionary<string, object> getPayload()
        {
            var data = new Dictionary<string, object>();
            // A null ownerId falls back to the current player's unique_id, read when the payload
            // is built rather than at construction.
            data.Add("ownerId", this.ownerId == null ? MainGame.player.unique_id : ownerId);
            return data;
        }
    }
}
