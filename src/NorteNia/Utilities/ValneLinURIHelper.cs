using System;
using UnityEngine;

namespace NorteNia.Utilities
{
	/// <summary>
	/// Handles the link the application was opened with: ".../bank" opens the bank, ".../refcode/CODE" (or a
	/// "refcode=CODE" query) uses a referral code; any other link is reported to Failed.
	/// </summary>
	public static class ValneLinURIHelper
	{
		private const string HELPER = "com.valnelin.utils.GameHelper";

		public static Action BankOpen;
		public static Action<string> RefCodeUse;
		public static Action<string> Failed;

		public static void Process()
		{
			string uri = new AndroidJavaClass(HELPER).CallStatic<string>("getLaunchUri");
			if (string.IsNullOrEmpty(uri))
				return;
			Uri parsed;
			if (!Uri.TryCreate(uri, UriKind.Absolute, out parsed))
			{
				Report("Bad link: " + uri);
				return;
			}
			string[] path = (parsed.Host + parsed.AbsolutePath).Trim('/').Split('/');
			string code = null;
			foreach (string pair in parsed.Query.TrimStart('?').Split('&'))
				if (pair.StartsWith("refcode=", StringComparison.Ordinal))
					code = Uri.UnescapeDataString(pair.Substring(8));
			for (int i = 0; i + 1 < path.Length && code == null; i++)
				if (path[i] == "refcode")
					code = path[i + 1];
			if (code != null)
			{
				if (RefCodeUse != null)
					RefCodeUse(code);
			}
			else if (Array.IndexOf(path, "bank") >= 0)
			{
				if (BankOpen != null)
					BankOpen();
			}
			else
			{
				Report("Unknown link: " + uri);
			}
		}

		private static void Report(string error)
		{
			if (Failed != null)
				Failed(error);
		}
	}
}
