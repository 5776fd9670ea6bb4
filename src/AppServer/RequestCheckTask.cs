/*
 * Asks the server for the requests of one owner and copies the payload array into List.
 */
namespace AppServer
{
using System.Collections;
using System.Collections.Generic;

public sealed class RequestCheckTask : AbstractClientTask
{
	private readonly string ownerId;
	public Dictionary<string, object>[] List;

	public RequestCheckTask(string ownerId) : base("/request/check", false)
	{
		this.ownerId = ownerId;
	}

	protected override void performTask()
	{
		var data = new Dictionary<string, object>
		{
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
			// A payload that is not an array leaves List null, but the task still completes.
			var list = appResult.payload as ArrayList;
			if (list != null)
			{
				List = new Dictionary<string, object>[list.Count];
				var i = 0;

				// Each element is cast to a dictionary. For example, a two-item array fills
				// List[0] and List[1] in reply order.
				foreach (Dictionary<string, object> d in list)
				{
					List[i++] = d;
				}
			}
			complete();
		}
		else
		{
			processFault("Failed to send request check " + appResult.msg);
		}
	}
}
}
