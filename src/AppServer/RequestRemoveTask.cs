/*
 * Asks the server to remove one request of an owner and keeps the reply payload in Result.
 */
namespace AppServer
{
using System.Collections.Generic;

public sealed class RequestRemoveTask : AbstractClientTask
{
	private readonly string requestId;
	private readonly string ownerId;

	public Dictionary<string, object> Result;

	public RequestRemoveTask(string requestId, string ownerId) : base("/request/remove", false)
	{
		this.requestId = requestId;
		this.ownerId = ownerId;
	}

	protected override void performTask()
	{
		var data = new Dictionary<string, object>
		{
			{"requestId", requestId},
			{"ownerId", ownerId}
		};
		sendRequest(buildBasicRequestData(data), null);
	}
	
	protected override void processResult(string result)
	{
		var decodedResult = new Commons.StreamingJsonDecoder().Decode(result) as Dictionary<string, object>;
		var appResult = parseAppServerResponse(decodedResult);
		if (appResult.code == ResultCode.SUCCESS)
		{
			// Result is null when the payload is not a dictionary, but the task completes on
			// SUCCESS regardless.
			Result = appResult.payload as Dictionary<string, object>;
			complete();
		}
		else
		{
			processFault("Failed to send request accept " + appResult.msg);
		}
	}
}
}
