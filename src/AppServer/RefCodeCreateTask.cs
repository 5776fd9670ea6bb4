/*
 * Asks the server to create a ref code from a reftype id, a source and a target, then exposes the
 * code it returns in RefCode.
 */
namespace AppServer
{
using System.Collections.Generic;
using NorteNia.Utilities;

public sealed class RefCodeCreateTask : AbstractClientTask
{
	private readonly string reftypeId;
	private readonly string source;
	private readonly string target;

	/// <summary>
	/// Filled only on a successful reply that contains the refcode key.
	/// </summary>
	public string RefCode;

	public RefCodeCreateTask(string reftypeId, string source, string target) : base("/ref-code/create", false)
	{
		this.reftypeId = reftypeId;
		this.source = source;
		this.target = target;
	}

	protected override void performTask()
	{
		var data = new Dictionary<string, object>
		{
			{"reftype", reftypeId},
			{"source", source},
			{"target", target}
		};

		sendRequest(buildBasicRequestData(data), null);
	}

	protected override void processResult(string result)
	{
		var decodedResult = new Commons.StreamingJsonDecoder().Decode(result) as Dictionary<string, object>;
		var appResult = parseAppServerResponse(decodedResult);
		if (appResult.code == ResultCode.SUCCESS && appResult.payload != null)
		{
			var payloadDict = appResult.payload as Dictionary<string, object>;
			// Checking for the key first means a reply without refcode goes to the fault path
			// instead of completing with RefCode unset.
			if (payloadDict != null && payloadDict.ContainsKey("refcode"))
			{
				RefCode = payloadDict.GetString("refcode");
				complete();
				return;
			}
		}
		processFault("Creating refcode on server failed: " + appResult.code + "[" + appResult.msg + "]");
	}
}

}
