/*
 * Sends one gift to a user, with the gift id and the social data string as attributes. It reads
 * back how many gifts the receiver can still get today.
 */
namespace AppServer
{
using System.Collections.Generic;
using NorteNia.Utilities;

public sealed class SendGiftTask : AbstractClientTask
{
	private readonly string toUserId;
	private readonly Gift gift;

	/// <summary>
	/// Stays int.MaxValue when the reply has no dictionary payload, and that value is also the
	/// fallback when the count is absent.
	/// </summary>
	public int GiftsLeft = int.MaxValue;

	public SendGiftTask(string toUserId, Gift gift) : base("/gift/send", false)
	{
		this.toUserId = toUserId;
		this.gift = gift;
	}

	protected override void performTask()
	{
		var attributes = new Dictionary<string, object>
		{
			{"gift_id", gift.gift_id},
			{"socialdata", GJSocial.GetSocialDataString()}
		};
		// The gift id and social data are nested under attributes, while recipient and type sit at
		// the top level.
		var data = new Dictionary<string, object>
		{
			{"recepient", toUserId},
			{"type", "gift"},
			{"attributes", attributes}
		};
		sendRequest(buildBasicRequestData(data), null);
	}

	protected override void processResult(string result)
	{
		var decodedResult = new Commons.StreamingJsonDecoder().Decode(result) as Dictionary<string, object>;
		var appResult = parseAppServerResponse(decodedResult);
		if (appResult.code == ResultCode.SUCCESS)
		{
			var paramRes = appResult.payload as Dictionary<string, object>;
			if (paramRes != null)
				GiftsLeft = paramRes.GetInt("giftsAvailableTodayForReceiver", int.MaxValue);
			complete();
		}
		else
		{
			// The second argument is false only for SESSION_NOT_FOUND.
			processFault("SendGiftTask call failed with code: " + appResult.code + "[" + appResult.msg + "]", appResult.code != ResultCode.SESSION_NOT_FOUND);
		}
	}
}

}
