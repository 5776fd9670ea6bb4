/*
 * Runs the game's Facebook integration through static state only: it waits for cloud storage,
 * initializes the Facebook SDK, logs the user in, and then performs feed shares, app invites, app
 * requests and Graph API reads and posts. Callers hand an Action to DoFBActivity, which appends it
 * to fb_queue; ProcessFBQueue then pops and runs one action per call, newest first. Completion
 * callbacks such as OnGraphRequestCompletedEvent and OnFBPostSuccessedNoParams call ProcessFBQueue
 * again, so queued work runs one request after another. The enabled and asked flags are persisted
 * in PlayerPrefs as "1"/"0", and results feed the player's friend lists, quest objectives, city
 * objects and server links.
 */
using System;
using Commons;
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using UniSeks.Utilities;
using UnityEngine;

/// <summary>
/// Every member is static and the constructor does nothing, so all login, queue and friend state is
/// shared by the whole process.
/// </summary>
public class GJSocial
{
	private const string TWITTER_CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
	private const string TWITTER_SECRET_KEY = "YOUR_TWITTER_SECRET_KEY";
	/// <summary>
	/// Post type codes for PostFBStream; DoStreamFbPostRealy switches on the values 0 to 4 to pick
	/// the localized text keys.
	/// </summary>
	public const int FB_POST_LVLUP = 0;
	public const int FB_POST_CHESTUP = 1;
	public const int FB_POST_NEWACH = 2;
	public const int FB_POST_QCOMP = 3;
	public const int FB_POST_CASTLEUP = 4;
    /// <summary>
    /// Turns on the app-request polling started in OnFBReauthorizeSuccess and the accepted-request
    /// fetch in OnMeRequestDone.
    /// </summary>
    public static bool FRIENDS_BUILD_ON = false;
	/// <summary>
	/// Permission list passed to LogInWithPublishPermissions by ReAuthFBWithPostPermisions;
	/// ArePermissionsPresent can check a granted list against it.
	/// </summary>
	private static string[] permissions = new string[] {
		"publish_actions",
		"email"
	};
	private static Action do_after_tw_reauth = null;
	private static Action do_after_tw_post = null;
	/// <summary>
	/// Referral code stored by PostRefcode and read later by the queued refcode share, because
	/// queued Actions take no arguments.
	/// </summary>
	private static string posting_code;
	private static string posting_type;
	private static bool can_use_tweet_sheet = false;
	/// <summary>
	/// Cooldown for PostRefcode, compared by CantPostAgain against the difference between
	/// GJCommon.current_timestamp and the last post time, in the same units as that timestamp.
	/// </summary>
	public static int post_period = 43200;
	/// <summary>
	/// Holds the quest id of a pending quest share, with -1 meaning none; OnFBPostSuccessedNoParams
	/// credits the share objective only when it is not -1 and then resets it.
	/// </summary>
	private static int posting_quest_fb = -1;
	/// <summary>
	/// Arguments for the deferred silent Open Graph posts, stored here because the queued Action
	/// has no parameters and reads them when it finally runs.
	/// </summary>
	private static QuestDescription post_QuestDescription;
	private static Quest post_Quest;
	private static int post_lvl;
	/// <summary>
	/// Ensures Init starts the SDK at most once; FBLoginDone also sets it while it is still waiting
	/// for cloud storage, so a later Init does not start a second login.
	/// </summary>
	private static bool init_was_called;
	private static bool init_twitter_was_called = false;
	private static bool fb_waiting_for_login_done;
	/// <summary>
	/// Tracks whether a queued action is in flight; OnFBReauthorizeSuccess advances the queue only
	/// while it is false, and most completion paths set it back to true after calling
	/// ProcessFBQueue.
	/// </summary>
	private static bool fb_waiting_for_fb_activity;
	/// <summary>
	/// Set when login completes and cleared when the permissions response arrives; otherwise it
	/// only appears in log output.
	/// </summary>
	private static bool waiting_getSessionPermissionsOnServer;
	/// <summary>
	/// Pending Facebook actions; ProcessFBQueue removes from the end, so the most recently added
	/// action runs first.
	/// </summary>
	private static List<Action> fb_queue = new List<Action>();
	/// <summary>
	/// Once true, ReallyLoginToFB returns without trying again; PostRefcode resets it so a referral
	/// share can trigger a new login attempt.
	/// </summary>
	public static bool fb_login_was_ever_tried;
	/// <summary>
	/// Mirrors the PlayerPrefs key "fb_enabled"; while false, ProcessFBQueue and SendOpenGraph do
	/// nothing and DoFBActivity offers the login dialog instead.
	/// </summary>
	public static bool fb_enabled;
	private static int relog_times;
	private static string cur_opengraph_path = string.Empty;
	/// <summary>
	/// Names the dialog currently in progress so the app-invite and dialog-closed callbacks can
	/// tell single-friend invites from bulk invites; cleared after each completed share.
	/// </summary>
	private static string last_fb_dialog = string.Empty;
	/// <summary>
	/// Token, id, name and picture are filled by FBLoginDone and OnMeRequestDone;
	/// GetSocialDataString joins the last three with the player id.
	/// </summary>
	public static string fb_acces_token = string.Empty;
	public static string fb_id = string.Empty;
	public static string fb_name = string.Empty;
	public static string fb_picture = string.Empty;
	public static FacebookFriends fb_invitible_friends = new FacebookFriends();
	public static FacebookFriends fb_playing_friends = new FacebookFriends();
	/// <summary>
	/// Holds the single city object from the latest RequestFriends call; ParseFBFriendsRequest
	/// attaches the returned request id to element 0.
	/// </summary>
	public static List<CityObject> co_to_invite = new List<CityObject>();
	/// <summary>
	/// Posting entry points refuse only when publish_allowed is false and publish_was_asked is
	/// true; FBLoginDone sets publish_allowed and reloads publish_was_asked from PlayerPrefs.
	/// </summary>
	public static bool publish_allowed = false;
	public static bool friends_allowed = false;
	public static bool publish_was_asked = false;

	public GJSocial ()
	{
	}

	/// <summary>
	/// Reloads fb_enabled from PlayerPrefs on every call, and retries itself every 3 seconds until
	/// cloud storage has finished and no stacked window is open, then hands off to Init.
	/// </summary>
	public static void GameStartInit ()
	{
		if (PlayerPrefs.HasKey ("fb_enabled")) {
			GJSocial.fb_enabled = (PlayerPrefs.GetString ("fb_enabled") == "1");
		} else {
			GJSocial.fb_enabled = false;
		}
		Debug.Log ("[GJSocial] Try FB GameStartInit cloud ready = " + CloudStorage.finished + ", stacker open = " + WindowStacker.opened);
		if (!CloudStorage.finished || WindowStacker.opened) {
			GJTimer.AddTimer (3f, new Action(GJSocial.GameStartInit));
		} else {
			GJSocial.Init ();
		}
	}

	/// <summary>
	/// Comma-joined values, e.g. player id 123, name Ann and picture url u give "123,Ann,u"; fields
	/// are empty strings until OnMeRequestDone fills them.
	/// </summary>
	public static string GetSocialDataString ()
	{
		return MainGame.player.unique_id + "," + GJSocial.fb_name + "," + GJSocial.fb_picture;
	}

	/// <summary>
	/// Without a player this returns and does not reschedule itself; until cloud storage finishes
	/// it polls every 10 seconds, and after that it runs its body only once.
	/// </summary>
	public static void Init ()
	{
		Debug.Log ("[GJSocial] GJSocial.Init()");
		if (MainGame.player == null) {
			return;
		}
		Debug.Log ("[GJSocial] CloudStorage.finished = " + CloudStorage.finished);
		if (!CloudStorage.finished) {
			GJTimer.AddTimer (10f, new Action(GJSocial.Init));
		} else {
			Debug.Log ("[GJSocial] fb_enabled = " + GJSocial.fb_enabled + ", init_was_called = " + GJSocial.init_was_called);
			if (GJSocial.init_was_called) {
				return;
			}
			GJSocial.init_was_called = true;
			// Loads the persisted "asked" flag so the posting gates use the value saved by an
			// earlier session.
			if (PlayerPrefs.HasKey ("publish_was_asked")) {
				GJSocial.publish_was_asked = (PlayerPrefs.GetString ("publish_was_asked") == "1");
			} else {
				GJSocial.publish_was_asked = false;
			}
			Debug.Log ("[GJSocial] FB INIT");
			// The SDK is started only for users who enabled Facebook before; others reach it later
			// through DoFBActivity and the login dialog.
			if (GJSocial.fb_enabled) {
				GJSocial.InitializeFBSDK ();
			}
		}
	}

