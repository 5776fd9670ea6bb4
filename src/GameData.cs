/*
 * Holds the game's balance and configuration tables as a Unity ScriptableObject asset and answers
 * lookups against them. The Read methods replace the offer, preset and referral-type lists with
 * new arrays, keep only entries valid for the current application version, and then start banners,
 * quests, notifications and timers. Most lookups scan a list linearly. Items, city objects and
 * resource packs go through dictionaries that are not serialized and are filled on the first
 * lookup that finds them empty. Many members read static state on MainGame (player, game_data,
 * cur_offer_n) or write it on GamePreset (banners, exitbanner), so the player must already exist
 * when presets or offers are read.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameData : ScriptableObject {
    public const string RESOURCE_NAME = "GameBalanceData";

    public bool clear_player_on_run = false;

    public List<CityObjectData> obj_data = new List<CityObjectData>();
    /// <summary>
    /// Unity does not serialize Dictionary fields, so this map starts empty after load. GetCOD
    /// fills it from obj_data when it is empty, using the indexer, so a duplicate all_id keeps the
    /// last entry.
    /// </summary>
    [System.NonSerialized]
    public Dictionary<int, CityObjectData> objdataMap = new Dictionary<int, CityObjectData>();
    public List<QuestDescription> quest_description = new List<QuestDescription>();
    public List<QuestDescription> achievments_desc = new List<QuestDescription>();
    public List<WalkingCharData> walking_chars = new List<WalkingCharData>();
    public List<PlayerLevel> levels = new List<PlayerLevel>();
    public List<StorageLevel> storage_levels = new List<StorageLevel>();
    public List<CityExpansionData> expansion_data = new List<CityExpansionData>();
    public List<GameTrigger> all_triggers = new List<GameTrigger>();
    public List<GameItem> items = new List<GameItem>();
    /// <summary>
    /// Filled from items by IsItemPresent, GetItem or _GetItem_ItemAnyway while it is empty, using
    /// Dictionary.Add. Item ids must therefore be unique, or the fill throws. The map is never
    /// refreshed, so later edits to items are not seen.
    /// </summary>
    [System.NonSerialized]
    public Dictionary<int, GameItem> itemsMap = new Dictionary<int, GameItem>();
    public List<int> road_id = new List<int>();
    public List<GameScript> scripts = new List<GameScript>();
    public List<int> script_ids = new List<int>();
    public List<TaxInfo> chest_levels = new List<TaxInfo>();
    public List<CityObjectData> res_pack = new List<CityObjectData>();
    /// <summary>
    /// Filled from res_pack by GetAtomResPrice or GetCOD while it is empty. The indexer is used, so
    /// for a duplicate all_id the last entry wins.
    /// </summary>
    [System.NonSerialized]
    public Dictionary<int, CityObjectData> respackMap = new Dictionary<int, CityObjectData>();

    public List<SpecialOffer> offers = new List<SpecialOffer>();

    public List<GamePreset> presets = new List<GamePreset>();
    public List<RefData> ref_types = new List<RefData>();
    public List<ItemsCollection> collections = new List<ItemsCollection>();

    public DailyBonusData daily_bonuses = new DailyBonusData();

    public List<MarketOrderPrice> market_orders = new List<MarketOrderPrice>();
    public List<MarketOrderRew> market_rew = new List<MarketOrderRew>();
    public List<FriendsReward> friends_rew = new List<FriendsReward>();

    public VersionRewardData versions_rewards = new VersionRewardData();

    public List<LeaderOrder> leader_order = new List<LeaderOrder>();
    public List<LeaderRew> leader_rew = new List<LeaderRew>();

    public GameRes start_res;
    public GameRes fb_con_rew;
    public GameRes tw_con_rew;

    public ShopOrder shop_order = new ShopOrder();
    public DayReward day_reward = new DayReward();

    public bool editor_ignore_tutorial = false;
    public bool editor_emulate_retina = false;
    public bool editor_emulate_ipad_1 = false;
    public bool editor_emulate_iphone = false;
    public bool editor_emulate_fullhd = false;
    public bool editor_emulate_fullhd_android_pad = false;
    public bool editor_emulate_etc = false;
    public bool editor_ignore_fog = false;
    public bool editor_override_device_id = false;
    public bool editor_ignore_bundles = false;
    public string editor_override_device_id_id = string.Empty;

    public int junk_generation_max_phases;
    public int parse_time;

    /// <summary>
    /// These two fields form a one-entry memo for GetLevelFromXP. The XP value 0 is never served
    /// from it.
    /// </summary>
    private int cachedXP;
    private int cachedLevel;

    public string override_locale = string.Empty;
    public int editor_force_platform = 2;

    public List<GiftData> gifts = new List<GiftData>();

    public int fortune_price = 1;
    public List<FortuneWheelVariantData> fortune_wheels = new List<FortuneWheelVariantData>();
    public List<int> fortune_prize_line = new List<int>();
    public List<int> fortune_spin_prices = new List<int>();

    public void ReadSpecialOffers(SpecialOffer[] list) {
        // An unsupported device, a null array or an empty array returns before Clear, so the
        // offers already held stay in place.
        if (!GJCommons.IsDeviceSupported() || list == null || list.Length == 0) {
            return;
        }
        Debug.Log("cur offer count = " + offers.Count);
        offers.Clear();
        foreach (var item in list) {
			// Only offers that accept the running application version are kept, and their icons
			// start loading as each one is added.
			if (item.IsValid(
			    RefFactory.ApplicationVersion)) {
                offers.Add(item);
                item.LoadAllIcons();
            }
        }

        // The trigger check runs after the list has been rebuilt, so anything it looks up sees the
        // new offers.
        MainGame.player.triggers.CheckGameTrigger(GameTrigger.TR_OFFER_BOUGHT);
        RemoveExpiredOffer();
    }

    public void RemoveExpiredOffer() { }

    public void ReadGamePresets(GamePreset[] list) {
        if (!GJCommons.IsDeviceSupported()) {
            return;
        }
        // As with offers, an empty or null array leaves the current presets untouched.
        if (list == null || list.Length == 0) {
            return;
        }
        presets.Clear();
        foreach (var item in list) {
			if (item.IsValid(
			    RefFactory.ApplicationVersion)) {
                presets.Add(item);
            }
        }

        if (presets.Count > 0) {
            if (presets[0] != null) {
                Debug.LogWarning(presets[0].ToString());
            }
        }

        // GetLivePresetOfType depends on MainGame.player.level, so the player must be loaded
        // first. DataString must be integer text, because int.Parse throws otherwise. The parsed
        // value is stored under the PlayerPrefs key "gdpr".
        GamePreset gdpr = GetLivePresetOfType(GamePreset.PRESET_TYPE_GDPR);
        if (gdpr != null)
        {
            Debug.Log("[MRGS]: gdpr.DataString = " + gdpr.DataString + " " +  int.Parse(gdpr.DataString));
            PlayerPrefs.SetInt("gdpr", int.Parse(gdpr.DataString));
        }


        GamePreset bannerquest = null;
        // The quest banner is added only if its locale matches and its banner_quest_id quest is
        // active. It is added ahead of every TryGetBanner call, so it comes first in
        // GamePreset.banners.
        bannerquest = MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_QUEST_BANNER);
        if (bannerquest != null && bannerquest.IsTargetLocaleOk() && MainGame.player.quests.IsQuestActive(bannerquest.banner_quest_id)) {
            GamePreset.banners.Add(bannerquest);
        }

        // The call order sets the order of GamePreset.banners. This method only appends to that
        // static list and never clears it.
        TryGetBanner(GamePreset.PRESET_TYPE_BANNER);
        TryGetBanner(GamePreset.PRESET_TYPE_URLBANNER);
        TryGetBanner(GamePreset.PRESET_TYPE_IDLEBANNER);
        TryGetBanner(GamePreset.PRESET_TYPE_LEADER_BANNER);
        TryGetBanner(GamePreset.PRESET_TYPE_BANNER_BANK);
        TryGetBanner(GamePreset.PRESET_TYPE_IDLEOFFER);

        Debug.Log("Banner count " + GamePreset.banners.Count);
        foreach (var item in GamePreset.banners) {
            if (item != null) {
                Debug.Log("Start banner with type " + item.Type);
                item.LoadBannerIcons();
            }
        }

        GamePreset.exitbanner = MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_EXITBANNER);
        if (GamePreset.exitbanner != null) {
            Debug.Log("Start exitbanner with type " + GamePreset.exitbanner.Type);
            GamePreset.exitbanner.LoadBannerIcons();
        }

        GamePreset.TryGiveDateQuest();
        GamePreset.TryGiveQuest();
        
        GamePreset.TryAddPresetNotification();

        // TryGiveQuest already ran once above and runs again after 10 seconds. The rate window is
        // tried after 20 seconds.
        GJTimer.AddTimer(20.0f, GamePreset.TryShowPresetRateWindow);
        GJTimer.AddTimer(10.0f, GamePreset.TryGiveQuest);
    }

    /// <summary>
    /// Appends every live preset of the given type whose target locale matches to the static
    /// GamePreset.banners. Null entries are skipped.
    /// </summary>
    public void TryGetBanner(int type) {
        List<GamePreset> banners = MainGame.game_data.GetAllLivePresetOfType(type);
        foreach (var item in banners) {
            if (item == null || !item.IsTargetLocaleOk()) {
                continue;
            }
            GamePreset.banners.Add(item);
        }
    }

    /// <summary>
    /// Among presets of this type that IsAvailable at the player's level, returns the one with the
    /// latest StartDate. On equal dates the earlier list entry is kept. For example, live presets
    /// starting at 100 and 250 give the one at 250. It returns null and logs a warning when none
    /// match.
    /// </summary>
    public GamePreset GetLivePresetOfType(int type) {
        GamePreset gp = null;
        int playerLevel = MainGame.player.level;
        foreach (var item in presets) {
            if (item.Type == type && item.IsAvailable(playerLevel)) {
                if (gp == null) {
                    gp = item;
                } else {
                    if (item.StartDate > gp.StartDate) {
                        gp = item;
                    }
                }
            }
        }
        if (gp == null) {
            Debug.LogWarning("Preset of type " + type + " not found");
        }
        return gp;
    }

    /// <summary>
    /// Applies the same filter as GetLivePresetOfType but returns every match in list order, and an
    /// empty list when none match.
    /// </summary>
    public List<GamePreset> GetAllLivePresetOfType(int type) {
        var gps = new List<GamePreset>();
        int playerLevel = MainGame.player.level;
        foreach (var item in presets) {
            if (item.Type == type && item.IsAvailable(playerLevel)) {
                gps.Add(item);
            }
        }
        return gps;
    }

    /// <summary>
    /// Matches on type alone. Availability and player level are not checked.
    /// </summary>
    public List<GamePreset> GetPresetOfType(int type) {
        var gps = new List<GamePreset>();
        foreach (var item in presets) {
            if (item.Type == type) {
                gps.Add(item);
            }
        }
        return gps;
    }

    /// <summary>
    /// Considers only presets whose StartDate is still after the current timestamp and returns the
    /// one starting soonest. For example, at time 500, starts of 400, 700 and 900 give 700. It
    /// returns null when nothing is upcoming.
    /// </summary>
    public GamePreset GetNearestPresetOfType(int type) {
        GamePreset gp = null;
        double current = GJCommon.current_timestamp;
        foreach (var item in presets) {
            if (item.Type == type && current < item.StartDate) {
                if (gp == null) {
                    gp = item;
                } else {
                    if (item.StartDate < gp.StartDate) {
                        gp = item;
                    }
                }
            }
        }
        return gp;
    }

    /// <summary>
    /// Uses the same rule as GetNearestPresetOfType, applied to offers by start_date: the upcoming
    /// offer that starts earliest, or null.
    /// </summary>
    public SpecialOffer GetNearestSpecialOffer() {
        SpecialOffer so = null;
        double current = GJCommon.current_timestamp;
        foreach (var item in offers) {
            if (current < item.start_date) {
                if (so == null) {
                    so = item;
                } else {
                    if (item.start_date < so.start_date) {
                        so = item;
                    }
                }
            }
        }
        return so;
    }

    /// <summary>
    /// Unlike the other Read methods, this one has no null or empty check and does no version
    /// filtering. Every entry replaces the list as given.
    /// </summary>
    public void ReadRefTypes(RefData[] list) {
        if (!GJCommons.IsDeviceSupported()) {
            return;
        }
        ref_types.Clear();
        ref_types.AddRange(list);
        Debug.Log("Ref type count after parse = " + ref_types.Count);
    }

    /// <summary>
    /// The price of one unit of a resource is the pack's cri price divided by its income of that
    /// resource type. For example, cri 50 for 250 units gives 0.2. An id with no resource pack
    /// falls back to 0.2.
    /// </summary>
    public float GetAtomResPrice(int id) {
        if (respackMap.Count == 0) {
            foreach (var item in res_pack) {
                respackMap[item.all_id] = item;
            }
        }
        CityObjectData cod;
        if (respackMap.TryGetValue(id, out cod)) {
            return (float)cod.res_price.cri / (float)cod.res_income.GetValueOfType(id);
        }

        return 0.2f;
    }

    /// <summary>
    /// Performs a linear search by id and returns null when the reward is missing.
    /// </summary>
    public MarketOrderRew GetMarketReward(int id) {
        foreach (var item in market_rew) {
            if (item.id == id) {
                return item;
            }
        }
        return null;
    }

    public GiftData GetGiftData(int id) {
        foreach (var item in gifts) {
            if (item.id == id) {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null and logs a warning when no order has this id.
    /// </summary>
    public MarketOrderPrice GetMarketOrder(int id) {
        foreach (var item in market_orders) {
            if (item.id == id) {
                return item;
            }
        }
        Debug.LogWarning("no market order id = " + id);
        return null;
    }

    public LeaderRew GetLeaderRew(int id) {
        foreach (var item in leader_rew) {
            if (item.id == id) {
                return item;
            }
        }
        Debug.LogWarning("no leader rew id = " + id);
        return null;
    }

    /// <summary>
    /// Returns every leader order in the group, in list order. An unknown group gives an empty
    /// list.
    /// </summary>
    public List<LeaderOrder> GetLeaderOrder(int group_id) {
        List<LeaderOrder> list = new List<LeaderOrder>();
        foreach (var item in leader_order) {
            if (item.group_id == group_id) {
                list.Add(item);
            }
        }
        return list;
    }

    /// <summary>
    /// Keeps orders that the player's unlock data does not lock and that are ready to start.
    /// </summary>
    public List<MarketOrderPrice> GetAvalMarketOrder() {
        List<MarketOrderPrice> list = new List<MarketOrderPrice>();
        foreach (var item in market_orders) {
            if (!item.unlock_data.IsLocked(MainGame.player) && item.is_ready_to_start) {
                list.Add(item);
            }
        }
        return list;
    }

    /// <summary>
    /// Never returns null. An unknown id yields RefData.GetEmptyRefTypes() instead.
    /// </summary>
    public RefData GetRefType(string id) {
        foreach (var item in ref_types) {
            if (item.id == id) {
                return item;
            }
        }
        return RefData.GetEmptyRefTypes();
    }

    /// <summary>
    /// levels is read as rising XP thresholds, and the result is the 1-based index of the first
    /// threshold above xp. With thresholds 100, 300 and 600, xp 50 gives 1, xp 150 gives 2, and xp
    /// 700 passes all three, giving 3 + 1 = 4. An empty levels list gives 1.
    /// </summary>
    public int GetLevelFromXP(int xp) {
        // The cached level is reused only for a repeated non-zero xp. Zero is always recomputed.
        if (xp == cachedXP && xp != 0) {
            return cachedLevel;
        }
        cachedXP = xp;
        int counter = 0;
        foreach (var item in levels) {
            counter++;
            if (xp < item.xp) {
                cachedLevel = counter;
                return cachedLevel;
            }
        }
        cachedLevel = counter + 1;
        return cachedLevel;
    }

    public bool IsItemPresent(int id) {
        if (itemsMap.Count == 0) {
            foreach (GameItem item in items) {
                itemsMap.Add(item.id, item);
            }
        }

        if (itemsMap.ContainsKey(id)) {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Ids of 10000 and above get a new GameItem on every call rather than the stored instance.
    /// Only buy_res is copied over when the id also exists in items, and such ids never log a
    /// warning when missing.
    /// </summary>
    public GameItem GetItem(int id) {
        if (id >= 10000) {
            GameItem item = new GameItem(id);

            if (itemsMap.Count == 0) {
                foreach (GameItem gi in items) {
                    itemsMap.Add(gi.id, gi);
                }
            }
            GameItem originalItem;
            if (itemsMap.TryGetValue(id, out originalItem))
            {
                item.buy_res = originalItem.buy_res;
            }

            return item;
        }
        GameItem gameItem = _GetItem_ItemAnyway(id);
        if (gameItem == null) {
            Debug.LogWarning("Item #" + id + " not found in game data!");
        }
        return gameItem;
    }

    /// <summary>
    /// Returns null without logging when the id is absent. Use it where a missing item is expected.
    /// </summary>
    public GameItem _GetItem_ItemAnyway(int id) {
        if (itemsMap.Count == 0) {
            foreach (GameItem item in items) {
                itemsMap.Add(item.id, item);
            }
        }

        GameItem result;
        itemsMap.TryGetValue(id, out result);
        return result;
    }

    /// <summary>
    /// Returns the first collection whose items contain the id. If none does, it logs an error and
    /// returns null.
    /// </summary>
    public ItemsCollection GetCollectionByOneItemId(int id) {
        foreach (ItemsCollection coll in collections) {
            foreach (int collectionTypes in coll.items) {
                if (collectionTypes == id) {
                    return coll;
                }
            }
        }
        Debug.LogError("GetCollectionByOneItemId #" + id + " not found in game data!");
        return null;
    }

    /// <summary>
    /// Returns the entry whose expansion_id equals id. If there is none, it returns the last entry
    /// marked -1, acting as a default, or null when there is no default. An exact match returns at
    /// once, even when it comes before a later -1 entry.
    /// </summary>
    public CityExpansionData GetExpansionPrice(int id) {
        CityExpansionData min = null;
        foreach (var item in expansion_data) {
            if (item.expansion_id == -1) {
                min = item;
            }
            if (item.expansion_id == id) {
                return item;
            }
        }
        return min;
    }

    public QuestDescription GetQuest(int id) {
        foreach (var item in quest_description) {
            if (item.id == id) {
                return item;
            }
        }
        return null;
    }
    public QuestDescription GetAch(int id) {
        foreach (var item in achievments_desc) {
            if (item.id == id) {
                return item;
            }
        }
        return null;
    }

    public WalkingCharData GetWalkingChar(int id) {
        foreach (var item in walking_chars) {
            if (item.id == id) {
                return item;
            }
        }
        Debug.LogWarning("Couldn't find walking char id = " + id);
        return null;
    }

    /// <summary>
    /// Ids from 10000 to 11000 inclusive are looked up only among resource packs, and a miss there
    /// returns null without checking obj_data. All other ids use objdataMap.
    /// </summary>
    public CityObjectData GetCOD(int id) {
        if (respackMap.Count == 0) {
            foreach (var item in res_pack) {
                respackMap[item.all_id] = item;
            }
        }
        CityObjectData cod;
        // respackMap is filled before this range test for every id, even ids that go on to
        // obj_data.
        if (id >= 10000 &&  id <= 11000) {
            if (respackMap.TryGetValue(id, out cod)) {
                return cod;
            }
            return null;
        }

        if (objdataMap.Count == 0) {
            foreach (var item in obj_data) {
                objdataMap[item.all_id] = item;
            }
        }

        if (objdataMap.TryGetValue(id, out cod)) {
            return cod;
        }
        return null;
    }

    /// <summary>
    /// Asks each expansion entry to build its size-one list.
    /// </summary>
    public void InitExpansions() {
        foreach (var item in expansion_data) {
            item.InitSizeOneList();
        }
    }

    /// <summary>
    /// Matches the product's offer_id field against id and returns the first hit across all offers.
    /// Each product checked before the hit is logged.
    /// </summary>
    public SpecialOfferItem GetSpecialOfferItemByID(string id) {
        foreach (var offer in offers) {
            foreach (var offerItem in offer.products) {
                ValneLinLogger.LogWarning(this, "Offer", offer.id.ToString(), "offerItem", offerItem.id);

                if (offerItem.offer_id == id) {
                    return offerItem;
                }
            }
        }
        Debug.LogWarning("GetSpecialOfferItemByID no offer with apple id = " + id);
        return null;
    }

    /// <summary>
    /// A missing id yields a new empty SpecialOffer, not null, so callers do not need a null check.
    /// </summary>
    public SpecialOffer GetSpecialOfferByID(int id) {
        foreach (var offer in offers) {
            if (offer.id == id) {
                return offer;
            }
        }
        Debug.LogWarning("GetSpecialOfferByID no offer with id = " + id);
        return new SpecialOffer();
    }

    /// <summary>
    /// Unlike GetSpecialOfferItemByID, this method compares the product's id field, not offer_id.
    /// </summary>
    public SpecialOfferItem GetSpecialOfferItemByOfferID(string id) {
        foreach (var offer in offers) {
            foreach (var offerItem in offer.products) {
                if (offerItem.id == id) {
                    return offerItem;
                }
            }
        }
        Debug.LogWarning("GetSpecialOfferItemByOfferID no offer with apple id = " + id);
        return null;
    }

    public SpecialOfferItem GetFirstSpecialOfferItemByOfferID(string offerId) {
        foreach (var offer in offers) {
            foreach (var offerItem in offer.products) {
                if (offerItem.offer_id == offerId) {
                    return offerItem;
                }
            }
        }
        Debug.LogWarning("GetFirstSpecialOfferItemByOfferID no offer with offerId = " + offerId);
        return null;
    }

    /// <summary>
    /// Collects every product whose offer_id matches, across all offers. The count is logged even
    /// when it is zero.
    /// </summary>
    public List<SpecialOfferItem> GetAllSpecialOfferItemsByOfferID(string offerId) {
        List<SpecialOfferItem> result = new List<SpecialOfferItem>();
        foreach (var offer in offers) {
            foreach (var offerItem in offer.products) {
                if (offerItem.offer_id == offerId) {
                    result.Add(offerItem);
                }
            }
        }
        Debug.LogWarning("GetAllSpecialOfferItemsByOfferID listSize = " + result.Count);
        return result;
    }

    /// <summary>
    /// Returns the offer that owns the product with this id. Null products are skipped here, unlike
    /// in the other product searches.
    /// </summary>
    public SpecialOffer GetSpecialOfferByOfferItemID(string id) {
        foreach (var offer in offers) {
            foreach (var offerItem in offer.products) {
                if (offerItem == null) {
                    continue;
                }
                if (offerItem.id == id) {
                    return offer;
                }
            }
        }
        Debug.LogWarning("GetSpecialOfferByOfferItemID no offer with apple id = " + id);
        return null;
    }

    /// <summary>
    /// MainGame.cur_offer_n is clamped to the last index and written back. For example, with 2
    /// available offers and an index of 5, it becomes 1.
    /// </summary>
    public SpecialOffer GetCurrentSpecialOffer() {
        // This local list hides the offers field. It holds only available offers of type mask 1.
        List<SpecialOffer> offers = GetAvailableSpecialOffers();
        if (offers.Count == 0) {
            return null;
        }
        if (MainGame.cur_offer_n >= offers.Count) {
            MainGame.cur_offer_n = offers.Count - 1;
        }
        return offers[MainGame.cur_offer_n];
    }

    /// <summary>
    /// Offers with fewer than 10800 seconds left are skipped. Among the rest, the one with the
    /// fewest seconds left wins. For example, offers with 2h, 5h and 8h left give the 5h offer. It
    /// returns null if none qualify.
    /// </summary>
    public static SpecialOffer GetSpecialOffersEndsSoonIn3H() {
        List<SpecialOffer> offers = GetAvailableSpecialOffers();
        SpecialOffer result = null;
        foreach (var item in offers) {
            if (item.GetSecondsLeft() < 10800) {//3600 * 3 = 3h
                continue;
            }
            if (result == null) {
                result = item;
            } else {
                if (result.GetSecondsLeft() > item.GetSecondsLeft()) {
                    result = item;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// This is a static method, so it reads MainGame.game_data.offers rather than any particular
    /// instance. type is a bit mask: an offer is kept when its type shares at least one bit with
    /// the mask and IsAvailable is true. For example, mask 1 keeps types 1 and 3 but not 2.
    /// </summary>
    public static List<SpecialOffer> GetAvailableSpecialOffers(int type) {
        List<SpecialOffer> offers = new List<SpecialOffer>();
        for (int i = 0; i < MainGame.game_data.offers.Count; i++) {
            if ((type & MainGame.game_data.offers[i].type) == 0) {
                continue;
            }
            if (MainGame.game_data.offers[i].IsAvailable()) {
                offers.Add(MainGame.game_data.offers[i]);
            }
        }
        return offers;
    }

    /// <summary>
    /// Uses mask 1, the default set shared by the current, ends-soon and availability checks.
    /// </summary>
    public static List<SpecialOffer> GetAvailableSpecialOffers() {
        return GetAvailableSpecialOffers(1);
    }

    /// <summary>
    /// Each offer id checked is logged.
    /// </summary>
    public static bool IsSpecialOfferAvailible(int so_id) {
        Debug.Log("IsSpecialOfferAvailible = " + so_id);
        List<SpecialOffer> offers = GetAvailableSpecialOffers(1);
        foreach (var offer in offers) {
            Debug.Log("IsSpecialOfferAvailible checking is = " + offer.id);
            if (offer.id == so_id) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds a clone of each data trigger to the player's ingame_trigger, but only when GetTrigger
    /// finds no match for it. The data objects themselves are never put into player state.
    /// </summary>
    public void InitAllTriggersFromData() {
        foreach (var item in all_triggers) {
            if (MainGame.player.triggers.GetTrigger(item) == null) {
                GameTrigger clone = item.Clone();
                MainGame.player.triggers.ingame_trigger.Add(clone);
            }
        }
    }

    /// <summary>
    /// Flags every item listed in a collection as collectable through GetItem. Ids missing from
    /// items are skipped after GetItem logs a warning.
    /// </summary>
    public void InitAllCollections() {
        foreach (var item in collections) {
            foreach (var itemType in item.items) {
                GameItem gameItem = GetItem(itemType);
                if (gameItem != null) {
                    gameItem.is_collectable = true;
                }
            }
        }
    }
}
