using System.Collections.Generic;

/// <summary>
/// Collection helpers.
/// </summary>
public class GJCS
{
	/// <summary>
	/// A copy of the keys, so the dictionary may be changed while the result is walked.
	/// </summary>
	public static List<string> GetKeysOfDictStringFloat(Dictionary<string, float> d)
	{
		return d == null ? new List<string>() : new List<string>(d.Keys);
	}
}
