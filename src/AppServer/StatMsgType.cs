namespace AppServer
{
	// Stat message types; sent by name, stored on disk as their number.
	public enum StatMsgType
	{
		SESSION_STARTED,
		SESSION_CLOSED,
		QUEST_STATUS,
		NEW_ATTRIBUTE,
		CUSTOM,
		LEVEL_STATUS,
		START_LOADING,
		STOP_LOADING
	}
}
