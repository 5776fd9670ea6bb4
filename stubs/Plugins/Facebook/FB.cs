// Stand-in for the Facebook SDK for Unity (Facebook.Unity: FB, FB.Mobile, AccessToken, result interfaces, delegates).
// Setting: the environment variable FB_LOCAL_USER names the local user who signs in, as JSON
//   {"id":"100","name":"Ann","picture":"http://...","friends":[{"id":"101","name":"Bob","installed":true}],
//    "apprequests":[{"id":"r1","data":"1@5","from":{"id":"101","name":"Bob"}}]}
// ("picture", "installed" (default true) and "apprequests" are optional). Without it every login ends Cancelled.
// Graph calls the game makes (me, me/friends, me/permissions, me/apprequests, a request id, posts) are
// answered from that setting. All callbacks run synchronously inside the call.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public enum HttpMethod { GET, POST, DELETE }
	public enum OGActionType { SEND, ASKFOR, TURN }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}
	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IGraphResult : IResult { }
	public interface IShareResult : IResult { string PostId { get; } }
	public interface IAppInviteResult : IResult { }
	public interface IAppRequestResult : IResult { string RequestID { get; } IEnumerable<string> To { get; } }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
		public IEnumerable<string> Permissions { get; internal set; }
		public DateTime ExpirationTime { get; internal set; }
	}

	internal class Result : ILoginResult, IGraphResult, IShareResult, IAppInviteResult, IAppRequestResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public string PostId { get; set; }
		public string RequestID { get; set; }
		public IEnumerable<string> To { get; set; }
		public override string ToString() { return RawResult; }

		internal static Result Of(Dictionary<string, object> d) { return new Result { ResultDictionary = d, RawResult = JsonConvert.SerializeObject(d) }; }
		internal static Result Cancel() { return Of(new Dictionary<string, object> { { "cancelled", true } }).With(r => r.Cancelled = true); }
		internal static Result Fail(string error) { return Of(new Dictionary<string, object> { { "error", error } }).With(r => r.Error = error); }
		internal Result With(Action<Result> a) { a(this); return this; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		/// <summary>
		/// A fixed value in this stub; the real SDK reports the Graph API version of its own
		/// release.
		/// </summary>
		public static string GraphApiVersion { get { return "v3.1"; } }
		public static int ActivateCount { get; private set; }
		public static readonly List<string> LoggedEvents = new List<string>();
		static readonly Dictionary<string, Dictionary<string, object>> sentRequests = new Dictionary<string, Dictionary<string, object>>();
		static int nextId = 1;

		/// <summary>
		/// onHideUnity and authResponse are ignored here; the real SDK calls onHideUnity when
		/// Unity's view is hidden or shown.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}
		public static void ActivateApp() { ActivateCount++; }
		/// <summary>
		/// Only the event name is kept; valueToSum and parameters are dropped, whereas the real SDK
		/// sends all three to Facebook's app event logging.
		/// </summary>
		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) { LoggedEvents.Add(logEvent); }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }
		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }

		/// <summary>
		/// No login dialog appears: every requested permission is granted and merged into the
		/// current token's, read and publish alike, so the user can never decline one.
		/// </summary>
		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Dictionary<string, object> user = LocalUser();
			if (user == null) { callback?.Invoke(Result.Cancel()); return; }
			var perms = new List<string>(AccessToken.CurrentAccessToken?.Permissions ?? Enumerable.Empty<string>());
			foreach (string p in permissions ?? Enumerable.Empty<string>()) if (!perms.Contains(p)) perms.Add(p);
			var token = new AccessToken { TokenString = "local-" + Guid.NewGuid().ToString("N"), UserId = Str(user, "id"), Permissions = perms, ExpirationTime = DateTime.UtcNow.AddDays(60) };
			AccessToken.CurrentAccessToken = token;
			var d = new Dictionary<string, object> { { "access_token", token.TokenString }, { "user_id", token.UserId }, { "permissions", perms.Cast<object>().ToList() },
				{ "granted_permissions", perms.Cast<object>().ToList() }, { "expiration_timestamp", new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds() } };
			callback?.Invoke(Result.Of(d).With(r => r.AccessToken = token));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			callback?.Invoke(Graph(query.TrimStart('/'), method, formData ?? new Dictionary<string, string>()));
		}

		static Result Graph(string path, HttpMethod method, IDictionary<string, string> form)
		{
			Dictionary<string, object> user = IsLoggedIn ? LocalUser() : null;
			if (user == null) return Fail("An active access token must be used to query information about the current user.");
			string fields = form.TryGetValue("fields", out string f) ? f : "";
			// Any POST or DELETE performs no real action. A path naming a request sent through
			// AppRequest is removed and answers success, and any other path just gets a fresh id.
			if (method != HttpMethod.GET)
			{
				if (sentRequests.Remove(path)) return Result.Of(new Dictionary<string, object> { { "success", true } });
				return Result.Of(new Dictionary<string, object> { { "id", NewId() } });
			}
			List<Dictionary<string, object>> friends = Friends(user);
			switch (path)
			{
				case "me":
					if (fields.Contains("invitable_friends"))
						return Result.Of(new Dictionary<string, object> { { "invitable_friends", Data(friends.Where(x => !Installed(x)).Select(x => Person(x, false))) }, { "id", Str(user, "id") } });
					return Result.Of(Person(user, false));
				case "me/friends":
					int limit = form.TryGetValue("limit", out string l) && int.TryParse(l, out int n) ? n : int.MaxValue;
					var data = Data(friends.Where(Installed).Take(limit).Select(x => Person(x, true)));
					data["summary"] = new Dictionary<string, object> { { "total_count", friends.Count } };
					return Result.Of(data);
				case "me/permissions":
					return Result.Of(Data(AccessToken.CurrentAccessToken.Permissions.Select(p => new Dictionary<string, object> { { "permission", p }, { "status", "granted" } })));
				case "me/apprequests":
					return Result.Of(Data(user.TryGetValue("apprequests", out object reqs) && reqs is List<object> rl ? rl.OfType<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>()));
			}
			if (sentRequests.TryGetValue(path, out Dictionary<string, object> req)) return Result.Of(req);
			return Fail("(#803) Some of the aliases you requested do not exist: " + path);
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null,
			string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			// Nothing is posted, and every link and picture argument is ignored. The post id is
			// the user's id, an underscore and a new counter id, such as 100_1000001.
			if (!IsLoggedIn || LocalUser() == null) { callback?.Invoke(Result.Cancel()); return; }
			string id = Str(LocalUser(), "id") + "_" + NewId();
			callback?.Invoke(Result.Of(new Dictionary<string, object> { { "id", id }, { "posted", true } }).With(r => r.PostId = id));
		}

		// The app request goes to the local user's friends that match the filter ("app_users" / "app_non_users").
		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> filters, string data = "", string title = "",
			FacebookDelegate<IAppRequestResult> callback = null)
		{
			Dictionary<string, object> user = IsLoggedIn ? LocalUser() : null;
			if (user == null) { callback?.Invoke(Result.Cancel()); return; }
			var fl = filters?.ToList() ?? new List<string>();
			// No friend selector appears as in the real SDK: the request goes straight to every
			// matching friend. app_users takes precedence over app_non_users, and no filter means
			// all friends; actionType, objectId and title are ignored.
			List<string> to = Friends(user).Where(x => fl.Contains("app_users") ? Installed(x) : !fl.Contains("app_non_users") || !Installed(x)).Select(x => Str(x, "id")).ToList();
			string id = NewId();
			foreach (string t in to)
				sentRequests[id + "_" + t] = new Dictionary<string, object> { { "id", id + "_" + t }, { "data", data }, { "message", message },
					{ "to", new Dictionary<string, object> { { "id", t } } }, { "from", new Dictionary<string, object> { { "id", Str(user, "id") }, { "name", Str(user, "name") } } } };
			sentRequests[id] = new Dictionary<string, object> { { "id", id }, { "data", data }, { "message", message } };
			callback?.Invoke(Result.Of(new Dictionary<string, object> { { "request", id }, { "to", to.Cast<object>().ToList() } }).With(r => { r.RequestID = id; r.To = to; }));
		}

		public static class Mobile
		{
			// An app invite goes to every friend of the local user who doesn't play yet.
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				Dictionary<string, object> user = IsLoggedIn ? LocalUser() : null;
				if (user == null) { callback?.Invoke(Result.Cancel()); return; }
				var to = Friends(user).Where(x => !Installed(x)).Select(x => (object)Str(x, "id")).ToList();
				callback?.Invoke(Result.Of(new Dictionary<string, object> { { "didComplete", true }, { "to", to } }));
			}
		}

		static Result Fail(string error) { return Result.Fail(error); }
		static string NewId() { return (1000000 + nextId++).ToString(); }
		static string Str(Dictionary<string, object> d, string k) { return d.TryGetValue(k, out object v) && v != null ? v.ToString() : ""; }
		static bool Installed(Dictionary<string, object> f) { return !f.TryGetValue("installed", out object v) || !(v is bool b) || b; }
		static Dictionary<string, object> Data(IEnumerable<Dictionary<string, object>> items) { return new Dictionary<string, object> { { "data", items.Cast<object>().ToList() } }; }
		static List<Dictionary<string, object>> Friends(Dictionary<string, object> user)
		{
			return user.TryGetValue("friends", out object v) && v is List<object> l ? l.OfType<Dictionary<string, object>>().ToList() : new List<Dictionary<string, object>>();
		}
		static Dictionary<string, object> Person(Dictionary<string, object> p, bool withInstalled)
		{
			var d = new Dictionary<string, object> { { "id", Str(p, "id") }, { "name", Str(p, "name") } };
			if (withInstalled) d["installed"] = Installed(p);
			d["picture"] = new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", Str(p, "picture") }, { "is_silhouette", Str(p, "picture") == "" } } } };
			return d;
		}

		// The local user from FB_LOCAL_USER, as Dictionary<string, object> with List<object> arrays; null without the setting.
		static Dictionary<string, object> LocalUser()
		{
			string json = Environment.GetEnvironmentVariable("FB_LOCAL_USER");
			if (string.IsNullOrWhiteSpace(json)) return null;
			return Plain(JToken.Parse(json)) as Dictionary<string, object>;
		}
		static object Plain(JToken t)
		{
			switch (t.Type)
			{
				case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JTokenType.Array: return t.Select(Plain).ToList();
				case JTokenType.Integer: return t.Value<long>().ToString();
				default: return ((JValue)t).Value;
			}
		}
	}
}
