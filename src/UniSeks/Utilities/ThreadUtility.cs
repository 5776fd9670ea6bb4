using System;
using System.Collections.Generic;

namespace UniSeks.Utilities
{
	/// <summary>
	/// Hands work to the main thread: QueueAction may be called from any thread, Update (called by MainGame
	/// every frame) runs what is queued, Dispose drops what is still waiting.
	/// </summary>
	public static class ThreadUtility
	{
		private static readonly Queue<Action> queue = new Queue<Action>();

		public static void QueueAction(Action action)
		{
			lock (queue)
				queue.Enqueue(action);
		}

		public static void Update()
		{
			while (true)
			{
				Action action;
				lock (queue)
				{
					if (queue.Count == 0)
						return;
					action = queue.Dequeue();
				}
				action();
			}
		}

		public static void Dispose()
		{
			lock (queue)
				queue.Clear();
		}
	}
}
