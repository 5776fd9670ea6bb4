namespace AppServer
{
	// The app server's answer envelope: code, msg and payload.
	public class AppServerResponse
	{
		public ResultCode code;
		public string msg;
		public object payload;
	}
}
