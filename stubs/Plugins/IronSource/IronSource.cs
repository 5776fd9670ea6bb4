// Stand-in for the IronSource ads SDK (IronSource.Agent, IronSourceEvents, IronSourcePlacement, IronSourceAdUnits).
// There is no ad to show: isRewardedVideoAvailable is false and showRewardedVideo does nothing. Test-only switch:
// IronSource.SetRewardedVideoAvailable(amount) (only tests call it) makes one rewarded video available; showing it
// raises onRewardedVideoAdRewardedEvent with that reward amount.
using System;
using System.Collections.Generic;

public static class IronSourceAdUnits
{
	public const string REWARDED_VIDEO = "rewardedvideo", INTERSTITIAL = "interstitial", OFFERWALL = "offerwall", BANNER = "banner";
}

public class IronSourcePlacement
{
	readonly string name, rewardName;
	readonly int rewardAmount;
	public IronSourcePlacement(string placementName, string rewardName, int rewardAmount) { name = placementName; this.rewardName = rewardName; this.rewardAmount = rewardAmount; }
	public string getPlacementName() { return name; }
	public string getRewardName() { return rewardName; }
	public int getRewardAmount() { return rewardAmount; }
}

public static class IronSourceEvents
{
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	internal static void Rewarded(IronSourcePlacement p) { onRewardedVideoAdRewardedEvent?.Invoke(p); }
}

public class IronSource
{
	public static readonly IronSource Agent = new IronSource();
	public string userId, appKey;
	public List<string> adUnits = new List<string>();
	public bool? consent;
	int availableReward = -1;

	// Test-only: one rewarded video with this reward amount becomes available.
	public static void SetRewardedVideoAvailable(int rewardAmount) { Agent.availableReward = rewardAmount; }

	public void setUserId(string id) { userId = id; }
	public void init(string appKey, params string[] adUnits) { this.appKey = appKey; this.adUnits.AddRange(adUnits); }
	public void setConsent(bool consent) { this.consent = consent; }
	public bool isRewardedVideoAvailable() { return availableReward >= 0; }
	public void showRewardedVideo()
	{
		if (availableReward < 0) return;
		int amount = availableReward;
		availableReward = -1;
		IronSourceEvents.Rewarded(new IronSourcePlacement("DefaultRewardedVideo", "Virtual Item", amount));
	}
}
