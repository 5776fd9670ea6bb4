using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

using UnityEngine;

using static GJCommons;
//using GJ_IsoEngine;
using UniSeks.Utilities;

[Serializable]
public class Player {
    public bool is_new = true; // tag for new files or old saves

    private const float PLAYER_SAVE_PERIOD = 5 * 60;//seconds
    public const int REFAST_HINT_TIMEOUT_IN_SECONDS = 10 * 60;//seconds
    public static GJIsoMap start_map;

    public static bool player_save_disabled;
    public static bool player_cloud_save_disabled;

    public int cur_storage_lvl;
    public int cur_castle_lvl;
    public int cur_chest_lvl;
    public int last_save_time;
    public string unique_id;
    public int population;
    public int prew_xp;

    public int weeks_in_row;

    public int purch_count_cri;
    public int purch_count_coin;

    public GameTriggerSystem triggers = new GameTriggerSystem();
    public List<PlayerMap> maps = new List<PlayerMap>();
    public ItemTimes items_time = new ItemTimes();
    [SerializeField]
    private GameRes res = new GameRes();
    public PlayerQuests quests = new PlayerQuests();
    public PlayerAch achievments = new PlayerAch();
    public AchievementsProgress achievment_progress = new AchievementsProgress();
    public NoBalanceQuests nb_quests = new NoBalanceQuests();
    public int cur_chest_time = 1;
    public PlayerCounters stat_counters = new PlayerCounters();

    public bool tutorial_active = true;

    private bool is_dirty;

    private float loaded_version;
    private int loaded_hash;
    private int curTimeStamp;

    public int days_in_row = 1;

    public int last_day_bonus = -1;
    public bool ref_reg = false;

    public int fortune_wheel_variant = 0;
    public int fortune_wheel_in_row = 0;

    public int sessionsCount;
    public int paymentsMade;
    public int moneySpend;

    public Dictionary<string, int> dailyExclusives;

    [System.NonSerialized]
    public int cur_level = -1;

    public string ref_password = string.Empty;
    public string ref_code = string.Empty;

    public Unistorage unistorage = new Unistorage();

    #region VO
    private int vo_countdown_timestamp;
    private int vo_fw_countdown_timestamp;
    private int vo_fw_count;
    #endregion
    public int vo_timer {
        get { return vo_countdown_timestamp; }
        set { vo_countdown_timestamp = value; }
    }
    public int vo_fw_timer {
        get { return vo_fw_countdown_timestamp; }
        set { vo_fw_countdown_timestamp = value; }
    }
    public int vo_fw_counter {
        get { return vo_fw_count; }
        set { vo_fw_count = value; }
    }


    private static String SERVER_URL = "http://billing.example/data.php";
    public UnlockedObj unloced = new UnlockedObj();
    public ArrayStorage fb_friends_playing = new ArrayStorage();
    public ArrayStorage fb_friends_invited = new ArrayStorage();
    public PlayerIncome incomes = new PlayerIncome();
    public Leaderboards leaderbords = new Leaderboards();

    public int last_payment = -1; // last paymen tick

    public List<int> days_reward = new List<int>();

    public int first_play_time = -1; // time of first play
    
    public List<int> android_local_notifs = new List<int>(); // List of android local notif ids.
    public FriendBuyRequest friends_buy_req = new FriendBuyRequest();

    public List<string> using_friends = new List<string>(); // player unique ids of using friends
    [NonSerialized]
    public List<COProduct> fasted_co = new List<COProduct>();
    public List<string> offers_bougt_list = new List<string>();

    public FBRequestsList accepted_requests = new FBRequestsList();

    // statistics
    public float last_build_version;
    public int avtofast_used;
    public int session_count;
    public int bank_tutorial;
    public int bank_first_exit;

    public List<DepCrystal> cri_deposit = new List<DepCrystal>();

    [NonSerialized]
    public Dictionary<int, int> presets_map = new Dictionary<int, int>();


    // restore game scripts from save
    public bool need_restore_gamescripts;
    public ArrayList restore_gamescriptsList;

    public Player() {

    }

    public int total_food_spent {
        get { return stat_counters.total_food_spent; }
        set { stat_counters.total_food_spent = value; }
    }
    public int total_exp_bought {
        get { return stat_counters.total_exp_bought; }
        set { stat_counters.total_exp_bought = value; }
    }

    private int GetPlayerHashCode() {

        StringBuilder sb = new StringBuilder();
        sb.Append(res.coins);
        sb.Append(",");
        sb.Append(res.cri);
        sb.Append(",");
        sb.Append(res.xp);
        sb.Append(":");
        sb.Append(res.wood);
        sb.Append(",");
        sb.Append(res.amber);
        sb.Append(",");
        sb.Append(res.food);
        sb.Append(":");
        sb.Append(cur_castle_lvl);
        sb.Append(",");
        sb.Append(cur_storage_lvl);

        return sb.ToString().GetHashCode();
    }
    public void AddUsingFriend(string str) {
        if (!using_friends.Contains(str)) {
            using_friends.Add(str);
        }
    }
    public void RemUsingFriend(string str) {
        for (int i = using_friends.Count - 1; i >= 0; --i) {
            if (using_friends[i] == str) {
                using_friends.RemoveAt(i);
            }
        }
    }

    private string GetPlayerSavingHashString() {
        int rnd1 = UnityEngine.Random.Range(100000, 99999999);
        int rnd2 = UnityEngine.Random.Range(100000, 99999999);
        int rnd3 = UnityEngine.Random.Range(100000, 99999999);

        int obfuscated_cri = res.cri ^ 232443512;
        int obfuscated_coins = res.coins ^ 298347325;

        StringBuilder save_hash = new StringBuilder();
        save_hash.Append(rnd1)
                .Append(",")
                .Append(rnd2)
                .Append(",")
                .Append(GetPlayerHashCode())
                .Append(",")
                .Append(rnd3)
                .Append(",")
                .Append(rnd3 - 654657434)
                .Append(":")
                .Append(obfuscated_cri)
                .Append(",")
                .Append(obfuscated_coins);
        return save_hash.ToString();
    }

    /// <summary>
    /// Serialization of lists of int is so complex task!
    /// </summary>
    /// <returns></returns>
    private string DayRewToStr() {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < days_reward.Count; i++) {
            if (sb.Length > 0) {
                sb.Append("?");
            }
            sb.Append(days_reward[i]);
        }

