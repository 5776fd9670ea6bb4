// Stand-in for the game's server: the plain in-memory state behind ServerStandIn (users and sessions, storage
// buckets, leaderboard scores, gifts, incomes, social requests, links, referral codes, offers, payments) and the
// lists and files it serves. Tests read and fill it through ServerStandIn.State; lock State.Lock while changing it.
// The server the host starts keeps what play changes in a file of the data folder (Save after each request, Restore
// at the next start); the content file's lists and the calls, stats and logs received are not kept.
// What the live server's operators configure comes from a content file (Load): {"presets", "exclusives",
// "leaderboards", "reftypes": [entries as served], "versions": "versions file", "files": {"/path": "base64"},
// "instagramAccounts": {"id": "username"}}; without one the lists are empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
	public class User
	{
		public string Id, Pass, Token, DeviceInfo, Lang, Name, Country = "US", InviteRefcode, ForceLoadStorageId, Parent, SocialData, Email;
		public int Sessions, Coins, Crystals, Level, InvalidPayments;
		public List<JsonObject> Incomes = new List<JsonObject>();                  // {id, type, msg, attributes{}, items{}}
		public Dictionary<string, List<string>> ReferralIncomes = new Dictionary<string, List<string>>(); // reftype -> users who used my codes
		public Dictionary<string, int> OffersBought = new Dictionary<string, int>(); // offerId -> use count
		public Dictionary<string, string> OffersUsed = new Dictionary<string, string>(); // offerId of /offer/use (an offer item's id) -> day (yyyy-MM-dd) last used
		public Dictionary<string, int> DailyExclusives = new Dictionary<string, int>();
	}

	public class Storage
	{
		public string Id, Owner;
		public double Updated; // ms since 1970
		public Dictionary<string, string> Buckets = new Dictionary<string, string>();
	}

	public class Score { public string UserId, Name; public int Value; public bool Rewarded; }

	public class Gift { public string From, To, GiftId, Day; }

	public class Payment { public string Id, UserId, OrderId, ProductId, From; public int? OfferId; public bool Confirmed; }

	public class RefCode { public string Code, Reftype, Source, Target, Owner; public List<string> UsedBy = new List<string>(); }

	public class SocialRequest { public string Id, Owner; public List<string> Accepted = new List<string>(); } // social ids

	public class ServerState
	{
		public readonly object Lock = new object();
		public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
		public readonly List<Storage> Storages = new List<Storage>();                    // oldest first
		public readonly Dictionary<string, string> Links = new Dictionary<string, string>(); // "linkType:socialId" -> userId
		public readonly Dictionary<int, List<Score>> Scores = new Dictionary<int, List<Score>>(); // leaderboard (or pvp) id -> scores
		public readonly List<Gift> Gifts = new List<Gift>();
		public readonly List<Payment> Payments = new List<Payment>();
		public readonly HashSet<string> PaidOrders = new HashSet<string>();             // order ids the store recorded as paid
		public readonly Dictionary<string, RefCode> RefCodes = new Dictionary<string, RefCode>();
		public readonly Dictionary<string, SocialRequest> SocialRequests = new Dictionary<string, SocialRequest>();
		public readonly List<JsonNode> Stats = new List<JsonNode>();                      // stat messages received by /batch
		public readonly List<JsonNode> Logs = new List<JsonNode>();                       // bodies received by /log
		public readonly List<string> Calls = new List<string>();                          // paths called, in order
		// Lists served as they are (SpecialOffer, GamePreset, RefData, LeaderBoardInfo entries), but for each exclusive
		// product's useCount, the caller's own (User.OffersBought, OffersUsed); empty unless a test adds some.
		public readonly List<JsonObject> Exclusives = new List<JsonObject>(), Presets = new List<JsonObject>(),
			Reftypes = new List<JsonObject>(), Leaderboards = new List<JsonObject>();
		public readonly Dictionary<string, int> Prices = new Dictionary<string, int>();    // productId -> price in cents
		public int GiftsPerDay = 10;
		// products_new2.txt: the Google part between the 1st and 2nd '#', entries type:count:bonus:prod_id (0 coins, 1 crystals).
		public string ProductsFile;
		// versions_new_3.txt: empty means no bundles, so nothing is downloaded and the local resources are used.
		public string VersionsFile = "";
		// Other files served by path on any host (banner and offer pictures); none unless a test puts some.
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		// Instagram stand-in: its accounts (id -> username), sign-in codes (code -> token), and each token's follows (ids).
		public readonly Dictionary<string, string> InstagramAccounts = new Dictionary<string, string>(), InstagramCodes = new Dictionary<string, string>();
		public readonly Dictionary<string, List<string>> InstagramFollows = new Dictionary<string, List<string>>();
		int next = 1000;

		public ServerState()
		{
			int[] cri = { 10, 55, 120, 250, 650 }, coin = { 1000, 5500, 12000, 25000, 65000 }, cents = { 199, 999, 1999, 3999, 9999 };
			var sb = new System.Text.StringBuilder("#");
			for (int i = 0; i < 5; i++) sb.Append($"1:{cri[i]}:{i * 5}:crystal_pack_{i + 1}|");
			for (int i = 0; i < 5; i++) sb.Append($"0:{coin[i]}:{i * 5}:coin_pack_{i + 1}|");
			ProductsFile = sb.ToString().TrimEnd('|') + "#";
			for (int i = 0; i < 5; i++) { Prices["crystal_pack_" + (i + 1)] = cents[i]; Prices["coin_pack_" + (i + 1)] = cents[i]; }
		}

		public string NewId(string prefix = "") { return prefix + (next++); }

		public void Load(string contentFile)
		{
			var c = JsonNode.Parse(System.IO.File.ReadAllText(contentFile));
			void Fill(List<JsonObject> list, string key) { if (c[key] is JsonArray a) foreach (var x in a) list.Add((JsonObject)x.DeepClone()); }
			Fill(Presets, "presets"); Fill(Exclusives, "exclusives"); Fill(Leaderboards, "leaderboards"); Fill(Reftypes, "reftypes");
			VersionsFile = (string)c["versions"] ?? VersionsFile;
			if (c["files"] is JsonObject f) foreach (var kv in f) Files[kv.Key] = Convert.FromBase64String((string)kv.Value);
			if (c["instagramAccounts"] is JsonObject ig) foreach (var kv in ig) InstagramAccounts[kv.Key] = (string)kv.Value;
		}

		// What Save writes and Restore reads back: what play changes.
		class Saved
		{
			public Dictionary<string, User> Users; public List<Storage> Storages; public Dictionary<string, string> Links;
			public Dictionary<int, List<Score>> Scores; public List<Gift> Gifts; public List<Payment> Payments; public HashSet<string> PaidOrders;
			public Dictionary<string, RefCode> RefCodes; public Dictionary<string, SocialRequest> SocialRequests;
			public Dictionary<string, string> InstagramCodes; public Dictionary<string, List<string>> InstagramFollows; public int Next;
		}
		static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };

		public void Save(string file)
		{
			File.WriteAllText(file, JsonSerializer.Serialize(new Saved { Users = Users, Storages = Storages, Links = Links, Scores = Scores, Gifts = Gifts,
				Payments = Payments, PaidOrders = PaidOrders, RefCodes = RefCodes, SocialRequests = SocialRequests, InstagramCodes = InstagramCodes,
				InstagramFollows = InstagramFollows, Next = next }, fields));
		}

		// Nothing to read back in a new data folder.
		public void Restore(string file)
		{
			if (!File.Exists(file)) return;
			var s = JsonSerializer.Deserialize<Saved>(File.ReadAllText(file), fields);
			void Put<K, V>(Dictionary<K, V> to, Dictionary<K, V> from) { foreach (var kv in from) to[kv.Key] = kv.Value; }
			Put(Users, s.Users); Put(Links, s.Links); Put(Scores, s.Scores); Put(RefCodes, s.RefCodes); Put(SocialRequests, s.SocialRequests);
			Put(InstagramCodes, s.InstagramCodes); Put(InstagramFollows, s.InstagramFollows);
			Storages.AddRange(s.Storages); Gifts.AddRange(s.Gifts); Payments.AddRange(s.Payments); PaidOrders.UnionWith(s.PaidOrders);
			next = s.Next;
		}

		public static string Today { get { return DateTime.UtcNow.ToString("yyyy-MM-dd"); } }

		public List<Score> Board(int id)
		{
			if (!Scores.TryGetValue(id, out var list)) Scores[id] = list = new List<Score>();
			list.Sort((a, b) => b.Value.CompareTo(a.Value));
			return list;
		}
	}
}
