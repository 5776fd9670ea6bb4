/*
 * Sends an accept for a request, identified by link type, request id and acceptor id. It completes
 * on SUCCESS without reading the payload.
 */
namespace AppServer
{
using System.Collections.Generic;

public sealed class RequestAcceptTask : AbstractClientTask
{
	private readonly LinkType type;
	private readonly string requestId;
	private readonly string acceptorId;

	public RequestAcceptTask(LinkType type, string requestId, string acceptorId) : base("/request/accept", false)
	{
		this.type = type;
		this.requestId = requestId;
		this.acceptorId = acceptorId;
	}

	protected override void performTask()
	{
		// The link type is sent as its enum name string.
		var data = new Dictionary<string, object>
		{
			{"type", type.ToString()},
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