        return sb.ToString();
    }

    private void DayRewFromStr(string s) {
        days_reward.Clear();
        
        string[] ss = s.Split('?');
        for (int i = 0; i < ss.Length; i++) {
            if (ss[i].Length == 0) {
                continue;
            }
            days_reward.Add(int.Parse(ss[i]));
        }
    }
    
    public void TryGiveDayRew() {
        if (first_play_time == -1) {
            return;
        }

        int dc = (int)Mathf.Floor((GJCommon.current_timestamp - first_play_time) / (60 * 60 * 24));
        if (dc <= 0 || days_reward.Contains(dc)) {
            return;
        }

        int index = MainGame.game_data.day_reward.day_list.IndexOf(dc);
        if (index != -1) {
            days_reward.Add(dc);
            SerializeAndSave(false, SaveType.SERVER);
            WindowStacker.OpenWindow(() => {
                TryShowDayRew(index);
            });
        }
    }

    void TryShowDayRew(int index) {
        new SimpleWindow(GJL.L("DAY_REWARD_HDR"), GJL.L("DAY_REWARD_TXT"), GJL.L("DAY_REWARD_BTN"), delegate(SimpleWindow win) {
            ShowDayRew(index, win);
        });
    }

    void ShowDayRew(int index, SimpleWindow win) {
        GameRes res = MainGame.game_data.day_reward.day_reward[index];
        win.OnClosePressed();
        res.ProcessDrop();
    }



    private string UsedFriendToStr() {
        StringBuilder sb = new StringBuilder();
        foreach (string s in using_friends) {
            if (sb.Length != 0) {
                sb.Append("&");
            }
            sb.Append(s);
        }
        Debug.Log("UsedFriendToStr " + sb.ToString());
        return sb.ToString();
    }

    private string OffersBoughtToStr() {
        StringBuilder sb = new StringBuilder();
        foreach (string str in offers_bougt_list) {
            if (sb.Length != 0) {
                sb.Append("&");
            }
            sb.Append(str);
        }
        return sb.ToString();
    }

    private List<string> OffersBoughtFromStr(string str) {
        List<string> l = new List<string>();

        string[] s = str.Split('&');

        for (int i = 0; i < s.Length; ++i) {
            if (!string.IsNullOrEmpty(s[i])) {
                l.Add(s[i]);
            }
        }

        return l;
    }

    public bool Decode(object obj, bool is_main_player) {
        
        string str = obj as string;
        if (!string.IsNullOrEmpty(str)) {
            if (str[0] == '{') {
                Debug.Log("[decoding]");
                Commons.StreamingJsonDecoder decoder = new Commons.StreamingJsonDecoder();
                try {

                    ToDecode(decoder.Decode(str) as Dictionary<string, System.Object>, is_main_player);
                    return true;
                } catch (Exception e) {
                    Debug.LogError(e);
                    return false;
                }
            } else {
                Debug.LogWarning("[decoding] " + str.Substring(0, System.Math.Min(str.Length, 50)));
                return FromGJCode(str, is_main_player);
            }
        } else {
            if (obj is byte[]) {
                try {
                    FromBinary(new BinaryReader(new MemoryStream(obj as byte[])), is_main_player);
                    return true;
                } catch (Exception e) {
                    Debug.LogError(e);
                    return false;
                }
            } else {
                try {
                    ToDecode(obj as Dictionary<string, System.Object>, is_main_player);
                    return true;
                } catch (Exception e) {
                    Debug.LogError(e);
                    return false;
                }
            }
        }
    }

    public string Encode() {
        Debug.Log("[encode and serialize]");
        Commons.StreamingJsonEncoder encoder = new Commons.StreamingJsonEncoder();
        return encoder.Encode(ToEncode());
    }

    const ushort CURRENT_VERSION = 2;
    const int VERSION_XOR = 9328749;
    const int MAIN_XOR_ADD = 12439521;

    private byte[] ToBinary() {
        Debug.Log("[encode and serialize] Prepearing data structures to encode binary ...");
        MemoryStream ms = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(ms)) {
            writer.Write(5); // not used

            writer.Write(CURRENT_VERSION);

            writer.Write(GJCommon.current_timestamp);
            writer.Write(MainGame.cfg.build_ver);

            byte flags = 0;
            if (vo_countdown_timestamp > 0) flags |= 1 << 0;
            if (fb_friends_invited.items.Count > 0) flags |= 1 << 1;
            if (fb_friends_playing.items.Count > 0) flags |= 1 << 2;
            if (items_time.NeedSave()) flags |= 1 << 3;
            if (offers_bougt_list.Count > 0) flags |= 1 << 4;
            if (leaderbords.NeedSave()) flags |= 1 << 5;
            if (friends_buy_req.NeedSave()) flags |= 1 << 6;
            if (using_friends.Count > 0) flags |= 1 << 7;
            writer.Write(flags);

            if (vo_countdown_timestamp > 0) writer.Write(vo_countdown_timestamp);
            if (fb_friends_invited.items.Count > 0) {
                var items = fb_friends_invited.items;
                writer.Write((short) items.Count);
                for (int i = 0, cnt = items.Count; i < cnt; ++i)
                    writer.Write(items[i]);
            }
            if (fb_friends_playing.items.Count > 0) {
                var items = fb_friends_playing.items;
                writer.Write((short) items.Count);
                for (int i = 0, cnt = items.Count; i < cnt; ++i)
                    writer.Write(items[i]);
            }
            if (items_time.NeedSave()) items_time.ToBinary(writer);
            if (offers_bougt_list.Count > 0) {
                writer.Write((short) offers_bougt_list.Count);
                for (int i = 0, cnt = offers_bougt_list.Count; i < cnt; ++i)
                    writer.Write(offers_bougt_list[i]);
            }
            if (leaderbords.NeedSave()) leaderbords.ToBinary(writer);
            if (friends_buy_req.NeedSave()) friends_buy_req.ToBinary(writer);
            if (using_friends.Count > 0) {
                writer.Write((short) using_friends.Count);
                for (int i = 0, cnt = using_friends.Count; i < cnt; ++i)
                    writer.Write(using_friends[i]);
            }

            flags = 0;
            if (accepted_requests.NeedSave()) flags |= 1 << 0;
            if (cri_deposit.Count > 0) flags |= 1 << 1;
            if (presets_map.Count > 0) flags |= 1 << 2;
            if (android_local_notifs.Count > 0) flags |= 1 << 3;
            if (days_reward.Count > 0) flags |= 1 << 4;
            if (stat_counters.NeedSave()) flags |= 1 << 5;
            if (GameScriptEngine.running.Count > 0) flags |= 1<<6;
            if (triggers.ingame_trigger.Count > 0) flags |= 1<<7;
            writer.Write(flags);

            if (accepted_requests.NeedSave()) accepted_requests.ToBinary(writer);
            if (cri_deposit.Count > 0) {
                writer.Write((short) cri_deposit.Count);
                foreach (var p in cri_deposit)
                    p.ToBinary(writer);
            }
            if (presets_map.Count > 0) {
                writer.Write((short) presets_map.Count);
                foreach (var pair in presets_map) {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }
            }
            if (android_local_notifs.Count > 0) {
                writer.Write((short) android_local_notifs.Count);
                for (int i = 0, cnt = android_local_notifs.Count; i < cnt; ++i)
                    writer.Write(android_local_notifs[i]);
            }
            if (days_reward.Count > 0) {
                writer.Write((short) days_reward.Count);
                for (int i = 0, cnt = days_reward.Count; i < cnt; ++i)
                    writer.Write(days_reward[i]);
            }
            if (stat_counters.NeedSave()) stat_counters.ToBinary(writer);
            if (GameScriptEngine.running.Count > 0) GameScriptEngine.ToBinary(writer);
            if (triggers.ingame_trigger.Count > 0) triggers.ToBinary(writer);

            flags = 0;
            if (last_payment != -1) flags |= 1 << 0;
            if (avtofast_used != 0) flags |= 1 << 1;
            if (session_count != 0) flags |= 1 << 2;
            if (purch_count_cri != 0) flags |= 1 << 3;
            if (purch_count_coin != 0) flags |= 1 << 4;
            if (bank_tutorial != 0) flags |= 1 << 5;
            if (bank_first_exit != 0) flags |= 1 << 6;
            if (cur_storage_lvl != 0) flags |= 1 << 7;
            writer.Write(flags);
            if (last_payment != -1) writer.Write(last_payment);
            if (avtofast_used != 0) writer.Write(avtofast_used);
            if (session_count != 0) writer.Write(session_count);
            if (purch_count_cri != 0) writer.Write(purch_count_cri);
            if (purch_count_coin != 0) writer.Write(purch_count_coin);
            if (bank_tutorial != 0) writer.Write(bank_tutorial);
            if (bank_first_exit != 0) writer.Write(bank_first_exit);
            if (cur_storage_lvl != 0) writer.Write((byte) cur_storage_lvl);

            flags = 0;
            if (incomes.processed.Count > 0) flags |= 1 << 0;
            if (cur_chest_lvl != 0) flags |= 1 << 1;
            if (cur_chest_time != 1) flags |= 1 << 2;
            if (cur_castle_lvl != 0) flags |= 1 << 3;
            if (!tutorial_active) flags |= 1 << 4;
            if (population != 0) flags |= 1 << 5;
            if (achievment_progress.items.Count > 0) flags |= 1 << 6;
            writer.Write(flags);
            if (incomes.processed.Count > 0) {
                var items = new HashSet<string>(incomes.processed);
                writer.Write((short) items.Count);
                foreach (var s in items) {
                    writer.Write(s);
                }
            }
            if (cur_chest_lvl != 0) writer.Write((byte) cur_chest_lvl);
            if (cur_chest_time != 1) writer.Write(cur_chest_time);
            if (cur_castle_lvl != 0) writer.Write((byte) cur_castle_lvl);
            if (population != 0) writer.Write(population);
            if (achievment_progress.items.Count > 0) achievment_progress.ToBinary(writer);

            quests.ToBinary(writer);
            writer.Write(unique_id);
            achievments.ToBinary(writer);

            writer.Write((byte) maps.Count);
            for (int i = 0, cnt = maps.Count; i < cnt; ++i)
                maps[i].ToBinary(writer);

            if (first_play_time == -1) first_play_time = GJCommon.current_timestamp;
            writer.Write(first_play_time);
            writer.Write(last_save_time);

            if (PlayerPrefs.HasKey("fb_friends_playing"))
                PlayerPrefs.DeleteKey("fb_friends_playing");
            if (PlayerPrefs.HasKey("fb_friends_invited"))
                PlayerPrefs.DeleteKey("fb_friends_invited");
            PlayerPrefs.SetString("daily_bonuses", new StringBuilder()
                                                        .Append(days_in_row)
                                                        .Append(";")
                                                        .Append(weeks_in_row)
                                                        .Append(";")
                                                        .Append(last_day_bonus)
                                                        .Append(";")
                                                        .Append(fortune_wheel_variant)
                                                        .Append(";")
                                                        .Append(fortune_wheel_in_row)
                                                        .Append(";")
                                                        .Append(0)
                                                        .ToString());
            PlayerPrefs.SetString("ref_password", ref_password);
            PlayerPrefs.SetString("ref_code", ref_code);
            PlayerPrefs.SetString("ref_reg", ref_reg ? "1" : "0");

            StringBuilder nb_quest_str = new StringBuilder();
            nb_quests.ToGJCode(nb_quest_str);
            PlayerPrefs.SetString("nb_quests", nb_quest_str.ToString());

            // serialize these params for save loading correction
            int xorn = UnityEngine.Random.Range(1111117, 999999999);
            int obfuscatedVersionNumber = (int) (AssetsVer.BUILD_VERSION * 1000);
            obfuscatedVersionNumber ^= VERSION_XOR;


            writer.Write(GetPlayerSavingHashString());
            writer.Write(obfuscatedVersionNumber);
            writer.Write(xorn);


            res.ToBinary(writer);

            flags = 0;
            if (!String.IsNullOrEmpty(unistorage.GetValue("free_spins"))) flags |= 1 << 0;
            if (!String.IsNullOrEmpty(unistorage.GetValue("shown_vo"))) flags |= 1 << 1;
            if (!String.IsNullOrEmpty(unistorage.GetValue("total_freespins"))) flags |= 1 << 2;
            if (!String.IsNullOrEmpty(unistorage.GetValue("launch_counter"))) flags |= 1 << 3;
            if (!String.IsNullOrEmpty(unistorage.GetValue("free_gift"))) flags |= 1 << 4;
            if (!String.IsNullOrEmpty(unistorage.GetValue("friends_count"))) flags |= 1 << 5;
            if (!String.IsNullOrEmpty(unistorage.GetValue("fb_have_conected"))) flags |= 1 << 6;
            if (!String.IsNullOrEmpty(unistorage.GetValue("friends_rew_stage"))) flags |= 1 << 7;
            writer.Write(flags);
            if (!String.IsNullOrEmpty(unistorage.GetValue("free_spins"))) writer.Write(unistorage.GetValue("free_spins"));
            if (!String.IsNullOrEmpty(unistorage.GetValue("shown_vo"))) writer.Write(unistorage.GetValue("shown_vo"));
            if (!String.IsNullOrEmpty(unistorage.GetValue("total_freespins"))) writer.Write(unistorage.GetValue("total_freespins"));
            if (!String.IsNullOrEmpty(unistorage.GetValue("launch_counter"))) writer.Write(unistorage.GetValue("launch_counter"));
            if (!String.IsNullOrEmpty(unistorage.GetValue("free_gift"))) writer.Write(unistorage.GetValue("free_gift"));
            if (!String.IsNullOrEmpty(unistorage.GetValue("friends_count"))) writer.Write(unistorage.GetValue("friends_count"));
            if (!String.IsNullOrEmpty(unistorage.GetValue("fb_have_conected"))) writer.Write(unistorage.GetValue("fb_have_conected"));
            if (!String.IsNullOrEmpty(unistorage.GetValue("friends_rew_stage"))) writer.Write(unistorage.GetValue("friends_rew_stage"));

            flags = 0;
            if (!String.IsNullOrEmpty(unistorage.GetValue("tw_have_conected"))) flags |= 1 << 0;
            if (!String.IsNullOrEmpty(unistorage.GetValue("packs_purchased"))) flags |= 1 << 1;
            if (vo_fw_countdown_timestamp > 0) flags |= 1 << 2;
            if (vo_fw_count > 0) flags |= 1 << 3;
            writer.Write(flags);
            if (!String.IsNullOrEmpty(unistorage.GetValue("tw_have_conected"))) writer.Write(unistorage.GetValue("tw_have_conected"));
            if (!String.IsNullOrEmpty(unistorage.GetValue("packs_purchased"))) writer.Write(unistorage.GetValue("packs_purchased"));
            if (vo_fw_countdown_timestamp > 0) writer.Write(vo_fw_countdown_timestamp);
            if (vo_fw_count > 0) writer.Write(vo_fw_count);

            Debug.Log("[encode and serialize] Data structures are ready to encode ...");
        }
        return ms.ToArray();
    }

    private Dictionary<string, object> ToEncode() {
        Debug.Log("[encode and serialize] Prepearing data structures to encode ...");
        Dictionary<string, System.Object> dict = new Dictionary<string, System.Object>();

        dict.Add("curtimestmp", GJCommon.current_timestamp);
        dict.Add("last_build_version", MainGame.cfg.build_ver);

        if (vo_countdown_timestamp > 0)
            dict.Add("vo_timer", vo_countdown_timestamp);

        // fb friends
        if (fb_friends_invited.items.Count > 0)
            dict.Add("fb_friends_invited", fb_friends_invited.items);
        if (fb_friends_playing.items.Count > 0)
            dict.Add("fb_friends_playing", fb_friends_playing.items);

        if (items_time.NeedSave())
            dict.Add("item_time", items_time.ToEncode());

        if (this.offers_bougt_list.Count > 0) {
            dict.Add("bought_offer", this.offers_bougt_list);
        }
        if (leaderbords.NeedSave()) {
            dict.Add("leaderbords", leaderbords.ToEncode());
        }

        if (friends_buy_req.NeedSave()) {
            dict.Add("friends_buy_req", friends_buy_req.ToEncode());
        }

        if (using_friends.Count > 0) {
            dict.Add("friends_used", using_friends);
        }

        if (vo_fw_countdown_timestamp > 0)
            dict.Add("vo_fw_timer", vo_fw_countdown_timestamp);
        if (vo_fw_count > 0)
            dict.Add("vo_fw_count", vo_fw_count);

        if ( this.accepted_requests.NeedSave() ) {
            dict.Add("accepted_requests", this.accepted_requests.ToEncode());
        }

        if (cri_deposit.Count > 0) {
            dict.Add("cri_deposit", DepCrystal.ToEncode(this));
        }

        if (presets_map.Count > 0) {
            dict.Add("saved_pres", new Dictionary<int, int>(presets_map));
        }

        if (android_local_notifs.Count > 0) {
            dict.Add("android_local_notif_ids", android_local_notifs);
        }

        if (days_reward.Count > 0) {
            dict.Add("day_rew", days_reward);
        }

        if (stat_counters.NeedSave()) {
            dict.Add("stat_counters", stat_counters.ToEncode());
        }

        if (GameScriptEngine.running.Count > 0) {
            dict.Add("GameScriptEngine", GameScriptEngine.ToEncode());
        }

        if (triggers.ingame_trigger.Count > 0) {
            dict.Add("triggers", triggers.ToEncode());
        }

        #region - Parameters for stat on server

        if (last_payment != -1) {
            dict.Add("last_payment", last_payment);
        }
        if (avtofast_used != 0) {
            dict.Add("avtofast_used", avtofast_used);
        }
        if (session_count != 0) {
            dict.Add("session_count", session_count);
        }
        if (purch_count_cri != 0) {
            dict.Add("purch_count_cri", purch_count_cri);
        }
        if (purch_count_coin != 0) {
            dict.Add("purch_count_coin", purch_count_coin);
        }

        if (bank_tutorial != 0) {
            dict.Add("bank_tutorial", bank_tutorial);
        }

        if (bank_first_exit != 0) {
            dict.Add("bank_first_exit", bank_first_exit);
        }

        if (cur_storage_lvl != 0) {
            dict.Add("cur_storage_lvl", cur_storage_lvl);
        }
        #endregion

        if (incomes.processed.Count > 0) {
            dict.Add("processedIncomes", new HashSet<string>(incomes.processed));
        }
        if (cur_chest_lvl != 0) {
            dict.Add("cur_chest_lvl", cur_chest_lvl);
        }
        if (cur_chest_time != 1) {
            dict.Add("cur_chest_time", cur_chest_time);
        }
        if (cur_castle_lvl != 0) {
            dict.Add("cur_castle_lvl", cur_castle_lvl);
        }
        if (!tutorial_active) {
            dict.Add("tutorial_active", string.Empty);
        }
        if (population != 0) {
            dict.Add("population", population);
        }
        if (achievment_progress.items.Count > 0) {
            dict.Add("achievment_progress", achievment_progress.ToEncode());
        }

        dict.Add("quests", quests.ToEncode());
        dict.Add("unique_id", unique_id);

        dict.Add("achievments", achievments.ToEncode());

        List<object> plist = new List<object>();
        foreach (PlayerMap m in maps) {
            plist.Add(m.ToEncode());
        }
        dict["maps"] = plist;

        if (first_play_time == -1) first_play_time = GJCommon.current_timestamp;
        dict.Add("first_play_time", first_play_time);
        dict.Add("last_save_time", last_save_time);


        if (PlayerPrefs.HasKey("fb_friends_playing")) {
            PlayerPrefs.DeleteKey("fb_friends_playing");
        }
        if (PlayerPrefs.HasKey("fb_friends_invited")) {
            PlayerPrefs.DeleteKey("fb_friends_invited");
        }

        PlayerPrefs.SetString("daily_bonuses", new StringBuilder()
                                                    .Append(days_in_row)
                                                    .Append(";")
                                                    .Append(weeks_in_row)
                                                    .Append(";")
                                                    .Append(last_day_bonus)
                                                    .Append(";")
                                                    .Append(fortune_wheel_variant)
                                                    .Append(";")
                                                    .Append(fortune_wheel_in_row)
                                                    .Append(";0")
                                                    .ToString());
        PlayerPrefs.SetString("ref_password", ref_password);
        PlayerPrefs.SetString("ref_code", ref_code);
        PlayerPrefs.SetString("ref_reg", ref_reg ? "1" : "0");

        StringBuilder nb_quest_str = new StringBuilder();
        nb_quests.ToGJCode(nb_quest_str);
        PlayerPrefs.SetString("nb_quests", nb_quest_str.ToString());

        // serialize these params for save loading correction
        int xorn = UnityEngine.Random.Range(1111117, 999999999);
        int version = (int) (AssetsVer.BUILD_VERSION * 1000);
        version ^= VERSION_XOR;

        dict.Add("playerSavingHashStr", GetPlayerSavingHashString());
        dict.Add("ver", version);
        dict.Add("xorn", xorn);

        dict.Add("res", res.ToEncode());

        if (!String.IsNullOrEmpty(unistorage.GetValue("free_spins"))) dict.Add("free_spins", unistorage.GetValue("free_spins"));
        if (!String.IsNullOrEmpty(unistorage.GetValue("shown_vo"))) dict.Add("shown_vo", unistorage.GetValue("shown_vo"));
        if (!String.IsNullOrEmpty(unistorage.GetValue("total_freespins"))) dict.Add("total_freespins", unistorage.GetValue("total_freespins"));
        if (!String.IsNullOrEmpty(unistorage.GetValue("launch_counter"))) dict.Add("launch_counter", unistorage.GetValue("launch_counter"));
        if (!String.IsNullOrEmpty(unistorage.GetValue("free_gift"))) dict.Add("free_gift", unistorage.GetValue("free_gift"));
        if (!String.IsNullOrEmpty(unistorage.GetValue("friends_count"))) dict.Add("friends_count", unistorage.GetValue("friends_count"));
        if (!String.IsNullOrEmpty(unistorage.GetValue("fb_have_conected"))) dict.Add("fb_have_conected", unistorage.GetValue("fb_have_conected"));
        if (!String.IsNullOrEmpty(unistorage.GetValue("friends_rew_stage"))) dict.Add("friends_rew_stage", unistorage.GetValue("friends_rew_stage"));

        if (!String.IsNullOrEmpty(unistorage.GetValue("tw_have_conected"))) dict.Add("tw_have_conected", unistorage.GetValue("tw_have_conected"));
        if (!String.IsNullOrEmpty(unistorage.GetValue("packs_purchased"))) dict.Add("packs_purchased", unistorage.GetValue("packs_purchased"));

        Debug.Log("[encode and serialize] Data structures are ready to encode ...");
        return dict;
    }

    /// <summary>
    /// Used in debug testkee old saves
    /// </summary>
    internal void SaveIdAndPass() {
        PlayerPrefs.SetString("ref_password", ref_password);
        PlayerPrefs.SetString("player_id", unique_id);
        PlayerPrefs.Save();
    }

    public void SaveFriendsArrays() {
        unistorage.SetValue("fb_friends_invited", fb_friends_invited.ToGJCode());
        unistorage.SetValue("fb_friends_playing", fb_friends_playing.ToGJCode());
    }

    public void FromBinary(BinaryReader reader, bool is_main_player) {

        bool have_premium = false;

        MainGame.tempPlayer = this;

        if (PlayerPrefs.HasKey("ref_password")) {
            ref_password = PlayerPrefs.GetString("ref_password");
            ref_code = PlayerPrefs.GetString("ref_code");
            ref_reg = PlayerPrefs.GetString("ref_reg") == "1";
        }

        reader.ReadInt32(); // We no use saved version! Save version mus be the same

        ushort saveVersion = reader.ReadUInt16();
        curTimeStamp = reader.ReadInt32(); // Gj cur timestamp!
        last_build_version = reader.ReadSingle();

        byte mask;
        mask = reader.ReadByte();
        if ((mask & (1 << 0)) != 0) vo_countdown_timestamp = reader.ReadInt32();
        if ((mask & (1 << 1)) != 0) {
            int cOC = reader.ReadInt16();
            for (int cI = 0; cI < cOC; cI++)
                fb_friends_invited.Add(reader.ReadString());
        }
        if ((mask & (1 << 2)) != 0) {
            int cOC = reader.ReadInt16();
            for (int cI = 0; cI < cOC; cI++)
                fb_friends_playing.Add(reader.ReadString());
        }
        if ((mask & (1 << 3)) != 0) items_time.FromBinary(reader);

        if ((mask & (1 << 4)) != 0) {
            int cOC = reader.ReadInt16();
            for (int cI = 0; cI < cOC; ++cI)
                offers_bougt_list.Add(reader.ReadString());
        }
        if ((mask & (1 << 5)) != 0)
            leaderbords.FromBinary(reader, this);
        if ((mask & (1 << 6)) != 0)
            friends_buy_req.FromBinary(reader);
        if ((mask & (1 << 7)) != 0) {
            int cOC = reader.ReadInt16();
            for (int cI = 0; cI < cOC; ++cI)
                using_friends.Add(reader.ReadString());
        }

        mask = reader.ReadByte();
        if ((mask & (1 << 0)) != 0)
            accepted_requests.FromBinary(reader);
        if ((mask & (1 << 1)) != 0) {
            int cOC = reader.ReadInt16();
            for (int cI = 0; cI < cOC; ++cI)
                cri_deposit.Add(new DepCrystal(reader));
        }
        presets_map.Clear();
        if ((mask & (1 << 2)) != 0) {
            int cOC = reader.ReadInt16();
            for (int cI = 0; cI < cOC; ++cI)
                presets_map[reader.ReadInt32()] = reader.ReadInt32();
        }
        if ((mask & (1 << 3)) != 0) {
            int cOC = reader.ReadInt16();
            for (int cI = 0; cI < cOC; ++cI)
                android_local_notifs.Add(reader.ReadInt32());
        }
        if ((mask & (1 << 4)) != 0) {
            int cOC = reader.ReadInt16();
            for (int cI = 0; cI < cOC; ++cI)
                days_reward.Add(reader.ReadInt32());
        }
        if ((mask & (1 << 5)) != 0)
            stat_counters.FromBinary(reader);
        if ((mask & (1 << 6)) != 0) {
            need_restore_gamescripts = true;
            restore_gamescriptsList = GameScriptEngine.ToArrayList(reader);
        }
        if ((mask & (1 << 7)) != 0)
            triggers.FromBinary(reader);

        mask = reader.ReadByte();
        if ((mask & (1 << 0)) != 0) last_payment = reader.ReadInt32();
        if ((mask & (1 << 1)) != 0) avtofast_used = reader.ReadInt32();
        if ((mask & (1 << 2)) != 0) session_count = reader.ReadInt32();
        if ((mask & (1 << 3)) != 0) purch_count_cri = reader.ReadInt32();
        if ((mask & (1 << 4)) != 0) purch_count_coin = reader.ReadInt32();
        if ((mask & (1 << 5)) != 0) bank_tutorial = reader.ReadInt32();
        if ((mask & (1 << 6)) != 0) bank_first_exit = reader.ReadInt32();
        if ((mask & (1 << 7)) != 0) cur_storage_lvl = reader.ReadByte();

        mask = reader.ReadByte();
        if ((mask & (1 << 0)) != 0) {
            int cOC = reader.ReadInt16();
            for (int cI = 0; cI < cOC; ++cI)
                incomes.processed.Add(reader.ReadString());
        }
        if ((mask & (1 << 1)) != 0) cur_chest_lvl = reader.ReadByte();
        if ((mask & (1 << 2)) != 0) cur_chest_time = reader.ReadInt32();
        if ((mask & (1 << 3)) != 0) cur_castle_lvl = reader.ReadByte();
        tutorial_active = (mask & (1<<4)) == 0;
        if ((mask & (1 << 5)) != 0) population = reader.ReadInt32();
        if ((mask & (1 << 6)) != 0) achievment_progress.FromBinary(reader);

        quests.FromBinary(reader);
        unique_id = reader.ReadString();

        achievments.FromBinary(reader);

        int cntCity = reader.ReadByte();
        for (int nCity = 0; nCity < cntCity; ++nCity)
            maps.Add(new PlayerMap(reader, saveVersion));

        first_play_time = reader.ReadInt32();
        last_save_time = reader.ReadInt32();

        string[] hash_arr = reader.ReadString().Split(',');
        if (hash_arr.Length > 2) {
            loaded_hash = int.Parse(hash_arr[2]);
        }

        loaded_version = ((reader.ReadInt32() ^ VERSION_XOR) / 1000f);

        reader.ReadInt32();

        if (saveVersion == 1) {
            byte[] availableBytes = reader.ReadBytes((int) (reader.BaseStream.Length - reader.BaseStream.Position));

            for (int resLtpNum = 0; ; resLtpNum++) {
                // Each try reads one more id/count pair (8 bytes). Once those alone pass the data,
                // no try is left that can fit, so the load fails.
                if (resLtpNum * 8 > availableBytes.Length)
                    throw new Exception("No layout fits the resource block");
                BinaryReader resLtpReader = new BinaryReader(new MemoryStream(availableBytes));
                try {
                    res = new GameRes(resLtpReader, saveVersion, resLtpNum);
                    mask = resLtpReader.ReadByte();
                    string str;
                    int parsed_value;
                    if ((mask & 1 << 0) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("free_spins", str);
                    }
                    if ((mask & 1 << 1) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("shown_vo", str);
                    }
                    if ((mask & 1 << 2) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("total_freespins", str);
                    }
                    if ((mask & 1 << 3) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("launch_counter", str);
                    }
                    if ((mask & 1 << 4) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("free_gift", str);
                    }
                    if ((mask & 1 << 5) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("friends_count", str);
                    }
                    if ((mask & 1 << 6) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("fb_have_conected", str);
                    }
                    if ((mask & 1 << 7) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("friends_rew_stage", str);
                    }

                    mask = resLtpReader.ReadByte();
                    if (mask > 3) {
                        throw new Exception();
                    }
                    if ((mask & 1 << 0) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("tw_have_conected", str);
                    }
                    if ((mask & 1 << 1) != 0) {
                        str = resLtpReader.ReadString();
                        if (!int.TryParse(str, out parsed_value))
                            throw new Exception();
                        unistorage.SetValue("packs_purchased", str);
                    }
                } catch {
                    continue;
                }
                if (resLtpReader.PeekChar() == -1)
                    break;
            }
        } else {
            res = new GameRes(reader, saveVersion, 0);
            mask = reader.ReadByte();

            string str;
            int parsed_value;
            if ((mask & 1 << 0) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "0";
                unistorage.SetValue("free_spins", str);
            }
            if ((mask & 1 << 1) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "0";
                unistorage.SetValue("shown_vo", str);
            }
            if ((mask & 1 << 2) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "1";
                unistorage.SetValue("total_freespins", str);
            }
            if ((mask & 1 << 3) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "0";
                unistorage.SetValue("launch_counter", str);
            }
            if ((mask & 1 << 4) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "0";
                unistorage.SetValue("free_gift", str);
            }
            if ((mask & 1 << 5) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "0";
                unistorage.SetValue("friends_count", str);
            }
            if ((mask & 1 << 6) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "0";
                unistorage.SetValue("fb_have_conected", str);
            }
            if ((mask & 1 << 7) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "0";
                unistorage.SetValue("friends_rew_stage", str);
            }

            mask = reader.ReadByte();
            if ((mask & 1 << 0) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "0";
                unistorage.SetValue("tw_have_conected", str);
            }
            if ((mask & 1 << 1) != 0) {
                str = reader.ReadString();
                if (!int.TryParse(str, out parsed_value)) str = "0";
                unistorage.SetValue("packs_purchased", str);
            }
            if ((mask & 1 << 2) != 0) vo_fw_countdown_timestamp = reader.ReadInt32();
            if ((mask & 1 << 3) != 0) vo_fw_count = reader.ReadInt32();
        }

        if (reader.PeekChar() != -1) {
            MainGame.RefFactory.SendException("Error in parsing binary save, something left");
        }

        if (is_main_player) {
            if (PlayerPrefs.HasKey("daily_bonuses")) {
                string daw;
                daw = PlayerPrefs.GetString("daily_bonuses");
                string[] sarr = daw.Split(';');
                if (sarr.Length == 6) {
                    days_in_row = int.Parse(sarr[0]);
                    weeks_in_row = int.Parse(sarr[1]);
                    last_day_bonus = int.Parse(sarr[2]);
                    fortune_wheel_variant = int.Parse(sarr[3]);
                    fortune_wheel_in_row = int.Parse(sarr[4]);
                    if (sarr[5] == "1" && !have_premium) {
                        unistorage.SetValue("free_spins", "1");
                    }
                } else {
                    Debug.Log("Error parsing day and weeks str = " + daw);
                }
            }

            if (PlayerPrefs.HasKey("fb_friends_playing")) /*Old fb ids*/ {
                fb_friends_playing.AddFromGJCode(PlayerPrefs.GetString("fb_friends_playing"));
            }
            if (PlayerPrefs.HasKey("fb_friends_invited")) /*Old fb ids*/ {
                fb_friends_invited.AddFromGJCode(PlayerPrefs.GetString("fb_friends_invited"));
            }

            Debug.Log("FB friends stats: playing=" + fb_friends_playing.GetCount() + ", invited=" + fb_friends_invited.GetCount());

            if (PlayerPrefs.HasKey("benchmark_fps")) {
                MainGame.prefs.ProcessBenchmarkFPS(PlayerPrefs.GetFloat("benchmark_fps"));
            }
        }
        if (PlayerPrefs.HasKey("player_id")) {
            unique_id = PlayerPrefs.GetString("player_id");
        }
        if (PlayerPrefs.HasKey("nb_quests")) {
            nb_quests.FromGJCode(PlayerPrefs.GetString("nb_quests"));
        }
    }
    public void ToDecode(Dictionary<string, System.Object> table, bool is_main_player) {
        bool have_premium = false;

        MainGame.tempPlayer = this;

        if (PlayerPrefs.HasKey("ref_password")) {
            ref_password = PlayerPrefs.GetString("ref_password");
            ref_code = PlayerPrefs.GetString("ref_code");
            ref_reg = PlayerPrefs.GetString("ref_reg") == "1";
        }

        if (table.ContainsKey("curtimestmp")) {
            curTimeStamp = table.GetInt("curtimestmp");
        }

        fb_friends_invited.AddRange(table.GetArray("fb_friends_invited"));
        fb_friends_playing.AddRange(table.GetArray("fb_friends_playing"));

        last_build_version = table.GetFloat("last_build_version");

        items_time.ToDecode(table.GetDict("item_time"));

        System.Collections.ArrayList l = table.GetArray("bought_offer");
        if (l != null) {
            foreach (string str in l) {
                offers_bougt_list.Add(str);
            }
        }

        if (table.ContainsKey("leaderbords")) {
            leaderbords.ToDecode(table.GetDict("leaderbords"), this);
        }

        friends_buy_req.ToDecode(table.GetDict("friends_buy_req"));

        l = table.GetArray("friends_used");
        if (l != null) {
            foreach (string str in l) {
                using_friends.Add(str);
            }
        }
        accepted_requests.ToDecode(table.GetArray("accepted_requests"));

        DepCrystal.ToDecode(table.GetArray("cri_deposit"), this);

        presets_map.Clear();
        if (table.ContainsKey("saved_pres")) {
            Dictionary<string, int> dct = table.GetDictionaryInt("saved_pres");
            if (dct != null) {
                foreach (KeyValuePair<string, int> pair in dct) {
                    presets_map[Convert.ToInt32(pair.Key)] = pair.Value;
                }
            }
        }

        if ((l = table.GetArray("android_local_notif_ids")) != null) {
            foreach (double d in l) {
                android_local_notifs.Add(Convert.ToInt32(d));
            }
        }

        if ((l = table.GetArray("day_rew")) != null) {
            foreach (double d in l) {
                days_reward.Add(Convert.ToInt32(d));
            }
        }

        if ((l = table.GetArray("processedIncomes")) != null) {
            foreach (string str in l) {
                incomes.processed.Add(str);
            }
        }

        if (table.ContainsKey("vo_timer")) {
            vo_countdown_timestamp = table.GetInt("vo_timer");
        }

        // "vo_fw_timer":1,"vo_fw_count":0
        if (table.ContainsKey("vo_fw_timer")) {
            vo_fw_timer = table.GetInt("vo_fw_timer");
        }
        if (table.ContainsKey("vo_fw_count")) {
            vo_fw_count = table.GetInt("vo_fw_count");
        }

        ArrayList d_maps = table.GetArray("maps");
        if (d_maps != null) {
            foreach (Dictionary<string, System.Object> map_data in d_maps) {
                maps.Add(new PlayerMap(map_data));
            }
        }


        quests.ToDecode(table.GetDict("quests"), this);
        stat_counters.ToDecode(table.GetDict("stat_counters"));

        need_restore_gamescripts = table.ContainsKey("GameScriptEngine");
        restore_gamescriptsList = table.GetArray("GameScriptEngine");

        triggers.ToDecode(table.GetDict("triggers"));

        unique_id = table.GetString("unique_id");

        achievments.ToDecode(table.GetDict("achievments"), this);
        achievment_progress.ToDecode(table.GetArray("achievment_progress"));

        first_play_time = table.GetInt("first_play_time", first_play_time);
        last_payment = table.GetInt("last_payment", last_payment);
        avtofast_used = table.GetInt("avtofast_used", avtofast_used);
        session_count = table.GetInt("session_count", session_count);
        purch_count_cri = table.GetInt("purch_count_cri", purch_count_cri);
        purch_count_coin = table.GetInt("purch_count_coin", purch_count_coin);
        bank_tutorial = table.GetInt("bank_tutorial", bank_tutorial);
        bank_first_exit = table.GetInt("bank_first_exit", bank_first_exit);
        cur_storage_lvl = table.GetInt("cur_storage_lvl", cur_storage_lvl);
        last_save_time = table.GetInt("last_save_time", last_save_time);
        cur_chest_lvl = table.GetInt("cur_chest_lvl", cur_chest_lvl);
        cur_chest_time = table.GetInt("cur_chest_time", cur_chest_time);
        cur_castle_lvl = table.GetInt("cur_castle_lvl", cur_castle_lvl);

        tutorial_active = !table.ContainsKey("tutorial_active");

        population = table.GetInt("population", population);

        string[] hash_arr = table.GetString("playerSavingHashStr").Split(',');
        if (hash_arr.Length > 2) {
            loaded_hash = int.Parse(hash_arr[2]);
        }

        loaded_version = ((table.GetInt("ver") ^ VERSION_XOR) / 1000f);

        res = new GameRes(table.GetDict("res"));

        if (table.ContainsKey("free_spins")) unistorage.SetValue("free_spins", table.GetString("free_spins"));
        if (table.ContainsKey("shown_vo")) unistorage.SetValue("shown_vo", table.GetString("shown_vo"));
        if (table.ContainsKey("total_freespins")) {
            if (table.GetString("total_freespins") == "0") {
                unistorage.SetValue("total_freespins", "1");
            } else {
                unistorage.SetValue("total_freespins", table.GetString("total_freespins"));
            }
        }
        if (table.ContainsKey("launch_counter")) unistorage.SetValue("launch_counter", table.GetString("launch_counter"));
        if (table.ContainsKey("free_gift")) unistorage.SetValue("free_gift", table.GetString("free_gift"));
        if (table.ContainsKey("friends_count")) unistorage.SetValue("friends_count", table.GetString("friends_count"));
        if (table.ContainsKey("fb_have_conected")) unistorage.SetValue("fb_have_conected", table.GetString("fb_have_conected"));
        if (table.ContainsKey("friends_rew_stage")) unistorage.SetValue("friends_rew_stage", table.GetString("friends_rew_stage"));

        if (table.ContainsKey("tw_have_conected")) unistorage.SetValue("tw_have_conected", table.GetString("tw_have_conected"));
        if (table.ContainsKey("packs_purchased")) unistorage.SetValue("packs_purchased", table.GetString("packs_purchased"));

        if (is_main_player) {
            if (PlayerPrefs.HasKey("daily_bonuses")) {
                string daw;
                daw = PlayerPrefs.GetString("daily_bonuses");
                string[] sarr = daw.Split(';');
                if (sarr.Length == 6) {
                    days_in_row = int.Parse(sarr[0]);
                    weeks_in_row = int.Parse(sarr[1]);
                    last_day_bonus = int.Parse(sarr[2]);
                    fortune_wheel_variant = int.Parse(sarr[3]);
                    fortune_wheel_in_row = int.Parse(sarr[4]);
                    if (sarr[5] == "1" && !have_premium) {
                        unistorage.SetValue("free_spins", "1");
                    }
                } else {
                    Debug.Log("Error parsing day and weeks str = " + daw);
                }
            }

            if (PlayerPrefs.HasKey("fb_friends_playing")) /*Old fb ids*/ {
                fb_friends_playing.AddFromGJCode(PlayerPrefs.GetString("fb_friends_playing"));
            }
            if (PlayerPrefs.HasKey("fb_friends_invited")) /*Old fb ids*/ {
                fb_friends_invited.AddFromGJCode(PlayerPrefs.GetString("fb_friends_invited"));
            }

            Debug.Log("FB friends stats: playing=" + fb_friends_playing.GetCount() + ", invited=" + fb_friends_invited.GetCount());

            if (PlayerPrefs.HasKey("benchmark_fps")) {
                MainGame.prefs.ProcessBenchmarkFPS(PlayerPrefs.GetFloat("benchmark_fps"));
            }
        }
        if (PlayerPrefs.HasKey("player_id")) {
            unique_id = PlayerPrefs.GetString("player_id");
        }
        if (PlayerPrefs.HasKey("nb_quests")) {
            nb_quests.FromGJCode(PlayerPrefs.GetString("nb_quests"));
        }
    }

    public bool FromGJCode(string input, bool is_main_player) {

        Debug.Log("=============== PLAYER LOAD ===============");

        string mapstr = string.Empty;
        int ver = 0;
        bool have_premium = false;

        int fields_count = 24;

        MainGame.tempPlayer = this;

        if (PlayerPrefs.HasKey("ref_password")) {
            ref_password = PlayerPrefs.GetString("ref_password");
            ref_code = PlayerPrefs.GetString("ref_code");
            ref_reg = PlayerPrefs.GetString("ref_reg") == "1";
        }

        string[] ss = input.Split(';');

        if (ss.Length != fields_count) {
            return false;
        }

        string[] map_arr = ss[0].Split('@');
        for (int i = 0; i < map_arr.Length; i++) {
            if (map_arr[i].Length == 0) {
                return false;
            }

            if (!PlayerMap.FromGJCode(map_arr[i], maps)) {
                return false;
            }
        }

        mapstr = ss[1];
        if (!quests.FromGJCode(ss[2], this)) {
            return false;
        }
        cur_storage_lvl = int.Parse(ss[3]);
        last_save_time = int.Parse(ss[4]);
        cur_chest_lvl = int.Parse(ss[5]);
        cur_chest_time = int.Parse(ss[6]);
        cur_castle_lvl = int.Parse(ss[7]);
        stat_counters.FromGJCode(ss[8]);

        need_restore_gamescripts = true;
        MainGame.restore_gamescripts = ss[9];

        if (!triggers.FromGJCode(ss[10])) {
            return false;
        }
        unique_id = ss[11];
        tutorial_active = ss[13] == "1";
        population = int.Parse(ss[14]);
        if (!achievments.FromGJCode(ss[15], this)) {
            return false;
        }
        if (!achievment_progress.FromGJCode(ss[16])) {
            return false;
        }

        string[] hash_arr = ss[17].Split(',');
        if (hash_arr.Length > 2) {
            loaded_hash = int.Parse(hash_arr[2]);
        }
        loaded_version = ((int.Parse(ss[18]) ^ VERSION_XOR) / 1000f);
        ver = int.Parse(ss[19]) + MAIN_XOR_ADD;
        unistorage.FromGJCode(ss[23]);
        string playstr = unistorage.GetValue("fb_friends_playing");
        if (playstr != string.Empty) {
            fb_friends_playing.FromGJCode(playstr);
        }

        items_time.FromGJCode(unistorage.GetValueOrDefault("item_time", string.Empty));
        leaderbords.FromGJCode(unistorage.GetValueOrDefault("leaderboard", string.Empty), this);

        friends_buy_req.FromGJCode(unistorage.GetValueOrDefault("friends_buy_req", string.Empty));

        first_play_time = int.Parse(unistorage.GetValueOrDefault("first_play_2", "-1"));
        session_count = unistorage.GetIntValueOrDefault("session_count", 0);

        offers_bougt_list = OffersBoughtFromStr(unistorage.GetValueOrDefault("bought_offer", string.Empty));

        avtofast_used = unistorage.GetIntValueOrDefault("avtofast_used", 0);

        purch_count_cri = unistorage.GetIntValueOrDefault("purch_count_cri", 0);
        DepCrystal.FromGJCodeToList(unistorage.GetValueOrDefault("cri_deposit", string.Empty), this);
        purch_count_coin = unistorage.GetIntValueOrDefault("purch_count_coin", 0);


        bank_tutorial = unistorage.GetIntValueOrDefault("bank_tutorial", 0);
        bank_first_exit = unistorage.GetIntValueOrDefault("banck_exit", 0);

        accepted_requests.FromGJCode(unistorage.GetValueOrDefault("accepted_requests", string.Empty));

        DayRewFromStr(unistorage.GetValueOrDefault("day_rew", string.Empty));

        presets_map.Clear();
        string empty_str = unistorage.GetValueOrDefault("saved_pres", string.Empty);
        if (!string.IsNullOrEmpty(empty_str)) {
            string[] ss1 = empty_str.Split('~');
            string[] keys = ss1[0].Split('|');
            string[] values = ss1[1].Split('|');
            for (int i = 0; i < keys.Length; i++) {
                if (keys[i] == string.Empty) {
                    continue;
                }
                presets_map[int.Parse(keys[i])] = int.Parse(values[i]);
            }
        }

        last_build_version = float.Parse(unistorage.GetValueOrDefault("last_build_version", MainGame.cfg.build_ver + ""));

        playstr = unistorage.GetValue("fb_friends_invited");
        if (playstr != string.Empty) {
            fb_friends_invited.FromGJCode(playstr);
        }

        last_payment = int.Parse(unistorage.GetValueOrDefault("last_payment", "-1"));

        string[] notif_arr = unistorage.GetValueOrDefault("notifs_ids", string.Empty).Split('|');
        android_local_notifs.Clear();
        foreach (string s in notif_arr) {
            if (s == string.Empty) continue;
            android_local_notifs.Add(int.Parse(s));
        }

        string[] ss_friends = unistorage.GetValueOrDefault("friends_used", string.Empty).Split('&');
        Debug.Log("friends_used: " + unistorage.GetValueOrDefault("friends_used", string.Empty));
        using_friends.Clear();
        foreach (string s in ss_friends) {
            if (s == string.Empty) continue;
            using_friends.Add(s);
        }

        have_premium = true;

        if (!res.FromGJCode(mapstr, ver)) {
            return false;
        }

        // fix kniks for 5080
        if (res.cri >= 1000000) {
            res.coins = res.xp = res.wood = res.food = res.ore = res.amber = res.cri = 0;
            return false;
        }

        if (is_main_player) {
            if (PlayerPrefs.HasKey("daily_bonuses")) {
                string daw;
                daw = PlayerPrefs.GetString("daily_bonuses");
                string[] sarr = daw.Split(';');
                if (sarr.Length == 6) {
                    days_in_row = int.Parse(sarr[0]);
                    weeks_in_row = int.Parse(sarr[1]);
                    last_day_bonus = int.Parse(sarr[2]);
                    fortune_wheel_variant = int.Parse(sarr[3]);
                    fortune_wheel_in_row = int.Parse(sarr[4]);
                    if (sarr[5] == "1" && !have_premium) {
                        unistorage.SetValue("free_spins", "1");
                    }
                } else {
                    Debug.Log("Error parsing day and weeks str = " + daw);
                }
            }

            if (PlayerPrefs.HasKey("fb_friends_playing")) /*Old fb ids*/ {
                fb_friends_playing.AddFromGJCode(PlayerPrefs.GetString("fb_friends_playing"));
            }
            if (PlayerPrefs.HasKey("fb_friends_invited")) /*Old fb ids*/ {
                fb_friends_invited.AddFromGJCode(PlayerPrefs.GetString("fb_friends_invited"));
            }

            Debug.Log("FB friends stats: playing=" + fb_friends_playing.GetCount() + ", invited=" + fb_friends_invited.GetCount());

            if (PlayerPrefs.HasKey("benchmark_fps")) {
                MainGame.prefs.ProcessBenchmarkFPS(PlayerPrefs.GetFloat("benchmark_fps"));
            }
        }
        if (PlayerPrefs.HasKey("player_id")) {
            unique_id = PlayerPrefs.GetString("player_id");
        }
        if (PlayerPrefs.HasKey("nb_quests")) {
            nb_quests.FromGJCode(PlayerPrefs.GetString("nb_quests"));
        }

        Debug.Log("Player short id: " + GetShortUniqueID());

        return true;
    }

    public int CalculateNewInstalledFriends() {
        List<string> l = new List<string>();

        foreach (string fr in fb_friends_invited.items) {
            if (fb_friends_playing.Contains(fr)) {
                l.Add(fr);
            }
        }

        foreach (string s in l) {
            fb_friends_invited.Remove(s);
        }

        SaveFriendsArrays();

        return l.Count;
    }

    public int GetBoughtOfferCount(string off_id) {
        int matches = 0;
        foreach (string b_id in this.offers_bougt_list) {
            if (b_id == off_id) {
                matches++;
            }
        }
        return matches;
    }

    public void SetDirty() {
        is_dirty = true;
    }

    public void IsChestLevelUp(int prev_pop) {
        TryNewChestLvl();
        int new_chest_lvl = GetChestLvlByPop(prev_pop);
        if (cur_chest_lvl > new_chest_lvl) {
            cur_chest_time = GJCommon.current_timestamp - castle_chest.time - 1000000; // need to gived income
            WindowStacker.OpenWindow(ChestUpDialog.ShowDialog);
            SetDirty();
        }
    }

    public void TryNewChestLvl() {
        int cur_pop = population;
        int cur_lvl = 0;
        foreach (var cur_check in MainGame.game_data.chest_levels) {
            if (cur_check.need_pop > cur_pop) {
                cur_chest_lvl = cur_lvl - 1;
                return;
            }
            cur_lvl++;
        }
        cur_chest_lvl = cur_lvl - 1;
    }

    private int GetChestLvlByPop(int pop) {
        int cur_lvl = 0;

        foreach (var cur_check in MainGame.game_data.chest_levels) {
            if (cur_check.need_pop > pop) {
                return cur_lvl - 1;
            }
            cur_lvl++;
        }
        return cur_lvl - 1;
    }

    public bool is_tax_ready {
        get { return (GJCommon.current_timestamp - cur_chest_time) > MainGame.game_data.chest_levels[cur_chest_lvl].time; }
    }

    public string AutoUpdateTaxCollectTime() {
        if (!is_tax_ready) {
            return GJL.L("CBOOK_TIME_TO_GOLD") + " " + GJL.L(GameGUI.FormatTime(GetSecondsToNextTax() + 1));
        }
        return GJL.L("CBOOK_TIME_IS_GOLD");
    }

    public int GetSecondsToNextTax() {
        int cur_ts = GJCommon.current_timestamp;

        if (cur_ts < cur_chest_time) {
            cur_chest_time = cur_ts; // fast fix time switch in Android D:
        }

        int s_left = (MainGame.game_data.chest_levels[cur_chest_lvl].time) - (cur_ts - cur_chest_time);

        return s_left;
    }

    public int tax_value {
        get {
            int cur_ts = GJCommon.current_timestamp;
            if (this.cur_chest_time > cur_ts) {
                this.cur_chest_time = cur_ts; // fast fix time switch in Android D:
            }


            float ratio = ((cur_ts - cur_chest_time) > castle_chest.time ? 1.0f : (((cur_ts - cur_chest_time) * 1.0f) / castle_chest.time));
            return (int) Mathf.Floor(ratio * castle_chest.income.coins);
        }
    }

    public void CollectTax() {
        int collected_tax = tax_value;
        coins += collected_tax;

        if (collected_tax == castle_chest.income.coins) {
            castle_chest.dop_income.ProcessDrop(0.0f, 0.0f);
            quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_TAX, -1);
        }

        cur_chest_time = GJCommon.current_timestamp;
        GameGUI.UpdateHeaderStats();
        TryNewChestLvl();
        SetDirty();
    }

    public TaxInfo castle_chest {
        get {
            return MainGame.game_data.chest_levels[cur_chest_lvl];
        }
    }

    public StorageLevel GentNextStorageLvl() {
        int next_stor_lvl = cur_storage_lvl + 1;
        if (MainGame.game_data.storage_levels.Count <= next_stor_lvl) {
            return null;
        }
        return MainGame.game_data.storage_levels[next_stor_lvl];
    }

    public TaxInfo castle_next_chest {
        get {
            if (MainGame.game_data.chest_levels.Count > cur_chest_lvl + 1) {
                return MainGame.game_data.chest_levels[cur_chest_lvl + 1];
            }
            return castle_chest;
        }
    }

    public TaxInfo castle_prev_chest {
        get {
            if (cur_chest_lvl > 0) {
                return MainGame.game_data.chest_levels[cur_chest_lvl - 1];
            }
            return castle_chest;
        }
    }

    public PlayerMap GetCurrentMap() {
        if (maps.Count == 0) {
            return null;
        }
        return maps[0];
    }

    public void LoadCustomCObjs() {
        if (ExternalGFX.cobjs != null) {
            foreach (exAtlas at in ExternalGFX.cobjs) {
                if (at == null) {
                    continue;
                }
                Debug.Log("Load custom CObjs: " + at.texture.name);
                GJIsoPack.InitSpriteAtlas("cobjs_u_" + at.texture.name, at);
            }
        }
    }

    public void UpdateBonusCounters() {
        int cur_day = GJCommon.GetYearDay();

        if (last_day_bonus <= 0) {
            last_day_bonus = GJCommon.GetYearDay();
            days_in_row = 1;
            weeks_in_row = 0;
            MainGame.show_daily_bonus = true;
        } else {
            int diff_days = cur_day - last_day_bonus;
            if (diff_days == 1) {
                days_in_row++;
                MainGame.show_daily_bonus = true;
            } else if (diff_days > 1) {
                days_in_row = 1;
                MainGame.show_daily_bonus = true;
            }
            if (diff_days >= 1) {
                MainGame.player.unistorage.SetValue("free_spins", MainGame.player.unistorage.GetIntValueOrDefault("total_freespins", 1) + "");
                MainGame.player.unistorage.SetValue("free_gift", 0 + "");

                fortune_wheel_in_row = 0;
                fortune_wheel_variant = RollRandomFortuneWheelVariantN();
            }
            last_day_bonus = GJCommon.GetYearDay();
        }
        if (MainGame.show_daily_bonus) unistorage.SetValue("shown_vo", "0");
    }

    public void InitMap(PlayerMap map_to, GJIsoMap map_from) {
        map_to.CreateFromIsoMap(map_from);
        map_to.InitMap();
    }

    public void CreatePlayer() {
        last_save_time = GJCommon.current_timestamp;

        Debug.Log("Start loading map");
        start_map = GJCommons.LoadResource<GJIsoMap>("GJ_Iso_Maps/map1");
        Debug.Log("Stop loading map");

        maps.Add(new PlayerMap());

        LoadCustomCObjs();

        GJIsoEngineBase.InitSpritePacks(start_map.pack_names);

        Debug.Log("Start load default player");
        LoadDefaultPlayer();
        Debug.Log("Stop load default player");

        InitMap(GetCurrentMap(), start_map);
        Debug.Log("Stop init map");

        GenerateUniqueID();

        unistorage.SetValue("free_spins", "1");
        unistorage.SetValue("shown_vo", "0");

        if (MainGame.cfg.test_server) {
            cri = 50000;
            MainGame.player.AddRes(new GameRes(1048, 50), false);
            MainGame.player.AddRes(new GameRes(1050, 50), false);
        }

        if (MainGame.cfg.test_server)
            if (MainGame.cfg.skip_3_lvl)
                xp = 299;

        GJStats.LogCustomEvent("General:Install");
    }

    private void LoadDefaultPlayer() {
        res.Add(MainGame.game_data.start_res);
    }
    #region Players Resource Existances
    public int coins {
        get { return res.coins; }
        set { res.coins = value; }
    }

    public int cri {
        get { return res.cri; }
        set { res.cri = value; }
    }

    public int wood {
        get { return res.wood; }
        set { res.wood = value; }
    }

    public int amber {
        get { return res.amber; }
        set { res.amber = value; }
    }

    public int ore {
        get { return res.ore; }
        set { res.ore = value; }
    }

    public int food {
        get { return res.food; }
        set { res.food = value; }
    }

    public int xp {
        get { return res.xp; }
        set { res.xp = value; }
    }
    
    public int level {
        get { return MainGame.game_data.GetLevelFromXP(res.xp); }
    }

    public void OnPopulationChange() {
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_POPULATION, 1);
        GameGUI.UpdateHeaderStats();
    }

    public void RecalcPopulation() {
        population = GetCurrentMap().GetPopulation();
    }

    #endregion

    private void OnStorageOverload(Action on_take_func, Action on_close) {
        GetOverStorageDlg.Show(on_take_func, on_close);
    }

    private void OnStorageOverload() {
        OnStorageOverload(null, null);
    }

    public CityObject PlaceMovingObject(int obj_id, Vector2 pos) {
        return GetCurrentMap().PlaceMovingObject(obj_id, pos, -1);
    }

    public void PlaceObject(int obj_id, Vector2 pos) {
        CityObjectData t = MainGame.game_data.GetCOD(obj_id);
        GetCurrentMap().PlaceBuilding(t, pos);
    }

    public void PlaceObjectForBuild(int obj_id, Vector2 pos) {
        Debug.Log("PlaceObjectForBuild id = " + obj_id);
        CityObjectData t = MainGame.game_data.GetCOD(obj_id);
        Debug.Log("PlaceObjectForBuild data id = " + t.all_id);
        GetCurrentMap().PlaceBuilding(t, pos, false);
    }

    public void CancelObjectForBuild() {
        if (MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_BUILDING) ||
            MainGame.IfGlobalStateIs(MainGame.GSTATE_INV_BUILDING)) {
            this.FinishObjectForBuild(false); // kill floating city object
        } else if (MainGame.IfGlobalStateIs(MainGame.GSTATE_MAP_EDITING)) { // cancel move in progress
            FinishObjectForMove(false);
            MainGame.build_from_inventory = false;
        }
    }

    public GameRes resources {
        get {
            return res;
        }
    }

    /// <summary>
    ///  Save player state server&local
    /// </summary>
    public void SerializeAndSave(bool can_save_to_cloud, SaveType saveType) {
        SerializeAndSave(can_save_to_cloud, null, saveType);
    }

    public void SerializeAndSave(bool can_save_to_cloud, System.Action callback, SaveType saveType) {
        if (MainGame.game_starting || player_save_disabled || MainGame.player.tutorial_active) {
            return;
        }
        last_save_time = GJCommon.GetNowTimestamp();

        Debug.Log("### SerializeAndSave");
        byte[] str = ToBinary();

        if (((byte)saveType & (byte)SaveType.LOCAL) == (byte)SaveType.LOCAL) {
            MainGame.instance.saveManager.SaveToFile(str, true);
        }
        if (((byte)saveType & (byte)SaveType.SERVER) == (byte)SaveType.SERVER) {
            MainGame.instance.saveManager.SaveToFile(str, false);
        }

        is_dirty = false;

        string local_str = null;
        local_str = Encode();

        if (!player_cloud_save_disabled && can_save_to_cloud) {
            if (String.IsNullOrEmpty(local_str)) {
                local_str = Encode();
            }

            MainGame.RefFactory.StoragePut(CloudStorage.GetMyLocalStorageData(local_str), null);
        }

        PlayerPrefs.SetString("player_id", unique_id);
        PlayerPrefs.SetString("player_short_id", ConvertToShortID(unique_id));

        if (callback != null) {
            callback();
        }
    }

    public void SerializeAndSave(SaveType saveType = SaveType.LOCAL) {
        SerializeAndSave(true, saveType);
    }

    public void SerializeAndSave(System.Action callback) {
        SerializeAndSave(true, callback, SaveType.LOCAL);
    }

    public static Player DeserializeAndLoad(bool is_main_player) {

        Dictionary<string, object> root_node = MainGame.instance.saveManager.GetSave();
        if (root_node == null) {
            return null;
        }

        Player last = null;
        Player temp;
        string lastKey = string.Empty;
        foreach (KeyValuePair<string, object> kvp in root_node) {
            temp = new Player();
            if (kvp.Value != null && temp.Decode(kvp.Value, is_main_player)) {
                temp.is_new = false;
                if (last != null) {
                    if (!last.isBetter(temp)) {
                        last = temp;
                        lastKey = kvp.Key;
                    }
                } else {
                    last = temp;
                    lastKey = kvp.Key;
                }
            } else {
                Debug.LogError("Player load failed at " + kvp.Key + " " + (kvp.Value == null));
            }
        }

        if (PlayerPrefs.HasKey("lastSavePathes")) {
            string lastSavePathes = PlayerPrefs.GetString("lastSavePathes");
            if (!System.String.IsNullOrEmpty(lastSavePathes)) {
                string[] lastSavePathesArray = lastSavePathes.Split(new string[] { ":|:" }, System.StringSplitOptions.RemoveEmptyEntries);

                if (System.Array.IndexOf(lastSavePathesArray, lastKey) == -1) {
                    MainGame.RefFactory.SendException(string.Format("Loading save from {0}, not last save pathes {1}", lastKey, lastSavePathes));
                }
            }
        }

        if (last == null && PlayerPrefs.HasKey("lastSavePathes")) {
            MainGame.RefFactory.SendException("Couldn't load save from storage, using PlayerPrefs");
        }

        Debug.Log("Deserialize");

        return last;
    }

    private bool isBetter(Player anotherPlayer) {
        if (xp == anotherPlayer.xp) {
            return curTimeStamp >= anotherPlayer.curTimeStamp;
        }
        return xp > anotherPlayer.xp;
    }

    public void InitMapGrid() {
        foreach (PlayerMap map in maps) {
            map.InitMap();
            if (last_save_time != 0) {
                map.GenerateJunk(last_save_time);
            }
        }
    }

    #region Game Resorses
    public bool IsEnoughRes(GameRes res) {
        return this.res.IsEnough(res);
    }

    public bool IsEnoughRes(List<GameResDescription> res, CityObject co) {
        return this.res.IsEnough(res, co);
    }

    public bool IsEnoughRes(List<GameResDescription> res) {
        return this.res.IsEnough(res);
    }

    public void AddRes(GameRes res, bool show_storage_overload_dlg) {
        this.AddRes(res, show_storage_overload_dlg, false);
    }

    public void AddRes(GameRes res, bool show_storage_overload_dlg, bool check_item) {
        if (res == null) {
            Debug.LogWarning("Trying to AddRes null resource!");
            return;
        }
        if (res.SubstractToStorageCap(MainGame.player) && show_storage_overload_dlg) OnStorageOverload();

        prew_xp = xp;
        this.res.Add(res, check_item);

        res.CheckQuestAddTarget(MainGame.player);
        GameGUI.UpdateHeaderStats();
        foreach (ItemsCount itm_cnt in res.items) {
            GameItem item = MainGame.game_data.GetItem(itm_cnt.item.id);
            if (item.life_time == -1) {
                continue;
            }
            for (int i = 0; i < itm_cnt.count; i++) {
                MainGame.player.items_time.AddNewItemTime(itm_cnt.item.id);
            }
        }
        SetDirty();
    }

    public void AddResOverCap(GameRes res, bool check_item) {
        prew_xp = xp;
        this.res.Add(res, check_item);

        res.CheckQuestAddTarget(MainGame.player);
        GameGUI.UpdateHeaderStats();
        SetDirty();
    }

    public void AddResOverCap(GameRes res) {
        this.AddResOverCap(res, false);
    }

    public void AddRes(GameRes res) {
        AddRes(res, true);
    }

    public void TryStorage(GameRes res, Action on_enough_stor_func, Action on_full_stor_func, bool on_swin_close) {
        if (res.CanFitInStorage(MainGame.player)) {
            on_enough_stor_func();
        } else {
            if (on_swin_close) {
                OnStorageOverload();
                if (on_full_stor_func != null) on_full_stor_func();
            } else {
                OnStorageOverload(on_enough_stor_func, on_full_stor_func);
            }
        }
    }

    public void TryStorage(GameRes res, Action on_enough_stor_func, Action on_full_stor_func = null) {
        TryStorage(res, on_enough_stor_func, on_full_stor_func, false);
    }

    public void SpendRes(StatCriSpend pay_desc, GameRes res, Action on_enough_func, SimpleWindow win = null) {
        SpendRes(pay_desc, res, on_enough_func, true, true, new Vector2(-777, 0), null, win);
    }

    public void SpendRes(StatCriSpend pay_desc, GameRes res, Action on_enough_func, Vector2 pos) {
        SpendRes(pay_desc, res, on_enough_func, true, true, pos, null, null);
    }

    public void SpendRes(StatCriSpend pay_desc, GameRes res, Action on_enough_func, bool spend_res) {
        SpendRes(pay_desc, res, on_enough_func, spend_res, true, new Vector2(-777, 0), null, null);
    }

    public void SpendRes(StatCriSpend pay_desc, GameRes res, Action on_enough_func, bool spend_res, Vector2 pos) {
        SpendRes(pay_desc, res, on_enough_func, spend_res, true, pos, null, null);
    }

    public void SpendRes(StatCriSpend pay_desc, GameRes res, Action on_enough_func, bool spend_res, bool cross_spend_res) {
        SpendRes(pay_desc, res, on_enough_func, spend_res, cross_spend_res, new Vector2(-777, 0), null, null);
    }



    public void SpendRes(StatCriSpend pay_desc, GameRes res, Action on_enough_func,
        bool spend_res, bool cross_spend_res, Vector2 pos, Action on_cacel_, SimpleWindow win = null) {
        if (IsEnoughRes(res)) {
            if (res.IsCriOnly() && res.cri > 50) {
                if (pay_desc != null && pay_desc.classificator.Contains("buytotalfreespin")) {
                    if (spend_res) {
                        SpendRes(pay_desc, res, pos);
                    }
                    if (on_enough_func != null) {
                        on_enough_func.Invoke();
                    }
                } else {
                    if (spend_res) {
                        GameGUI.ShowSpendCriConfirm(delegate() {
                            this.SpendRes(pay_desc, res, pos);
                            if (on_enough_func != null) {
                                on_enough_func.Invoke();
                            }
                        }, on_cacel_);
                    } else {
                        if (on_enough_func != null) {
                            on_enough_func.Invoke();
                        }
                    }
                }
            } else {
                if (spend_res) {
                    SpendRes(pay_desc, res, pos);
                }
                if (on_enough_func != null) {
                    on_enough_func.Invoke();
                }
            }
        } else if (res.IsCriOnly()) {
            if (win != null) {
                win.OnClosePressed();
            }
            CityObjectHint.Hide();
            SideFairyBubble.CloseAny();
            new BankWindowNew();
        } else if (cross_spend_res && MainGame.player.friends_buy_req.CanShowFriendRequest(res.GetTotalBuyingPrice().cri)) {
            MainGame.player.friends_buy_req.ShowFriendRequest(pay_desc, res, on_enough_func, cross_spend_res, pos);
        } else {
            new BuyResBubble(pay_desc, res, on_enough_func, cross_spend_res, pos);
        }
    }

    private void SpendRes(StatCriSpend pay_desc, GameRes res) {
        this.SpendRes(pay_desc, res, new Vector2(-777, 0));
    }

    private void SpendRes(StatCriSpend pay_desc, GameRes res_n, Vector2 pos) {
        if (pay_desc != null) {
            pay_desc.pay_res = res_n;
        }
        StatsEngine.CriSpendSendStat(pay_desc);
        res_n.CheckQuestSpendTarget(MainGame.player);
        this.res.Substract(res_n);
        res_n.CheckQuestAddTarget(MainGame.player, false);
        GameGUI.UpdateHeaderStats();
        total_food_spent += res_n.food;
        if (pos.x != -777.0f) {
            res_n.ShowPopUpText(pos, false);
        }
        foreach (ItemsCount itm_cnt in res_n.items) {
            GameItem item = MainGame.game_data.GetItem(itm_cnt.item.id);
            if (item.life_time == -1) {
                continue;
            }
            for (int i = 0; i < itm_cnt.count; i++) {
                MainGame.player.items_time.RemoveItemTime(itm_cnt.item.id);
            }
        }
        SetDirty();
    }

    #endregion
    public void FinishObjectForBuild(bool do_build) {
        this.FinishObjectForBuild(do_build, 0);
    }

    public void FinishObjectForBuild(bool do_build, int on_build_global_state) {
        MainGame.building_object.KillMe();

        if (do_build) {
            CityObject co;

            if (MainGame.IfGlobalStateIs(MainGame.GSTATE_INV_BUILDING)) {
                co = GetCurrentMap().PlaceBuilding(MainGame.building_object.data, new Vector3(MainGame.building_object.x, MainGame.building_object.y, MainGame.building_object.rotation), true, MainGame.build_from_inv_phase);
                if (co.build_step >= co.data.all_build_step) {
                    co.is_build_ready = true;
                    co.is_build = true;
                }
                co.Redraw();
            } else {
                co = GetCurrentMap().PlaceBuilding(MainGame.building_object.data, new Vector3(MainGame.building_object.x, MainGame.building_object.y, MainGame.building_object.rotation));
            }
            co.need_to_play_finish_build_effect = true;
            if (co.has_dwarf_build_phase && ! MainGame.IfGlobalStateIs(MainGame.GSTATE_INV_BUILDING))
                co.SetVisible(false);
            if (MainGame.player.GetCurrentMap().road_builder != null) {
                MainGame.player.GetCurrentMap().road_builder.BuildAllRoads();
                MainGame.player.GetCurrentMap().road_builder = null;
            }
            if (MainGame.building_object.co_type != CityObject.T_DECOR && MainGame.building_object.bonus_type != 0)
                co.UpdateBonus(MainGame.player.GetCurrentMap().GetDecorLinkedToObj(co));
        } else {
            if (MainGame.building_object.co_type == CityObject.T_DECOR) {
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    ((CODecoration) MainGame.building_object).linked_object, -1);
            } else {
                Debug.Log("Check bonus");
                if (MainGame.building_object.bonus_type != 0)
                    MainGame.building_object.UpdateBonus(MainGame.player.GetCurrentMap().GetDecorLinkedToObj(MainGame.building_object));
            }
        }
        GetCurrentMap().HideAllBonus();

        if (MainGame.player.GetCurrentMap().road_builder != null) {
            MainGame.player.GetCurrentMap().road_builder.ClearAllRoads();
            MainGame.player.GetCurrentMap().road_builder = null;
        }

        BuildGrid.Hide();
        MainGame.SetBuildingObject(null);
        MainGame.SetGlobalState(MainGame.GSTATE_MAIN);
        GetCurrentMap().FillGridMap();
        GJIsoEngine.Sort();
        GJIsoEngine._SetZCoordsAfterSort();
    }

    public void FinishObjectForBuild() {
        if (MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_BUILDING) ||
            MainGame.IfGlobalStateIs(MainGame.GSTATE_INV_BUILDING)) {
            this.FinishObjectForBuild(true);
        } else if (MainGame.IfGlobalStateIs(MainGame.GSTATE_MAP_EDITING)) {
            FinishObjectForMove(true);
            BonusGrid.Hide();
        }
    }

    public void FinishObjectForMove(bool do_build) {
        bool was_dvig_vird = false;

        if (!do_build) {
            MainGame.building_object.MoveTo(MainGame.old_building_position.x, MainGame.old_building_position.y);
            MainGame.building_object.SetRotation(MainGame.old_building_position_rot);
            MainGame.building_object.SetZ(MainGame.old_building_position.z);
            if (MainGame.building_object.co_type == CityObject.T_DECOR && MainGame.building_object_has_been_moved) {
                MainGame.player.GetCurrentMap().HideAllBonus();
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    ((CODecoration) MainGame.building_object).linked_object, -1);
                ((CODecoration) MainGame.building_object).linked_object.Clear();
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    MainGame.player.GetCurrentMap().map_house, 1);
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    MainGame.player.GetCurrentMap().map_farm, 1);
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    MainGame.player.GetCurrentMap().map_product, 1);
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    MainGame.player.GetCurrentMap().map_pophouse, 1);
                ((CODecoration) MainGame.building_object).linked_object.Clear();
            }
        } else {
            was_dvig_vird = (MainGame.building_object.z != MainGame.old_building_position.z);
            MainGame.building_object.MoveTo(MainGame.building_object.x, MainGame.building_object.y);
            if (MainGame.building_object.co_type == CityObject.T_DECOR) {
                MainGame.player.GetCurrentMap().HideAllBonus();
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    ((CODecoration) MainGame.building_object).linked_object, -1);
                ((CODecoration) MainGame.building_object).linked_object.Clear();
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    MainGame.player.GetCurrentMap().map_house, 1);
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    MainGame.player.GetCurrentMap().map_farm, 1);
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    MainGame.player.GetCurrentMap().map_product, 1);
                MainGame.player.GetCurrentMap().AddOrRemoveObjLinkedToDecor(MainGame.building_object as CODecoration,
                    MainGame.player.GetCurrentMap().map_pophouse, 1);
                ((CODecoration) MainGame.building_object).linked_object.Clear();
            }
            MainGame.building_object.SetObjectTypeCollectionDirty();
            GJIsoEngine.Sort();
        }
        if (MainGame.building_object.data.all_type != 6 && MainGame.building_object.bonus_type != 0)
            MainGame.building_object.UpdateBonus(MainGame.player.GetCurrentMap().GetDecorLinkedToObj(MainGame.building_object));
        BuildGrid.Hide();
        MainGame.building_object.SetRedColor(false);
        GameGUI.SetFloatingGridColorRed(false);

        GetCurrentMap().FillGridMap();
        GetCurrentMap().HideAllBonus();

        int chk_id = MainGame.building_object.id;

        MainGame.SetBuildingObject(null);

        if (do_build) {
            if (was_dvig_vird) {
                if (MainGame.building_object_has_been_moved) {
                    MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_MOVE, chk_id);
                }
                MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_ROTATE, chk_id);
            } else {
                MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_MOVE, chk_id);
            }
        }
    }

    public int GetNextLevelXP() {
        int cur_lvl = MainGame.game_data.GetLevelFromXP(xp) - 1;
        if(cur_lvl < 0 || cur_lvl >= MainGame.game_data.levels.Count)
            return 0;
        return MainGame.game_data.levels[cur_lvl].xp;
    }

    public int GetPrevLevelXP() {
        int cur_lvl = MainGame.game_data.GetLevelFromXP(xp) - 1;
        if (cur_lvl == 0)
            return 0;
        return MainGame.game_data.levels[cur_lvl - 1].xp;
    }

    public int GetNumberOfBuildings() {
        PlayerMap p_map = GetCurrentMap();
        int num = 0;
        for (int i = 0; i < p_map.map_house.Count; i++) {
            if (p_map.map_house[i].is_object_available) {
                num += 1;
            }
        }

        for (int i = 0; i < p_map.map_farm.Count; i++) {
            if (p_map.map_farm[i].is_object_available) {
                num += 1;
            }
        }

        for (int i = 0; i < p_map.map_product.Count; i++) {
            if (p_map.map_product[i].is_object_available) {
                num += 1;
            }
        }

        for (int i = 0; i < p_map.map_pophouse.Count; i++) {
            if (p_map.map_pophouse[i].is_object_available) {
                num += 1;
            }
        }
        return num;
    }

    public void Update() {
        int datime = GJCommon.current_timestamp - last_save_time;
        if (datime >= PLAYER_SAVE_PERIOD) {
            last_save_time = GJCommon.current_timestamp;
            this.SerializeAndSave(SaveType.SERVER);
        }
    }

    public void GiveQuestID(int id) {
        quests.AddQuestByID(id);
        QuestBar.Redraw();
    }

    public void GetDailyOffers() {
        if (dailyExclusives != null && dailyExclusives.Count > 0) {
            foreach (KeyValuePair<String, int> ent in dailyExclusives) {
                if (ent.Value < 0)
                    continue;
                int id;
                if (int.TryParse(ent.Key, out id)) {
                    SpecialOffer offer = MainGame.game_data.GetSpecialOfferByID(id);
                    if (offer != null &&
                      offer.products != null &&
                      offer.products.Count > 0) {
                        SpecialOfferItem daily_offer = offer.products[0];

                        if (daily_offer.IsDaily) {
                            MainGame.RefFactory.UseOffer(daily_offer, processDailyOffer);
                        }
                    }
                }
            }
        }
    }

    private void processDailyOffer(SpecialOfferItem offer) {
        WindowStacker.OpenWindow(() => {
            DailyOfferItemsDialog.ShowDailyOfferItemsDialog(offer);
            offer.GiveDailyReward();
        });
    }

    public void GenerateUniqueID() {
        // store in datetime when player was created
        int ts = GJCommon.current_timestamp;
        this.unique_id = ts + "_" + UnityEngine.Random.Range(10000, 99999);
        Debug.Log("Generated player ID: " + this.unique_id);
    }

    public int GetBuildingVariantCount() {
        return GetCurrentMap().GetBuildingVariantCount();
    }

    public bool TryAddBuildingVariant(int id) {
        return GetCurrentMap().TryAddBuildingVariant(id);
    }

    public bool HasBuilding(int id) {
        return GetCurrentMap().various_building.Contains(id);
    }

    public static string ConvertToShortID(string unique_id) {
        if (unique_id == null) {
            return string.Empty;
        }
        string[] ss = unique_id.Split('_');
        if (ss.Length < 2) {
            return string.Empty;
        }
        int id1 = int.Parse(ss[0]);
        int id2 = int.Parse(ss[1]);
        id1 -= 1300000000;
        return GJCommon.ToAnyBase(id1, GJCommon.BASE_READABLE) + "_" + GJCommon.ToAnyBase(id2, GJCommon.BASE_READABLE);
    }

    public string GetShortUniqueID() {
        return ConvertToShortID(unique_id);
    }

    public int RollRandomFortuneWheelVariantN() {
        int a = 0;
        System.Random rnd = new System.Random();
        while (a++ < 100) {
            int n = rnd.Next(0, MainGame.game_data.fortune_wheels.Count);
            if (MainGame.game_data.fortune_wheels[n].lvl_min <= level &&
                MainGame.game_data.fortune_wheels[n].lvl_max >= level)
                return n;
        }
        Debug.LogWarning("Couldn't find fortune wheel variant for level: " + level + ", return first variant");
        return 0;
    }

    public GameRes GetCurStorageCapacity() {
        return MainGame.game_data.storage_levels[cur_storage_lvl].capacity;
    }

    public void ComposeEmail(string subj) {
        string _cri_str = cri + string.Empty;
        while (_cri_str.Length < 5)
            _cri_str = "0" + _cri_str;
        string _lvl_str = level + string.Empty;
        while (_lvl_str.Length < 3)
            _lvl_str = "0" + _lvl_str;

        string platform = "iOS";
#if UNITY_ANDROID
        platform = "Google";
#endif
        subj = "Fairy Kingdom";

        GJCommon.SendEmail("support@support.example", subj,
            "\nver: " + GJBundleVersion.GetBundleVersion() + " : " + AssetsVer.GAME_DATA_BUILD_VERSION + "" +
              "\nplayer id: " + (MainGame.player != null ? MainGame.player.unique_id : null) +
              " \nplatform: " + platform +
              "\ndevice: " + SystemInfo.deviceModel + ", " + SystemInfo.graphicsDeviceName +
              " (" + Screen.width + "x" + Screen.height + ")" +
              "\ndiagonal: " + System.Math.Round(GJScreenCore.GetDialonalSize(), 1) +
              "\n\n Problem description: \n"
              );
    }
}
