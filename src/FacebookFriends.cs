/*
 * Holds lists of social-network friends and fills them from two sources. ParseFromJSON rebuilds
 * the list from the friends feed. ParseFriendResponse then adds game-server data to existing
 * entries and marks the list ready for gifts. Lookups search by social id, in-game id or linked
 * income id, and the static FindFriendByID checks the invitable friends list before the playing
 * friends list.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorteNia.Utilities;

[System.Serializable]
public class FacebookFriend{
	public string name;
	public string id;
	public string pic_url;
	public bool is_silhouette;
	public int gift_count;
	public int gift_id;
	public PlayerIncomeInfo linked_income;
	public string ingame_id = string.Empty;

	public FacebookFriend(){}

	public override string ToString(){
		return "FB Name: " + name + ", id: " + id + ", pic: " + pic_url + ", is_silhouette = " + is_silhouette;
	}
}

[System.Serializable]
public class FacebookFriends{
	public bool ready_for_gifts;
	public List<FacebookFriend> friends = new List<FacebookFriend>();

	public FacebookFriends(){}

	/// <summary>
	/// Clears the list first, so each call replaces it. An entry is kept only when it has an id, a
	/// name and a picture.data.url. is_silhouette is true only when its string form is exactly
	/// "true".
	/// </summary>
	public void ParseFromJSON(List<object> items){
		friends.Clear();
		foreach(Dictionary<string, object> item in items){
			FacebookFriend f = new FacebookFriend();
			if(item == null) continue;
			if(!item.ContainsKey("id") || !item.ContainsKey("name") || !item.ContainsKey("picture")) continue;

			f.id = DictionaryExtensions.GetString(item, "id");
			f.name = DictionaryExtensions.GetString(item, "name");

			Dictionary<string, object> picture = DictionaryExtensions.GetDict(item, "picture");
			if(picture == null) continue;
			if(!picture.ContainsKey("data")) continue;

			Dictionary<string, object> pic_data = DictionaryExtensions.GetDict(picture, "data");
			if(pic_data == null || !pic_data.ContainsKey("url")) continue;

			f.pic_url = DictionaryExtensions.GetString(pic_data, "url");
			f.is_silhouette = pic_data.ContainsKey("is_silhouette") && DictionaryExtensions.GetString(pic_data, "is_silhouette") == "true";

			friends.Add(f);
			Debug.Log("Added friend: " + f.ToString());
		}
		Debug.Log("Total friends parsed: " + friends.Count);
	}

	public FacebookFriend GetARandomFriend(){
		if(friends.Count == 0){
			Debug.LogWarning("GetARandomFriend: No friends!");
			return null;
		}
		// Random.Range with int arguments excludes the upper bound, so the index stays within
		// 0..Count-1.
		int index = Random.Range(0, friends.Count);
		return friends[index];
	}

	public void AddFriendFromIncome(FacebookFriend fr){
		friends.Add(fr);
	}

	public static FacebookFriend FindFriendByID(string id){
		FacebookFriend f = GJSocial.fb_invitible_friends.GetFriendByID(id);
		if(f == null) f = GJSocial.fb_playing_friends.GetFriendByID(id);
		return f;
	}

	public FacebookFriend FindFriendFromListByID(string id){
		for(int i = 0; i < friends.Count; i ++){
			if(friends[i].id == id) return friends[i];
		}
		return null;
	}

	public FacebookFriend FindFriendFromListByIngameID(string id){
		Debug.Log("FindFriendFromListByIngameID");
		for(int i = 0; i < friends.Count; i ++){
			if(friends[i].ingame_id == id) return friends[i];
		}
		return null;
	}

	public FacebookFriend FindFriendFromListByIncomeID(string id){
		for(int i = 0; i < friends.Count; i ++){
			if(friends[i].linked_income.Id == id) return friends[i];
		}
		return null;
	}

	/// <summary>
	/// Produces a JSON-style array of quoted ids, e.g. ids 1 and 2 give ["1","2"], and an empty
	/// list gives "[]".
	/// </summary>
	public string ToIdString(){
		StringBuilder sb = new StringBuilder();
		sb.Append("[");
		for(int i = 0; i < friends.Count; i ++){
			if(i > 0) sb.Append(",");
			sb.Append("\"");
			sb.Append(friends[i].id);
			sb.Append("\"");
		}
		sb.Append("]");
		return sb.ToString();
	}

	public List<string> ToList(){
		List<string> r = new List<string>();
		foreach(FacebookFriend f in friends){
			r.Add(f.id);
		}
		return r;
	}

	/// <summary>
	/// Entries whose socialId matches no stored friend are skipped. socialData must have exactly
	/// three comma-separated parts: the in-game id, then the name, and a third part that is not
	/// stored. Any other shape clears ingame_id, e.g. "42,Ann,x" sets ingame_id 42 and name Ann.
	/// </summary>
	public void ParseFriendResponse(ArrayList friends){
		foreach(Dictionary<string, object> item in friends){
			string social_id = DictionaryExtensions.GetString(item, "socialId");
			FacebookFriend f = GetFriendByID(social_id);
			if(f == null){
				Debug.Log("no friend with id = " + social_id);
				continue;
			}

			f.gift_count = DictionaryExtensions.GetInt(item, "giftsSentToday");

			string social_data = DictionaryExtensions.GetString(item, "socialData");
			if(string.IsNullOrEmpty(social_data)){
				f.ingame_id = string.Empty;
				continue;
			}

			string[] parts = social_data.Split(new char[]{','});
			if(parts.Length == 3){
				f.ingame_id = parts[0];
				f.name = parts[1];
			}else{
				f.ingame_id = string.Empty;
			}
		}
		// friends here is the parameter, so this counts response entries, not stored friends.
		Debug.Log("friends after parse = " + friends.Count);
		ready_for_gifts = true;
	}

	public FacebookFriend GetFriendByID(string id){
		foreach(FacebookFriend f in friends){
			if(f.id == id) return f;
		}
		return null;
	}
}
