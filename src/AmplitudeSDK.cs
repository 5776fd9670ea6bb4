using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Analytics wrapper (Amplitude). No analytics SDK ships with this build, so events are only written to the
/// log once InitSDK has run (after the player's GDPR agreement); before that they are dropped.
/// </summary>
public class AmplitudeSDK
{
	private bool inited;

	public void InitSDK()
	{
		inited = true;
	}

	public void LogEvent(string name)
	{
		LogEvent(name, null, false);
	}

	public void LogEvent(string name, Dictionary<string, object> properties, bool outOfSession)
	{
		if (inited)
			Debug.Log("[Amplitude] " + name + (properties != null ? " " + properties.Count + " properties" : string.Empty));
	}
}
