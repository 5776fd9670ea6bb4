/*
 * Requests one storage by its id from /storage/id. The id is kept in the base class's StorageId
 * and sent as "id" in the payload.
 */
using Commons;
using System.Collections.Generic;

namespace AppServer
{
    public class GetStorageByIdTask : BaseStorageTask
    {
        public GetStorageByIdTask(List<string> fields, string storageId) : base (fields, "/storage/id")
        {
            this.StorageId = storageId;
        }

        protected override Dictionary<string, object> getPayload()
        {
            var data = new Dictionary<string, object>();
            data.Add("id", StorageId);
            return data;
        }
    }
}
