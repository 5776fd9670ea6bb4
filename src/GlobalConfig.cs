using UnityEngine;

/// <summary>
/// The build's settings, loaded from the `config` asset by MainGame.Start.
/// </summary>
public class GlobalConfig : ScriptableObject
{
	// Application version reported to the servers.
	public string Version;
	// Client version as a float (MainGame.VersionToFloat of the bundle version); set at start.
	public float build_ver;
	// Version of the game balance data (AssetsVer.GAME_DATA_BUILD_VERSION).
	public float balance_ver;
	// Talk to the test app server instead of the production one.
	public bool test_server;
	// On the test server, a new player starts without the tutorial.
	public bool skip_3_lvl;
}
