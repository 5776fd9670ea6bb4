/*
 * Looks up one ref code on the server and copies its reftype id, use count and owner into public
 * fields.
 */
namespace AppServer
{
using System.Collections.Generic;
using NorteNia.Utilities;

public sealed class RefCodeInfoTask : AbstractClientTask
{
	private readonly string refcode;

	public string Reftype;
	public int UseCount;
	public string Owner;

	public RefCodeInfoTask(string refcode) : base("/ref-code/info", false)
	{
		this.refcode = refcode;
	}

	protected override void performTask()
	{
		var data = new Dictionary<string, object>
		{
			{"refcode", refcode}
		};

		sendRequest(buildBasicRequestData(data), null);
	}

	protected override void processResult(string result)
	{
		var decodedResult = new Commons.StreamingJsonDecoder().Decode(result) as Dictionary<string, object>;
		var appResult = parseAppServerResponse(decodedResult);
		// Requires SUCCESS and a dictionary payload. Individual keys are not checked, so whatever
		// GetString and GetInt return for an absent key is stored.
		if (appResult.code == ResultCode.SUCCESS && appResult.payload != null)
		{
			var payloadDict = appResult.payload as Dictionary<string, object>;
			if (payloadDict != null)
			{
				Reftype = payloadDict.GetString("refTypeId");
				UseCount = payloadDict.GetInt("useCount");
				Owner = payloadDict.GetString("owner");
				complete();
				return;
			}
		}
		// The second argument is false only for SESSION_NOT_FOUND.
		processFault("Use of refcode on server failed: " + appResult.code + "[" + appResult.msg + "]", appResult.code != ResultCode.SESSION_NOT_FOUND);
	}
}

}
