// Stand-in for the Google Play APK-expansion (OBB) downloader: this device has no shared storage for expansion
// files, so GetExpansionFilePath answers null and the game goes on without an OBB. FetchOBB is recorded only.
using System.IO;

public static class GooglePlayDownloader
{
	public static int fetchCount;
	public static string GetExpansionFilePath() { return null; }
	public static string GetMainOBBPath(string expansionFilePath) { return Find(expansionFilePath, "main"); }
	public static string GetPatchOBBPath(string expansionFilePath) { return Find(expansionFilePath, "patch"); }
	public static void FetchOBB() { fetchCount++; }
	static string Find(string dir, string kind)
	{
		if (dir == null || !Directory.Exists(dir)) return null;
		string[] f = Directory.GetFiles(dir, kind + ".*.obb");
		return f.Length > 0 ? f[0] : null;
	}
}
