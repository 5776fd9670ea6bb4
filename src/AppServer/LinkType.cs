namespace AppServer
{
	// Kinds of identity a player's storage can be linked to; sent by name.
	public enum LinkType
	{
		none,
		device_id,
		http_auth,
		google,
		facebook,
		apple
	}
}
