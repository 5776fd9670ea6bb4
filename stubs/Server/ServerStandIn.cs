// Stand-in for the game's server: the app server (http://mobile.fk.example, http://app-dev.fk.example), the stats
// collector (http://collect.stat.example/batch) and the payment/asset file hosts, as one ASP.NET Core minimal API on
// 127.0.0.1. The game's HttpClient reaches it as its proxy (HTTP_PROXY=http://127.0.0.1:PORT), so requests come in
// absolute form and are routed by path alone. App-server calls take the JSON envelope {appId, appVersion, signature,
// time, payload, userId} and answer {code, msg, payload}; after /login the signature MD5(userId + time + token) must
// match, else SESSION_NOT_FOUND. Result codes are those of the game's AppServer.ResultCode; NOT_FOUND and
// ALREADY_USED are the stand-in's own (the game reads any other code as an error).
// Payments verify only for orders in State.PaidOrders (the store is unpaid unless a test records an order).
// Also on it, as plain stand-ins: Instagram's sign-in and API (api.instagram.com: authorize, relationship, follows)
// and the support widget's page (support-widget.example/[ru/]knowledge/GAME). Each answered request is written to
// the output as one line: method, path, status.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
	public static class ServerStandIn
	{
		public const int SUCCESS = 0, LOGIN_FAILED = 10, USER_NOT_REGISTERED = 13, AUTHENTICATION_FAILED = 11, SESSION_NOT_FOUND = 12,
			PROFILE_NOT_FOUND = 14, SERVER_LOCKED = 20, NOT_FOUND = 30, ALREADY_USED = 31,
			INVALID_PAYMENT = 80, PAYMENT_ALREADY_VERIFIED = 81, PAYMENT_HAS_ERRORS = 82;

		static WebApplication app;
		public static ServerState State { get; private set; } = new ServerState();
		public static int Port { get; private set; }

		delegate JsonObject Handler(User u, JsonNode p, JsonObject body);
		static readonly Dictionary<string, Handler> open = new Dictionary<string, Handler>(), authed = new Dictionary<string, Handler>();

		// Starts on 127.0.0.1:port (0 = a free port) with fresh state, filled from the content file if one is given;
		// with a state file, what it holds is read back and the state is written to it after each request. Returns the
		// bound port.
		public static int Start(int port = 0, string content = null, string stateFile = null)
		{
			Stop();
			State = new ServerState();
			if (content != null) State.Load(content);
			if (stateFile != null) State.Restore(stateFile);
			var builder = WebApplication.CreateSlimBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
			app = builder.Build();
			app.Use(async (c, next) =>
			{
				await next();
				if (stateFile != null) lock (State.Lock) State.Save(stateFile);
				Console.WriteLine("[server] " + c.Request.Method + " " + c.Request.Path + " " + c.Response.StatusCode);
			});
			app.MapGet("/blind-ping", () => Results.Text("OK"));
			app.MapGet("/products_new2.txt", () => Results.Text(State.ProductsFile));
			app.MapGet("/versions_new_3.txt", () => Results.Text(State.VersionsFile));
			app.MapGet("/bundles/{**name}", () => Results.NotFound()); // no bundles are listed, so none is served
			app.MapGet("/{**path}", (HttpContext c) => { lock (State.Lock) return State.Files.TryGetValue(c.Request.Path.Value, out var f) ? Results.Bytes(f) : Results.NotFound(); });
			MapInstagram();
			IResult Support(string game) => Results.Content("<html><body><h1>Support</h1><p>Questions and answers for game " + WebUtility.HtmlEncode(game) + ".</p></body></html>", "text/html");
			app.MapGet("/knowledge/{game}", Support);
			app.MapGet("/ru/knowledge/{game}", Support);
			app.MapPost("/batch", async (HttpContext c) => { var n = JsonNode.Parse(await Body(c)); lock (State.Lock) { State.Calls.Add("/batch"); foreach (var m in n.AsArray()) State.Stats.Add(m?.DeepClone()); } return Results.Text("OK"); });
			app.MapPost("/log", async (HttpContext c) => { var n = JsonNode.Parse(await Body(c)); lock (State.Lock) { State.Calls.Add("/log"); State.Logs.Add(n); } return Results.Text("OK"); });
			app.MapPost("/{**path}", async (HttpContext c) =>
			{
				string path = c.Request.Path.Value, text = await Body(c);
				Handler h = null;
				bool isOpen = open.TryGetValue(path, out h);
				if (!isOpen && !authed.TryGetValue(path, out h) && path.StartsWith("/leaderboard/")) h = (u, p, b) => LeaderboardGet(u, p, path.Substring(13));
				if (h == null) return Results.NotFound();
				var body = (string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text) as JsonObject) ?? new JsonObject();
				JsonObject res;
				lock (State.Lock)
				{
					State.Calls.Add(path);
					User u = Session(body);
					res = !isOpen && u == null ? Reply(SESSION_NOT_FOUND, null, "Session not found") : h(u, body["payload"], body);
				}
				return Results.Text(res.ToJsonString(), "application/json");
			});
			app.StartAsync().GetAwaiter().GetResult();
			Port = new Uri(app.Urls.First()).Port;
			return Port;
		}

		// Instagram: the authorize page signs in at once and sends the browser back to redirect_uri with a code and the
		// state; the app server's /instagram/code gives the player named by state an "instagram" income carrying the
		// code's accessToken. The API answers for a known token: follow (or unfollow) an account, the accounts followed.
		static void MapInstagram()
		{
			// The authorize page here signs in at once, with no sign-in or consent page and no
			// check of client_id or redirect_uri, unlike Instagram's authorize endpoint, which
			// asks the user to log in and approve and rejects a client or redirect URI that is not
			// registered.
			app.MapGet("/oauth/authorize", (HttpContext c) =>
			{
				string code = NewCode();
				lock (State.Lock) { State.InstagramCodes[code] = Guid.NewGuid().ToString("N"); State.InstagramFollows[State.InstagramCodes[code]] = new List<string>(); }
				return Results.Redirect(c.Request.Query["redirect_uri"] + "?code=" + code + "&state=" + Uri.EscapeDataString(c.Request.Query["state"].ToString()));
			});
			app.MapGet("/instagram/code", (HttpContext c) =>
			{
				lock (State.Lock)
				{
					if (!State.InstagramCodes.Remove(c.Request.Query["code"].ToString(), out string token) || !State.Users.TryGetValue(c.Request.Query["state"].ToString(), out User u)) return Results.NotFound();
					u.Incomes.Add(new JsonObject { ["id"] = State.NewId("in"), ["type"] = "instagram", ["msg"] = "", ["attributes"] = new JsonObject { ["accessToken"] = token }, ["items"] = new JsonObject() });
				}
				return Results.Content("<html><body>Signed in with Instagram. Return to the game.</body></html>", "text/html");
			});
			app.MapPost("/v1/users/{id}/relationship", async (HttpContext c, string id) =>
			{
				string action = (await c.Request.ReadFormAsync())["action"];
				lock (State.Lock)
				{
					if (!State.InstagramFollows.TryGetValue(c.Request.Query["access_token"].ToString(), out var follows)) return IgDenied();
					if (action == "follow" && !follows.Contains(id)) follows.Add(id);
					if (action == "unfollow") follows.Remove(id);
					return Results.Json(new JsonObject { ["meta"] = new JsonObject { ["code"] = 200 }, ["data"] = new JsonObject { ["outgoing_status"] = follows.Contains(id) ? "follows" : "none" } });
				}
			});
			app.MapGet("/v1/users/self/follows", (HttpContext c) =>
			{
				lock (State.Lock)
				{
					if (!State.InstagramFollows.TryGetValue(c.Request.Query["access_token"].ToString(), out var follows)) return IgDenied();
					return Results.Json(new JsonObject { ["meta"] = new JsonObject { ["code"] = 200 }, ["data"] = new JsonArray(follows.Select(x =>
						(JsonNode)new JsonObject { ["id"] = x, ["username"] = State.InstagramAccounts.GetValueOrDefault(x, x) }).ToArray()) });
				}
			});
		}

		static IResult IgDenied() => Results.Json(new JsonObject { ["meta"] = new JsonObject { ["code"] = 400, ["error_type"] = "OAuthAccessTokenException", ["error_message"] = "The access_token provided is invalid." } }, statusCode: 400);

		// Until the process is told to stop (Ctrl+C or SIGTERM).
		public static void WaitForShutdown() { app.WaitForShutdownAsync().GetAwaiter().GetResult(); }

		public static void Stop()
		{
			if (app == null) return;
			app.StopAsync().GetAwaiter().GetResult();
			((IDisposable)app).Dispose();
			app = null;
		}

		static async System.Threading.Tasks.Task<string> Body(HttpContext c) { using var r = new StreamReader(c.Request.Body, Encoding.UTF8); return await r.ReadToEndAsync(); }

		// The caller, when userId names a logged-in user and the signature matches MD5(userId + time + token).
		static User Session(JsonObject body)
		{
			string id = S(body["userId"]), sig = S(body["signature"]);
			if (id == null || !State.Users.TryGetValue(id, out User u)) return null;
			if (u.Token == null || sig == null || !string.Equals(sig, Md5(id + body["time"]?.ToJsonString() + u.Token), StringComparison.OrdinalIgnoreCase)) return null;
			return u;
		}

		static string Md5(string s) { return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s))); }
		static string S(JsonNode n) { return n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString(); }
		static int I(JsonNode n) { return n is JsonValue v && v.TryGetValue(out int i) ? i : int.TryParse(S(n), out i) ? i : 0; }
		static List<string> L(JsonNode n) { return n is JsonArray a ? a.Select(S).ToList() : new List<string>(); }
		static JsonArray Arr(IEnumerable<JsonNode> items) { return new JsonArray(items.Select(x => x?.DeepClone()).ToArray()); }
		static JsonObject Reply(int code, JsonNode payload = null, string msg = null) { return new JsonObject { ["code"] = code, ["msg"] = msg, ["payload"] = payload }; }
		static JsonObject Ok(JsonNode payload = null) { return Reply(SUCCESS, payload); }
		static string NewCode() { return Convert.ToHexString(RandomNumberGenerator.GetBytes(3)); }

		static ServerStandIn()
		{
			open["/register"] = (u, p, b) =>
			{
				string id = S(b["userId"]);
				if (string.IsNullOrEmpty(id)) return Reply(USER_NOT_REGISTERED, null, "userId is missing");
				if (!State.Users.TryGetValue(id, out u)) State.Users[id] = u = new User { Id = id };
				u.Pass = S(p?["pass"]); u.DeviceInfo = S(p?["deviceInfo"]); u.Lang = S(p?["lang"]); u.Token = null;
				if (u.InviteRefcode == null)
				{
					u.InviteRefcode = NewCode();
					State.RefCodes[u.InviteRefcode] = new RefCode { Code = u.InviteRefcode, Reftype = "invite", Owner = id };
				}
				return Ok();
			};
			open["/login"] = (u, p, b) =>
			{
				string id = S(b["userId"]);
				if (id == null || !State.Users.TryGetValue(id, out u)) return Reply(USER_NOT_REGISTERED, null, "User " + id + " is not registered");
				if (u.Pass != S(p?["pass"])) return Reply(LOGIN_FAILED, null, "Wrong password");
				u.Token = Guid.NewGuid().ToString("N"); u.Sessions++; u.DeviceInfo = S(p["deviceInfo"]); u.Lang = S(p["lang"]);
				return Ok(new JsonObject { ["token"] = u.Token });
			};
			authed["/ping"] = (u, p, b) => Ok();
			authed["/report/state"] = (u, p, b) => { u.Coins = I(p?["coins"]); u.Crystals = I(p?["crystals"]); u.Level = I(p?["level"]); return Ok(); };
			authed["/report/parent"] = (u, p, b) => { u.Parent = S(p); return Ok(); };
			authed["/settings/get"] = (u, p, b) =>
			{
				var r = Profile(u);
				r["exclusives"] = Exclusives(u); r["reftypes"] = Arr(State.Reftypes); r["presets"] = Arr(State.Presets); r["incomes"] = Arr(u.Incomes);
				return Ok(r);
			};
			authed["/profile/get"] = (u, p, b) => Ok(Profile(u));
			authed["/exclusive/list"] = (u, p, b) => Ok(new JsonObject { ["exclusives"] = Exclusives(u) });
			authed["/preset/list"] = (u, p, b) => Ok(new JsonObject { ["presets"] = Arr(State.Presets) });
			authed["/reftype/list"] = (u, p, b) => Ok(new JsonObject { ["reftypes"] = Arr(State.Reftypes) });
			authed["/leaderboard/list"] = (u, p, b) => Ok(new JsonObject { ["leaderboards"] = Arr(State.Leaderboards) });
			authed["/income/list"] = (u, p, b) => Ok(new JsonObject { ["incomes"] = Arr(u.Incomes) });
			authed["/income/accept"] = (u, p, b) =>
			{
				var faults = new JsonArray();
				foreach (string id in L(p?["incomeIds"]))
					if (u.Incomes.RemoveAll(x => S(x["id"]) == id) == 0) faults.Add(id);
				return Ok(new JsonObject { ["faults"] = faults });
			};

			// Storage: each put is a new storage of the caller holding the buckets sent.
			authed["/storage/put"] = (u, p, b) =>
			{
				var s = new Storage { Id = State.NewId("st"), Owner = u.Id, Updated = (DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds };
				if (p?["buckets"] is JsonArray a) foreach (var x in a) s.Buckets[S(x["id"])] = S(x["data"]);
				State.Storages.Add(s);
				return Ok(new JsonObject { ["storageId"] = s.Id });
			};
			authed["/storage/get"] = (u, p, b) =>
			{
				string owner = S(p?["ownerId"]) ?? u.Id;
				var s = State.Storages.LastOrDefault(x => x.Owner == owner);
				return Ok(s == null ? new JsonObject { ["storageId"] = null, ["buckets"] = new JsonArray() } : StorageJson(s, L(p?["bucketIds"])));
			};
			authed["/storage/id"] = (u, p, b) =>
			{
				var s = State.Storages.Find(x => x.Id == S(p?["id"]));
				return s == null ? Reply(NOT_FOUND, null, "Storage not found") : Ok(StorageJson(s, L(p["bucketIds"])));
			};
			authed["/storage/digest"] = (u, p, b) =>
				Ok(new JsonArray(State.Storages.Where(x => x.Owner == u.Id).Select(x => (JsonNode)StorageJson(x, L(p?["bucketIds"]), true)).ToArray()));
			authed["/storage/delete/older"] = (u, p, b) =>
			{
				var s = State.Storages.Find(x => x.Id == S(p?["id"]));
				if (s == null) return Reply(NOT_FOUND, null, "Storage not found");
				State.Storages.RemoveAll(x => x.Owner == s.Owner && x.Updated < s.Updated);
				return Ok();
			};

			// Links of social ids to users, and the social context shown to friends.
			authed["/link/check"] = (u, p, b) =>
			{
				State.Links.TryGetValue(S(p?["linkType"]) + ":" + S(p?["socialId"]), out string owner);
				return Ok(new JsonObject { ["ownerId"] = owner });
			};
			authed["/link/commit"] = (u, p, b) =>
			{
				if (S(p?["resolveMethod"]) == "mine") State.Links[S(p["linkType"]) + ":" + S(p["socialId"])] = u.Id;
				return Ok();
			};
			authed["/social/put-context"] = (u, p, b) => { u.SocialData = S(p?["socialData"]); u.Email = S(p?["email"]); return Ok(); };
			authed["/social/friends"] = (u, p, b) =>
			{
				var friends = new JsonArray();
				foreach (string sid in L(p?["socialIds"]))
					if (State.Links.TryGetValue(S(p["linkType"]) + ":" + sid, out string owner) && State.Users.TryGetValue(owner, out User f))
						friends.Add(new JsonObject { ["socialId"] = sid, ["userId"] = owner, ["socialData"] = f.SocialData,
							["giftsSentToday"] = State.Gifts.Count(g => g.From == u.Id && g.To == owner && g.Day == ServerState.Today) });
				return Ok(new JsonObject { ["friends"] = friends });
			};

			// A gift becomes a "gift" income of the recipient.
			authed["/gift/send"] = (u, p, b) =>
			{
				string to = S(p?["recepient"]);
				if (to == null || !State.Users.TryGetValue(to, out User r)) return Reply(PROFILE_NOT_FOUND, null, "Recipient not found");
				var g = new Gift { From = u.Id, To = to, GiftId = S(p["attributes"]?["gift_id"]), Day = ServerState.Today };
				State.Gifts.Add(g);
				var attrs = new JsonObject();
				if (p["attributes"] is JsonObject a) foreach (var kv in a) attrs[kv.Key] = S(kv.Value);
				r.Incomes.Add(new JsonObject { ["id"] = State.NewId("in"), ["type"] = S(p["type"]) ?? "gift", ["msg"] = "", ["attributes"] = attrs, ["items"] = new JsonObject() });
				int left = State.GiftsPerDay - State.Gifts.Count(x => x.To == to && x.Day == g.Day);
				return Ok(new JsonObject { ["giftsAvailableTodayForReceiver"] = Math.Max(0, left) });
			};

			// Social (facebook) requests: owners are social ids; acceptances are recorded by request id.
			authed["/request/accept"] = (u, p, b) =>
			{
				string id = S(p?["requestId"]), who = S(p?["acceptorId"]);
				if (!State.SocialRequests.TryGetValue(id ?? "", out var r)) State.SocialRequests[id ?? ""] = r = new SocialRequest { Id = id };
				if (who != null && !r.Accepted.Contains(who)) r.Accepted.Add(who);
				return Ok();
			};
			authed["/request/check"] = (u, p, b) =>
			{
				string owner = S(p?["ownerId"]);
				return Ok(new JsonArray(State.SocialRequests.Values.Where(r => r.Owner != null && r.Owner == owner).Select(r => (JsonNode)new JsonObject
					{ ["id"] = r.Id, ["accepted"] = new JsonArray(r.Accepted.Select(a => (JsonNode)new JsonObject { ["socialId"] = a }).ToArray()) }).ToArray()));
			};
			authed["/request/remove"] = (u, p, b) =>
			{
				string id = S(p?["requestId"]), who = S(p?["ownerId"]);
				if (State.SocialRequests.TryGetValue(id ?? "", out var r)) { r.Accepted.Remove(who); if (r.Owner == who) State.SocialRequests.Remove(id); }
				return Ok(new JsonObject { ["requestId"] = id });
			};
			authed["/request/remove-accepted"] = (u, p, b) =>
			{
				string id = S(p?["requestId"]);
				if (State.SocialRequests.TryGetValue(id ?? "", out var r)) r.Accepted.Remove(S(p["acceptorId"]));
				return Ok(new JsonObject { ["requestId"] = id });
			};

			// Leaderboards: submit adds value to the caller's score; positions count from 1 by score.
			authed["/leaderboard/submit"] = (u, p, b) =>
			{
				if (p?["scores"] is JsonArray a)
					foreach (var x in a)
					{
						var board = State.Board(I(x["key"]));
						var s = board.Find(e => e.UserId == u.Id);
						if (s == null) board.Add(s = new Score { UserId = u.Id });
						s.Name = S(x["name"]) ?? s.Name; s.Value += I(x["value"]);
					}
				return Ok();
			};
			authed["/leaderboard/score"] = (u, p, b) =>
			{
				var board = State.Board(I(p?["leaderboardId"]));
				int i = board.FindIndex(e => e.UserId == u.Id);
				return Ok(new JsonObject { ["position"] = i + 1, ["score"] = i < 0 ? 0 : board[i].Value });
			};
			authed["/pvp/league"] = (u, p, b) =>
			{
				var board = State.Board(I(p?["pvpId"]));
				return Ok(new JsonObject { ["leagueType"] = 0, ["users"] = new JsonArray(board.Select((s, i) => (JsonNode)Pvp(s, i, u)).ToArray()) });
			};
			authed["/pvp/score"] = (u, p, b) =>
			{
				var board = State.Board(I(p?["pvpId"]));
				int i = board.FindIndex(e => e.UserId == u.Id);
				return Ok(i < 0 ? new JsonObject { ["position"] = 0, ["score"] = 0, ["name"] = u.Name ?? S(p?["name"]), ["country"] = u.Country, ["rewarded"] = false, ["owner"] = true } : Pvp(board[i], i, u));
			};
			authed["/pvp/rename"] = (u, p, b) => { u.Name = S(p?["name"]); foreach (var l in State.Scores.Values) foreach (var s in l) if (s.UserId == u.Id) s.Name = u.Name; return Ok(); };
			authed["/pvp/reward"] = (u, p, b) => { var s = State.Board(I(p?["pvpId"])).Find(e => e.UserId == u.Id); if (s != null) s.Rewarded = true; return Ok(); };

			// Referral codes: a use is reported to the owner in referralIncomes until the owner accepts it.
			authed["/ref-code/create"] = (u, p, b) =>
			{
				var c = new RefCode { Code = NewCode(), Reftype = S(p?["reftype"]), Source = S(p?["source"]), Target = S(p?["target"]), Owner = u.Id };
				State.RefCodes[c.Code] = c;
				return Ok(new JsonObject { ["refcode"] = c.Code });
			};
			authed["/ref-code/info"] = (u, p, b) =>
			{
				if (!State.RefCodes.TryGetValue(S(p?["refcode"]) ?? "", out var c)) return Reply(NOT_FOUND, null, "Refcode not found");
				return Ok(new JsonObject { ["refTypeId"] = c.Reftype, ["useCount"] = c.UsedBy.Count, ["owner"] = c.Owner });
			};
			authed["/ref-code/use"] = (u, p, b) =>
			{
				if (!State.RefCodes.TryGetValue(S(p?["refcode"]) ?? "", out var c)) return Reply(NOT_FOUND, null, "Refcode not found");
				if (c.Owner == u.Id || c.UsedBy.Contains(u.Id)) return Reply(ALREADY_USED, null, "Refcode can't be used by this user");
				c.UsedBy.Add(u.Id);
				if (State.Users.TryGetValue(c.Owner, out User o))
				{
					if (!o.ReferralIncomes.TryGetValue(c.Reftype, out var l)) o.ReferralIncomes[c.Reftype] = l = new List<string>();
					l.Add(u.Id);
				}
				return Ok(new JsonObject { ["reftype"] = c.Reftype, ["source"] = c.Source, ["target"] = c.Target, ["owner"] = c.Owner });
			};
			authed["/ref-code/accept"] = (u, p, b) => { u.ReferralIncomes.Clear(); return Ok(); };

			// Offers and payments.
			authed["/offer/buy"] = (u, p, b) =>
			{
				string id = S(p?["offerId"]);
				u.OffersBought[id] = u.OffersBought.GetValueOrDefault(id) + 1;
				return Ok(new JsonObject { ["offer"] = new JsonObject { ["id"] = id, ["useCount"] = u.OffersBought[id] } });
			};
			authed["/offer/use"] = (u, p, b) => { u.OffersUsed[S(p?["offerId"])] = ServerState.Today; return Ok(); };
			authed["/android-payment/list"] = (u, p, b) =>
				Ok(new JsonObject(State.Prices.Select(kv => new KeyValuePair<string, JsonNode>(kv.Key, new JsonObject { ["productId"] = kv.Key, ["price"] = kv.Value }))));
			authed["/android-payment/verify"] = (u, p, b) =>
			{
				JsonNode data = null;
				try { data = JsonNode.Parse(S(p?["signedData"]) ?? ""); } catch (System.Text.Json.JsonException) { }
				string order = S(data?["orderId"]) ?? S(data?["purchaseToken"]);
				if (order == null) return Reply(PAYMENT_HAS_ERRORS, null, "Signed data has no order");
				var pay = State.Payments.Find(x => x.OrderId == order);
				if (pay != null)
					return pay.Confirmed ? Reply(PAYMENT_ALREADY_VERIFIED, null, "Payment " + pay.Id + " is already registered and confirmed by client.") : Ok(pay.Id);
				if (!State.PaidOrders.Contains(order)) { u.InvalidPayments++; return Reply(INVALID_PAYMENT, null, "Order " + order + " is not paid"); }
				pay = new Payment { Id = State.NewId(), UserId = u.Id, OrderId = order, ProductId = S(data["productId"]), From = S(p["from"]), OfferId = p["offerId"] == null ? null : I(p["offerId"]) };
				State.Payments.Add(pay);
				return Ok(pay.Id);
			};
			authed["/android-payment/confirm"] = (u, p, b) =>
			{
				var pay = State.Payments.Find(x => x.Id == S(p?["paymentId"]) && x.UserId == u.Id);
				if (pay == null) return Reply(INVALID_PAYMENT, null, "Payment not found");
				pay.Confirmed = true;
				return Ok();
			};
		}

		static JsonObject StorageJson(Storage s, List<string> ids, bool withTime = false)
		{
			var r = new JsonObject { ["storageId"] = s.Id, ["buckets"] = new JsonArray(s.Buckets.Where(kv => ids.Contains(kv.Key))
				.Select(kv => (JsonNode)new JsonObject { ["id"] = kv.Key, ["data"] = kv.Value }).ToArray()) };
			if (withTime) r["updated"] = s.Updated;
			return r;
		}

		// The exclusives as configured, each product with the caller's useCount: its buys, and one more if used today.
		static JsonArray Exclusives(User u)
		{
			var list = Arr(State.Exclusives);
			foreach (var o in list)
				if (o?["products"] is JsonArray a)
					foreach (var x in a.OfType<JsonObject>())
					{
						string id = S(x["id"]) ?? "";
						x["useCount"] = u.OffersBought.GetValueOrDefault(id) + (UsedToday(u, id) ? 1 : 0);
					}
			return list;
		}

		// Whether /offer/use recorded this offer item today.
		static bool UsedToday(User u, string item) { return u.OffersUsed.GetValueOrDefault(item ?? "") == ServerState.Today; }

		static JsonObject Profile(User u)
		{
			var mine = State.Payments.Where(x => x.UserId == u.Id).ToList();
			var paid = mine.Where(x => x.Confirmed).ToList();
			var refs = new JsonObject();
			foreach (var kv in u.ReferralIncomes) refs[kv.Key] = new JsonArray(kv.Value.Select(x => (JsonNode)x).ToArray());
			var daily = new JsonObject();
			// Keyed by offer id; /offer/use records its item's id, so an offer is used today when one of its items is.
			foreach (var kv in u.DailyExclusives)
				daily[kv.Key] = State.Exclusives.Where(o => S(o["id"]) == kv.Key).SelectMany(o => o["products"] as JsonArray ?? new JsonArray())
					.Any(x => UsedToday(u, S(x?["id"]))) ? -1 : kv.Value;
			return new JsonObject
			{
				["inviteRefcode"] = u.InviteRefcode, ["forceLoadStorageId"] = u.ForceLoadStorageId, ["referralIncomes"] = refs,
				["paymentsMade"] = paid.Count, ["paidTotal"] = paid.Sum(x => State.Prices.GetValueOrDefault(x.ProductId ?? "")),
				["validPayments"] = mine.Count, ["invalidPayments"] = u.InvalidPayments, ["sessionsCount"] = u.Sessions,
				["country"] = u.Country, ["dailyExclusives"] = daily
			};
		}

		// A leaderboard page: FRIEND gives the 100 around the caller, any other type the top 100.
		static JsonObject LeaderboardGet(User u, JsonNode p, string type)
		{
			var board = State.Board(I(p?["leaderboardId"]));
			int me = board.FindIndex(e => e.UserId == u.Id), from = type == "FRIEND" ? Math.Max(0, me - 50) : 0;
			return Ok(new JsonObject { ["scores"] = new JsonArray(board.Skip(from).Take(100).Select((s, i) => (JsonNode)new JsonObject
				{ ["userId"] = s.UserId, ["name"] = s.Name, ["position"] = from + i + 1, ["score"] = s.Value, ["owner"] = s.UserId == u.Id }).ToArray()) });
		}

		static JsonObject Pvp(Score s, int i, User u)
		{
			string country = State.Users.TryGetValue(s.UserId, out User o) ? o.Country : null;
			return new JsonObject { ["position"] = i + 1, ["score"] = s.Value, ["name"] = s.Name, ["country"] = country, ["rewarded"] = s.Rewarded, ["owner"] = s.UserId == u.Id };
		}
	}
}
