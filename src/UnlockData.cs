using System.Collections.Generic;

/// <summary>
/// Conditions that keep an object, order or upgrade locked. IsLocked checks them all and leaves
/// the unmet ones in last_lock_cases (the first in last_lock_case) for the lock texts.
/// </summary>
[System.Serializable]
public class UnlockData
{
	public static class LockType
	{
		public const int level = 1;
		public const int quest = 2;
		public const int item = 3; // e.g. a tool needed to remove junk
		public const int castle = 4;
		public const int tutorial = 5;
		public const int building = 6;
		public const int population = 7;
	}

	public List<LockDesc> locks = new List<LockDesc>();

	[System.NonSerialized] public List<LockDesc> last_lock_cases = new List<LockDesc>();

	public LockDesc last_lock_case
	{
		get { return last_lock_cases.Count > 0 ? last_lock_cases[0] : null; }
	}

	public bool IsLocked(Player p)
	{
		if (last_lock_cases == null) last_lock_cases = new List<LockDesc>();
		last_lock_cases.Clear();
		foreach (LockDesc l in locks)
		{
			if (l.IsMet(p)) continue;
			l.FillTexts();
			last_lock_cases.Add(l);
		}
		return last_lock_cases.Count > 0;
	}
}
