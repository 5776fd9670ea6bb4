using System;
using T = UniSeks.Utilities.ThreadUtility;

namespace NorteNia.Utilities
{
	// The main-thread queue of UniSeks.Utilities.ThreadUtility, for the files that import this namespace.
	public static class ThreadUtility
	{
		public static void QueueAction(Action action) { T.QueueAction(action); }
		public static void Update() { T.Update(); }
		public static void Dispose() { T.Dispose(); }
	}
}
