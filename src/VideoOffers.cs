/*
 * Picks a rewarded-video provider and shows it, with a per-player cap and round-robin order.
 * Providers are registered by Init, which must run before any ad is shown. The static index n is
 * where the next search starts, and the stored "shown_vo" count limits how many ads can be shown.
 * When a provider reports a reward, OnVideoOfferWatched either grants a drop or runs the caller's
 * action, depending on the flags set by the ShowAd overload used.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

public class VideoOfferSystem {
	protected System.Action cf;
	
	public VideoOfferSystem() {		
	}
	
	public virtual void Init() {		
	}
	
	public virtual bool IsAvailable() {
		return false;
	}
	
	public virtual void Show(System.Action callback) {
		
	}
}

public class VideoOffers {
	
	static List<VideoOfferSystem> offers = new List<VideoOfferSystem>();
	
	const int CRI_REWARD = 5;
	
	public const int MAX_DAILY_VIDEO_OFFERS = 20;
	
	static int n = 0;
	
	static bool dropItemOnWatched = false;
	
	static Action OnAdWatched = null;
			
	static Action aim, ain;
	
	public static int amount = 1;
	
	public static void AddVideoOfferSystem(VideoOfferSystem s) {
		offers.Add(s);
	}
	
	
	/// <summary>
	/// With dropItemOnWatched set, it reports the quest objective and drops GameRes(4999, amount),
	/// where amount came from the provider. It then clears the flag, so the next ad uses
	/// OnAdWatched.
	/// </summary>
	static void OnVideoOfferWatched() {
		if (dropItemOnWatched) {
			Debug.Log("OnVideoOfferWatched");
			MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_SEE_VIDEOOFFER, -1);
			GameRes gr = new GameRes(4999, amount);
			gr.ProcessDrop(0,0);
			VideoOffers.dropItemOnWatched = false;
		} else {
			if (VideoOffers.OnAdWatched != null) {
				Debug.Log("On Watched ad");
				OnAdWatched();
			}
		}		
	}
	
	public static void Init() {
		
		AddVideoOfferSystem(new VO_SuperSonic());
		
		foreach (VideoOfferSystem o in offers)
			o.Init();
	}
	
	public static void ShowAnyAd() {
		ShowAd();
	}
	
	/*
	 * Возвращает объект с доступным видео офером
	 */
	public static VideoOfferSystem GetAvailableAd() {
		Debug.Log("VideoOffers: GetAvailableAd");
		int n_offers = MainGame.player.unistorage.GetIntValueOrDefault("shown_vo", 0);
		if (n_offers >= MAX_DAILY_VIDEO_OFFERS) {
			Debug.Log("max count reached, cur = " + n_offers + ", max = " + MAX_DAILY_VIDEO_OFFERS);
			return null;
		}
		// кол-во проверенных офферов 
		int n_checked = n;
		bool found = false;
		
		// кол-во зарегистрированных офферов == 0
		if (offers.Count == 0) {
			Debug.Log("offers count is 0");
			return null;
		}
		// Checks each provider once, starting at n and wrapping around: with three providers and n
		// = 1, the order is 1, 2, 0.
		do {
			// проверяем, может ли данный оффер показать видео
			if (offers[n_checked].IsAvailable()) {
				found = true;
				break;
			}
			n_checked++;
			if (n_checked >= offers.Count)
				n_checked = 0;
		} while (n_checked != n);
		
		if (!found) {
			Debug.Log("no available offers found");
			return null;
		}
		Debug.Log("found offer");
		
		return offers[n_checked];
	}
	
	/*
	 * Выбрать и показать видео офер для того, чтобы игрок мог зарабатывать игровую валюту
	 */
	public static void ShowAd() {		
		dropItemOnWatched = true;
		Debug.Log("ShowAd, offers = " + offers.Count);
				
		VideoOfferSystem ads = GetAvailableAd();
		if (ads != null) {
			// n moves one step even if a later provider was used, and the "shown_vo" count rises
			// when the ad is shown, not when it is watched.
			n++;
			if (n >= offers.Count)
				n = 0;
			ads.Show(OnVideoOfferWatched);
			MainGame.player.unistorage.SetValue("shown_vo", (MainGame.player.unistorage.GetIntValueOrDefault("shown_vo", 0) + 1) + "");
		}
		
	}
	
	public static void ShowAd(bool _dropItemOnWatched, Action OnWatched) {		
		// Unlike the parameterless ShowAd, this sets both the drop flag and the callback.
		dropItemOnWatched = _dropItemOnWatched;
		OnAdWatched = OnWatched;
		Debug.Log("ShowAd, offers = " + offers.Count);
				
		VideoOfferSystem ads = GetAvailableAd();		
		if (ads != null) {
			n++;
			if (n >= offers.Count)
				n = 0;
			ads.Show(OnVideoOfferWatched);
			MainGame.player.unistorage.SetValue("shown_vo", (MainGame.player.unistorage.GetIntValueOrDefault("shown_vo", 0) + 1) + "");
		}
	}
	
	public static void ShowCrossPromoTimeAd() {
	}
				
	public static void ShowCrossPromoQuestAd() {
	}		
	
	public static void ShowCrossPromoExitAd() {		
	}
}
