using System.Collections.Generic;

namespace Tasks
{
	/// <summary>
	/// Runs its enabled children one after another; completes after the last one, faults at the first fault.
	/// </summary>
	public class SequenceTask : Task
	{
		protected readonly List<ITask> children = new List<ITask>();
		private int current;

		protected override void performTask()
		{
			current = -1;
			next(null);
		}

		private void next(ITask done)
		{
			if (done != null)
			{
				done.taskComplete -= next;
				done.taskFault -= onChildFault;
			}
			while (++current < children.Count)
			{
				ITask child = children[current];
				if (!child.enabled)
					continue;
				child.taskComplete += next;
				child.taskFault += onChildFault;
				child.start();
				return;
			}
			complete();
		}

		private void onChildFault(ITask child)
		{
			child.taskComplete -= next;
			child.taskFault -= onChildFault;
			fault();
		}
	}
}
