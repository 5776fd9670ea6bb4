/*
 * Fetches the player's profile with a request that has no extra parameters. On a SUCCESS reply
 * whose payload is a dictionary, it copies referral, payment, session, country and daily-exclusive
 * values into public fields and then calls complete(). Any other reply becomes a fault. The fields
 * keep their defaults until a successful reply has been parsed.
 */
namespace AppServer
{
using System.Collections;
using System.Collections.Generic;
using NorteNia.Utilities;

public sealed class ProfileGetTask : AbstractClientTask
{
	public string inviteRefcode;
	public string forceLoadStorageId;
	public string country;
	public Dictionary<string, List<string>> referralIncomes;
	public int paymentsMade;
	public int moneySpend;
	public int sessionsCount;
	public int validPayments;
	public int invalidPayments;
	public Dictionary<string, int> dailyExclusives;
	/// <summary>
	/// Starts at int.MaxValue, which is also the value used when the reply has no
	/// giftsForFakeFriendAvailable.
	/// </summary>
	public int virtualFriendGiftsLeft = int.MaxValue;

	public ProfileGetTask() : base("/profile/get", false)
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
		var payload = appResult.payload as Dictionary<string, object>;
		if ((appResult.code == ResultCode.SUCCESS) && (payload != null))
		{
			inviteRefcode = payload.GetString("inviteRefcode");
			forceLoadStorageId = payload.GetString("forceLoadStorageId");
			
			// Only keys whose value decodes to an ArrayList are kept, and each element is cast to
			// string. For example, ["a","b"] under key "k" becomes referralIncomes["k"] = {a, b}.
			var rincomes = payload.GetDict("referralIncomes");
			if (rincomes != null)
			{
				referralIncomes = new Dictionary<string, List<string>>();
				foreach (var x in rincomes)
				{
					var refList = x.Value as ArrayList;
					if (refList != null)
					{
						referralIncomes[x.Key] = new List<string>();
						foreach (string refy in refList)
						{
							referralIncomes[x.Key].Add(refy);
						}
					}
				}
			}
			
			paymentsMade = payload.GetInt("paymentsMade");
			moneySpend = payload.GetInt("paidTotal");
			validPayments = payload.GetInt("validPayments");
			invalidPayments = payload.GetInt("invalidPayments");
			sessionsCount = payload.GetInt("sessionsCount");
			virtualFriendGiftsLeft = payload.GetInt("giftsForFakeFriendAvailable", int.MaxValue);
			country = payload.GetString("country");
			dailyExclusives = payload.GetDictionaryInt("dailyExclusives");
			complete();
		}
		else
		{
			// A SUCCESS code with a non-dictionary payload also ends up here. The second argument
			// is false only for SESSION_NOT_FOUND.
			processFault("ProfileGetTask failed with code: " + appResult.code + "[" + appResult.msg + "]", appResult.code != ResultCode.SESSION_NOT_FOUND);
		}
	}
}

}
