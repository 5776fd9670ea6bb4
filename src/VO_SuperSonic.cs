/*
 * Rewarded-video provider backed by the IronSource SDK. Init sets the player id, starts the SDK
 * and subscribes to the reward event; Show stores the callback, and the reward handler calls it.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;

public class VO_SuperSonic : VideoOfferSystem {		
	static string appKey = "IRONSOURCE_APP_KEY";

	public VO_SuperSonic() {
	}
	
	public override void Init () {
		// задаем id игрока для отправки на сервер
		IronSource.Agent.setUserId(MainGame.player.unique_id);
		
		IronSource.Agent.init (appKey, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.OFFERWALL);			
		
		// Add Rewarded Video Events
		IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;		
	}
	
	public override bool IsAvailable () {
		bool re = IronSource.Agent.isRewardedVideoAvailable();
		Debug.Log("SuperSonic avail = " + re);
		return re;
	}
	
	public override void Show (System.Action callback) {
		cf = callback;
		IronSource.Agent.showRewardedVideo();
	}
	
	/// <summary>
	/// A positive reward amount is stored in VideoOffers.amount and runs the callback saved by
	/// Show; an amount of zero or less does nothing.
	/// </summary>
	void RewardedVideoAdRewardedEvent(IronSourcePlacement ssp) {
		Debug.Log("SuperSonic: OnAdWatchedOK, rew = " + ssp.getRewardAmount());
		if (ssp.getRewardAmount() > 0) {
			VideoOffers.amount = ssp.getRewardAmount();
			cf();
		}
	}
}
