/*
 * Registers a new account. The constructor creates a random password and the player's unique id.
 * performTask sends them with platform, device, locale and optional push and advertising ids. A
 * successful reply saves the id and password on the player.
 */
namespace AppServer
{
using System;
using System.Collections.Generic;
using System.IO;

public sealed class RegisterTask : AbstractClientTask
{
	private readonly string pass;

	public RegisterTask() : base("/register", false)
	{
		// The password is generated once per task, so the value sent is the same one stored on
		// success.
		pass = generatePassword();
		if (MainGame.player != null)
		    MainGame.player.GenerateUniqueID();
	}

	protected override void performTask()
	{
		// Faults early if there is no player or no id, for example when MainGame.player was null
		// at construction.
		if (MainGame.player == null || string.IsNullOrEmpty(MainGame.player.unique_id))
		{
			processFault("UserId is not set");
			return;
		}

		var entries = new Dictionary<string, object>();
		entries["appflyId"] = AppsFlyer.getAppsFlyerId();
		// Empty push or advertising ids are left out of entries instead of being sent as empty
		// strings.
		if (!string.IsNullOrEmpty(MainGame.GcmRegId))
		    entries["gcmRegisteredId"] = MainGame.GcmRegId;
		if (!string.IsNullOrEmpty(MainGame.GetAdvertisingId))
		    entries["ads"] = MainGame.GetAdvertisingId;

		var data = new Dictionary<string, object>
		{
			{"platform", RefFactory.Platform.ToString()},
			{"pass", pass},
			{"deviceInfo", RefFactory.DeviceVersion},
			{"entries", entries},
			{"lang", GJL.GetLocaleCode()}
		};

		sendRequest(buildBasicRequestData(data), null);
	}

	protected override void processResult(string result)
	{
		var decodedResult = new Commons.StreamingJsonDecoder().Decode(result) as Dictionary<string, object>;
		var appResult = parseAppServerResponse(decodedResult);
		if (appResult.code == ResultCode.SUCCESS)
		{
			MainGame.player.ref_password = pass;
			MainGame.player.SaveIdAndPass();
			complete();
		}
		else
		{
			processFault("Register call failed with code: " + appResult.code + "[" + appResult.msg + "]");
		}
	}

	private string generatePassword()
	{
		// A random name such as "abcdefgh.ijk" loses its dot, leaving 11 characters.
		return Path.GetRandomFileName().Replace(".", string.Empty);
	}
}

}
