/// <summary>
/// The bundle version the application was built with (MainGame.VersionToFloat maps it to AssetsVer.BUILD_VERSION).
/// </summary>
public static class GJBundleVersion
{
	public const string version = "0.10.430";

	public static string GetBundleVersion()
	{
		return version;
	}
}
