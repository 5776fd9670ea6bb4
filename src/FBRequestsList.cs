/*
 * Wraps a list of FBRequest and converts it to and from three stored forms. These are a list of
 * dictionaries, a binary block with a 16-bit count in front, and a text code of '|'-separated
 * records whose fields are separated by '~'.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using NorteNia.Utilities;

[System.Serializable]
public class FBRequestsList {
	public List<FBRequest> list = new List<FBRequest>();
	
	public FBRequestsList(){}

	public void ToDecode(ArrayList list){
		if(list == null) return;
		foreach(Dictionary<string, object> data in list){
			this.list.Add(new FBRequest(data));
		}
	}
	
	public List<object> ToEncode(){
		List<object> r = new List<object>();
		
		foreach(FBRequest request in list)
			r.Add(request.ToEncode());
		
		return r;
	}

	#region binary
	public void ToBinary(BinaryWriter writer){
		// The count is written as a short and FromBinary reads it back with ReadInt16, so the two
		// must stay paired.
		writer.Write((short)list.Count);
		for(int i = 0, j = list.Count; i < j; i ++){
			list[i].ToBinary(writer);
		}
	}

	public void FromBinary(BinaryReader reader){
		short count = reader.ReadInt16();
		for(int i = 0; i < count; i ++){
			list.Add(new FBRequest(reader));
		}
	}

	#endregion

	public bool NeedSave(){
		return list.Count > 0;
	}

	#region obj code
	/// <summary>
	/// Fields go in the order data, date, request_id, receiver_id, sender_id, req_time, e.g. two
	/// requests give "d~5~r1~a~b~7|d2~6~r2~c~e~8".
	/// </summary>
	public string ToGJCode(){
		Debug.Log("Save Request " + list.Count);
		StringBuilder r = new StringBuilder();
		
		int i = -1;
		foreach(FBRequest l in list){
			i ++;
			if(i > 0) r.Append("|");
			r.Append(l.data);
			r.Append("~");
			r.Append(l.date);
			r.Append("~");
			r.Append(l.request_id);
			r.Append("~");
			r.Append(l.receiver_id);
			r.Append("~");
			r.Append(l.sender_id);
			r.Append("~");
			r.Append(l.req_time);
			
		}
		Debug.Log(r.ToString());
		return r.ToString();
	}
	
	public bool HasRequestWithId(string str_id){
		foreach(FBRequest r in list){
			Debug.Log("HasRequestWithId " + r.request_id + " = " + str_id);
			if(r.request_id == str_id)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Replaces the whole list, and an empty string leaves it empty. A record with fewer than six
	/// fields is logged and skipped. A record whose req_time is more than REQUEST_LIFETIME seconds
	/// old is dropped, e.g. req_time 1000 at now 260201 gives 259201 and is not added.
	/// </summary>
	public void FromGJCode(string s){
		Debug.Log("Load Request " + s);
		list.Clear();
		if(s == string.Empty) return;
		
		string[] request_raw = s.Split(new char[]{'|'});
		foreach(string r_raw in request_raw){
			string[] d = r_raw.Split(new char[]{'~'});
			FBRequest r = new FBRequest();
			
			if(d.Length < 6){
				Debug.LogError("Error parsing FB requests list! " + s);
				continue;
			}
			
			r.data = d[0];
			r.date = int.Parse(d[1]);
			r.request_id = d[2];
			r.receiver_id = d[3];
			r.sender_id = d[4];

			r.req_time = int.Parse(d[5]);

			//check old request
			if(GJCommon.current_timestamp - r.req_time > FBRequest.REQUEST_LIFETIME) continue;

			list.Add(r);
		}
	}
	#endregion
}
