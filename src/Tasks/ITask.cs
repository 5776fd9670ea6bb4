/*
 * Tasks started once, ending by raising taskComplete or taskFault.
 */
namespace Tasks
{
	public interface ITask
	{
		event TaskSygnal taskComplete;
		event TaskSygnal taskFault;
		string label { get; set; }
		bool enabled { get; set; }
		void start();
	}
}
