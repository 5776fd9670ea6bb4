/*
 * Chains registration and login as two enabled children of one sequence, added in that order:
 * register first, then login.
 */
namespace AppServer
{
using Tasks;

public class RegisterLoginSequence : SequenceTask
{
	public RegisterLoginSequence()
	{
		ITask registerTask = new RegisterTask
		{
			label = "register task",
			enabled = true
		};
		children.Add(registerTask);

		ITask loginTask = new LoginTask
		{
			label = "login task",
			enabled = true
		};
		children.Add(loginTask);
	}
}

}
