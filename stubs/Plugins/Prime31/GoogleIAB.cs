// Stand-in for Prime31's Google Play in-app billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo). Billing answers unpaid: init reports billing supported, queryInventory answers with the SKUs
// asked, each priced from the price list GoogleIAB.prices (a SKU ending in _N, as crystal_pack_N and coin_pack_N of the
// server stand-in's product list, gets the Nth price, the last past its end; any other SKU the first), and the
// purchases owned (none unless a test bought one), purchaseProduct fails with "user cancelled".
// Events are raised synchronously from the call. Test-only switch: GoogleIAB.SetNextPurchaseSucceeds(true)
// (only tests call it) makes the next purchaseProduct succeed.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GooglePurchase
	{
		public string packageName, orderId, productId, developerPayload, type, purchaseToken, signature, originalJson;
		public long purchaseTime;
		public int purchaseState;
		public override string ToString() { return "<GooglePurchase> productId: " + productId + ", orderId: " + orderId; }
	}

	public class GoogleSkuInfo
	{
		public string title, price, type, description, productId;
	}

	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
		internal static void InventoryReady(List<GooglePurchase> p, List<GoogleSkuInfo> s) { queryInventorySucceededEvent?.Invoke(p, s); }
		internal static void PurchaseSucceeded(GooglePurchase p) { purchaseSucceededEvent?.Invoke(p); }
		internal static void PurchaseFailed(string error, int code) { purchaseFailedEvent?.Invoke(error, code); }
		internal static void ConsumeSucceeded(GooglePurchase p) { consumePurchaseSucceededEvent?.Invoke(p); }
		internal static void ConsumeFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
	}

	public static class GoogleIAB
	{
		const int USER_CANCELLED = 1, ITEM_NOT_OWNED = 8;
		static readonly string[] prices = { "$1.99", "$9.99", "$19.99", "$39.99", "$99.99" };
		static bool nextPurchaseSucceeds;
		static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
		public static string publicKey;
		public static bool autoVerifySignatures = true;

		// Test-only: the next purchaseProduct succeeds (true) or fails as unpaid (false, the default).
		public static void SetNextPurchaseSucceeds(bool succeeds) { nextPurchaseSucceeds = succeeds; }

		public static void init(string publicKey) { GoogleIAB.publicKey = publicKey; GoogleIABManager.BillingSupported(); }
		public static void setAutoVerifySignatures(bool value) { autoVerifySignatures = value; }

		public static void queryInventory(string[] skus)
		{
			var infos = new List<GoogleSkuInfo>();
			foreach (string s in skus)
			{
				int.TryParse(s.Substring(s.LastIndexOf('_') + 1), out int n);
				infos.Add(new GoogleSkuInfo { productId = s, title = s, price = prices[Math.Clamp(n, 1, prices.Length) - 1], type = "inapp" });
			}
			GoogleIABManager.InventoryReady(new List<GooglePurchase>(owned), infos);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (!nextPurchaseSucceeds) { GoogleIABManager.PurchaseFailed("User canceled. (response: 1:User Canceled)", USER_CANCELLED); return; }
			nextPurchaseSucceeds = false;
			var p = new GooglePurchase { packageName = "com.example.game", orderId = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 16), productId = sku,
				developerPayload = developerPayload, type = "inapp", purchaseToken = Guid.NewGuid().ToString("N"), purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
			p.originalJson = Newtonsoft.Json.JsonConvert.SerializeObject(new { p.orderId, p.packageName, p.productId, p.purchaseTime, p.purchaseState, p.developerPayload, p.purchaseToken });
			p.signature = "";
			owned.Add(p);
			GoogleIABManager.PurchaseSucceeded(p);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase p = owned.Find(x => x.productId == sku);
			if (p == null) { GoogleIABManager.ConsumeFailed("Item not owned. (response: " + ITEM_NOT_OWNED + ":Item not owned)"); return; }
			owned.Remove(p);
			GoogleIABManager.ConsumeSucceeded(p);
		}
	}
}
