/// <summary>
/// Both LogWarning overloads ignore their arguments and do nothing.
/// </summary>
public class ValneLinLogger
{
    public static void LogWarning(object from, params string[] messages)
    {

    }

    public static void LogWarning(object from, string message, object dataToExpress)
    {

    }
}
