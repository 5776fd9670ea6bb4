/*
 * Tells the server to accept a ref code with a request that has no parameters. It reads no payload
 * back, and any code other than SUCCESS becomes a fault.
 */
namespace AppServer
{
using System.Collections.Generic;

public sealed class RefCodeAcceptTask : AbstractClientTask
{
	public RefCodeAcceptTask() : base("/ref-code/accept", false)
	{
	}

	protected override void performTask()
	{
		sendRequest(buildBasicRequestData(), null);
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
			// processFault is called here without the second argument.
			processFault("Accepting refcode on server failed: " + appResult.code + "[" + appResult.msg + "]");
		}
	}
}

}
