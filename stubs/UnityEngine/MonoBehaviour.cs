// Stand-in for the Unity engine (UnityEngine.MonoBehaviour, UnityEngine.Coroutine): a scripted behaviour;
// coroutines and Invoke timers are run by the player loop (PlayerLoop.cs). `new` on a MonoBehaviour gives an
// object attached to nothing; its coroutines and invokes still run.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine, null);
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
		public void StopCoroutine(IEnumerator routine) => PlayerLoop.StopCoroutines(this, c => c.Holds(routine));
		public void StopAllCoroutines() => PlayerLoop.StopCoroutines(this, c => true);

		public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => PlayerLoop.CancelInvoke(this, null);
		public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);
		public bool IsInvoking() => PlayerLoop.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => PlayerLoop.IsInvoking(this, methodName);

		public bool useGUILayout { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string method;
		internal System.Collections.Generic.List<IEnumerator> stack = new System.Collections.Generic.List<IEnumerator>();
		internal object waiting;    // what the top routine last yielded
		internal float wait_until;  // WaitForSeconds deadline on Time.time
		internal bool stopped, done, step_end;
		internal int step_frame;
		internal bool Holds(IEnumerator e) => stack.Contains(e);
	}
}
