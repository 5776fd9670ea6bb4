namespace Tasks
{
	// Raised by a task when it completes or faults; the task passes itself.
	public delegate void TaskSygnal(ITask task);
}
