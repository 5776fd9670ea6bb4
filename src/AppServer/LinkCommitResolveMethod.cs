namespace AppServer
{
	// Which side wins when a link meets an existing owner; sent by name. ResetOriginal (the link's original owner
	// is reset to this player) is the same as mine: RefFactory.LinkCommit then keeps the local save.
	public enum LinkCommitResolveMethod
	{
		mine,
		theirs,
		ResetOriginal = mine
	}
}
