namespace GJCommonEnums
{
	/// <summary>
	/// Lock types of constructions, as LockDesc.type values (plain ints, compared with them).
	/// </summary>
	public static class ConstructLockType
	{
		// An item ("evolution" tool) is needed, e.g. to remove junk.
		public const int NEED_EVO = UnlockData.LockType.item;
	}
}
