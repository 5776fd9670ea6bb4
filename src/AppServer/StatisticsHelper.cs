/*
 * Static helpers that build analytics messages and queue them through a RefFactory's
 * addStatsMessage. Each message starts from BuildBaseStatMsg (type, timestamp, random id) and then
 * adds its event fields. Shared static state links the calls. SlowUpdate accumulates the duration
 * that RegisterGameSessionClosed sends and resets. SendStartLoading records the time, salt, device
 * info and first-launch state that SendStopLoading reuses. SupportedItems filters which currencies
 * are reported as spends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniSeks.Utilities;

namespace AppServer
{
    class StatisticsHelper
    {
	    private static long sessionDuration = 0;
	    /// <summary>
	    /// By default only "cri" spends are reported.
	    /// </summary>
	    private static string[] _supported = new string[] { "cri" };

		public static string[] SupportedItems {
			get {
				return _supported;
			}
			// Null or empty arrays are ignored, so the list is never empty.
			set {
				if (value != null && value.Length > 0) {
					_supported = value;
				}
			}
		}

	    private static RefFactory _networking;
	    
	    static bool isFirstLaunch = false;

	    /// <summary>
	    /// The getter lazily takes MainGame.RefFactory. The setter only works while the field is
	    /// still unset, so once either accessor has stored a factory, later assignments are
	    /// ignored.
	    /// </summary>
	    public static RefFactory Networking
	    {
		    get
		    {
				if (_networking == null)
					_networking = MainGame.RefFactory;
			    return _networking;
		    }
		    set
		    {
				if (_networking == null)
					_networking = value;
		    }
	    }
	    
	    private static Dictionary<string, object> BuildBaseStatMsg (StatMsgType type)
		{
			Dictionary<string, object> payload = new Dictionary<string, object> ();
			payload.Add("type", type.ToString());
			payload.Add ("date", GJCommon.GetNowTimestampInMilliseconds ());
			// A fresh Random per message gives a non-negative int; nothing checks it for
			// uniqueness.
			payload.Add ("msgId", new System.Random ().Next ());
		    return payload;
	    }

	    public static void RegisterGameSessionStarted()
	    {
			Networking.addStatsMessage (BuildBaseStatMsg (StatMsgType.SESSION_STARTED), true, false);
	    }

		/*
		 * Client closed/hibernated
		 */
	    public static void RegisterGameSessionClosed()
	    {
			var msg = BuildBaseStatMsg (StatMsgType.SESSION_CLOSED);
		    // Milliseconds accumulated by SlowUpdate since the last close. The counter is reset
		    // right after queueing.
		    msg["duration"] = sessionDuration;
			Networking.addStatsMessage (msg, true, true);
		    sessionDuration = 0;
	    }
		
        public static void RegisterQuest(string questId, bool isFinished)
        {
	        var payload = BuildBaseStatMsg (StatMsgType.QUEST_STATUS);
			payload ["finished"] = isFinished;
			payload ["quest"] = questId;

	        Networking.addStatsMessage (payload, true, false);
        }

		/**
		 * Changing game currency
		 * @param int userLevel Player experience level
		 */
		public static void RegisterGameAttribute (int userLevel, string itemType, string itemId, int qty, string currency = null, int value = 0)
		{
			var msg = BuildBaseStatMsg (StatMsgType.NEW_ATTRIBUTE);
			msg ["itemType"] = itemType;
			msg ["itemId"] = itemId;
			msg ["count"] = qty;
			msg ["currency"] = currency;
			msg ["value"] = value;
			msg ["level"] = userLevel;
			Networking.addStatsMessage(msg, true, false);
		}
		
		public static void RegisterCutomMessage(string action, Dictionary<string, object> payload = null)
		{
			var msg = BuildBaseStatMsg (StatMsgType.CUSTOM);
			msg ["action"] = action;
			msg ["payload"] = payload;
			Networking.addStatsMessage(msg, true, false);
		}
		
		/*
		 * Game currency spend (soft, hard)
		 * @param int $userLevel Player experience level
		 * @param string $itemId Item that was bought with this price
		 * @param GameRes $price GameRes object that represents price
		 * @param int $qty Quantity of purchased items
		 */
		public static void RegisterGameCurrencySpend(int userLevel, string itemId, GameRes price, int qty=1)
		{
			// A null price reports nothing.
			if (price == null)
				return;
			var prices = new Dictionary<string, int> ();
			// Each GameRes resource is counted only when its name is listed. With the default
			// list, only cri is taken.
			if (Array.IndexOf (SupportedItems, "amber") >= 0)
				prices ["amber"] = price.amber;
			if (Array.IndexOf (SupportedItems, "coins") >= 0)
				prices ["coins"] = price.coins;
			if (Array.IndexOf (SupportedItems, "cri") >= 0)
				prices ["cri"] = price.cri;
			if (Array.IndexOf (SupportedItems, "food") >= 0)
				prices ["food"] = price.food;
			if (Array.IndexOf (SupportedItems, "ore") >= 0)
				prices ["ore"] = price.ore;
			if (Array.IndexOf (SupportedItems, "wood") >= 0)
				prices ["wood"] = price.wood;

			// Item ids are compared as strings, and counts for the same id are summed. For
			// example, two entries for item 7 with counts 2 and 3 give prices["7"] = 5 when "7" is
			// supported.
			if (price.items != null) {
				for (int i = price.items.Count - 1; i >= 0; i--) {
					var itemsCount = price.items[i];
					var item = itemsCount.item;
					var assetIntId = item.id.ToString();
					if (Array.IndexOf (SupportedItems, assetIntId) >= 0)
						if (prices.ContainsKey (assetIntId))
							prices [assetIntId] += itemsCount.count;
						else
							prices [assetIntId] = itemsCount.count;
				}
			}

			// One "Payments" attribute message is sent per positive amount. A price of cri 10 and
			// coins 50 under the default list sends a single message with currency "cri" and value
			// 10.
			if (prices.Count > 0) {
				foreach (var kv in prices) {
					if (kv.Value > 0)
						RegisterGameAttribute (userLevel, "Payments", itemId, qty, kv.Key, kv.Value);
				}
			}
		}
		
		public static void RegisterGameCurrencySpend(int userLevel, string itemId, string priceItemId, int priceCount, int qty=1)
		{
			// Single-currency form: sent only when the currency is supported and the count is
			// positive.
			if (Array.IndexOf (SupportedItems, priceItemId) >= 0 && priceCount > 0)
				RegisterGameAttribute (userLevel, "Payments", itemId, qty, priceItemId, priceCount);
		}

		public static void RegisterLevelStatus (int level, int coins, int cash, int sessions, int paymentsMade, int paymentsTotal)
		{
			var msg = BuildBaseStatMsg (StatMsgType.LEVEL_STATUS);
			msg ["level"] = level;
			msg ["coins"] = coins;
			// The cash argument is sent under the "crystals" key.
			msg ["crystals"] = cash;
			msg ["sessions"] = sessions;
			msg ["paymentsMade"] = paymentsMade;
			msg ["paymentsTotal"] = paymentsTotal;
			Networking.addStatsMessage(msg, true, false);
		}

		private static int salt;
		private static string deviceInfo;
		private static long startLoadingTime;
		
		public static void SendStartLoading() {
			var msg = BuildBaseStatMsg (StatMsgType.START_LOADING);			
			// Stored for SendStopLoading, which needs this call first. Otherwise startLoadingTime
			// is 0 and totalTime becomes the whole timestamp in seconds.
			startLoadingTime = GJCommon.GetNowTimestampInMilliseconds();
			deviceInfo = RefFactory.DeviceVersion;
			salt = UnityEngine.Random.Range(0,int.MaxValue);
			msg ["deviceInfo"] = RefFactory.DeviceVersion;
			msg ["version"] = RefFactory.ApplicationVersion;
			msg ["salt"] = salt;
			msg ["memGr"] = SystemInfo.graphicsMemorySize;
			msg ["memTtl"] = SystemInfo.systemMemorySize;
			// No stored "player_id" marks a first launch. The device id is then sent, and
			// isFirstLaunch makes SendStopLoading send the same id.
			if (!PlayerPrefs.HasKey("player_id")) {
				msg ["uuid"] = SystemInfo.deviceUniqueIdentifier;
				msg ["firstLaunch"] = 1;
				isFirstLaunch = true;
			}
			else {
				msg ["uuid"] = PlayerPrefs.GetString("player_id");
			}
			Networking.addStatsMessage(msg, true, true);
		}
		
		public static void SendStopLoading() {
			var msg = BuildBaseStatMsg (StatMsgType.STOP_LOADING);
			msg ["deviceInfo"] = deviceInfo;
			msg ["version"] = RefFactory.ApplicationVersion;
			// Integer division gives whole seconds, so 2500 ms becomes 2.
			msg ["totalTime"] = (GJCommon.GetNowTimestampInMilliseconds() - startLoadingTime) / 1000;
			msg ["salt"] = salt;
			msg ["memGr"] = SystemInfo.graphicsMemorySize;
			msg ["memTtl"] = SystemInfo.systemMemorySize;
			msg ["memUsed"] = GC.GetTotalMemory(false) / (1048576); // 2**20 bytes = 1 Mb
			if (isFirstLaunch) {
				msg ["uuid"] = SystemInfo.deviceUniqueIdentifier;
			}
			else {
				msg ["uuid"] = PlayerPrefs.GetString("player_id");
			}
			Networking.addStatsMessage(msg, true, true);
		}

	    public static void SlowUpdate(float dt)
	    {
		    // dt is in seconds; 0.5 adds 500 ms.
		    sessionDuration += (long)(dt * 1000);
	    }
    }
}