	/// <summary>
	/// On first use FB.Init gets FBLogin as its init callback, so login follows initialization; if
	/// the SDK is already initialized the same login steps as FBLogin run inline.
	/// </summary>
	public static void InitializeFBSDK ()
	{
		if (!FB.IsInitialized) {
			Debug.Log ("Initialize the Facebook SDK");
			FB.Init (new InitDelegate (GJSocial.FBLogin), new HideUnityDelegate (GJSocial.OnHideUnity), null);
			UnityEngine.AndroidJNIHelper.debug = false;
		} else {
			Debug.Log ("Already initialized, signal an app activation App Event");
			FB.ActivateApp ();
            Debug.Log("Permission ask, LogInWithReadPermissions...");
            // Read permissions only; publish permissions are requested separately in
            // ReAuthFBWithPostPermisions.
            List<string> perms = new List<string>() { "public_profile", "email", "user_friends" };
            if (FB.IsLoggedIn)
            {
                Debug.Log("Facebook is AlreadyLoggedIn");
                GJSocial.FBLoginDone();
            }
            else
            {
                FB.LogInWithReadPermissions(perms, AuthCallback);
            }
		}
	}

	/// <summary>
	/// Runs as the FB.Init completion callback; an existing session skips the dialog and goes
	/// straight to FBLoginDone, otherwise AuthCallback receives the dialog result.
	/// </summary>
	public static void FBLogin ()
	{
		if (FB.IsInitialized) {
			Debug.Log ("Signal an app activation App Event");
			FB.ActivateApp ();
            Debug.Log("Permission ask, LogInWithReadPermissions...");
            List<string> perms = new List<string>() { "public_profile", "email", "user_friends" };
            if (FB.IsLoggedIn)
            {
                Debug.Log("Facebook is AlreadyLoggedIn");
                GJSocial.FBLoginDone();
            }
            else
            {
                FB.LogInWithReadPermissions(perms, AuthCallback);
            }
		} else {
			Debug.Log ("Failed to initialize the Facebook SDK");
		}
	}

	/// <summary>
	/// Called by the SDK when its overlay hides or shows the game; a time scale of 0 stops
	/// time-scaled updates while the game is hidden and 1 restores them.
	/// </summary>
	public static void OnHideUnity (bool isGameShown)
	{
		if (!isGameShown) {
			Debug.Log ("Pause the game - we will need to hide");
			Time.timeScale = 0f;
		} else {
			Time.timeScale = 1f;
		}
	}

	/// <summary>
	/// Success is judged by FB.IsLoggedIn rather than by the result object, and the granted
	/// permissions are logged before FBLoginDone runs.
	/// </summary>
	public static void AuthCallback (ILoginResult result)
	{
		if (FB.IsLoggedIn) {
			Debug.Log ("Facebook has logged in");
			Debug.Log ("Getting the AccessToken class that have session details...");
			AccessToken accessToken = AccessToken.CurrentAccessToken;
			Debug.Log ("UserId: " + accessToken.UserId);
			foreach (string current in accessToken.Permissions) {
				Debug.Log ("Granted permissions: " + current);
			}
			GJSocial.FBLoginDone ();
		} else {
			Debug.Log ("FB Login Cancelled");
			GJSocial.OnFacebookLoginFailedBody (result);
		}
	}

	/// <summary>
	/// Pings the app server on every call, including each 2-second retry while cloud storage is
	/// unfinished; once storage is ready it persists both flags as "1", stores the token and marks
	/// publishing and friends as allowed.
	/// </summary>
	private static void FBLoginDone ()
	{
		Debug.Log ("FBGraphApiVersion:" + FB.GraphApiVersion);
		MainGame.RefFactory.pingAppServer ();
		if (!CloudStorage.finished) {
			GJSocial.init_was_called = true;
			Debug.Log ("[GJSocial] FB Login event was fired but delayed!");
			GJTimer.AddTimer (2f, new Action(GJSocial.FBLoginDone));
		} else {
			GJSocial.fb_enabled = true;
			PlayerPrefs.SetString ("publish_was_asked", "1");
			PlayerPrefs.SetString ("fb_enabled", "1");
			Debug.Log ("[GJSocial] FB Login Done");
			GJSocial.fb_acces_token = AccessToken.CurrentAccessToken.TokenString;
			// Both flags are raised before the reauthorize step so OnFBReauthorizeSuccess does not
			// advance the queue itself; the explicit ProcessFBQueue(true) below does that.
			GJSocial.fb_waiting_for_fb_activity = true;
			GJSocial.waiting_getSessionPermissionsOnServer = true;
			GJSocial.publish_allowed = true;
			GJSocial.friends_allowed = true;
			bool publish_allowed = true;
			if (PlayerPrefs.HasKey ("publish_was_asked")) {
				GJSocial.publish_was_asked = (PlayerPrefs.GetString ("publish_was_asked") == "1");
			} else {
				GJSocial.publish_was_asked = false;
			}
			if (publish_allowed || GJSocial.publish_was_asked) {
				GJSocial.OnFBReauthorizeSuccess ();
			} else {
				GJSocial.ReAuthFBWithPostPermisions ();
			}
            // Runs one queued action now that the session is known to be valid; later actions run
            // as each completion callback calls ProcessFBQueue again.
            GJSocial.ProcessFBQueue(true);
			GJStats.LogCustomEvent ("Social:FB:Connect");
			SocialWindow.OnLoginFBDone ();
			MainGame.player.quests.CheckQuestObjective (QuestObjective.ACT_FACEBOOK_LOGIN, -1);
		}
	}

	/// <summary>
	/// Tries login at most once per fb_login_was_ever_tried reset; it clears fb_enabled and
	/// persists "0" first, so a cancelled or failed login leaves Facebook disabled at the next
	/// start until FBLoginDone writes "1".
	/// </summary>
	private static void ReallyLoginToFB ()
    {
		Debug.Log ("[GJSocial] LoginToFB, waiting_getSessionPermissionsOnServer = " + GJSocial.waiting_getSessionPermissionsOnServer + ", fb_login_was_ever_tried = " + GJSocial.fb_login_was_ever_tried);
		if (GJSocial.fb_login_was_ever_tried) {
			return;
		}
		GJSocial.fb_waiting_for_login_done = true;
		GJSocial.fb_login_was_ever_tried = true;
		GJSocial.fb_enabled = false;
		PlayerPrefs.SetString ("fb_enabled", "0");
		Debug.Log ("[GJSocial] Processing FB login in plugin");
		GJSocial.FBLogin ();
	}

	/// <summary>
	/// Convenience overload that does not force the login dialog past its time check.
	/// </summary>
	private static void DoFBActivity (Action f)
	{
		GJSocial.DoFBActivity (f, false);
	}

