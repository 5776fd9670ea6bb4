/*
 * Uploads a social data string for a link type, with an optional email, and completes on SUCCESS.
 */
namespace AppServer
{
using System.Collections.Generic;

public sealed class SocialPutContextTask : AbstractClientTask
{
	private LinkType _type;
	private string _data;
	private string _email;

	public SocialPutContextTask(LinkType type, string socialData, string email = null) : base("/social/put-context", false)
	{
		_type = type;
		_data = socialData;
		_email = email;
	}

	protected override void performTask()
	{
		// The email key is always included, even when _email is null.
		var data = new Dictionary<string, object>
		{
			{"linkType", _type.ToString()},
			{"socialData", _data},
			{"email", _email}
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
			// The second argument is false only for SESSION_NOT_FOUND.
			processFault("SocialPutContext call failed with code: " + appResult.code + "[" + appResult.msg + "]", appResult.code != ResultCode.SESSION_NOT_FOUND);
		}
	}
}

}
