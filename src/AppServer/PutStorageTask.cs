/*
 * Uploads the player save together with xp and cri as three buckets in one storage put request,
 * then keeps the storageId the server returns. When the task is synchronous, performTask builds
 * and sends the request on the calling thread. Otherwise it hands doJob to ThreadUtility's queue.
 * A reply counts as success only if its code is SUCCESS and it carries a non-empty storageId.
 */
namespace AppServer
{
using System.Collections;
using System.Collections.Generic;
using Commons;
using NorteNia.Utilities;

public sealed class PutStorageTask : AbstractClientTask
{
	/// <summary>
	/// These are the bucket ids sent in each bucket's id field. SID has no bucket of its own in
	/// this request.
	/// </summary>
	public const string XP = "xp";
	public const string CRI = "cri";
	public const string SID = "sid";
	public const string SDATA = "sdata";

	/// <summary>
	/// These bucket dictionaries are static and shared by every instance. doJob copies them and sets
	/// "data" on each copy before each send.
	/// </summary>
	private static readonly Dictionary<string, object> xpBucket = new Dictionary<string, object>
	{
		{ "id", XP },
		{ "access", 4 },
		{ "data", null }
	};

	private static readonly Dictionary<string, object> criBucket = new Dictionary<string, object>
	{
		{ "id", CRI },
		{ "access", 4 },
		{ "data", null }
	};

	private static readonly Dictionary<string, object> sdataBucket = new Dictionary<string, object>
	{
		{ "id", SDATA },
		{ "access", 4 },
		{ "data", null }
	};

	private readonly int xp;
	private readonly int cri;
	private readonly string playerSave;

	/// <summary>
	/// Set from the reply's storageId. A reply without one leads to a fault instead of completion.
	/// </summary>
	public string StorageId;

	public PutStorageTask(string playerSave, int xp, int cri, bool synchronous = false) : base("/storage/put", synchronous)
	{
		this.playerSave = playerSave;
		this.cri = cri;
		this.xp = xp;
		// 120000 ms is two minutes.
		RequestTimeoutMs = 120000;
	}

	protected override void performTask()
	{
		if (synchronous)
		{
			doJob();
		}
		else
		{
			ThreadUtility.QueueAction(() => doJob());
		}
	}

	private void doJob()
	{
		var buckets = new ArrayList();
		// The copy is shallow, so id and access come from the template and only data is replaced.
		var xpData = new Dictionary<string, object>(xpBucket);
		// Numbers are sent as strings, so an xp of 1500 goes out as "1500".
		xpData["data"] = xp.ToString();
		buckets.Add(xpData);
		var criData = new Dictionary<string, object>(criBucket);
		criData["data"] = cri.ToString();
		buckets.Add(criData);
		var sdata = new Dictionary<string, object>(sdataBucket);
		sdata["data"] = playerSave;
		buckets.Add(sdata);

		var enc = new Commons.StreamingJsonEncoder();
		var data = new Dictionary<string, object>
		{
			{"buckets", buckets}
		};

		sendRequest(buildBasicRequestData(data), null);
	}

	protected override void processResult(string result)
	{
		var decodedResult = new Commons.StreamingJsonDecoder().Decode(result) as Dictionary<string, object>;
		var appResult = parseAppServerResponse(decodedResult);
		if (appResult.code == ResultCode.SUCCESS && appResult.payload != null)
		{
			var paymentStatusPayload = appResult.payload as Dictionary<string, object>;
			if (paymentStatusPayload != null)
			{
				StorageId = paymentStatusPayload.GetString("storageId");
				if (!string.IsNullOrEmpty(StorageId))
				{
					complete();
					return;
				}
			}
		}
		// Reached for a non-SUCCESS code, a non-dictionary payload, or a missing or empty
		// storageId. The second argument is false only for SESSION_NOT_FOUND.
		processFault("Saved player state to server failed: " + appResult.code + "[" + appResult.msg + "]", appResult.code != ResultCode.SESSION_NOT_FOUND);
	}
}

}
