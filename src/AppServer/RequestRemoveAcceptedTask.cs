/*
 * Asks the server to remove an accepted request identified by owner, request and acceptor. The
 * reply payload is kept in Result.
 */
namespace AppServer
{
using System.Collections.Generic;

public sealed class RequestRemoveAcceptedTask : AbstractClientTask
{
	private readonly string ownerId;
	private readonly string requestId;
	private readonly string acceptorId;

	public Dictionary<string, object> Result;

	public RequestRemoveAcceptedTask(string ownerId, string requestId, string acceptorId) : base("/request/remove-accepted", false)
	{
		this.ownerId = ownerId;
		this.requestId = requestId;
		this.acceptorId = acceptorId;
	}

	protected override void performTask()
	{
		var data = new Dictionary<string, object>
		{
			{"ownerId", ownerId},
			{"requestId", requestId},
			{"acceptorId", acceptorId}
		};
		sendRequest(buildBasicRequestData(data), null);
	}
	
	protected override void processResult(string result)
	{
		var decodedResult = new Commons.StreamingJsonDecoder().Decode(result) as Dictionary<string, object>;
		var appResult = parseAppServerResponse(decodedResult);
		if (appResult.code == ResultCode.SUCCESS)
		{
			// Result is null when the payload is not a dictionary. Completion does not depend on
			// it.
			Result = appResult.payload as Dictionary<string, object>;
			complete();
		}
		else
		{
			// Only the server message goes into the fault text, not the code.
			processFault("Failed to send request accept " + appResult.msg);
		}
	}
}
}
