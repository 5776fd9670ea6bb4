using UnityEngine;

/// <summary>
/// Start-up hook of the AppInTop promotion SDK. No such SDK ships with this build, so Init only notes the start.
/// </summary>
public static class GJAppInTop
{
	public static void Init()
	{
		Debug.Log("GJAppInTop: Init");
	}
}
