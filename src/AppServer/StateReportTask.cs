/*
 * Reports the player's level, coins and cash to the server and completes on SUCCESS.
 */
namespace AppServer
{
using System.Collections;
using System.Collections.Generic;

public sealed class StateReportTask : AbstractClientTask
{
	private readonly int level;
	private readonly int coins;
	private readonly int cash;

	public StateReportTask(int level, int coins, int cash) : base("/report/state", false)
	{
		this.level = level;
		this.coins = coins;
		this.cash = cash;
	}

	protected override void performTask()
	{
		// Cash is sent under the crystals key. Quests and purchases are always sent as empty
		// arrays.
		var data = new Dictionary<string, object>
		{
			{"coins", coins},
			{"crystals", cash},
			{"level", level},
			{"quests", new ArrayList()},
			{"purchases", new ArrayList()}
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
			// Only the server message goes into the fault text.
			processFault("Failed to send state report " + appResult.msg);
		}
	}
}

}
