/// <summary>
/// Returns the bytes currently allocated on the managed heap, without forcing a collection first.
/// </summary>
public class GJUtils
{
    public static long GetFreeMemory()
    {
        return System.GC.GetTotalMemory( false );
    }
}
