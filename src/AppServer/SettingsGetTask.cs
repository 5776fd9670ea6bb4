/*
 * Loads game settings for the current platform and locale in one call. Exclusive offers, reftypes,
 * presets and income entries become typed arrays. Referral incomes, payment and session counts,
 * country and daily exclusives fill plain fields. Each typed array is created only when its key
 * decodes to an array, so a missing key leaves that field null. A non-SUCCESS code or a
 * non-dictionary payload becomes a fault.
 */
namespace AppServer
{
using System.Collections;
using System.Collections.Generic;
using NorteNia.Utilities;

public class SettingsGetTask : AbstractClientTask
{
	public SpecialOffer[] Exclusives;
	public RefData[] Reftypes;
	public GamePreset[] Presets;
	public PlayerIncomeInfo[] Incomes;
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
	public int virtualFriendGiftsLeft = int.MaxValue;

	public SettingsGetTask() : base("/settings/get", false)
	{
	}

	protected override void performTask()
	{
		var data = new Dictionary<string, object>
		{
			{"platform", RefFactory.Platform.ToString()},
			{"locale", GJL.GetLocaleCode()}
		};
		sendRequest(buildBasicRequestData(data), null);
	}

	protected override void processResult(string result)
	{
		// Logs only the length of the reply, at warning level.
		UnityEngine.Debug.LogWarning("[SettingsGet] " + result.Length);
		var decodedResult = new Commons.StreamingJsonDecoder().Decode(result) as Dictionary<string, object>;
		var appResult = parseAppServerResponse(decodedResult);
		var payload = appResult.payload as Dictionary<string, object>;
		if ((appResult.code == ResultCode.SUCCESS) && (payload != null))
		{
			var arr = payload.GetArray("exclusives");
			if (arr != null)
			{
				Exclusives = new SpecialOffer[arr.Count];
				// Index i is the same in the source and the target, so order matches the reply
				// even though the loop runs backwards. An item that is not a dictionary reaches
				// Init as null.
				for (var i = arr.Count - 1; i >= 0; i--)
				{
					var offer = arr[i] as Dictionary<string, object>;
					var o = new SpecialOffer();
					o.Init(offer);
					Exclusives[i] = o;
				}
			}
			arr = payload.GetArray("reftypes");
			if (arr != null)
			{
				Reftypes = new RefData[arr.Count];
				for (var i = arr.Count - 1; i >= 0; i--)
				{
					var reftype = arr[i] as Dictionary<string, object>;
					var r = new RefData();
					r.Init(reftype);
					Reftypes[i] = r;
				}
			}
			arr = payload.GetArray("presets");
			if (arr != null)
			{
				Presets = new GamePreset[arr.Count];
				for (var i = arr.Count - 1; i >= 0; i--)
				{
					var preset = arr[i] as Dictionary<string, object>;
					var gp = new GamePreset();
					gp.Init(preset);
					Presets[i] = gp;
				}
			}
			arr = payload.GetArray("incomes");
			if (arr != null)
			{
				Incomes = new PlayerIncomeInfo[arr.Count];
				for (var i = arr.Count - 1; i >= 0; i--)
				{
					var income = arr[i] as Dictionary<string, object>;
					var c = new PlayerIncomeInfo();
					c.Init(income);
					
					// Incomes whose Id appears in PlayerIncomeInfo.failedToFind are dropped but
					// keep their slot. For example, three entries with the middle one listed leave
					// Incomes[1] null while Length stays 3.
					var found = false;
					foreach (string inc in PlayerIncomeInfo.failedToFind)
					{
						if (c.Id == inc)
						{
							found = true;
							break;
						}
					}
					
					if (!found)
						Incomes[i] = c;
				}
			}
			inviteRefcode = payload.GetString("inviteRefcode");
			forceLoadStorageId = payload.GetString("forceLoadStorageId");
			
			// Only keys whose value decodes to an ArrayList are kept, and each element is cast to
			// string.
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
			// int.MaxValue is the fallback when the count is absent.
			virtualFriendGiftsLeft = payload.GetInt("giftsForFakeFriendAvailable", int.MaxValue);
			country = payload.GetString("country");
			dailyExclusives = payload.GetDictionaryInt("dailyExclusives");
			complete();
		}
		else
		{
			// The second argument is false only for SESSION_NOT_FOUND.
			processFault("SettingsGet call failed with code: " + appResult.code + "[" + appResult.msg + "]", appResult.code != ResultCode.SESSION_NOT_FOUND);
		}
	}
}

}
