/*
 * Fetches a storage digest from /storage/digest and converts each payload entry to a
 * StorageBucketInfo. On success processResult fills resultList, then setMax copies the xp and
 * storageId of the highest-xp entry into the base task's Xp and StorageId before completing.
 * StorageBucketInfo's explicit conversion reads the storage id, the update time and the bucket
 * list, and takes xp from the bucket whose id is "xp".
 */
using Commons;
using System.Collections;
using System.Collections.Generic;
using AppServer;

namespace AppServer
{
    public class GetStorageDigest : BaseStorageTask
	{
        public List<StorageBucketInfo> resultList = new List<StorageBucketInfo>();

        public GetStorageDigest(List<string> fields) : base(fields, "/storage/digest")
        {
            
        }

        protected override void processResult(string result)
        {
            var decoder = new StreamingJsonDecoder();
            var resultDict = decoder.Decode(result) as Dictionary<string, object>;

            var appServerResp = this.parseAppServerResponse(resultDict);
            if (appServerResp.code == ResultCode.SUCCESS)
            {
                ArrayList result_list = appServerResp.payload as ArrayList;
                // Walks the payload from the end, so resultList holds the entries in reverse
                // payload order, and that order decides ties in setMax.
                for (int i = result_list.Count - 1; i >= 0; i--)
                {
                    StorageBucketInfo sbi = (StorageBucketInfo)(result_list[i] as Dictionary<string, object>);
                    if (sbi == null)
                    {
                        continue;
                    }

                    resultList.Add(sbi);
                }

                setMax();
                this.complete();
            }
            else
            {
                this.processFault("Failed to fetch storage with code " + appServerResp.code + ". Response text: " + response.Text);
            }
        }

        /// <summary>
        /// Replaces the current best only on a strictly greater xp, so ties go to the earlier entry
        /// in resultList. For example, payload xp [5, 9, 9] is reversed to [9, 9, 5], and the last
        /// payload entry is picked. If the list is empty or every xp is 0, the starting value with
        /// xp 0 wins and StorageId becomes null.
        /// </summary>
        private void setMax()
        {
            StorageBucketInfo sbi_max = new StorageBucketInfo() { xp = 0 };
            foreach (StorageBucketInfo sbi in resultList)
            {
                if (sbi.xp > sbi_max.xp)
                {
                    sbi_max = sbi;
                }
            }

            this.Xp = sbi_max.xp;
            this.StorageId = sbi_max.storageId;
        }
    }

    public class StorageBucketInfo
    {
        public string storageId;
        public double updated;
        public ArrayList buckets;
        public int xp;

        /// <summary>
        /// Requires a "buckets" key holding a list; "updated" and "storageId" are optional. A
        /// bucket with id "xp" must carry its data as a numeric string for int.Parse. Buckets are
        /// scanned from the end, so when several match, the first one in the list sets xp.
        /// </summary>
        public static explicit operator StorageBucketInfo(Dictionary<string, object> source)
        {
            var sbi = new StorageBucketInfo();

            if (source.ContainsKey("updated"))
                sbi.updated = (double)source["updated"];
            if (source.ContainsKey("storageId"))
                sbi.storageId = (string)source["storageId"];
            sbi.buckets = source["buckets"] as ArrayList;
            {
                ArrayList bList = source["buckets"] as ArrayList;
                for (int i = bList.Count - 1; i >= 0; i--)
                {
                    var bucket = bList[i] as Dictionary<string, object>;
                    if (bucket == null)
                    {
                        continue;
                    }

                    if (bucket.ContainsKey("id") && "xp" == bucket["id"].ToString() && bucket.ContainsKey("data"))
                    {
                        sbi.xp = int.Parse(bucket["data"] as string);
                    }
                }
            }

            return sbi;
        }

        public StorageBucketInfo()
        {
        }
    }
}