	/// <summary>
	/// While Facebook is disabled, f is queued only if the network is up and the login dialog is
	/// allowed by time or forced; otherwise it is dropped. Example: a level 1 player with the
	/// network up and show_fb_connect true gets no dialog, but f is still queued.
	/// </summary>
	private static void DoFBActivity (Action f, bool show_fb_connect)
    {
		if (!GJSocial.fb_enabled) {
			if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up && (FBLoginDialog.IsShowTimeOk () || show_fb_connect)) {
				if (BuildCOWindow.me != null) {
					BuildCOWindow.me.DoClose ();
				}
				// The login dialog is offered only from player level 2 upward.
				if (MainGame.player.level >= 2) {
					WindowStacker.OpenWindow (new Action(FBLoginDialog.OpenWindow));
				}
				Debug.Log (string.Concat (new object[] {
					"[GJSocial] OnLate DoFBActivity ",
					f,
					", queue size = ",
					GJSocial.fb_queue.Count,
					", fb_waiting_for_fb_activity = ",
					GJSocial.fb_waiting_for_fb_activity,
					", fb_waiting_for_login_done = ",
					GJSocial.fb_waiting_for_login_done,
					", waiting_getSessionPermissionsOnServer = ",
					GJSocial.waiting_getSessionPermissionsOnServer
				}));
				GJSocial.fb_queue.Add (f);
			}
		} else {
			// When enabled, the social window may be opened first through the window stacker
			// before the action is queued.
			if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up && FBLoginDialog.IsOnlyTimeOk ()) {
				WindowStacker.OpenWindow (new Action(SocialWindow.ShowSocialWindow));
			}
			Debug.Log (string.Concat (new object[] {
				"[GJSocial] DoFBActivity ",
				f,
				", queue size = ",
				GJSocial.fb_queue.Count,
				", fb_waiting_for_fb_activity = ",
				GJSocial.fb_waiting_for_fb_activity,
				", fb_waiting_for_login_done = ",
				GJSocial.fb_waiting_for_login_done,
				", waiting_getSessionPermissionsOnServer = ",
				GJSocial.waiting_getSessionPermissionsOnServer
			}));
			GJSocial.fb_queue.Add (f);
			// First use starts Init, and the queued f waits until the login path calls
			// ProcessFBQueue.
			if (!GJSocial.init_was_called) {
				GJSocial.fb_waiting_for_fb_activity = true;
				GJSocial.Init ();
			} else {
				// If the SDK is not initialized, f stays queued and only an error is logged.
				if (!FB.IsInitialized) {
					Debug.LogError ("Facebook is not initialized");
				} else {
					// Because f was just appended and ProcessFBQueue takes the last item, f itself
					// runs immediately when logged in; without a session a login attempt is
					// started instead.
					GJSocial.ProcessFBQueue (FB.IsLoggedIn);
					GJSocial.fb_waiting_for_fb_activity = true;
					Debug.Log ("[GJSocial] set fb_waiting_for_fb_activity true");
				}
			}
		}
	}

	/// <summary>
	/// Runs at most one action per call, newest first. Example: with the queue holding StartMe then
	/// StartFriends, StartFriends runs now and StartMe waits for the next call from a completion
	/// callback.
	/// </summary>
	private static void ProcessFBQueue (bool session_valid)
    {
		if (!GJSocial.fb_enabled) {
			return;
		}
		Debug.Log (string.Concat (new object[] {
			"[GJSocial] ProcessFBQueue, items = ",
			GJSocial.fb_queue.Count,
			", session_valid = ",
			session_valid,
			", fb_waiting_for_fb_activity = ",
			GJSocial.fb_waiting_for_fb_activity
		}));
		// An invalid session clears the in-flight flag and starts a login, which ReallyLoginToFB
		// allows only once until its flag is reset.
		if (!session_valid) {
			Debug.Log ("[GJSocial] set fb_waiting_for_fb_activity false");
			GJSocial.fb_waiting_for_fb_activity = false;
			GJSocial.ReallyLoginToFB ();
		} else {
			if (GJSocial.fb_queue.Count > 0) {
				Action action = GJSocial.fb_queue[GJSocial.fb_queue.Count - 1];
				Debug.Log ("[GJSocial] Execute " + action);
				GJSocial.fb_queue.RemoveAt (GJSocial.fb_queue.Count - 1);
				// The action is removed before it runs; it normally starts an asynchronous SDK
				// call whose callback calls ProcessFBQueue again to continue the chain.
				action ();
				GJSocial.fb_waiting_for_fb_activity = true;
				Debug.Log ("[GJSocial] set fb_waiting_for_fb_activity true");
			} else {
				// With an empty queue nothing is in flight, so the next OnFBReauthorizeSuccess may
				// advance the queue again.
				GJSocial.fb_waiting_for_fb_activity = false;
			}
		}
	}

	/// <summary>
	/// Skipped entirely until the SDK is initialized. A sum of exactly 0 is sent as null, so the
	/// event carries no value; null stays null and any other sum is passed as given. Example: 0f
	/// gives null, 2.5f gives 2.5.
	/// </summary>
	public static void LogEvent (string event_name, float? sum, Dictionary<string, object> parameter)
    {
		Debug.Log (string.Concat (new object[] {
			"Log: FB event = ",
			event_name,
			", param = ",
			parameter
		}));
		if (FB.IsInitialized) {
			if (sum.GetValueOrDefault() == 0f && sum.HasValue)
				FB.LogAppEvent(event_name, default(float?), parameter);
			else
				FB.LogAppEvent(event_name, sum, parameter);
		}
	}

	/// <summary>
	/// Overload with an empty alternate path, so cur_opengraph_path records the Graph path itself.
	/// </summary>
	private static void SendOpenGraph (string path, string method, Dictionary<string, object> paramsHash, Action<IGraphResult> callback)
    {
		GJSocial.SendOpenGraph (path, method, paramsHash, callback, string.Empty);
	}

	/// <summary>
	/// Does nothing while Facebook is disabled, so its callback never runs and the queue is not
	/// advanced from it. Every parameter value is converted with ToString, so values must be
	/// non-null.
	/// </summary>
	private static void SendOpenGraph (string path, string method, Dictionary<string, object> paramsHash, Action<IGraphResult> callback, string adition_path)
    {
		if (!GJSocial.fb_enabled) {
			return;
		}
		Debug.Log (string.Concat (new object[] {
			"[GJSocial] SendOpenGraph path = ",
			path,
			", method = ",
			method,
			", adition_path = ",
			adition_path
		}));
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (KeyValuePair<string, object> current in paramsHash) {
			Debug.LogWarning("[GJSocial]: adding data[" + current.Key + "]=" + current.Value.ToString());
			dictionary.Add (current.Key, current.Value.ToString ());
		}
		Debug.LogWarning ("[GJSocial]: send open graph: after" + callback.ToString ());
		Debug.LogWarning ("[GJSocial]: method=" + method + " path=" + path);

        // Only the method string "GET" is sent as GET; any other method string is sent as POST.
        if (method == "GET")
        {
            FB.API(path, HttpMethod.GET,
                delegate (IGraphResult result)
                {
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, dictionary);
        }
        else
        {
            FB.API(path, HttpMethod.POST,
                delegate (IGraphResult result)
                {
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, dictionary);
        }

		// Records either the Graph path or the given label; this value is read only by logging in
		// OnGraphRequestCompletedEvent.
		if (adition_path == string.Empty) {
			GJSocial.cur_opengraph_path = path;
		} else {
			GJSocial.cur_opengraph_path = adition_path;
		}
	}

	private static void OnGraphRequestFailedEvent (IGraphResult result)
	{
		Debug.LogError ("OnGraphRequestFailedEvent: " + result.Error);
		// Appending an empty string turns a null error into "", so the IndexOf checks below do not
		// throw.
		GJSocial.OnGraphRequestFailedEventBody (result.Error + string.Empty);
	}

	/// <summary>
	/// Only a duplicate-publish error or an unknown-error message advance the queue; for any other
	/// error the flag stays false and the queue is not advanced here.
	/// </summary>
	private static void OnGraphRequestFailedEventBody (string err_str)
    {
		GJSocial.fb_waiting_for_fb_activity = false;
		if (err_str.IndexOf ("These exact parameters have been used to publish a previous action") != -1) {
			GJSocial.ProcessFBQueue (true);
		} else {
			if (err_str.IndexOf ("unknown error has occurred") != -1) {
				GJSocial.ProcessFBQueue (true);
			}
		}
	}

    /// <summary>
    /// The social action is marked done first; a user without a session sees the localized cancel
    /// text, while a logged-in failure shows the raw SDK error.
    /// </summary>
    private static void OnFacebookLoginFailedBody(ILoginResult result)
    {
        SocialWindow.SocialActionDone();
        if (!FB.IsLoggedIn)
        {
            new SimpleWindow(GJL.L("FB_CANCELED_HDR"), GJL.L("FB_CANCELED_TXT"), "OK", null, false, true, null);
        }
        else
        {
            new SimpleWindow("Facebook Login Failed", result.Error, "OK", null);
        }
    }

    /// <summary>
    /// The quest id goes into a static field because the queued Action takes no arguments;
    /// DoPostFBQuestReally reads it when it runs.
    /// </summary>
    public static void PostFBQuest (int quest_id)
    {
		Debug.Log ("[GJSocial] PostFBQuest");
		if (!GJSocial.publish_allowed && GJSocial.publish_was_asked) {
			Debug.Log ("[GJSocial] No post permission");
		} else {
			GJSocial.posting_quest_fb = quest_id;
			GJSocial.DoFBActivity (new Action(GJSocial.DoPostFBQuestReally));
		}
	}

	/// <summary>
	/// Localized keys are built from the quest id, e.g. quest 7 reads "FB_POST_QUEST_7" and
	/// "FB_POST_QUEST_CAPTION_7"; the picture name uses the same id.
	/// </summary>
	private static void DoPostFBQuestReally ()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string> (); 
		dictionary.Add ("link", "https://apps.facebook.com/fairykingdomhd/");
		dictionary.Add ("name", GJL.L ("FB_POST_QUEST_" + GJSocial.posting_quest_fb));
		dictionary.Add ("picture", "http://fk-admin.example/images/exclusive/icon_fb_q_" + GJSocial.posting_quest_fb + ".png");
		dictionary.Add ("description", GJL.L ("FB_POST_QUEST_CAPTION_" + GJSocial.posting_quest_fb));
		GJSocial.ShowFBDialog ("stream.publish", dictionary);
	}

	/// <summary>
	/// Dispatches by dialog name: "stream.publish" shares without a caption, "feed" adds the
	/// caption, and "apprequests" sends either an app invite or an app request; any other name does
	/// nothing. Missing required keys throw KeyNotFoundException.
	/// </summary>
	private static void ShowFBDialog (string dialog_name, Dictionary<string, string> parameters)
	{
		if (dialog_name == "stream.publish") {
			Debug.LogWarning ("[GJSocial]: try to StreamPublish link=" + parameters ["link"] + " picture=" + parameters ["picture"]);
			FB.FeedShare (string.Empty, new Uri (parameters ["link"]), parameters ["name"], string.Empty, parameters ["description"], new Uri (parameters ["picture"]), string.Empty, new FacebookDelegate<IShareResult> (GJSocial.OnFBStreamFeedShareCallBack));
		} else {
			if (dialog_name == "feed") {
				Debug.LogWarning ("[GJSocial]: try to FeedShare link=" + parameters ["link"] + " picture=" + parameters ["picture"]);
				FB.FeedShare (string.Empty, new Uri (parameters ["link"]), parameters ["name"], parameters ["caption"], parameters ["description"], new Uri (parameters ["picture"]), string.Empty, new FacebookDelegate<IShareResult> (GJSocial.OnFBStreamFeedShareCallBack));
			} else {
				if (dialog_name == "apprequests") {
					// The presence of the "to" key, not its value, selects AppInvite;
					// InviteOneFriend and InviteFriends both add it, so only RequestFriendsRealy
					// reaches AppRequest.
					if (parameters.ContainsKey ("to")) {
                        FB.Mobile.AppInvite(new System.Uri("http://mobile.example/facebook/invite/" + MainGame.player.unique_id),
                            new System.Uri("http://fk-admin.example/images/exclusive/icon_fb_q_" + GJSocial.posting_quest_fb + ".png"), 
                            new FacebookDelegate<IAppInviteResult>(GJSocial.OnFBAppInvCallback));
						Debug.LogWarning ("[GJSocial]: try to " + "FB.Mobile.AppInvite link=http://mobile.example/facebook/invite/" + MainGame.player.unique_id + " picture=http://fk-admin.example/images/exclusive/icon_fb_q_" + GJSocial.posting_quest_fb + ".png");
					} else {
						// The filters list holds either nothing or the single "filters" value, and
						// data defaults to an empty string when absent.
						List<string> list = new List<string> ();
						if (parameters.ContainsKey ("filters")) {
							list.Add (parameters ["filters"]);
						}
						string data = string.Empty;
						if (parameters.ContainsKey ("data")) {
							data = parameters ["data"];
						}
						FB.AppRequest (parameters ["message"], OGActionType.ASKFOR, string.Empty, list, data, parameters ["title"], new FacebookDelegate<IAppRequestResult> (GJSocial.OnFBAppReqCallback));
						Debug.LogWarning ("[GJSocial]: try to Apprequests message=" + parameters ["message"]);
					}
				}
			}
		}
	}

	/// <summary>
	/// The success handler runs only for a share that was not cancelled. A cancel closes the
	/// dialog state and moves the queue on without counting as a post.
	/// </summary>
	private static void OnFBStreamFeedShareCallBack (IShareResult result)
	{
		Debug.Log (string.Concat (new object[] {
			"[GJSocial] OnFBPostSuccessedURL ",
			result,
			", last_dialog = ",
			GJSocial.last_fb_dialog
		}));
		if (result.Cancelled) {
			SocialWindow.SocialActionDone ();
			// Resetting these prevents a later successful share from crediting the quest objective
			// or matching a stale dialog name.
			GJSocial.posting_quest_fb = -1;
			GJSocial.last_fb_dialog = string.Empty;
			GJSocial.ProcessFBQueue (FB.IsLoggedIn);
		} else {
			GJSocial.OnFBPostSuccessedNoParams ();
		}
	}

    /// <summary>
    /// Shared completion path for shares, invites, requests and closed dialogs. It stores
    /// last_post_time, which CantPostAgain reads, so any of these restarts the referral cooldown.
    /// The flag is cleared just before the check below, so this method always advances the queue by
    /// one action.
    /// </summary>
    private static void OnFBPostSuccessedNoParams()
    {
        Debug.Log("[GJSocial] OnFBPostSuccessedNoParams");
        GJStats.LogCustomEvent("Social:FB:FeedPost");
        MainGame.instance.game_options.last_post_time = GJCommon.current_timestamp;
        MainGame.instance.game_options.Save();
        GJSocial.fb_waiting_for_fb_activity = false;
        if (GJSocial.posting_quest_fb != -1)
        {
            MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_POST_FB, -1);
            GJSocial.posting_quest_fb = -1;
        }
        if (!GJSocial.fb_waiting_for_fb_activity)
        {
            GJSocial.fb_waiting_for_fb_activity = true;
            Debug.Log("[GJSocial] set fb_waiting_for_fb_activity true");
            GJSocial.ProcessFBQueue(FB.IsLoggedIn);
        }
        GJSocial.last_fb_dialog = string.Empty;
        GJStats.LogFacebookEvent("FeedPost");
    }

	/// <summary>
	/// Parsing runs only for the two invite dialog names; other values such as "RequestFriends" or
	/// an empty string skip straight to logging and the success path.
	/// </summary>
	private static void OnFBAppInvCallback (IAppInviteResult result)
	{
		switch (GJSocial.last_fb_dialog) {
		case "invite_friends":
			SocialWindow.SocialActionDone ();
			GJSocial.ParseInvitedFBFriends (result);
			GJStats.LogCustomEvent ("Social:FB:FriendInvite");
			GJStats.LogFacebookEvent ("FriendInvite");
			break;
		case "invite_one_friends":
			GJSocial.ParseInvitOneFBFriend (result);
			GJStats.LogCustomEvent ("Social:FB:FriendInvite");
			GJStats.LogFacebookEvent ("FriendInvite");
			break;
		}
		Debug.Log (string.Concat (new object[] {
			"[GJSocial] OnFBPostSuccessedURL ",
			result.Error,
			", last_dialog = ",
			GJSocial.last_fb_dialog
		}));
		// Runs even for a cancelled invite; on cancel OnFBDialogClosed also runs, and by then
		// last_fb_dialog has been cleared by this call.
		GJSocial.OnFBPostSuccessedNoParams ();
		if (result.Cancelled) {
			GJSocial.OnFBDialogClosed ();
		}
	}

	/// <summary>
	/// A non-cancelled result credits the invite objective, then decodes the raw JSON; each id in
	/// "to" is added to the invited list unless already playing. Example: "to" holds a and b, with
	/// b already playing, so only a is added. Saving happens only when "to" exists.
	/// </summary>
	private static void ParseInvitedFBFriends (IAppInviteResult result)
	{
		if (result.Cancelled) {
			Debug.Log ("[GJSocial] No friends invited");
		} else {
			MainGame.player.quests.CheckQuestObjective (QuestObjective.ACT_FB_FRIENS_INV, -1);
			JsonDecoder jsonDecoder = new StreamingJsonDecoder ();
			Dictionary<string, object> dictionary = jsonDecoder.Decode (result.RawResult) as Dictionary<string, object>;
			if (dictionary.ContainsKey ("to")) {
				ArrayList array = DictionaryExtensions.GetArray (dictionary, "to");
				for (int i = 0; i < array.Count; i++) {
					string text = array [i] as string;
					if (!MainGame.player.fb_friends_playing.Contains (text)) {
						MainGame.player.fb_friends_invited.AddIfUnique (text);
					}
				}
				MainGame.player.SaveFriendsArrays ();
			}
		}
	}

	/// <summary>
	/// Forwards the outcome to the open reward dialog, if any: cancel revokes the reward and
	/// success grants it.
	/// </summary>
	private static void ParseInvitOneFBFriend (IAppInviteResult result)
	{
		Debug.Log ("[GJSocial] ParseInvitOneFBFriend :: " + result);
		if (result.Cancelled) {
			Debug.Log ("[GJSocial] No friends invited");
			if (FriendsBuyRequestDialog.me != null) {
				FriendsBuyRequestDialog.me.CancelRew ();
			}
		} else {
			if (FriendsBuyRequestDialog.me != null) {
				FriendsBuyRequestDialog.me.ProcessRew ();
			}
		}
	}

	/// <summary>
	/// Only an error-free result is parsed and advances the queue; on error the queue is not
	/// advanced here.
	/// </summary>
	private static void OnFBAppReqCallback (IAppRequestResult result)
	{
		if (result.Error == null) {
			GJSocial.ParseFBFriendsRequest (result);
			Debug.Log (string.Concat (new object[] {
				"[GJSocial] OnFBPostSuccessedURL ",
				result.RawResult,
				", last_dialog = ",
				GJSocial.last_fb_dialog
			}));
			GJSocial.OnFBPostSuccessedNoParams ();
		} else {
			Debug.Log ("FB AppRequest failed with error: " + result.Error);
		}
	}

	/// <summary>
	/// The returned "request" id is attached to the first city object waiting for helpers, which is
	/// then linked on the current map, marked dirty and saved; with no waiting object the id is
	/// only logged.
	/// </summary>
	private static void ParseFBFriendsRequest (IAppRequestResult result)
	{
		JsonDecoder jsonDecoder = new StreamingJsonDecoder ();
		Dictionary<string, object> dictionary = jsonDecoder.Decode (result.RawResult) as Dictionary<string, object>;
		ArrayList array = DictionaryExtensions.GetArray (dictionary, "to");
		string @string = DictionaryExtensions.GetString (dictionary, "request");
		if (GJSocial.co_to_invite.Count > 0) {
			Debug.Log ("[GJSocial] Add Request " + @string + " to co " + GJSocial.co_to_invite [0].id);
			GJSocial.co_to_invite [0].approved_friends.requests_id.Add (@string);
			MainGame.player.GetCurrentMap ().AddRequestLinkedCo (GJSocial.co_to_invite [0]);
			GJSocial.co_to_invite [0].SetObjectTypeCollectionDirty ();
			MainGame.player.SerializeAndSave (SaveType.FRIENDS);
		}
		Debug.Log (string.Concat (new object[] {
			"[GJSocial] ParseFBFriendsRequest url = ",
			result.RawResult,
			", RESULT req_id = ",
			@string,
			", to len = ",
			array.Count
		}));
	}

	/// <summary>
	/// The lambda captures type and id, so each queued post keeps its own values; passing true lets
	/// the login dialog appear outside its normal time window.
	/// </summary>
	public static void PostFBStream (int type, int id)
    {
		Debug.Log (string.Concat (new object[] {
			"[GJSocial] PostFBStream type = ",
			type,
			", id = ",
			id
		}));
		if (!GJSocial.publish_allowed && GJSocial.publish_was_asked) {
			Debug.Log ("[GJSocial] No post permission");
		} else {
			GJSocial.DoFBActivity (delegate {
                DoStreamFbPostRealy(type, id);
            }, true);
		}
	}

	/// <summary>
	/// num is 1 to 5 and picks one of five text variants, e.g. a draw of 3.2 gives 4 and the key
	/// "FB_LVLUP_POSTNAME_4". A post_type outside 0 to 4 keeps the default name and description.
	/// </summary>
	private static void DoStreamFbPostRealy (int post_type, int obj_id)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string> ();
		dictionary.Add ("link", "https://apps.facebook.com/fairykingdomhd/");
		dictionary.Add ("picture", "http://fk-admin.example/images/exclusive/icon_fb_share.png");
		string text = "FAIRY KINGDOM";
		string text2 = "FAIRY KINGDOM";
		int num = Mathf.CeilToInt (UnityEngine.Random.Range (0.1f, 5f));
		switch (post_type) {
		case 0:
			text = GJL.L ("FB_LVLUP_POSTNAME_" + num, new object[] {
				obj_id
			});
			text2 = GJL.L ("FB_LVLUP_POSTTXT_" + num, new object[] {
				obj_id
			});
			break;
		case 1:
			text = GJL.L ("FB_CHESTUP_POSTNAME_" + num, new object[] {
				obj_id
			});
			text2 = GJL.L ("FB_CHESTUP_POSTTXT_" + num, new object[] {
				obj_id
			});
			break;
		// For achievements and quests obj_id is looked up in game data, and the localized name of
		// the entry is inserted into the text instead of the raw id.
		case 2:
        {
            QuestDescription ach = MainGame.game_data.GetAch(obj_id);
            text = GJL.L("FB_NEWACH_POSTNAME_" + num, new object[] { GJL.L(ach.name) });
            text2 = GJL.L("FB_NEWACH_POSTTXT_" + num, new object[] { GJL.L(ach.name) });
            break;
        }
		case 3:
        {
            QuestDescription quest = MainGame.game_data.GetQuest(obj_id);
            text = GJL.L("FB_QCOMP_POSTNAME_" + num, new object[] { GJL.L(quest.name) });
            text2 = GJL.L("FB_QCOMP_POSTTXT_" + num, new object[] { GJL.L(quest.name) });
            break;
        }
		case 4:
			text = GJL.L ("FB_CASTLEUP_POSTNAME_" + num, new object[] {
				obj_id
			});
			text2 = GJL.L ("FB_CASTLEUP_POSTTXT_" + num, new object[] {
				obj_id
			});
			break;
		}
		dictionary.Add ("name", text);
		dictionary.Add ("description", text2);
		GJSocial.ShowFBDialog ("stream.publish", dictionary);
	}

	/// <summary>
	/// Twitter is forced off, so only the Facebook flag matters; the login-attempt flag is reset so
	/// this share may trigger a new login. Within the cooldown only a notice window is shown and
	/// nothing is stored or queued.
	/// </summary>
	public static void PostRefcode (bool fb, bool twitter, string code)
	{
		twitter = false;
		GJSocial.fb_login_was_ever_tried = false;
		Debug.Log (string.Concat (new object[] {
			"[GJSocial] PostRefcode(fb: ",
			fb,
			", tw: ",
			twitter,
			", code: ",
			code
		}));
		if (GJSocial.CantPostAgain ()) {
			new SimpleWindow (GJL.L ("SHARE_TIMER_HDR"), GJL.L ("SHARE_TIMER_TXT"), GJL.L ("OK"), null, false, true, null);
		} else {
			GJSocial.posting_code = code;
			GJSocial.posting_type = "refcode";
			if (fb) {
				GJSocial.PostFB_DoPostFBRefcode ();
			}
		}
	}

	/// <summary>
	/// Example: last post at 100000 and now 120000 gives 20000, which is below 43200, so posting is
	/// blocked; at 143200 the difference is not below the period and posting is allowed.
	/// </summary>
	private static bool CantPostAgain ()
	{
		return GJCommon.current_timestamp - MainGame.instance.game_options.last_post_time < GJSocial.post_period;
	}

	private static void PostFB_DoPostFBRefcode ()
	{
		Debug.Log ("[GJSocial] PostFB_DoPostFBRefcode");
		if (!GJSocial.publish_allowed && GJSocial.publish_was_asked) {
			Debug.Log ("[GJSocial] No post permission");
		} else {
			GJSocial.DoFBActivity (new Action(GJSocial.DoPostFBRefcodeReally));
		}
	}

	/// <summary>
	/// Clears the pending quest id so the completion of this referral share does not credit the
	/// quest objective; the "feed" dialog is used because this share includes a caption.
	/// </summary>
	private static void DoPostFBRefcodeReally ()
	{
		Debug.Log ("[GJSocial] DoPostFBRefcodeReally ");
		GJSocial.posting_quest_fb = -1;
		Dictionary<string, string> dictionary = new Dictionary<string, string> ();
		dictionary.Add ("link", GJSocial.GetFBRefShareURL ());
		dictionary.Add ("name", GJL.L ("FB_POST_REFCODE", new object[] {
			GJSocial.posting_code
		}));
		dictionary.Add ("picture", "http://fk-admin.example/images/exclusive/icon_fb_share.png");
		dictionary.Add ("caption", GJL.L ("FB_POST_CAPTION", new object[] {
			GJSocial.posting_code
		}));
		dictionary.Add ("description", GJL.L ("FB_POST_LINKNAME", new object[] {
			GJSocial.posting_code
		}));
		GJSocial.ShowFBDialog ("feed", dictionary);
	}

	/// <summary>
	/// The "to" key routes ShowFBDialog to AppInvite, whose arguments do not include friend_id.
	/// This is called directly, not through DoFBActivity, so it does not wait for login or the
	/// queue.
	/// </summary>
	public static void InviteOneFriend (string friend_id)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string> ();
		dictionary.Add ("to", friend_id);
		dictionary.Add ("message", GJL.L ("FB_INVITE_MESSAGE"));
		dictionary.Add ("title", "Invite a friend");
		GJSocial.last_fb_dialog = "invite_one_friends";
		GJSocial.ShowFBDialog ("apprequests", dictionary);
	}

	/// <summary>
	/// The empty "to" entry still makes ShowFBDialog choose AppInvite; last_fb_dialog selects the
	/// bulk-invite branch in OnFBAppInvCallback.
	/// </summary>
	public static void InviteFriends ()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string> ();
		dictionary.Add ("message", GJL.L ("FB_INVITE_MESSAGE"));
		dictionary.Add ("title", "Invite a friend");
        dictionary.Add("filters", "app_non_users");
		dictionary.Add ("to", string.Empty);
		GJSocial.last_fb_dialog = "invite_friends";
        GJSocial.ShowFBDialog("apprequests", dictionary);
	}

	/// <summary>
	/// Replaces any earlier waiting city object, so only the latest request is tracked; the queued
	/// lambda captures the object's id and the new-user flag as 1 or 0.
	/// </summary>
	public static void RequestFriends (bool new_user, int type, CityObject co)
    {
		GJSocial.co_to_invite.Clear ();
		GJSocial.co_to_invite.Add (co);
		GJSocial.DoFBActivity (delegate {
			RequestFriendsRealy(co.data.all_id, new_user ? 1 : 0);
		}, true);
	}

	/// <summary>
	/// The data string joins 1 and the id with "@", e.g. id 42 gives "1@42"; new_user 1 targets
	/// non-users of the app and any other value targets app users.
	/// </summary>
	public static void RequestFriendsRealy (int id, int new_user)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string> ();
		dictionary.Add ("message", GJL.L ("FB_FINISH_BUILD"));
		dictionary.Add ("title", "Help me");
		dictionary.Add ("data", 1 + "@" + id);
		if (new_user == 1) {
			dictionary.Add ("filters", "app_non_users");
		} else {
			dictionary.Add ("filters", "app_users");
		}
		GJSocial.last_fb_dialog = "RequestFriends";
		GJSocial.ShowFBDialog ("apprequests", dictionary);
	}

	/// <summary>
	/// Spaces in the referral code become "+", e.g. "AB CD" becomes "AB+CD", followed by the
	/// current locale code.
	/// </summary>
	private static string GetRefShareURL ()
	{
		return "http://fairykingdom.example/fk/ref_share.php?code=" + GJSocial.posting_code.Replace (" ", "+") + "&lng=" + GJL.GetLocaleCode ();
	}

	private static string GetFBRefShareURL ()
	{
		return "http://apps.facebook.com/fairykingdomhd/ref_share.php?code=" + GJSocial.posting_code.Replace (" ", "+") + "&lng=" + GJL.GetLocaleCode ();
	}

	/// <summary>
	/// The custom stats event is logged when the post is queued, not when the Graph call succeeds.
	/// </summary>
	public static void SilentPostQuestComplete (QuestDescription q)
    {
		if (!GJSocial.publish_allowed && GJSocial.publish_was_asked) {
			Debug.Log ("[GJSocial] No post permission");
		} else {
			Debug.Log ("[GJSocial] SilentPostQuestComplete " + q);
			GJSocial.post_QuestDescription = q;
			GJSocial.DoFBActivity (new Action(GJSocial.DoSilentPostQuestComplete));
			GJStats.LogCustomEvent ("Social:FB:OpenGraph");
		}
	}

	/// <summary>
	/// Builds an Open Graph object URL from escaped localized title and text, quest id, icon id and
	/// locale, and posts it to a custom Open Graph action; a successful result advances the queue.
	/// </summary>
	private static void DoSilentPostQuestComplete ()
	{
		Debug.Log ("[GJSocial] DoSilentPostQuestComplete");
		Dictionary<string, object> dictionary = new Dictionary<string, object> ();
		dictionary.Add ("quest", string.Concat (new object[] {
			"http://fairykingdom.example/fk/og_quest.php?title=",
			GJSocial.PreparePostString (GJL.L ("Q_" + GJSocial.post_QuestDescription.id + "_NAME")),
			"&description=",
			GJSocial.PreparePostString (GJL.L ("Q_" + GJSocial.post_QuestDescription.id + "_TXT")),
			"&qid=",
			GJSocial.post_QuestDescription.id,
			"&image=",
			GJSocial.post_QuestDescription.icon_tid,
			"&lng=",
			GJL.GetLocaleCode ()
        }));
        GJSocial.SendOpenGraph("/me/fairykingdomhd:complete", "POST", dictionary, new Action<IGraphResult>(GJSocial.OnGraphRequestCompletedEvent));
        GJStats.LogFacebookEvent("OpenGraph");
	}

	/// <summary>
	/// Stores the achievement for the queued post; its description supplies the id and icon used in
	/// the object URL.
	/// </summary>
	public static void SilentPostAchievementComplete (Quest ach)
	{
		if (!GJSocial.publish_allowed && GJSocial.publish_was_asked) {
			Debug.Log ("[GJSocial] No post permission");
		} else {
			Debug.Log ("[GJSocial] SilentPostAchievementComplete " + ach);
			GJSocial.post_Quest = ach;
			GJSocial.DoFBActivity (new Action(GJSocial.DoSilentPostAchievementComplete));
		}
	}

	private static void DoSilentPostAchievementComplete ()
	{
		Debug.Log ("[GJSocial] DoSilentPostAchievementComplete");
		Dictionary<string, object> dictionary = new Dictionary<string, object> ();
		dictionary.Add ("achievement", string.Concat (new object[] {
			"http://fairykingdom.example/fk/og_achievement.php?title=",
			GJSocial.PreparePostString (GJL.L ("Q_" + GJSocial.post_Quest.description.id + "_NAME")),
			"&description=",
			GJSocial.PreparePostString (GJL.L ("Q_" + GJSocial.post_Quest.description.id + "_TXT")),
			"&qid=",
			GJSocial.post_Quest.description.id,
			"&image=",
			GJSocial.post_Quest.description.icon_tid,
			"&lng=",
			GJL.GetLocaleCode ()
        }));
        GJSocial.SendOpenGraph("me/fairykingdomhd:complete", "POST", dictionary, new Action<IGraphResult>(GJSocial.OnGraphRequestCompletedEvent));
        GJStats.LogFacebookEvent("OpenGraph");
	}

	/// <summary>
	/// Stores the level for the queued post because the queued Action takes no arguments.
	/// </summary>
	public static void SilentPostLevelUp (int lvl)
    {
		if (!GJSocial.publish_allowed && GJSocial.publish_was_asked) {
			Debug.Log ("[GJSocial] No post permission");
		} else {
			Debug.Log ("[GJSocial] SilentPostLevelUp " + lvl);
			GJSocial.post_lvl = lvl;
			GJSocial.DoFBActivity (new Action(GJSocial.DoSilentPostLevelUp));
		}
	}

	private static void DoSilentPostLevelUp ()
	{
		Debug.Log ("[GJSocial] DoSilentPostLevelUp");
		Dictionary<string, object> dictionary = new Dictionary<string, object> ();
		// The title is the localized level label plus the number, e.g. level 12 gives the label
		// and "12" joined by %20 after escaping; the description is the bare number.
		dictionary.Add ("level", string.Concat (new object[] {
			"http://fairykingdom.example/fk/og_level.php?title=",
			GJSocial.PreparePostString (GJL.L ("LVL_UP_LEVEL") + " " + GJSocial.post_lvl),
			"&description=",
			GJSocial.post_lvl,
			"&lng=",
			GJL.GetLocaleCode ()
        }));
        GJSocial.SendOpenGraph("me/fairykingdomhd:gain", "POST", dictionary, new Action<IGraphResult>(GJSocial.OnGraphRequestCompletedEvent));
        GJStats.LogFacebookEvent("OpenGraph");
	}

	/// <summary>
	/// The lambda captures the request id; no login dialog is forced for this action.
	/// </summary>
	public static void DeleteFriendsRequest (string requiest_id)
	{
		Debug.Log ("[GJSocial] DeleteFriendsRequest " + requiest_id);
		GJSocial.DoFBActivity (delegate {
			DeleteFriendsRequestRealy(requiest_id);
		});
	}

	private static void DeleteFriendsRequestRealy (string request_id)
	{
		Debug.Log ("[GJSocial] DeleteFriendsRequestRealy");
		Dictionary<string, object> paramsHash = new Dictionary<string, object> ();
        // The label "delete_request" is what cur_opengraph_path records for this call.
        GJSocial.SendOpenGraph(request_id, "DELETE", paramsHash, new Action<IGraphResult>(GJSocial.OnGraphRequestCompletedEvent), "delete_request");
	}

	/// <summary>
	/// Persists the asked flag before requesting publish permissions; when a session already exists
	/// nothing is requested and ReAuthCallBack never runs.
	/// </summary>
	public static void ReAuthFBWithPostPermisions ()
	{
		Debug.Log ("[GJSocial] reauthorizeWithPublishPermissions");
		PlayerPrefs.SetString ("publish_was_asked", "1");
        if (FB.IsLoggedIn)
        {
            Debug.Log("Facebook is AlreadyLoggedIn");
        }
        else
        {
            FB.LogInWithPublishPermissions(permissions, new FacebookDelegate<ILoginResult>(GJSocial.ReAuthCallBack));
        }
	}

	/// <summary>
	/// Success requires "publish_actions" in the decoded "permissions" array; if the raw result has
	/// no "permissions" key, neither the success nor the failure handler runs.
	/// </summary>
	public static void ReAuthCallBack (ILoginResult result)
	{
		JsonDecoder jsonDecoder = new StreamingJsonDecoder ();
		Dictionary<string, object> dictionary = jsonDecoder.Decode (result.RawResult) as Dictionary<string, object>;
		if (dictionary.ContainsKey ("permissions")) {
			ArrayList array = DictionaryExtensions.GetArray (dictionary, "permissions");
			bool flag = false;
			for (int i = 0; i < array.Count; i++) {
				if (array [i] as string == "publish_actions") {
					flag = true;
					break;
				}
			}
			if (flag) {
				Debug.Log ("have publish actions");
				GJSocial.OnFBReauthorizeSuccess ();
			} else {
				GJSocial.OnFBReauthorizeFailed (result);
			}
		}
	}

    private static void OnFBReauthorizeFailed(ILoginResult result)
    {
        Debug.LogWarning("FB Reauthorize failed: " + result.Error);
        new SimpleWindow("Facebook Reauthorize Failed", string.Empty, "OK", null);
    }

	/// <summary>
	/// Clears the login wait, refreshes the token, starts app-request polling when enabled, and
	/// queues the me, friends and invitable-friends requests; with the SDK initialized each of
	/// these runs as soon as DoFBActivity queues it.
	/// </summary>
	private static void OnFBReauthorizeSuccess ()
    {
		GJSocial.fb_waiting_for_login_done = false;
		Debug.Log ("[GJSocial] OnFBReauthorizeSuccess");
		MainGame.player.quests.CheckQuestObjective (QuestObjective.ACT_FACEBOOK_LOGIN, -1);
		GJSocial.fb_acces_token = AccessToken.CurrentAccessToken.TokenString;
		if (GJSocial.FRIENDS_BUILD_ON) {
			GJSocial.GetAllAppRequestData ();
		}
		GJSocial.StartMeRequest ();
		GJSocial.StartFriendsRequest ();
		GJSocial.StartInvFriendsRequest ();
		// The queue is advanced here only when nothing is in flight; FBLoginDone raises the flag
		// first so it advances the queue itself instead.
		if (!GJSocial.fb_waiting_for_fb_activity) {
			GJSocial.fb_waiting_for_fb_activity = true;
			Debug.Log ("[GJSocial] set fb_waiting_for_fb_activity true");
            GJSocial.ProcessFBQueue(FB.IsLoggedIn);
		}
	}

	private static void FBLoginDonePre ()
    {
		Debug.Log ("[GJSocial] FB Login Done PRE");
		GJSocial.FBLoginDone ();
	}

	public static void GetAppRequestData (string requiest_id)
	{
		Debug.Log ("[GJSocial] GetAppRequestData " + requiest_id);
		GJSocial.DoFBActivity (delegate {
			GetAppRequestDataReally(requiest_id);
		});
	}

	private static void GetAppRequestDataReally (string request_id)
	{
        Debug.Log("[GJSocial] GetFacebookRequestData");
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
		// Asks the Graph API for the data, id and recipient fields of one request; the label
		// "apprequest_data" is what cur_opengraph_path records.
		dictionary.Add ("fields", "data, id , to");
        GJSocial.SendOpenGraph(request_id, "GET", dictionary, new Action<IGraphResult>(GJSocial.OnAppRequestDataGet), "apprequest_data");
	}

	private static void OnAppRequestDataGet (IGraphResult result)
	{
		IDictionary<string, object> d = result.ResultDictionary;
		if (!GJSocial.CheckResponse(d))
			{
			return;
		}
	}

	private static void OnFBDialogFailedWithError (string s)
	{
		Debug.LogError ("OnFBDialogFailedWithError: " + s);
	}

	private static void GetAllAppRequestData ()
	{
		Debug.Log ("[GJSocial] GetAllAppRequestData");
		GJSocial.DoFBActivity (new Action(GJSocial.GetAllAppRequestDataReally));
	}

	/// <summary>
	/// Fetches at most 20 incoming app requests with their data, id and sender fields.
	/// </summary>
	private static void GetAllAppRequestDataReally ()
    {
		Debug.Log ("[GJSocial] GetAllAppRequestDataReally");
		Dictionary<string, object> dictionary = new Dictionary<string, object> ();
		dictionary.Add ("fields", "data, id , from");
		dictionary.Add ("limit", "20");
        GJSocial.SendOpenGraph("me/apprequests", "GET", dictionary, new Action<IGraphResult>(GJSocial.OnAllAppRequestDataGet), "all_apprequest_data");
	}

	/// <summary>
	/// Copies the "data" array, lets FBRequest parse it into the incoming list and process it,
	/// then, when enabled, polls again after 120 seconds through the queue; this callback does not
	/// advance the queue itself.
	/// </summary>
	private static void OnAllAppRequestDataGet (IGraphResult result)
	{
		if (result.Error == null) {
			Dictionary<string, object> d = result.ResultDictionary as Dictionary<string, object>;
			if (!GJSocial.CheckResponse (d)) {
				return;
			}
			List<object> list = new List<object> ();
			ArrayList array = DictionaryExtensions.GetArray (d, "data");
			if (array != null) {
				foreach (object current in array) {
					list.Add (current);
				}
			}
			FBRequest.ParseRequest (list, FBRequest.incoming_request.list, MainGame.player);
			FBRequest.ProcessIncomingRequests ();
			if (GJSocial.FRIENDS_BUILD_ON) {
				GJTimer.AddTimer (120f, new Action(GJSocial.GetAllAppRequestData));
			}
		} else {
			GJSocial.OnGraphRequestFailedEvent (result);
		}
	}

	private static void StartMeRequest ()
	{
		Debug.Log ("[GJSocial] StartMeRequest");
		GJSocial.DoFBActivity (new Action(GJSocial.StartMeRequestReally));
	}

	private static void StartMeRequestReally ()
	{
		Debug.Log ("[GJSocial] Sending facebook me request");
		Dictionary<string, object> dictionary = new Dictionary<string, object> ();
		// Only id, name and picture are requested; OnMeRequestDone reads exactly these.
		dictionary.Add ("fields", "id, name, picture");
        GJSocial.SendOpenGraph("me", "GET", dictionary, new Action<IGraphResult>(GJSocial.OnMeRequestDone));
	}

	/// <summary>
	/// The id is required and name and picture are optional; the picture URL is read from the
	/// nested picture, data and url entries.
	/// </summary>
	private static void OnMeRequestDone (IGraphResult result)
	{
		if (result.Error == null) {
			Dictionary<string, object> dictionary = result.ResultDictionary as Dictionary<string, object>;
			if (dictionary == null) {
				Debug.LogError ("result is not a dictionary");
				return;
			}
			if (!dictionary.ContainsKey ("id")) {
				Debug.LogError ("key 'id' not found!");
				return;
			}
			GJSocial.fb_id = dictionary ["id"].ToString ();
			if (dictionary.ContainsKey ("name")) {
				GJSocial.fb_name = dictionary ["name"].ToString ();
			}
			Dictionary<string, object> dict = DictionaryExtensions.GetDict (dictionary, "picture");
			if (dict != null && dict.ContainsKey ("data")) {
				Dictionary<string, object> dict2 = DictionaryExtensions.GetDict (dict, "data");
				if (dict2 != null || dict2.ContainsKey ("url")) {
					GJSocial.fb_picture = DictionaryExtensions.GetString (dict2, "url");
				}
			}
			Debug.Log (string.Concat (new string[] {
				"[GJSocial] FB user id = ",
				GJSocial.fb_id,
				", name = ",
				GJSocial.fb_name,
				", picture = ",
				GJSocial.fb_picture
			}));
			// The Facebook link is queued for cloud storage only when both id and token are known;
			// the social data is sent to the server on every successful response.
			if (GJSocial.fb_id != string.Empty && GJSocial.fb_acces_token != string.Empty) {
				CloudStorage.AddToStack (AppServer.LinkType.facebook);
				GJStats.LogFacebookEvent ("Connect");
				if (GJSocial.FRIENDS_BUILD_ON) {
					Debug.Log ("[GJSocial] Starting GetAcceptedFbRequests");
					MainGame.RefFactory.GetAcceptedFbRequests ();
				}
			}
			MainGame.RefFactory.SendSocialPut ();
		} else {
			GJSocial.OnGraphRequestFailedEvent (result);
		}
	}

	private static void StartFriendsRequest ()
	{
		Debug.Log ("[GJSocial] StartFriendsRequest");
		GJSocial.DoFBActivity (new Action(GJSocial.StartFriendsRequestReally));
	}

	private static void StartFriendsRequestReally ()
    {
		Debug.Log ("[GJSocial] Sending facebook friends request");
		Dictionary<string, object> dictionary = new Dictionary<string, object> ();
		// Asks for up to 20 friends with the installed flag and a 68 by 68 picture.
		dictionary.Add ("fields", "installed, name, id, picture.width(68).height(68)");
		dictionary.Add ("limit", "20");
        GJSocial.SendOpenGraph("me/friends", "GET", dictionary, new Action<IGraphResult>(GJSocial.OnFriendsRequestDone));
	}

	/// <summary>
	/// All returned friends go to fb_playing_friends, but only those with installed true join the
	/// player's playing list; every entry of "data" must be a dictionary or the foreach cast
	/// throws. The list is then sent to the server with ParseFriendResponse as the reply handler.
	/// </summary>
	private static void OnFriendsRequestDone (IGraphResult result)
    {
		if (result.Error == null) {
			Dictionary<string, object> d = result.ResultDictionary as Dictionary<string, object>;
			if (!GJSocial.CheckResponse (d)) {
				return;
			}
			List<object> list = new List<object> ();
			foreach (object current in DictionaryExtensions.GetCollection (d, "data")) {
				list.Add (current);
			}
			GJSocial.fb_playing_friends.ParseFromJSON (list);
			foreach (Dictionary<string, object> current2 in list) {
				string @string = DictionaryExtensions.GetString (current2, "id");
				bool flag = current2.ContainsKey ("installed") && DictionaryExtensions.GetBool (current2, "installed");
				if (flag) {
					MainGame.player.fb_friends_playing.AddIfUnique (@string);
				}
			}
			MainGame.RefFactory.GetSocialFriends (GJSocial.fb_playing_friends.ToList (), new Action<ArrayList>(GJSocial.fb_playing_friends.ParseFriendResponse));
			MainGame.player.SaveFriendsArrays ();
		} else {
			GJSocial.OnGraphRequestFailedEvent (result);
		}
	}

	private static void StartInvFriendsRequest ()
	{
		Debug.Log ("[GJSocial] StartInvFriendsRequest");
		GJSocial.DoFBActivity (new Action(GJSocial.StartInvFriendsRequestReally));
	}

	private static void StartInvFriendsRequestReally ()
	{
		Debug.Log ("[GJSocial] Sending facebook me - invitable_friends");
		Dictionary<string, object> dictionary = new Dictionary<string, object> ();
		dictionary.Add ("fields", "invitable_friends");
        GJSocial.SendOpenGraph("me", "GET", dictionary, new Action<IGraphResult>(GJSocial.OnInvitableFriendsRequestDone), "invitable_friends");
	}

	/// <summary>
	/// Invitable friends arrive nested under "invitable_friends" and then "data"; a missing outer
	/// key only logs a warning and leaves the list unchanged.
	/// </summary>
	private static void OnInvitableFriendsRequestDone (IGraphResult result)
    {
		if (result.Error == null) {
			Dictionary<string, object> dictionary = result.ResultDictionary as Dictionary<string, object>;
			if (dictionary == null) {
				Debug.LogWarning (" OnInvitableFriendsRequestDone : result is not a dictionary");
				return;
			}
			if (!dictionary.ContainsKey ("invitable_friends")) {
				Debug.LogWarning ("OnInvitableFriendsRequestDone : key 'invitable_friends' not found!");
				return;
			}
			Dictionary<string, object> dict = DictionaryExtensions.GetDict (dictionary, "invitable_friends");
			List<object> list = new List<object> ();
			foreach (object current in DictionaryExtensions.GetCollection (dict, "data")) {
				list.Add (current);
			}
			GJSocial.fb_invitible_friends.ParseFromJSON (list);
		} else {
			GJSocial.OnGraphRequestFailedEvent (result);
		}
	}

	private static void GetPermission ()
	{
		Debug.Log ("[GJSocial] Sending facebook Permission request");
		Dictionary<string, object> paramsHash = new Dictionary<string, object> ();
        GJSocial.SendOpenGraph("me/permissions", "GET", paramsHash, new Action<IGraphResult>(GJSocial.OnPermissionsGotFromServer));
	}

	/// <summary>
	/// A valid response clears the permissions wait and reloads the asked flag before continuing to
	/// OnFBReauthorizeSuccess.
	/// </summary>
	private static void OnPermissionsGotFromServer (IGraphResult result)
	{
		if (result.Error == null) {
			Debug.Log ("[GJSocial] OnPermissionsGotFromServer" + result);
			Dictionary<string, object> d = result.ResultDictionary as Dictionary<string, object>;
			if (!GJSocial.CheckResponse (d)) {
				return;
			}
			GJSocial.waiting_getSessionPermissionsOnServer = false;
			bool flag = true;
			if (PlayerPrefs.HasKey ("publish_was_asked")) {
				GJSocial.publish_was_asked = (PlayerPrefs.GetString ("publish_was_asked") == "1");
			} else {
				GJSocial.publish_was_asked = false;
			}
			if (flag || GJSocial.publish_was_asked) {
				GJSocial.OnFBReauthorizeSuccess ();
			} else {
                GJSocial.ReAuthFBWithPostPermisions();
			}
		} else {
			GJSocial.OnGraphRequestFailedEvent (result);
		}
	}

    /// <summary>
    /// Requires a dictionary containing "data"; callers return on false without advancing the
    /// queue.
    /// </summary>
    private static bool CheckResponse(IDictionary<string, object> d)
    {
        if (d == null)
        {
            Debug.LogError("result is not a dictionary");
            return false;
        }
        if (!d.ContainsKey("data"))
        {
            Debug.LogError("key 'data' not found!");
            return false;
        }
        return true;
    }

	/// <summary>
	/// Public entry into the shared post-success path, which also advances the queue and updates
	/// the last post time.
	/// </summary>
	public static void FBPostQuestCheck ()
	{
		GJSocial.OnFBPostSuccessedNoParams ();
	}

	/// <summary>
	/// The ampersand must be replaced first, otherwise the ampersands added by the later
	/// replacements would be escaped again. Example: Tom &amp; "Jo" becomes
	/// Tom%20&amp;amp;%20&amp;quot;Jo&amp;quot;.
	/// </summary>
	private static string PreparePostString (string s)
	{
		return s.Replace ("&", "&amp;").Replace (" ", "%20").Replace ("\"", "&quot;");
	}

	/// <summary>
	/// Only a successful composer result runs the post-success path; a failure leaves the queue
	/// untouched.
	/// </summary>
	private static void OnFacebookComposerCompletedEvent (bool suc)
    {
		Debug.Log ("[GJSocial] OnFacebookComposerCompletedEvent " + suc);
		if (suc) {
			GJSocial.OnFBPostSuccessedNoParams ();
		}
	}

	/// <summary>
	/// Success advances the queue by one action; errors go through the failure handler, which
	/// advances it only for the two matched error messages.
	/// </summary>
	private static void OnGraphRequestCompletedEvent (IGraphResult result)
	{
		if (result.Error == null) {
			Debug.Log ("[GJSocial] OnGraphRequestCompletedEvent, cur_opengraph_path = " + GJSocial.cur_opengraph_path + ", data : " + result.RawResult);
			GJSocial.ProcessFBQueue (true);
		} else {
			GJSocial.OnGraphRequestFailedEvent (result);
		}
	}

	/// <summary>
	/// Wraps the list in an ArrayList so both overloads share one check.
	/// </summary>
	private static bool ArePermissionsPresent (List<object> present_perm, string[] need_perm)
    {
		return ArePermissionsPresent (new ArrayList (present_perm), need_perm);
	}

	/// <summary>
	/// Returns true only if every needed permission appears in the granted list, and true for an
	/// empty need list; each granted item is cast to string, so a non-string item throws. Example:
	/// granted email and publish_actions covers the two permissions in the field.
	/// </summary>
	private static bool ArePermissionsPresent (ArrayList present_perm, string[] need_perm)
	{
		for (int i = 0; i < need_perm.Length; i++) {
			string text = need_perm [i];
			bool flag = false;
			foreach (string current in present_perm) {
				if (current == text) {
					flag = true;
					break;
				}
			}
			if (!flag) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// For a single-friend invite the open reward dialog is told to cancel; then the social action
	/// is marked done and the post-success path advances the queue.
	/// </summary>
	private static void OnFBDialogClosed ()
    {
		Debug.Log ("[GJSocial] OnFBDialogClosed , last_dialog = " + GJSocial.last_fb_dialog);
		if (GJSocial.last_fb_dialog == "invite_one_friends") {
			if (FriendsBuyRequestDialog.me != null) {
				FriendsBuyRequestDialog.me.CancelRew ();
			}
		}
		SocialWindow.SocialActionDone ();
		GJSocial.OnFBPostSuccessedNoParams ();
	}

	public static void ParseFBInvitableFriends (string s)
	{
		Debug.Log ("[GJSocial] ParseFBInvitableFriends");
	}
}
