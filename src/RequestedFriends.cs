/*
 * BuildByFriendState records which friends have helped a city object and which request ids it
 * holds, with a separate format for each save path. These are a '?'-split text code, a dictionary
 * with keys f and r, and a binary block of two string lists each led by a short count.
 * RequestedFriend records one invited friend with the request time and decides when that friend
 * may be asked again.
 */
using System.IO;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using NorteNia.Utilities;
using UnityEngine;

public class BuildByFriendState{
	public List<string> friends_id = new List<string>();
	public List<string> requests_id = new List<string>();
	
	public BuildByFriendState(){}
	
	public int count{get{return friends_id.Count;}}
	
	/// <summary>
	/// Adds the id and returns true when it is new. "maskot" is added every time, so it can appear
	/// several times and raise count with each call.
	/// </summary>
	public bool AddFriend(string str){
		Debug.Log("AddFriend = "+str+" friends_id count = " + friends_id.Count);
		if(!friends_id.Contains(str) || str == "maskot"){
			friends_id.Add(str);
			Debug.Log(" friends_id count = " + friends_id.Count);
			return true;
		}else{
			Debug.Log(" friends_id count = " + friends_id.Count);
			return false;
		} 
	}
	
	#region for SaveType.Main
	/// <summary>
	/// Friends are joined by '%', then '?', then requests joined by '%', e.g. friends a and b with
	/// request r1 give "a%b?r1". With nothing stored the result is just "?".
	/// </summary>
	public string ToObjGJCode(){
		StringBuilder sb = new StringBuilder();
		
		if(friends_id.Count > 0) Debug.Log("friends_id = "+friends_id.Count);
		foreach(string str in friends_id){
			if(sb.Length > 0)
                sb.Append("%");
			sb.Append(str);
		}
		
		sb.Append("?");
		
		bool first = true;
		foreach(string str in requests_id){
			if(!first)
				sb.Append("%");
			sb.Append(str);
			first = false;
		}

		if(sb.Length > 2) Debug.Log("FRIED state save = "+sb.ToString());
		
		return sb.ToString();
	}
	
	/// <summary>
	/// Appends to the lists without clearing them and skips any missing key.
	/// </summary>
	public void ToDecode(Dictionary<string, object> table){
		if(table != null){
			ArrayList f = DictionaryExtensions.GetArray(table, "f");
			if(f != null)
			foreach(string s in f) friends_id.Add(s);
			
			f = DictionaryExtensions.GetArray(table, "r");
			if(f != null)
			foreach(string s in f) requests_id.Add(s);
		}
	}
	#endregion

	#region for SaveType.PlayerLoader
	public void FromBinary(BinaryReader reader){
		short friends_id_count = reader.ReadInt16();
		for(int i = 0; i < friends_id_count; i ++){
			friends_id.Add(reader.ReadString());
		}
		
		friends_id_count = reader.ReadInt16();
		for(int i = 0; i < friends_id_count; i ++){
			requests_id.Add(reader.ReadString());
		}
	}
	#endregion
	
	#region for SaveType.request
	public Dictionary<string, object> ToEncode(){
		Dictionary<string, object> table = new Dictionary<string, object>();
		if(friends_id.Count > 0){
			table.Add("f", friends_id);
		}
		if(requests_id.Count > 0){
			table.Add("r", requests_id);
			
		}
		return table;
	}
	#endregion
	
	#region for SaveType.Request back compatibility
	/// <summary>
	/// Each list is written as a short count followed by its strings, the layout that FromBinary
	/// reads back.
	/// </summary>
	public void ToBinary(BinaryWriter writer){
		writer.Write((short)friends_id.Count);
		for(int i = 0, j = friends_id.Count; i < j; i ++){
			writer.Write(friends_id[i]);
		}
		
		writer.Write((short)requests_id.Count);
		for(int i = 0, j = requests_id.Count; i < j; i ++){
			writer.Write(requests_id[i]);
		}
	}
	#endregion
	
	#region OBSOLETE
	public void ToObjGJCode(StringBuilder sb){
		bool first = true;
		if(friends_id.Count > 0) Debug.Log("friends_id = "+friends_id.Count);
		foreach(string str in friends_id){
			if(!first)
				sb.Append("%");
			sb.Append(str);
			first = false;
		}
        sb.Append("?");
        first = true;
		foreach(string str in requests_id)
        {
			if(!first) sb.Append("%");
			sb.Append(str);
			first = false;
		}
	}
	
	/// <summary>
	/// Clears both lists, splits on '?' and then on '%', and ignores empty segments, so "a%b?r1"
	/// restores friends a and b and request r1. Input with no '?' fills only the friends. It
	/// returns true in every case.
	/// </summary>
	public bool FromObjGJCode(string s){
		if(s.Length > 2) Debug.Log("FRIED state load = " + s);
		friends_id.Clear();
		requests_id.Clear();
		if(s == string.Empty) return true;
        string[] tt = s.Split(new char[]{'?'});
		
		string[] spl = tt[0].Split(new char[]{'%'});
		for(int i = 0;i < spl.Length; i ++){
			if(spl[i].Length > 0) friends_id.Add(spl[i]);
		}
         if (tt.Length < 2) return true;
        spl = tt[1].Split(new char[] { '%' });
        for (int i = 0; i < spl.Length; i++)
        {
            if (spl[i].Length > 0) requests_id.Add(spl[i]);
        }
        if (s.Length > 2) Debug.Log("FRIED state load end = " + friends_id.Count);
		return true;
	}
	
	public bool IsNeedSave(){
		return friends_id.Count > 0 || requests_id.Count > 0;
	}
	#endregion
}

public class RequestedFriend{
	public string social_id;
	public string inviting_linck;
	public int request_time;
	public bool is_used;

	public static int live_time = 60;

	public RequestedFriend(){}

	/// <summary>
	/// Matches either the social id or the invite link.
	/// </summary>
	public bool IsFriend(string some_id){
		return some_id == social_id || some_id == inviting_linck;
	}

	/// <summary>
	/// True once more than live_time seconds have passed, e.g. request_time 1000 allows a new
	/// request at 1061 but not at 1060.
	/// </summary>
	public bool CanRequierAgain(){
		return GJCommon.current_timestamp - request_time > live_time;
	}
}
