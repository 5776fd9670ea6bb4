/*
 * Redeems a ref code on the server and, on success, stores the reftype, source, target and owner
 * it reports. On a non-SUCCESS code it also opens a localized error window before faulting.
 */
namespace AppServer
{
using System.Collections.Generic;
using NorteNia.Utilities;

public sealed class RefCodeUseTask : AbstractClientTask
{
	private readonly string refcode;

	public string Reftype;
	public string Source;
	public string Target;
	public string Owner;

	public RefCodeUseTask(string refcode) : base("/ref-code/use", false)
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
		// The server code is stored before branching, so the error text below and any caller can
		// read it even on failure.
		ResultCode = appResult.code;
		if (appResult.code == ResultCode.SUCCESS && appResult.payload != null)
		{
			var payloadDict = appResult.payload as Dictionary<string, object>;
			if (payloadDict != null)
			{
				Reftype = payloadDict.GetString("reftype");
				Source = payloadDict.GetString("source");
				Target = payloadDict.GetString("target");
				Owner = payloadDict.GetString("owner");
				complete();
				return;
			}
		}
		else
		{
			// The text key is built from the numeric code, so code 3 gives REF_USE_ERROR_TXT_3.
			new SimpleWindow(GJL.L("REF_USE_ERROR_HDR"), GJL.L("REF_USE_ERROR_TXT_" + (int) ResultCode), string.Empty, null, false, true);
		}
		// A SUCCESS reply without a dictionary payload also reaches this line, but no window is
		// shown for it.
		processFault("Use of refcode on server failed: " + appResult.code + "[" + appResult.msg + "]");
	}
}

}
