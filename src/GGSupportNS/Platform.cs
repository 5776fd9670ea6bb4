namespace GGSupportNS
{
	// Store platform named in the support desk request.
	public enum Platform
	{
		Android,
		Amazon,
		IOS,
		GameRoom
	}
}
