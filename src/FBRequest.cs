/*
 * Models a social-network friend request and keeps static queues of them: incoming requests
 * waiting for the player, outgoing requests that other players have accepted, and banned ids.
 * ParseRequest fills the incoming queue from the social feed. ProcessIncomingRequests opens one
 * confirmation window per request, and each request leaves the queue through Accept or Decline.
 * Accepted outgoing requests come from the game server through ParseRequestFromServer, which calls
 * ProcessOutgoingRequests to credit each receiver to a city object and delete the request. Each
 * request can be stored as a short-keyed dictionary or as binary.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using NorteNia.Utilities;

[System.Serializable]
public class FBRequest
{
	public const int REQUEST_LIFETIME = 259200; // in seconds; 3 days
	public const float FB_CHECK_PERIOD = 60; // seconds between checks of accepted requests
	public string request_id; //fb request id
	public string receiver_id; //fb id
	public string sender_id; //fb id
	public string data;
	public int date = 0;
	public int req_time;
	
	/// <summary>
	/// The parameterless constructor stamps the creation time; the dictionary and binary
	/// constructors overwrite date with the stored value.
	/// </summary>
	public FBRequest(){date = GJCommon.GetNowTimestamp();}
	
	static string fb_url = string.Empty;

	public static FBRequestsList incoming_request = new FBRequestsList();
	public static FBRequestsList outgoing_request = new FBRequestsList();
	public static List<string> banned_request = new List<string>(); //it is co request_ids, NOT fb
	
	/// <summary>
	/// Reads the same short keys that ToEncode writes, so the two must change together.
	/// </summary>
	public FBRequest(Dictionary<string, object> table){
		data = DictionaryExtensions.GetString(table, "data");
		date = DictionaryExtensions.GetInt(table, "date");

		request_id = DictionaryExtensions.GetString(table, "rqid");
		receiver_id = DictionaryExtensions.GetString(table, "rvid");
		sender_id = DictionaryExtensions.GetString(table, "sdid");
		req_time = DictionaryExtensions.GetInt(table, "rtm");
	}
	
	/// <summary>
	/// Reads fields in exactly the order ToBinary writes them: data, date, the three ids, then
	/// req_time. Any reordering breaks existing saves.
	/// </summary>
	public FBRequest(BinaryReader reader){
		data = reader.ReadString();
		date = reader.ReadInt32();
		request_id = reader.ReadString();
		receiver_id = reader.ReadString();
		sender_id = reader.ReadString();

		req_time = reader.ReadInt32();
	}
	
	public Dictionary<string, object> ToEncode(){
		var r = new Dictionary<string, object>();
		
		r.Add("data", data);
		r.Add("date", date);
		
		r.Add("rqid", request_id);
		r.Add("rvid", receiver_id);
		r.Add("sdid", sender_id);

		r.Add("rtm", req_time);
		
		return r;
	}

	public void ToBinary(BinaryWriter writer){
		writer.Write(data);
		writer.Write(date);
		
		writer.Write(request_id);
		writer.Write(receiver_id);
		writer.Write(sender_id);

		writer.Write(req_time);
	}

	public static void ProcessFacebookStartURL(string url){
		fb_url = url;
		Debug.Log("ProcessFacebookStartURL: "+url);
	}

	static void ReallyProcessFacebookStartURL(){
	}

/// <summary>
/// Appends new requests from feed items to target_list. An item is skipped when it is null or lacks
/// id or data, or when a present to or from object lacks its own id. It is also skipped when its id
/// is already in the player's accepted list or the static incoming queue, so repeated polls add
/// each request at most once.
/// </summary>
public static void ParseRequest(List<object> items, List<FBRequest> target_list, Player player){
		foreach(Dictionary<string, object> item in items){
			if(item == null) continue;

			FBRequest f = new FBRequest();

			//switch to ignore it
			if(!item.ContainsKey("id")) continue;
			f.request_id = DictionaryExtensions.GetString(item, "id");

			Debug.Log("accepted_requests " + player.accepted_requests.list.Count);

			if(player.accepted_requests.HasRequestWithId(f.request_id)) continue;
			if(incoming_request.HasRequestWithId(f.request_id)) continue;
	
			//switch to ignore it
			if(!item.ContainsKey("data")) continue;
			f.data = DictionaryExtensions.GetString(item, "data");

			if(item.ContainsKey("to")){
				Dictionary<string, object> to = DictionaryExtensions.GetDict(item, "to");
				
				//switch to ignore it
				if(!to.ContainsKey("id")) continue;
				f.receiver_id = DictionaryExtensions.GetString(to, "id");
			}
			
			if(item.ContainsKey("from")){
				Dictionary<string, object> from = DictionaryExtensions.GetDict(item, "from");
				
				//switch to ignore it
				if(!from.ContainsKey("id")) continue;
				f.sender_id = DictionaryExtensions.GetString(from, "id");
			}
			
			target_list.Add(f);
			Debug.Log("Added request: "+f.request_id);
		}
	}
	
	/// <summary>
	/// Each server item has a request id and an accepted array, and one FBRequest is made per
	/// acceptor with that id and the acceptor's socialId. Items without the array are skipped. The
	/// outgoing queue is processed afterwards even when nothing was added.
	/// </summary>
	public static void ParseRequestFromServer(Dictionary<string, object>[] list, List<FBRequest> target_list){
		if(list == null) {Debug.Log("payload is null"); return;}
		
		foreach(Dictionary<string, object> item in list){
			string request_id = DictionaryExtensions.GetString(item, "id");

			ArrayList tos = DictionaryExtensions.GetArray(item, "accepted");
			if(tos == null) continue;

			foreach(Dictionary<string, object> req in tos){
				FBRequest r = new FBRequest();

				r.request_id = request_id;
				r.receiver_id = DictionaryExtensions.GetString(req, "socialId");

				target_list.Add(r);
			}
			
		}

		Debug.Log("target_list = " + target_list.Count);
		ProcessOutgoingRequests();
	}

	public static void ProcessIncomingRequests(){
		ReallyProcessFacebookStartURL();
		
		Debug.Log("ProcessIncomingRequests count = " + incoming_request.list.Count);
		// The factory takes each request as a parameter, so every queued window opens the dialog
		// for its own request.
		Func<FBRequest, Action> ActionMaker = (FBRequest req)=>{
			return delegate{
				FriendsRequestConfirmDialog.OpenFriendsRequestConfirmDialog(req);
			};
		};
		
		foreach(FBRequest r in incoming_request.list){
			WindowStacker.OpenWindow(ActionMaker(r));
		}
	}

	public static void ProcessOutgoingRequests(){
		// i is never incremented because every branch removes element i, so the loop drains the
		// queue from the front. Each request is also deleted through GJSocial and on the server.
		for (int i = 0; i < outgoing_request.list.Count; ) {
			FBRequest r = outgoing_request.list[i];

			// The part before the first underscore names the city object, e.g. "abc_123" gives
			// "abc".
			string[] s = r.request_id.Split(new char[]{'_'});
			string co_request_id = s[0];

			CityObject co = MainGame.player.GetCurrentMap().GetRequestCo(co_request_id);

			if(co == null){//nez co eto, zapros na slomannuyu ili notfound keyu
				Debug.LogWarning("no co for request id = "+co_request_id);
				outgoing_request.list.RemoveAt(i);
				GJSocial.DeleteFriendsRequest(r.request_id);
				MainGame.RefFactory.DeletSocialRequestFB(r.request_id, r.receiver_id);
			}else if(MainGame.player.using_friends.Contains(r.receiver_id)){//drug uzhe ispolzuet kakuyu to keyu
				Debug.LogWarning("friend already used social_id = " + r.receiver_id);
				outgoing_request.list.RemoveAt(i);
				GJSocial.DeleteFriendsRequest(r.request_id);
				MainGame.RefFactory.DeletSocialRequestFB(r.request_id, r.receiver_id);
			}else{
				// AddFriend returns false for a friend already on this object, and then the
				// used-friend set and dirty flag stay unchanged.
				if(co.approved_friends.AddFriend(r.receiver_id)){
					MainGame.player.AddUsingFriend(r.receiver_id);
					co.SetObjectTypeCollectionDirty();
				}
				outgoing_request.list.RemoveAt(i);
				GJSocial.DeleteFriendsRequest(r.request_id);
				MainGame.RefFactory.DeletSocialRequestFB(r.request_id, r.receiver_id);
			}
		}
	}
	
	public void Accept(Player player){
		incoming_request.list.Remove(this);
		// The accept time is set before saving, because FBRequestsList.FromGJCode later compares
		// it against REQUEST_LIFETIME.
		req_time = GJCommon.current_timestamp;
		player.accepted_requests.list.Add(this);
		Debug.Log("accepted_requests.Count = " + player.accepted_requests.list.Count);
		
		MainGame.player.SerializeAndSave(SaveType.Request);
		
		MainGame.RefFactory.AcceptSocialRequestFB(request_id);
	}
	
	public void Decline(){
		incoming_request.list.Remove(this);
		GJSocial.DeleteFriendsRequest(request_id);
	}
}
