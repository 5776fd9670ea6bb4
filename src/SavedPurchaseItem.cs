using System.Collections.Generic;
using NorteNia.Utilities;

/// <summary>
/// A store purchase waiting for the app server's verification (SavedPurchase).
/// </summary>
public class SavedPurchaseItem
{
	public string OrderId;
	public string ProductId;
	// The purchase's JSON and signature as the store returned them.
	public string SignedData;
	public string Signature;
	public SavedPrePurchase PreSaved;

	public Dictionary<string, object> ToDictionary()
	{
		return new Dictionary<string, object>
		{
			{ "orderId", OrderId }, { "productId", ProductId }, { "signedData", SignedData }, { "signature", Signature },
			{ "pre", PreSaved != null ? (Dictionary<string, object>)PreSaved : null }
		};
	}

	public static SavedPurchaseItem FromDictionary(Dictionary<string, object> d)
	{
		Dictionary<string, object> pre = d.GetDict("pre");
		return new SavedPurchaseItem
		{
			OrderId = d.GetString("orderId"),
			ProductId = d.GetString("productId"),
			SignedData = d.GetString("signedData"),
			Signature = d.GetString("signature"),
			PreSaved = pre != null ? SavedPrePurchase.FromDictionary(pre) : null
		};
	}
}
