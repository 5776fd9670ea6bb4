namespace AppServer
{
	// Which side wins when a link meets an existing owner; sent by name.
	public enum LinkCommitResolveMethod
	{
		mine,
		theirs,
		ResetOriginal
	}
}
