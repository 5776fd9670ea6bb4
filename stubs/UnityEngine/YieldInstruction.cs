// Stand-in for the Unity engine (UnityEngine.YieldInstruction and the waits a coroutine can yield):
// WaitForSeconds counts scaled virtual time, WaitForEndOfFrame resumes after LateUpdate, AsyncOperation is
// awaited until isDone.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal System.Func<bool> done_check;
		public bool isDone => done_check == null || done_check();
	}
}
