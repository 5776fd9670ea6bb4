/*
 * Reconciles the local player save with a cloud save, then links the account to identities such as
 * the device id, Apple or Facebook, one at a time. OnMyStorageGet and OnMyStorageGet2 parse a
 * payload into storage_data and compare its xp with the local save. Depending on the result they
 * upload the local save, ask for the full data, keep the local save, apply the cloud save and
 * restart, or open a dialog to choose. Link types wait in stack: ProcessStack sets in_progress and
 * calls LinkCheck, OnLinkChecked handles the owner it returns, and End marks the type processed
 * and starts the next. All of this state is static and shared across these callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using System.Text.RegularExpressions;
using Commons;
using Facebook.Unity;
using AppServer;
using NorteNia.Utilities;


public class CloudStorage {
	/// <summary>
	/// The cloud save under comparison. SelectCloudSave makes it the same object as
	/// gg_storage_data.
	/// </summary>
	public static CloudStorageData storage_data = null;
	public static CloudStorageData gg_storage_data = null;
	public static CloudStorageData gpgs_storage_data = null;
	public static string temp_sid = null;
	public static string forceStorageId = null;

	/// <summary>
	/// Link types waiting for LinkCheck, taken first in, first out. AddToStack skips types already
	/// queued or listed in processed.
	/// </summary>
	public static List<LinkType> stack = new List<LinkType>();
	public static bool in_progress = false;
	public static bool isGGStorage = false;
	public static LinkType cur_processing_type = LinkType.none;
	public static string apple_id = string.Empty;
	public static bool finished = false;
	public static HashSet<LinkType> processed = new HashSet<LinkType>();

	/// <summary>
	/// First-stage check. If there is no cloud save or the xp values are equal, the local save is
	/// uploaded and DoPart2 starts linking. Otherwise the full data is requested once.
	/// </summary>
	public static void OnMyStorageGet(Dictionary<string, object> payload) {
		
		SelectCloudSave(payload);
		
		CloudStorageData my_data = GetMyLocalStorageData();
		
		if (storage_data == null) {
			Debug.Log("[CloudStorage] OnMyStorageGet: null");
			MainGame.RefFactory.StoragePut(my_data, DoPart2);
		} else {
			if (storage_data.xp == my_data.xp) {
				Debug.Log("[CloudStorage] OnMyStorageGet: xp == xp");
				MainGame.RefFactory.StoragePut(my_data, DoPart2);
				return;
			}
			// With full data flagged, a lower cloud xp and no forced id keeps the local save. A
			// forced id on a GG storage applies the cloud save. Anything else opens the dialog.
			// For example, cloud xp 1200 against local 900 first requests full data; then 1200 is
			// not below 900, so the dialog opens.
			if (!RefFactory.is_waiting_full_storage_data) {
				Debug.Log("[CloudStorage] Requesting full storage get data for state 1");
				MainGame.RefFactory.StorageGet(true, forceStorageId);
				return;
			} else {
				if (string.IsNullOrEmpty(forceStorageId) && storage_data.xp < my_data.xp) {
					End();
				} else {
					if (!string.IsNullOrEmpty(forceStorageId) && isGGStorage) {
						MainGame.RefFactory.DeleteOlderStorages(forceStorageId);
						CloudStorage.SaveAndRestart(storage_data);
					} else {
						Debug.Log("[CloudStorage] [gpgs] OnMyStorageGet: open CloudStorageDialog");
						if (isGGStorage) {
							WindowStacker.OpenWindow(()=>new CloudStorageDialog(my_data, storage_data,false,GJL.L("GG_SAVE_TXT")));
						} else {
							WindowStacker.OpenWindow(()=>new CloudStorageDialog(my_data, storage_data,false,GJL.L("GOOGLE_SAVE_TXT")));
						}
					}
				} 
			}
		}
	}

	public static void OnGameCentrAuthFaild(string err) {
		Debug.LogError("[CloudStorage] OnGameCenterAuthFailed: " + err);
		apple_id = "no";	
	}

	public static CloudStorageData GetMyLocalStorageData() {
		return GetMyLocalStorageData(MainGame.player.Encode());
	}

	/// <summary>
	/// Wraps the given encoded save with the current player's xp and cri and the stored storage id.
	/// level is computed from xp, not stored.
	/// </summary>
	public static CloudStorageData GetMyLocalStorageData(string data) {
		CloudStorageData my_data = new CloudStorageData();
		my_data.data = data;
		my_data.xp = MainGame.player.xp;
		my_data.cri = MainGame.player.cri;
		my_data.id = GetLocalStorageID();
		return my_data;
	}

	/// <summary>
	/// Second-stage check for the account found while linking cur_processing_type. No cloud save
	/// ends this type without committing. A forced id on a GG storage applies the cloud save before
	/// any xp comparison. Equal xp commits the link, keeping the local save.
	/// </summary>
	public static void OnMyStorageGet2(Dictionary<string, object> payload) {
		SelectCloudSave(payload);
		
		if (storage_data == null) {
			Debug.Log("[CloudStorage] OnMyStorageGet2: null");
			End();
		} else {
			CloudStorageData my_data = GetMyLocalStorageData();
			Debug.Log("[CloudStorage] storage_data.level = " + storage_data.level + ", storage_data.xp = " + storage_data.xp
				+ ", GetMyLocalStorageData().level = " + my_data.level + ", GetMyLocalStorageData().xp = " + my_data.xp);

			if (!string.IsNullOrEmpty(forceStorageId) && isGGStorage) {
				MainGame.RefFactory.DeleteOlderStorages(forceStorageId);
				CloudStorage.SaveAndRestart(storage_data);
			} else {
				if (storage_data.xp == my_data.xp) {
					Debug.Log("[CloudStorage] OnMyStorageGet2: level == level");
					MainGame.RefFactory.LinkCommit(LinkCommitResolveMethod.mine, GetID(cur_processing_type), cur_processing_type, GetToken(cur_processing_type));
					return;
				}
				if (!RefFactory.is_waiting_full_storage_data) {
					Debug.Log("[CloudStorage] Requesting full storage get data for state 2");
					// Passes the last requested storage id so the full fetch reads the same
					// storage.
					MainGame.RefFactory.StorageGet2(RefFactory.last_storage_get_id, true);
					return;
				}
				Debug.Log("isGGStorage" + isGGStorage);
				// A cloud save behind the local one is dropped. The link is committed as mine only
				// when isGGStorage is set, and End then moves to the next type.
				if (string.IsNullOrEmpty(forceStorageId) && storage_data.xp < my_data.xp) {
					if (isGGStorage) {
						MainGame.RefFactory.LinkCommit(LinkCommitResolveMethod.mine, GetID(cur_processing_type), cur_processing_type, GetToken(cur_processing_type));
					}
					End();
				} else {
					Debug.Log("[CloudStorage] [gpgs] OnMyStorageGet2: open CloudStorageDialog");
					if (isGGStorage) {
						WindowStacker.OpenWindow(delegate {
							new CloudStorageDialog(my_data, storage_data, true, GJL.L("GG_SAVE_TXT"));
						});
					} else {
						WindowStacker.OpenWindow(delegate {
							new CloudStorageDialog(my_data, storage_data, true, GJL.L("GOOGLE_SAVE_TXT"));
						});
					}
				} 
			}
		}
	}
	
	/// <summary>
	/// Both overloads replace storage_data and gg_storage_data and set isGGStorage. A null parse
	/// result leaves storage_data null, which the callers treat as no cloud save.
	/// </summary>
	private static void SelectCloudSave(Dictionary<string, object> payload){
		gg_storage_data = CloudStorageData.ParseStorageGet(payload);
		storage_data = gg_storage_data;
		isGGStorage = true;
	}
	
	private static void SelectCloudSave(string ggCloudSaveString){
		Debug.Log("[CloudStorage] [gpgs] Selecting cloud save ... ");
		Debug.Log("[CloudStorage] SelectCloudSave: "+ ggCloudSaveString);
		gg_storage_data = CloudStorageData.ParseStorageGet(ggCloudSaveString);
		storage_data = gg_storage_data;
		isGGStorage = true;
		
	}

	/// <summary>
	/// An empty result means no id has been stored yet. SaveStorageID ignores empty ids, so it
	/// never clears a stored one.
	/// </summary>
	public static string GetLocalStorageID() {
		if (PlayerPrefs.HasKey("storage_id")) {
			return PlayerPrefs.GetString("storage_id");
		} else {
			return string.Empty;
		}
	}

	public static void SaveStorageID(string id) {
		if (id == string.Empty)
			return;
		PlayerPrefs.SetString("storage_id", id);
	}

	/// <summary>
	/// Does nothing while a link check is running. Otherwise it queues the device-id link, then
	/// calls End, which clears in_progress, records cur_processing_type and processes the queue
	/// again.
	/// </summary>
	public static void DoPart2() {

		if (in_progress)
			return;

		AddToStack(LinkType.device_id);
		End();
	}

	public static void AddToStack(LinkType type) {
		if (!processed.Contains(type) && !stack.Contains(type)) {
			stack.Add(type);
		}
		ProcessStack();
	}

	/// <summary>
	/// Only one link check runs at a time, because in_progress blocks new ones until End clears it.
	/// The head of stack is removed before LinkCheck, so cur_processing_type is the only record of
	/// the type in flight.
	/// </summary>
	public static void ProcessStack() {
		if (in_progress || stack.Count == 0)
			return;
		in_progress = true;
		cur_processing_type = stack[0];
		stack.RemoveAt(0);
		MainGame.RefFactory.LinkCheck(cur_processing_type);
	}

	private static string MyEscape(string s) {
		return s;
	}

	private static string MyUnEscape(string s) {
		return s;
	}

	/// <summary>
	/// Writes the save string to the local file. The cloud upload happens only when isGGStorage is
	/// false, and it sends storage_data, not the data argument.
	/// </summary>
	public static void SavePlayerData(CloudStorageData data, bool sync) {

		MainGame.instance.saveManager.SaveToFile(data.data, sync);
		
		if(isGGStorage){
		} else {
			MainGame.RefFactory.StoragePut(storage_data, null);
		}
	}
	
	
	public static void RestartApp(SimpleWindow win){
		ThreadUtility.Dispose();
		Application.Quit();
	}
	
	/// <summary>
	/// Adds the current type to processed and sets finished when nothing is queued, then starts the
	/// next type. cur_processing_type is not reset, so a repeated call adds the same type again,
	/// which the HashSet ignores.
	/// </summary>
	public static void End() {
		Debug.Log("End, stack: " + stack.Count);
		in_progress = false;
		if (cur_processing_type != LinkType.none) {
			processed.Add(cur_processing_type);
		}
		if (stack.Count == 0) {
			finished = true;
		}
		ProcessStack();
	}

	/// <summary>
	/// Sets Player.player_save_disabled first. It then writes the chosen save with sync true and
	/// again with sync false. Finally it opens a window whose button calls RestartApp, which quits
	/// the application.
	/// </summary>
	public static void SaveAndRestart(CloudStorageData data) {
		Player.player_save_disabled = true;
		CloudStorage.SavePlayerData(data, true);
		CloudStorage.SavePlayerData(data, false);
		WindowStacker.OpenWindow(() => new SimpleWindow(GJL.L("HDR_NEED_RESTART"), GJL.L("TXT_NEED_RESTART"),GJL.L("BTN_NEED_RESTART"), RestartApp, false, false));
	}

	/// <summary>
	/// Only Facebook has a token; every other type gets an empty string.
	/// </summary>
	public static string GetToken(LinkType type) {
		switch (type) {
			case LinkType.facebook:
				return GJSocial.fb_acces_token;
		}
		return string.Empty;
	}

	/// <summary>
	/// Any type other than apple or facebook falls back to the device unique id.
	/// </summary>
	public static string GetID(LinkType type) {
		switch (type) {
		case LinkType.apple:
			return CloudStorage.apple_id;
		case LinkType.facebook:
			return GJSocial.fb_id;
		default:
			return GJCommon.GetDeviceUniqueID();
		}
	}

	/// <summary>
	/// An owner equal to the player's unique_id means the identity is already linked, so the type
	/// ends. An empty owner means it is free and is committed as mine. Any other owner has its
	/// storage fetched with StorageGet2.
	/// </summary>
	public static void OnLinkChecked(LinkType type, string owner_id) {
		Debug.Log("Link check my==owner? : " + (owner_id == MainGame.player.unique_id));
		if (owner_id == MainGame.player.unique_id) {
			End();
			return;
		}
		
		if(string.IsNullOrEmpty(owner_id)) {
			MainGame.RefFactory.LinkCommit(LinkCommitResolveMethod.mine, GetID(type), type, GetToken(type));
			return;
		}
		
		MainGame.RefFactory.StorageGet2(owner_id);
	}
}

/// <summary>
/// A cloud save record whose xp, cri and encoded save string travel as string-valued buckets.
/// </summary>
public class CloudStorageData {

	public string id;  // уникальный storageId
	public int xp;
	public string data;
	public int cri;
	public string savedata_id;
	
	public CloudStorageData() {
	}
	

	/// <summary>
	/// Buckets with ids sdata, xp and cri fill data, xp and cri, and other ids are ignored. Missing
	/// buckets leave the defaults, null or 0. xp and cri go through int.Parse, so non-numeric data
	/// throws FormatException.
	/// </summary>
	public static CloudStorageData ParseStorageGet(Dictionary<string, object> payload) {

		float ttime = GJCommon.GetTicksInSeconds();
		
		if (payload == null)
			return null;
		
		CloudStorageData data = new CloudStorageData();
		ttime = GJCommon.GetTicksInSeconds();
		data.id = payload.GetString("storageId");
		ArrayList buckets = payload.GetArray("buckets");
		
		foreach(Dictionary<string, object> bucket in buckets){
			
			string id = bucket.GetString("data");
			
			switch(bucket.GetString("id")){
				case "sdata":
					data.data = id;
					break;
				case "xp":
					data.xp = int.Parse(id);
					break;
				case "cri":
					data.cri = int.Parse(id);
					break;
			}
		}

		Debug.LogWarning("Time spent #3: "+(GJCommon.GetTicksInSeconds() - ttime)+" sec.");

		Debug.Log("Parsed: "+data.ToString()+", parsed xp: "+data.xp);
		
		return data;
	}
	
	/// <summary>
	/// A string starting with '{' is JSON-decoded and handled by the dictionary overload. Otherwise
	/// regexes pull each field out, and they match only when a bucket's "id" comes directly before
	/// its "data". An empty string returns null.
	/// </summary>
	public static CloudStorageData ParseStorageGet(string s){
		Debug.Log("ParseStorageGet: " + s);
		float ttime = GJCommon.GetTicksInSeconds();
		if (s == string.Empty)
			return null;
		if (s[0] == '{') {
			return ParseStorageGet(new StreamingJsonDecoder().Decode(s) as Dictionary<string, object>);
		} else {

			CloudStorageData data = new CloudStorageData();
			ttime = GJCommon.GetTicksInSeconds();
			
			Regex rx = new Regex("\"storageId\" *: *\"([^\"]*)\"");
			Match mx = rx.Match(s);
			if (mx.Success)
				data.id = mx.Groups[1].Captures[0].ToString();
	
			rx = new Regex("\"id\" *: *\"sdata\" *, *\"data\" *: *\"([^\"]*)\"");
			mx = rx.Match(s);
			if (mx.Success)
				data.data = mx.Groups[1].Captures[0].ToString();
			
			// For example, "id": "xp", "data": "1500" sets xp to 1500. Captured values cannot
			// contain a double quote.
			rx = new Regex("\"id\" *: *\"xp\" *, *\"data\" *: *\"([^\"]*)\"");
			mx = rx.Match(s);
			if (mx.Success)
				data.xp = int.Parse(mx.Groups[1].Captures[0].ToString());

			rx = new Regex("\"id\" *: *\"cri\" *, *\"data\" *: *\"([^\"]*)\"");
			mx = rx.Match(s);
			if (mx.Success)
				data.cri = int.Parse(mx.Groups[1].Captures[0].ToString());

			Debug.LogWarning("Time spent #3: "+(GJCommon.GetTicksInSeconds() - ttime)+" sec.");
			
			
			Debug.Log("Parsed: "+data.ToString()+", parsed xp: "+data.xp);
			
			return data;
		}
	}
	

	public int level {
		get {
			return MainGame.game_data.GetLevelFromXP(xp);
		}
	}

	public override string ToString() {
		return "[id: "+id+", xp: "+xp+", cri: "+cri+"]";
	}
	
	/// <summary>
	/// Produces only the buckets member, without surrounding braces. ToJson below builds the same
	/// three buckets as a complete object.
	/// </summary>
	public string ToJSON() {
		return "\"buckets\": [ {\"id\": \"xp\", \"data\": \"" + xp + "\", \"access\": 7}, {\"id\": \"cri\", \"data\": \"" + cri + "\", \"access\": 7}, {\"id\": \"sdata\", \"data\": \"" + data + "\", \"access\": 7}]";
	}
	
	public Dictionary<string, object> ToDictionary() {
		
		Dictionary<string, object> result = new Dictionary<string, object>();
		
		List<object> bucketsList = new List<object>();
		bucketsList.Add(constructBucket("xp", xp, 7));
		bucketsList.Add(constructBucket("cri", cri, 7));
		bucketsList.Add(constructBucket("sdata", data, 7));
		
		result["buckets"] = bucketsList;
		
		return result;
	}
	
	/// <summary>
	/// Data is stored as the value's ToString, so xp and cri travel as strings, matching what
	/// ParseStorageGet parses back.
	/// </summary>
	private Dictionary<string, object> constructBucket(string nameId, object dataObj, int access) {
		Dictionary<string, object> xp_bucket = new Dictionary<string, object>();
		xp_bucket["id"] = nameId;
		xp_bucket["data"] = dataObj.ToString();
		xp_bucket["access"] = access;
		
		return xp_bucket;
	}

	public string ToJson() {
		return new StreamingJsonEncoder().Encode(ToDictionary());
	}
}
