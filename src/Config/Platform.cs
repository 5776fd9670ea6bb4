namespace Config
{
	// Store platform the client reports to the app and stats servers (by name).
	public enum Platform
	{
		android,
		ios,
		amazon
	}
}
