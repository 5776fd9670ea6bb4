using System.Threading;

namespace Tasks
{
	/// <summary>
	/// A unit of asynchronous work: start() runs performTask(), which ends by calling complete() or fault().
	/// The taskComplete / taskFault handlers run at once when the task ends on the thread that started it; an
	/// answer arriving on another thread (an HTTP worker) is handed to the main thread (ThreadUtility.Update).
	/// </summary>
	public abstract class Task : ITask
	{
		public event TaskSygnal taskComplete;
		public event TaskSygnal taskFault;

		public string label { get; set; }
		public bool enabled { get; set; } = true;

		// The server's answer code, recorded by tasks that keep it for their callers.
		public AppServer.ResultCode ResultCode { get; set; }

		// Set by tasks whose server answer was a refusal rather than a transport failure.
		protected bool _responseFailed;

		private int startThread;

		public void start()
		{
			startThread = Thread.CurrentThread.ManagedThreadId;
			performTask();
		}

		protected abstract void performTask();

		protected void complete()
		{
			Raise(true);
		}

		protected void fault()
		{
			Raise(false);
		}

		private void Raise(bool completed)
		{
			if (Thread.CurrentThread.ManagedThreadId != startThread)
				UniSeks.Utilities.ThreadUtility.QueueAction(() => Invoke(completed));
			else
				Invoke(completed);
		}

		private void Invoke(bool completed)
		{
			TaskSygnal handler = completed ? taskComplete : taskFault;
			if (handler != null)
				handler(this);
		}
	}
}
