/*
 * Sends a link type and a list of social ids, then keeps the server's friends array as it was
 * decoded.
 */
namespace AppServer
{
using System.Collections;
using System.Collections.Generic;
using NorteNia.Utilities;

public sealed class SocialFriendsTask : AbstractClientTask
{
	private LinkType _type;
	private List<string> _friendIds;

	public ArrayList friends;

	public SocialFriendsTask(LinkType type, List<string> friendIds) : base("/social/friends", false)
	{
		_type = type;
		_friendIds = friendIds;
	}

	protected override void performTask()
	{
		var data = new Dictionary<string, object>
		{
			{"linkType", _type.ToString()},
			{"socialIds", _friendIds}
		};
		sendRequest(buildBasicRequestData(data), null);
	}

	protected override void processResult(string result)
	{
		var decodedResult = new Commons.StreamingJsonDecoder().Decode(result) as Dictionary<string, object>;
		var appResult = parseAppServerResponse(decodedResult);
		var payload = appResult.payload as Dictionary<string, object>;
		if ((appResult.code == ResultCode.SUCCESS) && (payload != null))
		{
			// No typed conversion happens here, so each element keeps whatever type the JSON
			// decoder produced.
			friends = payload.GetArray("friends");
			complete();
		}
		else
		{
			// The second argument is false only for SESSION_NOT_FOUND.
			processFault("SocialFriends call failed with code: " + appResult.code + "[" + appResult.msg + "]", appResult.code != ResultCode.SESSION_NOT_FOUND);
		}
	}
}

}
