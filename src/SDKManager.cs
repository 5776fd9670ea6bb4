/// <summary>
/// Holds the game's analytics SDK wrappers.
/// </summary>
public static class SDKManager
{
	public static readonly AmplitudeSDK amplitudeSDK = new AmplitudeSDK();
}
