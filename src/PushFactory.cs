using UnityEngine;

/// <summary>
/// Main-thread side of push notifications. Incoming pushes are handled by GJPushNotifications, so after
/// Init there is nothing left for Update to deliver in this build.
/// </summary>
public static class PushFactory
{
	public static void Init()
	{
		Debug.Log("PushFactory: Init");
	}

	public static void Update()
	{
	}
}
