public static class GiftSystem
{
	// Set once the server has answered which friends play, so gifts can be sent.
	public static bool ready_for_gift;
}
