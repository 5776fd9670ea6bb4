/*
 * Handles an Instagram OAuth login and a follow check for the game, with static members backed by
 * one lazily created MonoBehaviour. Login opens the browser authorize page, and the token comes
 * back through SetToken. While check_login is set and no token is stored, CheckResults asks the
 * app server for its income list. Actions wait in a static queue, and Update sends them one at a
 * time with the stored token appended, then routes each response by its action id. A follows list
 * that contains the quoted username completes the follow quest objective, and a timer clears
 * waiting_folow so the check can run again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using UnityEngine.UI;

public class GJInstagram : MonoBehaviour {

	const int CHECK_PERIOD = 5;
	const string JALTARIO_IG_USERNAME = "jaltario";
	const string CLIENT_ID = "f4795c28bb574c8e8e5680fadf5b916b";
	
	public static string instagram_token = string.Empty;
	public static bool check_login = false;
	public static bool check_folow = false;
	/// <summary>
	/// Starting above 100 makes the first eligible check request the income list at once. After the
	/// reset to 0, 100 more eligible calls must pass before the next request.
	/// </summary>
	private static int inc_counter = 501;//flag to start income check

	public static bool waiting_token = false;
	public static bool waiting_folow = false;

	private float last_time;
	private WWW www;
	private string wait = string.Empty;

	/// <summary>
	/// The follow flag is stored as the string "1" or "0". Load reads it only when the token key
	/// exists and otherwise resets both values.
	/// </summary>
	public static void Save() {
		PlayerPrefs.SetString("instagram_token", instagram_token);
		PlayerPrefs.SetString("check_folow", check_folow ? "1" : "0");
	}

	public static void Load() {
		if (PlayerPrefs.HasKey("instagram_token")) {
			instagram_token = PlayerPrefs.GetString("instagram_token");
			check_folow = PlayerPrefs.GetString("check_folow") == "1";
		} else {
			instagram_token = string.Empty;
			check_folow = false;
		}
	}

	private static GJInstagram me = null;
	/// <summary>
	/// Creates one GameObject holding this component so that static callers get an Update loop.
	/// After that, me stays set.
	/// </summary>
	private static void Init() {
		if (me == null) {
			GameObject my_go = new GameObject("GJInstagram");
			me = my_go.AddComponent<GJInstagram>();
		}
	}
	
	public static void Login() {
		Init();

		Application.OpenURL ("https://api.instagram.com/oauth/authorize/?client_id=" + 
		                      "YOUR_INSTAGRAM_CLIENT_ID" +
		                      "&redirect_uri=" + 
		                      MainGame.RefFactory.AppServerUrl + 
		                      "/instagram/code" +
		                      "&scope=relationships&response_type=code&state=" +
		                      MainGame.player.unique_id);
	}
	/// <summary>
	/// Clearing waiting_token, together with the token now being non-empty, stops CheckResults from
	/// polling the income list.
	/// </summary>
	public static void SetToken(string s) {
		instagram_token = s;
		waiting_token = false;
		Save();

		MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_LOGIN_INSTAGRAM);
	}
	
	class InstagramAction {
		public string url;
		public string id;
		public bool is_get = true;
		public Dictionary<string, string> form_params = new Dictionary<string, string>();
	}
	static List<InstagramAction> acts = new List<InstagramAction>();
	
	private void Request(string id, string url) {
		InstagramAction act = new InstagramAction();
		act.id = id;
		act.url = url;
		acts.Add(act);
	}
	
	private void GetMySubscriptions() {
		Request("my_follow", "https://api.instagram.com/v1/users/self/follows");
	}
	
	private void OnLogin(object json) {
	}
	
	private void OnMySubscriptions(string txt) {
		Debug.Log("Instagram txt: "+txt);
		GJTimer.AddTimer(CHECK_PERIOD, CleraWaitFolow);

		// A plain substring search for the quoted username in the raw response text, with no JSON
		// parsing.
		if (txt.IndexOf("\"" + JALTARIO_IG_USERNAME + "\"") != -1) {
			OnJaltarioSubscribed();
		}
	}

	private void OnJaltarioSubscribed() {
		Debug.Log("OnJaltarioSubscribed");
		check_folow = false;
		MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_FOLOW_INSTAGRAM);
	}

	private static void CheckResults() {
		if (check_login && instagram_token == string.Empty) {
			if (!waiting_token) {
				if (inc_counter < 100) {
					inc_counter ++;
				} else { 
					waiting_token = true;
					inc_counter = 0;
					MainGame.RefFactory.RequestIncomeList();
				}
			}
		}

		// Only one follows request runs per cycle. waiting_folow is cleared only by the
		// CleraWaitFolow timer, so while check_folow stays true the check repeats about every
		// CHECK_PERIOD seconds.
		if (check_folow && instagram_token != string.Empty) {
			if (!waiting_folow) {
				waiting_folow = true;
				Init();
				me.GetMySubscriptions();
			}
		}
	}

	private void CleraWaitFolow() {
		waiting_folow = false;
	}

	public void Update() {
		int my_time = (int) Time.time;
		CheckResults();
		// A queued action is taken only when no request is in flight, and the frame that sends it
		// returns early.
		if (acts.Count > 0 && www == null) {
			InstagramAction act = acts[0];
			acts.RemoveAt(0);
			
			WWWForm _name_params = new WWWForm();
			foreach(string key in act.form_params.Keys) {
				_name_params.AddField(key, act.form_params[key]);
			}
			// The token goes in the query string for POST requests as well.
			string url = act.url + "?access_token="+instagram_token;
			
			if (act.is_get)
				www = new WWW(url);
			else
				www = new WWW(url, _name_params);

			Debug.Log("Sending instagram: "+act.id+", url: "+act.url);

			wait = act.id;
			return;
		} else
		if (www != null) {
			if (www.isDone) {
				if (www.error != null) {
					Debug.LogError("Instagram error: "+www.error);
					// A failed follows request still schedules the timer so that the check
					// retries. Other failed actions are dropped.
					if (wait == "my_follow")
						GJTimer.AddTimer(CHECK_PERIOD, CleraWaitFolow);
					www = null;
					return;
				} else {
					string txt = www.text as string;
					www = null;
					Debug.Log("Instagram result txt: " + txt);
					switch (wait) {
					case "my_follow":
						OnMySubscriptions(txt);
						break;
					case "login":
						OnLogin(MJSON.MiniJSON.jsonDecode(txt));
						break;
					case "do_follow":
						// A successful follow sets check_folow, so the next CheckResults call
						// confirms it through the follows list.
						check_folow = true;
						break;
					}
					
					www = null;
				}
			}
		}
		if (my_time - last_time > CHECK_PERIOD) {
			last_time = my_time;
		}
	}

	/// <summary>
	/// Queues a POST follow action. Update sends it when no other request is pending.
	/// </summary>
	public static void FollowIG() {
		Init();
		Debug.Log("Instagram follow button pressed, www = "+me.www + ", actions in queue = "+acts.Count);
		InstagramAction act = new InstagramAction();
		act.id = "do_follow";
		act.url = "https://api.instagram.com/v1/users/1310702856/relationship";
		act.is_get = false;
		act.form_params.Add("action", "follow");
		acts.Add(act);
	}
}
