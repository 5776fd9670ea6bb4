/*
 * Reports a referer by passing its id string directly to buildBasicRequestData as the request
 * data.
 */
namespace AppServer
{
public sealed class RefererReportTask : AbstractClientTask
{
	public int Position;
	public int Score;
	private readonly string RefererId;

	public RefererReportTask(string RefererId) : base("/report/parent", false)
	{
		this.RefererId = RefererId;
	}

	protected override void performTask()
	{
		sendRequest(buildBasicRequestData(RefererId), null);
	}
}

}
