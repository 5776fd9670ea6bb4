/*
 * Sends the stats messages prepared by networking to a separate stats server, and hands them back
 * to networking on fault.
 */
namespace AppServer
{
using System;
using System.Collections;

public sealed class StatsBatchTask : AbstractClientTask
{
	private ArrayList backUp = new ArrayList();

	public StatsBatchTask() : base("/batch", false)
	{
		taskFault += onFault;
	}

	private void onFault(Tasks.ITask task)
	{
		// Returns the messages taken in performTask to networking.
		networking.AddStatMessages(backUp);
	}

	private void onComplete(Tasks.ITask task)
	{
		UnityEngine.Debug.Log("Sent stats batch " + backUp.Count + " messages.");
	}

	protected override void performTask()
	{
		// backUp holds the batch just sent, so onFault has the exact messages to hand back.
		backUp = networking.StatsPreparedForSent();
		sendRequest(backUp, "http://collect.stat.example" + method, "post", "statsrv");
	}

	protected override void processResult(string result)
	{
		// Success means the raw body is exactly "OK"; no JSON is decoded.
		if ("OK".Equals(result))
		{
			complete();
		}
		else
		{
			processFault("On Send stats batch server response wasn't OK: " + result);
		}
	}
}

}
