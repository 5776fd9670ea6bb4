/// <summary>
/// LogInEditor accepts a message and does nothing with it.
/// </summary>
public class GJDebug
{
	public static void LogInEditor( string s )
	{
	}
}
