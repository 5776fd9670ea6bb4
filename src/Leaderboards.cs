/*
 * Tracks a player's part in timed leaderboards and the reward bands they pay out. LeadreBordRew is
 * one reward band, set either by a place range or by a score threshold, and can be read from and
 * written to dictionaries, binary streams and delimited strings. Leaderboards holds the player's
 * entries, the known boards keyed by id, and the ids of completed boards. Server callbacks update
 * this data and the numeric cur_state. When the static Update runs, it turns each ST_NEED_* state
 * into the matching ST_WAIT_* state and sends the request. OnOK returns the state to ST_OK and
 * replays any list request that was put off meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;
using UniSeks.Utilities;

/// <summary>
/// A reward band: score_count of -1 marks a place-range band (start_place..end_place); any other
/// value marks a score-threshold band. Every encoder picks its branch by testing score_count == -1.
/// </summary>
[Serializable] public class LeadreBordRew {
  public LeaderRew rew;
  /// <summary>
  /// -1 marks a field as unset; a place band leaves score_count at -1 and a score band leaves both
  /// places at -1.
  /// </summary>
  public int start_place = -1, end_place = -1, score_count = -1;

  public LeadreBordRew() {}

  /// <summary>
  /// Reads keys "sp", "ep" and "sc", passing each field's current -1 as the second argument; the
  /// rew link is not restored by this constructor.
  /// </summary>
  public LeadreBordRew(Dictionary<string, object> table) {
    this.start_place = table.GetInt("sp", this.start_place);
    this.end_place = table.GetInt("ep", this.end_place);
    this.score_count = table.GetInt("sc", this.score_count);
  }

  /// <summary>
  /// Mirrors ToBinary: a type byte of 0 is followed by two Int32 places, and any other byte by one
  /// Int32 score count; rew is not read.
  /// </summary>
  public LeadreBordRew(BinaryReader reader) {
    byte type = reader.ReadByte();
    if (type == 0) {
      start_place = reader.ReadInt32();
      end_place = reader.ReadInt32();
    } else {
      score_count = reader.ReadInt32();
    }
  }

  /// <summary>
  /// Parses "threshold,id" or "start:end,id"; e.g. "1:10,7" gives places 1..10 and "500,7" gives
  /// score_count 500, both linked to leader_rew entry 7. It returns null on a wrong comma count, an
  /// unknown id or more than one colon; int.Parse throws on non-numeric parts.
  /// </summary>
  public static LeadreBordRew ParceRewFromStr(string s) {
    LeadreBordRew rew = new LeadreBordRew();

    string[] arr1 = s.Split(new char[] { ',' });
    if (arr1.Length != 2) {
      return null;
    }

    int id = int.Parse(arr1[1]);
    // The loop does not break, so if several game_data entries share the id, the last one is kept.
    for (int j = 0; j < MainGame.game_data.leader_rew.Count; j++) {
      if (MainGame.game_data.leader_rew[j].id == id) {
        rew.rew = MainGame.game_data.leader_rew[j];
      }
    }

    if (rew.rew == null) {
      return null;
    }

    string[] arr = arr1[0].Split(new char[] { ':' });
    if (arr.Length == 1) {
      rew.score_count = int.Parse(arr[0]);
    } else if (arr.Length == 2) {
      rew.start_place = int.Parse(arr[0]);
      rew.end_place = int.Parse(arr[1]);
    } else {
      return null;
    }

    return rew;
  }
  /// <summary>
  /// Returns its input unchanged, so FromGJCode parses exactly what ParceRewFromStr would.
  /// </summary>
  private static string Replace(string str) {
    return str;
  }

  public static LeadreBordRew FromGJCode(string s) {
    s = Replace(s);
    return ParceRewFromStr(s);
  }

  /// <summary>
  /// Writes only the keys for the band's kind ("sp"/"ep" or "sc"); the reward id is not included.
  /// </summary>
  public Dictionary<string, object> ToEncode() {
    Dictionary<string, object> dictionary = new Dictionary<string, object>();
    if (score_count == -1) {
      dictionary.Add("sp", start_place);
      dictionary.Add("ep", end_place);
    } else {
      dictionary.Add("sc", score_count);
    }
    return dictionary;
  }

  /// <summary>
  /// Type byte 0 with two places, or 1 with the score count, matching the BinaryReader constructor.
  /// </summary>
  public void ToBinary(BinaryWriter writer) {
    if (score_count == -1) {
      writer.Write((byte)0);
      writer.Write(start_place);
      writer.Write(end_place);
    } else {
      writer.Write((byte)1);
      writer.Write(score_count);
    }
  }

  /// <summary>
  /// Builds "start b end a id" or "score a id" with no spaces; e.g. places 1..10 with reward 7 give
  /// "1b10a7", and score 500 gives "500a7". rew must be set, since rew.id is read.
  /// </summary>
  public string ToGJCode() {
    StringBuilder stringBuilder = new StringBuilder();
    if (score_count == -1) {
      stringBuilder.Append(start_place.ToString());
      stringBuilder.Append("b");
      stringBuilder.Append(end_place.ToString());
    } else {
      stringBuilder.Append(score_count.ToString());
    }
    stringBuilder.Append("a");
    stringBuilder.Append(rew.id.ToString());
    return stringBuilder.ToString();
  }
}

/// <summary>
/// Per-player leaderboard state. The ST_* values are compared numerically in Update (anything above
/// ST_WAIT_FOR_LEADER_LIST), so their order matters.
/// </summary>
[Serializable] public
class Leaderboards {
  public const int ST_OK = 0;
  public const int ST_WAIT_FOR_LEADER_LIST = 1;
  public const int ST_WAIT_FOR_CUR_LEADER = 3;
  public const int ST_NEED_SCORE_CUR_LEADER = 4;
  public const int ST_WAIT_SCORE_CUR_LEADER = 5;
  public const int ST_NO_AVAL_LEADERBORD = 6;
  public const int ST_WAIT_TO_START_LEADERBORD = 7;
  public const int ST_WAIT_SUBMIT_LEADERBORD = 8;
  public const int ST_NEED_TOP_100 = 9;
  public const int ST_WAIT_TOP_100 = 10;
  public const int ST_NEED_NEAR_100 = 11;
  public const int ST_WAIT_NEAR_100 = 12;
  public const int ST_WAIT_REWARD = 13;

  public static LeadreBordRew your_rew;

  public static bool LEADERBOARD_SYSTEM_ENABLED = true;
  /// <summary>
  /// Loaded from PlayerPrefs in OnLeaderBordsLoadFromServer, where the stored string "1" maps to
  /// true.
  /// </summary>
  public static bool leaderbord_was_not_open = true;
  /// <summary>
  /// Known boards keyed by id; every loader assigns by key, so a later entry with the same id
  /// replaces an earlier one.
  /// </summary>
  public Dictionary<int, LeaderBoardInfo> leaderbords_info =
      new Dictionary<int, LeaderBoardInfo>();
  /// <summary>
  /// Ids of boards whose outcome is settled; they block GetCurPosReward, GetExpiredLeaderbord and
  /// reward granting in OnGetScore.
  /// </summary>
  List<int> completedLeaderboards = new List<int>();

  public static int REFRESH_ORDERS_CRI_PRICE = 5;

  public int cur_state = ST_WAIT_FOR_LEADER_LIST;

  List<PlayerLeaderbordsInfo> player_leaderbords =
      new List<PlayerLeaderbordsInfo>();

  /// <summary>
  /// cur_leaderbord is the entry flagged is_curent; exp_leaderbord is built in
  /// OnLeaderBordsLoadFromServer to fetch the final score of an expired board.
  /// </summary>
  public PlayerLeaderbordsInfo cur_leaderbord, exp_leaderbord;

  public List<LeaderBoardScore> top_100 = new List<LeaderBoardScore>();
  public List<LeaderBoardScore> near_100 = new List<LeaderBoardScore>();

  /// <summary>
  /// Static request flags that RequestNearTop and RequestTop set when the state is busy and that
  /// OnOK consumes; they are shared by all instances.
  /// </summary>
  private static bool requesting_near_top, requesting_top,
      waiting_for_request_top;

  /// <summary>
  /// Invoked with 1 by OnSubmitSucces and with 2 by the AddScore callback.
  /// </summary>
  public Action<int> OnScoreUpdated;
  public bool waitingToSubmitScore;
  private int waitingScore;

  /// <summary>
  /// True when any of the three saved collections is non-empty.
  /// </summary>
  public bool NeedSave() {
    return player_leaderbords.Count > 0 || leaderbords_info.Count > 0 ||
           completedLeaderboards.Count > 0;
  }

  /// <summary>
  /// Adds "pl", "li" and "cl" only for non-empty collections; ToDecode treats a missing key as
  /// empty. Each list is added to the dictionary before it is filled, which works because the
  /// dictionary holds the same list object.
  /// </summary>
  public Dictionary<string, object> ToEncode() {
    Dictionary<string, object> JArray = new Dictionary<string, object>();
    List<object> JArray2 = new List<object>();
    if (player_leaderbords.Count > 0) {
      JArray.Add("pl", JArray2);
      for (int i = 0; i < player_leaderbords.Count; i++) {
        JArray2.Add(player_leaderbords[i].ToEncode());
      }
    }
    if (leaderbords_info.Count > 0) {
      // A fresh list is needed here; reusing JArray2 would put the board infos into the "pl" list
      // as well.
      JArray2 = new List<object>();
      JArray.Add("li", JArray2);

      foreach (LeaderBoardInfo leaderInfo in leaderbords_info.Values) {
        JArray2.Add(leaderInfo.ToEncode());
      }
    }
    if (completedLeaderboards.Count > 0) {
      List<int> JArray3 = new List<int>();
      JArray.Add("cl", JArray3);
      for (int i = 0; i < completedLeaderboards.Count; i++) {
        JArray3.Add(completedLeaderboards[i]);
      }
    }
    return JArray;
  }

  /// <summary>
  /// Layout: one flag byte (bit 0 player entries, bit 1 board infos, bit 2 completed ids), then
  /// each present section as a count and its items. The first two counts are Int16 and the
  /// completed count is Int32, so FromBinary must read the same order and widths; a count above
  /// 32767 wraps in the short cast.
  /// </summary>
  public void ToBinary(BinaryWriter writer) {
    byte flags = 0;
    if (player_leaderbords.Count > 0) {
      flags |= (byte)(1 << 0);
    }
    if (leaderbords_info.Count > 0) {
      flags |= (byte)(1 << 1);
    }
    if (completedLeaderboards.Count > 0) {
      flags |= (byte)(1 << 2);
    }

    writer.Write(flags);
    if (player_leaderbords.Count > 0) {
      writer.Write((short)player_leaderbords.Count);
      for (int i = 0, max = player_leaderbords.Count; i < max; i++) {
        player_leaderbords[i].ToBinary(writer);
      }
    }

    if (leaderbords_info.Count > 0) {
      writer.Write((short)leaderbords_info.Count);
      foreach (LeaderBoardInfo leaderInfo in leaderbords_info.Values) {
        leaderInfo.ToBinary(writer);
      }
    }
    if (completedLeaderboards.Count > 0) {
      writer.Write((int)completedLeaderboards.Count);
      for (int i = 0, max = completedLeaderboards.Count; i < max; i++) {
        writer.Write((int)completedLeaderboards[i]);
      }
    }
  }

  /// <summary>
  /// Appends to the existing collections without clearing them, then runs the post-load check.
  /// </summary>
  public void FromBinary(BinaryReader reader, Player from) {
    byte flags = reader.ReadByte();

    if ((flags & (byte)(1 << 0)) != 0) {
      int num = reader.ReadInt16();
      for (int i = 0; i < num; i++) {
        player_leaderbords.Add(new PlayerLeaderbordsInfo(reader));
      }
    }
    if ((flags & (byte)(1 << 1)) != 0) {
      int num = reader.ReadInt16();
      for (int i = 0; i < num; i++) {
        LeaderBoardInfo leaderBoardInfo =
            new LeaderBoardInfo(reader);
        leaderbords_info[leaderBoardInfo.id] = leaderBoardInfo;
      }
    }
    if ((flags & (byte)(1 << 2)) != 0) {
      int num = reader.ReadInt32();
      for (int i = 0; i < num; i++) {
        completedLeaderboards.Add(reader.ReadInt32());
      }
    }

    OnLeaderBordsLoadFromSave(from);
  }

  /// <summary>
  /// Reads the same keys ToEncode writes; missing keys are skipped.
  /// </summary>
  public void ToDecode(Dictionary<string, object> table, Player from) {
    Debug.Log("[Leaderboards]:ToDecode()");

    ArrayList JArray = table.GetArray("pl");
    if (JArray != null) {
      foreach (Dictionary<string, object> current in JArray) {
        player_leaderbords.Add(new PlayerLeaderbordsInfo(current));
      }
    }
    JArray = table.GetArray("li");
    if (JArray != null) {
      foreach (Dictionary<string, object> current in JArray) {
        LeaderBoardInfo leaderBoardInfo = new LeaderBoardInfo(current);
        leaderbords_info[leaderBoardInfo.id] = leaderBoardInfo;
      }
    }
    JArray = table.GetArray("cl");
    if (JArray != null) {
      // The typed foreach casts each element to double, so completed ids must arrive as doubles
      // (as numbers from the JSON table); any other boxed type throws InvalidCastException.
      foreach (double @current in JArray) {
        completedLeaderboards.Add(Convert.ToInt32(current));
      }
    }

    OnLeaderBordsLoadFromSave(from);
  }

  /// <summary>
  /// Format: player entries, then '#', then board infos, with items in each part separated by '?'
  /// and empty items skipped. A non-empty string must contain '#', or arr[1] throws. Completed ids
  /// are not part of this format. An empty string still runs the post-load check.
  /// </summary>
  public void FromGJCode(string s, Player from) {
    Debug.Log("[Leaderboards]:FromGJCode()");

    if (s.Length > 0) {
      string[] arr = s.Split(new char[] { '#' });
      string[] arr3 = arr[0].Split(new char[] { '?' });
      foreach (string text in arr3) {
        if (text.Length == 0) {
          continue;
        }
        PlayerLeaderbordsInfo playerLeaderbordsInfo =
            new PlayerLeaderbordsInfo();
        playerLeaderbordsInfo.FromGJCode(text);
        player_leaderbords.Add(playerLeaderbordsInfo);
      }
      string[] arr2 = arr[1].Split(new char[] { '?' });
      foreach (string text2 in arr2) {
        if (text2.Length == 0) {
          continue;
        }
        LeaderBoardInfo leaderBoardInfo = new LeaderBoardInfo();
        leaderBoardInfo.FromGJCode(text2);
        leaderbords_info[leaderBoardInfo.id] = leaderBoardInfo;
      }
    }

    OnLeaderBordsLoadFromSave(from);
  }

  /// <summary>
  /// Overload that uses MainGame.player as the trigger target.
  /// </summary>
  void OnLeaderBordsLoadFromSave() {
    Debug.Log("[Leaderboards]:OnLeaderBordsLoadFromSave()");

    OnLeaderBordsLoadFromSave(MainGame.player);
  }

  /// <summary>
  /// Makes each entry flagged is_curent the current one (the last flagged entry wins), fires its
  /// trigger and links its board info by id. Entries whose info is missing are collected and
  /// removed after the loop, because InnerClearLocalLeaderboards removes from player_leaderbords
  /// and changing the list during the foreach would throw.
  /// </summary>
  void OnLeaderBordsLoadFromSave(Player from) {
    Debug.Log("[Leaderboards]:OnLeaderBordsLoadFromSave()");

    List<PlayerLeaderbordsInfo> bordsToDelete =
        new List<PlayerLeaderbordsInfo>();
    foreach (PlayerLeaderbordsInfo i in player_leaderbords) {
      if (i == null) {
        continue;
      }
      if (i.is_curent) {
        cur_leaderbord = i;
        from.triggers.CheckGameTrigger(GameTrigger.TR_LEADERBOARD_ACTIVE, cur_leaderbord.leader_id);
        if (GetLeaderBordInfoById(cur_leaderbord.leader_id) != null) {
          cur_leaderbord.leaderbord_info =
              GetLeaderBordInfoById(cur_leaderbord.leader_id);
        } else {
          bordsToDelete.Add(cur_leaderbord);
        }
      }
    }
    if (bordsToDelete.Count > 0) {
      foreach (PlayerLeaderbordsInfo bord in bordsToDelete) {
        InnerClearLocalLeaderboards(bord);
      }

      // Saves, sets ST_OK, refreshes the icon and re-runs OnLeaderBordsLoadFromServer, whose
      // resulting state is then overwritten by the reset below.
      PostClearLocalLeaderboards(true);
    }

    // Always ends in ST_WAIT_FOR_LEADER_LIST, so Update stays idle until a server read or OnOK
    // moves the state on.
    cur_state = ST_WAIT_FOR_LEADER_LIST;
  }

  public int GetCurrState() {
    return cur_state;
  }

  /// <summary>
  /// Sends a score submission for cur_leaderbord, which must be non-null, with its nick, board id,
  /// added amount, current score, order slot idx and order. When it completes, the callback refunds
  /// the order price if an order came back, calls OnScoreUpdated(2) without a null check, clears
  /// the waiting flag and spinner, and shows the charge error window.
  /// </summary>
  public void AddScore(int add_score, LeaderOrder order, int idx) {
    Debug.Log("[Leaderboards]:AddScore()");

    MainGame.RefFactory.LeaderSubmit(
        cur_leaderbord.nick_name, cur_leaderbord.leader_id, add_score,
        cur_leaderbord.score, idx, delegate(LeaderOrder _order) {
          if (_order != null) {
            Debug.Log("LeaderOrder != null");
            MainGame.player.AddRes(_order.price, false);
          } else {
            Debug.LogError("LeaderOrder == null");
          }
          OnScoreUpdated(2);
          waitingToSubmitScore = false;
          MainGame.instance.waiting_circle_2.SetActive(false);
          new SimpleWindow(
              GJL.L("LB_CHARGE_ERROR_HDR"), GJL.L("LB_CHARGE_ERROR_TXT"),
              string.Empty, null, false, true, null);
        }, order);
  }

  /// <summary>
  /// Creates the current entry with score 0 and position -1 (no place yet), registers it, fires the
  /// quest and trigger checks, then calls OnOK, which sets ST_OK and replays deferred list
  /// requests.
  /// </summary>
  public void StartLeaderbord(LeaderBoardInfo leaderbord, string name) {
    Debug.Log("[Leaderboards]:StartLeaderbord()");

    MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_TAKEPART_LEADER, leaderbord.id);

    cur_leaderbord = new PlayerLeaderbordsInfo();
    cur_leaderbord.nick_name = name;
    cur_leaderbord.leader_id = leaderbord.id;
    cur_leaderbord.leaderbord_info = leaderbord;
    cur_leaderbord.score = 0;
    cur_leaderbord.is_curent = true;
    cur_leaderbord.position = -1;
    player_leaderbords.Add(cur_leaderbord);
    MainGame.player.triggers.CheckGameTrigger(GameTrigger.TR_LEADERBOARD_ACTIVE, cur_leaderbord.leader_id);
    OnOK();
  }

  /// <summary>
  /// Re-evaluates the current board against the known infos and sets cur_state. It then looks for
  /// an expired, uncompleted board whose final score still needs fetching.
  /// </summary>
  public void OnLeaderBordsLoadFromServer() {
    Debug.Log("[Leaderboards]:OnLeaderBordsLoadFromServer()");

    if (PlayerPrefs.HasKey("leaderbord_was_not_open")) {
      leaderbord_was_not_open =
          PlayerPrefs.GetString("leaderbord_was_not_open") == "1";
    }

    // With no current entry, the state only says whether a live board is available to join.
    if (cur_leaderbord == null) {
      LeaderBoardInfo liveBordInfo = GetLiveLeaderbord();
      if (liveBordInfo == null) {
        cur_state = ST_NO_AVAL_LEADERBORD;
        // лидерборд не ожидается
      } else {
        cur_state = ST_WAIT_TO_START_LEADERBORD;
        // лидерборд есть , его не запущен
      }
    } else {
      LeaderBoardInfo leaderBord =
          GetLeaderBordInfoById(cur_leaderbord.leader_id);
      // The board is gone from the infos, so the entry is dropped; cur_state is left as it was in
      // this branch.
      if (leaderBord == null) {
        player_leaderbords.Remove(cur_leaderbord);
        cur_leaderbord = null;
        //  лидерборда нет
      } else {
        cur_leaderbord.leaderbord_info = leaderBord;

        // server_up_to_date is set by ReadCurLeaderbords. For a finished board, the final score is
        // requested unless a reward or score request is already in progress, so the request is not
        // repeated.
        if (leaderBord.server_up_to_date) {
          if (cur_leaderbord.leaderbord_info.IsFinished()) { // закончился
            if (cur_state != ST_WAIT_REWARD &&
                cur_state != ST_WAIT_SCORE_CUR_LEADER) {
              cur_state = ST_NEED_SCORE_CUR_LEADER;
            }
          } else { // всё готово
            OnOK();
          }
        } else {
          // For a board known only from saved data, a finished one is dropped and a running one
          // waits for server confirmation.
          if (leaderBord.IsFinished()) { // остался лиш в нашем списке
            player_leaderbords.Remove(cur_leaderbord);
            cur_leaderbord = null;
          } else {
            cur_state = ST_WAIT_FOR_CUR_LEADER;
            //  текущий лидерборд
          }
        }
      }
    }

    // The expired board's score is requested only when exp_leaderbord is empty or refers to
    // another id, so repeated calls do not ask again for the same board. The result comes back
    // through OnGetScore with expired set to true.
    if (cur_state != ST_NEED_SCORE_CUR_LEADER) { // попробуем запросить
      LeaderBoardInfo expLeaderBord = GetExpiredLeaderbord();
      if (expLeaderBord != null) {
        if (exp_leaderbord == null ||
            exp_leaderbord.leader_id != expLeaderBord.id) {
          exp_leaderbord = new PlayerLeaderbordsInfo();
          exp_leaderbord.leader_id = expLeaderBord.id;
          exp_leaderbord.leaderbord_info = expLeaderBord;
          MainGame.RefFactory.GetLeaderScore(expLeaderBord.id, true);
        }
      }
    }
  }

  /// <summary>
  /// Returns null when the id is unknown.
  /// </summary>
  public LeaderBoardInfo GetLeaderBordInfoById(int leader_id) {
    Debug.Log("[Leaderboards]:GetLeaderBordInfoById()");

    LeaderBoardInfo result = null;
    leaderbords_info.TryGetValue(leader_id, out result);
    return result;
  }

  public void OnLeaderbordRemoved() {
    Debug.Log("[Leaderboards]:OnLeaderbordRemoved()");

    ClearLoacalLeaderbords(cur_leaderbord);
  }

  /// <summary>
  /// Same as the two-argument overload with recursive true, which re-runs
  /// OnLeaderBordsLoadFromServer afterwards.
  /// </summary>
  public void
  ClearLoacalLeaderbords(PlayerLeaderbordsInfo leadeboard) {
    ClearLoacalLeaderbords(leadeboard, true);
  }

  public void
  ClearLoacalLeaderbords(PlayerLeaderbordsInfo leadeboard, bool recursive) {
    InnerClearLocalLeaderboards(leadeboard);
    PostClearLocalLeaderboards(recursive);
  }

  /// <summary>
  /// Saves quietly, sets ST_OK and refreshes the icon. With recursive set, it also recomputes the
  /// state from the current infos.
  /// </summary>
  private void PostClearLocalLeaderboards(bool recursive) {
    if (MainGame.player != null) {
      MainGame.player.SerializeAndSave(SaveType.QUIET_WO_LOGO_START_LEADERBORDS);
    }
    cur_state = ST_OK;
    Every10FramesUpdate();
    if (recursive) {
      OnLeaderBordsLoadFromServer();
    }
  }

  /// <summary>
  /// Removes one entry and tidies the related state. Its info is dropped only if not
  /// server-confirmed. A finished board's id is added to completedLeaderboards once, and any cur or
  /// exp reference to the entry is cleared. With a null argument, only the pruning at the end has
  /// any effect.
  /// </summary>
  private void
  InnerClearLocalLeaderboards(PlayerLeaderbordsInfo leadeboard) {
    Debug.Log("<color=red>ClearLoacalLeaderbords</color>");

    if (leadeboard != null && leadeboard.leaderbord_info != null &&
        !leadeboard.leaderbord_info.server_up_to_date) {
      leaderbords_info.Remove(leadeboard.leaderbord_info.id);
    }
    player_leaderbords.Remove(leadeboard);
    if (leadeboard != null) {
      leadeboard.is_curent = false;
    }
    if (leadeboard != null && leadeboard.leaderbord_info != null &&
        leadeboard.leaderbord_info.IsFinished() &&
        !completedLeaderboards.Contains(
            leadeboard.leaderbord_info.id)) {
      completedLeaderboards.Add(leadeboard.leaderbord_info.id);
    }
    if (leadeboard == cur_leaderbord) {
      cur_leaderbord = null;
    }
    if (leadeboard == exp_leaderbord) {
      exp_leaderbord = null;
    }
    leadeboard = null;
    // Ids are collected first because a dictionary cannot be changed while its Values are being
    // enumerated; every info that is not live is then removed.
    List<int> list = new List<int>();
    foreach (LeaderBoardInfo current in leaderbords_info.Values) {
      if (!current.IsLive()) {
        list.Add(current.id);
      }
    }
    for (int i = 0, max = list.Count; i < max; i++) {
      leaderbords_info.Remove(list[i]);
    }
  }

  /// <summary>
  /// A new instance is returned without being stored. ReadCurLeaderbords treats an id of -1 as
  /// fresh and registers it itself.
  /// </summary>
  LeaderBoardInfo GetStoredLeaderbordInfoOrCreateNew(int id) {
    Debug.Log("[Leaderboards]:GetStoredLeaderbordInfoOrCreateNew()");

    LeaderBoardInfo item;
    if (!leaderbords_info.TryGetValue(id, out item)) {
      item = new LeaderBoardInfo();
    }
    return item;
  }

  /// <summary>
  /// Reloads the info from the dictionary (throws KeyNotFoundException if the id is gone), enters
  /// ST_WAIT_REWARD, closes the board dialog and queues the reward window through WindowStacker.
  /// </summary>
  private void GiveLeaderbordReward(PlayerLeaderbordsInfo leaderboard) {
    Debug.Log("[Leaderboards]:GiveLeaderbordReward()");

    Debug.LogWarning("Give Reward for place = " + leaderboard.position);

    leaderboard.leaderbord_info =
        leaderbords_info[leaderboard.leaderbord_info.id];
    cur_state = ST_WAIT_REWARD;
    if (LeaderboardDialog.me != null) {
      LeaderboardDialog.me.Close();
    }

    WindowStacker.OpenWindow(delegate() {
      LeaderboardRewardDialog.OpenWindow(leaderboard);
    });
  }

  /// <summary>
  /// Returns null for a missing entry or info, or for a completed board. Otherwise it returns the
  /// last place band that covers the position, since the loop does not break; e.g. bands 1..1 then
  /// 1..10 with position 1 give 1..10. Position -1 matches only bands that start at -1 or lower.
  /// </summary>
  public LeadreBordRew
  GetCurPosReward(PlayerLeaderbordsInfo leaderboard) {
    Debug.Log("[Leaderboards]:GetCurPosReward()");

    LeadreBordRew result = null;
    if (leaderboard == null || leaderboard.leaderbord_info == null ||
        completedLeaderboards.Contains(leaderboard.leaderbord_info.id)) {
      return null;
    }
    foreach (LeadreBordRew rew in leaderboard.leaderbord_info.rewards) {
      if (rew.score_count == -1 && rew.start_place <= leaderboard.position &&
          rew.end_place >= leaderboard.position) {
        result = rew;
      }
    }
    return result;
  }

  /// <summary>
  /// Returns the first band in list order whose threshold the score reaches and whose reward id is
  /// not in revard_you_get. OnSubmitSucces records each id as it grants it; e.g. thresholds 100 and
  /// 500 with score 600 give 100 first and 500 on the next call. Requires cur_leaderbord and its
  /// info.
  /// </summary>
  public LeadreBordRew GetCurScoreReward() {
    Debug.Log("[Leaderboards]:GetCurScoreReward()");

    LeadreBordRew result = null;
    foreach (LeadreBordRew rew in cur_leaderbord.leaderbord_info.rewards) {
      if (rew.score_count != -1 && rew.score_count <= cur_leaderbord.score &&
          !cur_leaderbord.revard_you_get.Contains(rew.rew.id)) {
        return rew;
      }
    }
    return result;
  }

  /// <summary>
  /// Prefers the current board if it is live and either the network is up or offline display is
  /// allowed; its pay group is not checked. Otherwise it returns the first live info with an
  /// accepted pay group, in dictionary enumeration order.
  /// </summary>
  public LeaderBoardInfo GetLiveLeaderbord() {
    if (cur_leaderbord != null &&
        cur_leaderbord.leaderbord_info.IsLive() &&
        (RefFactory.CurrentNetworkStatus ==
             RefFactory.NetworkStatus.Up ||
         cur_leaderbord.leaderbord_info.show_ofline)) {
      return cur_leaderbord.leaderbord_info;
    }
    foreach (LeaderBoardInfo current in leaderbords_info.Values) {
      if (current.IsLive() && current.PayGroupIsOk()) {
        return current;
      }
    }
    return null;
  }

  /// <summary>
  /// First info that is not live, has an accepted pay group and is not yet completed; otherwise
  /// null.
  /// </summary>
  public LeaderBoardInfo GetExpiredLeaderbord() {
    Debug.Log("[Leaderboards]:GetExpiredLeaderbord()");

    foreach (LeaderBoardInfo current in leaderbords_info.Values) {
      Debug.Log(
          "[Leaderboards] " + current.IsLive() + "; " +
          current.PayGroupIsOk());

      if (!current.IsLive() && current.PayGroupIsOk() &&
          !completedLeaderboards.Contains(current.id)) {
        return current;
      }
    }
    return null;
  }

  /// <summary>
  /// Applies the server's board list. Entries outside the build's min/max version are skipped. Each
  /// remaining entry creates or updates its info, with orders and rewards rebuilt from scratch.
  /// </summary>
  public void ReadCurLeaderbords(Dictionary<string, object> payload) {
    Debug.Log("[Leaderboards]:ReadCurLeaderbords()");

    if (payload == null) {
      return;
    }

    ArrayList responses = payload.GetArray("leaderboards");

    if (responses == null) {
      return;
    }

    LeaderBoardInfo leader = null;
    foreach (Dictionary<string, object> current in responses) {
      Dictionary<string, object> attr = current.GetDict("attributes");
      string val = null;
      if (attr.ContainsKey("minVersion")) {
        val = attr.GetString("minVersion");
        if (!string.IsNullOrEmpty(val) &&
            (AssetsVer.BUILD_VERSION <
             MainGame.VersionToFloat(val))) {
          continue;
        }
      }
      if (attr.ContainsKey("maxVersion")) {
        val = attr.GetString("maxVersion");
        if (!string.IsNullOrEmpty(val) &&
            (AssetsVer.BUILD_VERSION >
             MainGame.VersionToFloat(val))) {
          continue;
        }
      }

      leader = GetStoredLeaderbordInfoOrCreateNew(current.GetInt("id"));
      if (leader.id == -1) {
        leader.id = current.GetInt("id");
        leaderbords_info[leader.id] = leader;
      }
      leader.orders.Clear();
      leader.rewards.Clear();
      leader.server_up_to_date = true;
      // Times are converted to seconds relative to now; e.g. current_timestamp 1,000,000 and
      // sinceStartedMillis 3,600,000 give start 996,400, and durationMillis 86,400,000 then give
      // end 1,082,800.
      leader.start_date = (int)(
          GJCommon.current_timestamp -
          current.GetLong("sinceStartedMillis") / 1000L);
      leader.end_date = (int)(
          leader.start_date +
          current.GetLong("durationMillis") / 1000L);
      leader.type = current.GetString("action");
      leader.targe_id = current.GetInt("target");
      // Reward strings are separated by ';'; any that ParceRewFromStr rejects are dropped.
      string[] rews = attr.GetString("rewards_id").Split(new char[] { ';' });
      foreach (string rew_str in rews) {
        LeadreBordRew rew = LeadreBordRew.ParceRewFromStr(rew_str);
        if (rew != null) {
          leader.rewards.Add(rew);
        }
      }
      // Order ids must all be integers; an empty or non-numeric token makes int.Parse throw.
      string[] orders = attr.GetString("orders_id").Split(new char[] { ',' });
      foreach (string order in orders) {
        leader.orders.Add(int.Parse(order));
      }
      string pay = attr.GetString("payGroup");
      leader.pay_groups.Clear();
      // An empty payGroup means the board is open to every flag in PaymentFlag.ALL_FLAGS.
      if (!string.IsNullOrEmpty(pay)) {
        string[] split = pay.Split(new char[] { ',' });
        foreach (string idStr in split) {
          if (idStr == string.Empty) {
            continue;
          }
          leader.pay_groups.Add(int.Parse(idStr));
        }
      } else {
        leader.pay_groups.InsertRange(
            0, PaymentFlag.ALL_FLAGS);
      }
      leader.free_refresh_period = attr.GetInt("refreshTime");

      leader.show_ofline = false;
      leader.refresh_price =
          attr.GetInt("refreshPrice");

      leader.locale_strings = current.GetDictionaryString("localizedStrings");
    }

    // leader stays null when no entry passed the version filters, and then the current entry is
    // cleared.
    if (leader != null) {
      OnLeaderBordsLoadFromServer();
    } else {
      ClearLoacalLeaderbords(cur_leaderbord);
    }
  }

  /// <summary>
  /// Replaces the current board's top list, returns to ST_OK and notifies the dialog; a null list
  /// is ignored.
  /// </summary>
  public void ReadTop100(LeaderBoardScore[] list) {
    Debug.Log("[Leaderboards]:ReadTop100()");

    if (list == null) {
      return;
    }

    cur_leaderbord.leaderbord_info.top100.Clear();
    cur_leaderbord.leaderbord_info.top100.AddRange(list);
    OnOK();
    LeaderboardDialog.OnLeaderboardTopReceived();
  }

  /// <summary>
  /// Stamps the order slot idx with the current time, stores the new score and grants at most one
  /// newly reached score band per call. The band's id is recorded so it is never granted again.
  /// </summary>
  public void
  OnSubmitSucces(int newScore, LeaderOrder order, int idx) {
    Debug.Log("[Leaderboards]:OnSubmitSucces()");

    MainGame.player.leaderbords
        .cur_leaderbord.cur_order_time[idx] = GJCommon.current_timestamp;
    waitingToSubmitScore = false;
    cur_leaderbord.score = newScore;
    LeadreBordRew reward = GetCurScoreReward();
    if (reward != null) {
      cur_leaderbord.revard_you_get.Add(reward.rew.id);
      LeaderboardRewardDialog.res = reward;
      if (LeaderboardDialog.me != null) {
        LeaderboardDialog.me.Close();
      }

      WindowStacker.OpenWindow(
          delegate() {
            LeaderboardRewardDialog.OpenWindow(
                cur_leaderbord);
          });
    }

    if (OnScoreUpdated != null) {
      waitingToSubmitScore = false;
      MainGame.instance.waiting_circle_2.SetActive(false);
      OnScoreUpdated(1);
    }
  }

  /// <summary>
  /// Replaces the nearby scores, then chains to the top list. OnOK has just set ST_OK, so
  /// RequestTop moves straight to ST_NEED_TOP_100 unless OnOK already started a deferred request.
  /// </summary>
  public void ReadNear100(LeaderBoardScore[] list) {
    Debug.Log("[Leaderboards]:ReadNear100()");

    if (list == null) {
      return;
    }

    cur_leaderbord.leaderbord_info.local_score.Clear();
    cur_leaderbord.leaderbord_info.local_score.AddRange(list);
    OnOK();
    RequestTop();
  }

  /// <summary>
  /// For a running current board, it updates score and position and notifies the dialog. For a
  /// finished one, it stores the final values and grants the place reward unless the board is
  /// completed. With expired set, the same applies to exp_leaderbord instead.
  /// </summary>
  public void OnGetScore(int position, int score, bool expired = false) {
    Debug.Log("[Leaderboards]:OnGetScore()");

    if (expired == false && cur_leaderbord != null) {
      if (cur_leaderbord.leaderbord_info.IsFinished()) {
        // награды !!!

        cur_leaderbord.score = score;
        cur_leaderbord.position = position;
        if (!completedLeaderboards.Contains(
                cur_leaderbord.leaderbord_info.id)) {
          GiveLeaderbordReward(cur_leaderbord);
        }
      } else {
        if (cur_leaderbord.score != score) {
          cur_leaderbord.score = score;
        }
        cur_leaderbord.position = position;
        OnOK();
        LeaderboardDialog.OnScoreSubmitted();
      }
    } else if (expired && exp_leaderbord != null) {
      exp_leaderbord.score = score;
      exp_leaderbord.position = position;

      if (!completedLeaderboards.Contains(
              exp_leaderbord.leaderbord_info.id)) {
        GiveLeaderbordReward(exp_leaderbord);
      }
    }
  }

  /// <summary>
  /// Only infos valid for the application version are kept; then the state is re-evaluated and the
  /// banner is tried.
  /// </summary>
  public void ReadLeaderbordsInfo(LeaderBoardInfo[] list) {
    Debug.Log("[Leaderboards]:ReadLeaderbordsInfo()");

    if (list == null) {
      return;
    }

    leaderbords_info.Clear(); // запретить брать из персиста

    foreach (LeaderBoardInfo i in list) {
      if (i.IsValid(
              RefFactory.ApplicationVersion))
      {
        leaderbords_info[i.id] = i;
      }
    }

    OnLeaderBordsLoadFromServer();
    TryShowLeaderboardBanner();
  }

  /// <summary>
  /// Below level 5, it reschedules itself through GJTimer with a 3f delay until the level is
  /// reached. After that, it adds the live leader-banner preset and loads its icons if the locale
  /// and show checks pass.
  /// </summary>
  public static void TryShowLeaderboardBanner() {
    Debug.Log("[Leaderboards]:TryShowLeaderboardBanner()");

    if (MainGame.player.level < 5) {
      GJTimer.AddTimer(3f, new Action(TryShowLeaderboardBanner));
      return;
    }
    GamePreset livePresetOfType =
        MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_LEADER_BANNER);
    if (livePresetOfType != null &&
        livePresetOfType.IsTargetLocaleOk() &&
        livePresetOfType.IsLeaderBoardAndNeedToShow()) {
      GamePreset.banners.Add(livePresetOfType);
      livePresetOfType.LoadBannerIcons();
    }
  }

  /// <summary>
  /// Each NEED state is switched to its WAIT state before the request goes out, so later calls do
  /// not send it again. These states need cur_leaderbord to be non-null.
  /// </summary>
  public static void Update() {
    if (MainGame.player.leaderbords == null) {
      return;
    }
    Leaderboards lborders = MainGame.player.leaderbords;

    if (lborders.cur_state > ST_WAIT_FOR_LEADER_LIST) {
      switch (lborders.cur_state) {
      case ST_NEED_SCORE_CUR_LEADER:
        lborders.cur_state = ST_WAIT_SCORE_CUR_LEADER;
        MainGame.RefFactory.GetLeaderScore(
            lborders.cur_leaderbord.leader_id, false);
        break;
      case ST_NEED_TOP_100:
        lborders.cur_state = ST_WAIT_TOP_100;
        MainGame.RefFactory.GetLeaderTop100(
            lborders.cur_leaderbord.leader_id);
        break;
      case ST_NEED_NEAR_100:
        lborders.cur_state = ST_WAIT_NEAR_100;
        MainGame.RefFactory.GetLeaderNear100(
            lborders.cur_leaderbord.leader_id);
        break;
      }
    }
  }

  /// <summary>
  /// Called after a start or a completed list response.
  /// </summary>
  void OnOK() {
    Debug.Log("[Leaderboards]:OnOK()");

    Debug.Log("Leaderbord OnOK");
    cur_state = ST_OK;
    // Carries out a near-list or top-list request that RequestNearTop or RequestTop deferred while
    // another request was in progress.
    if (requesting_near_top) {
      requesting_near_top = false;
      RequestNearTop();
      // requesting_top is not cleared in this branch, so a pending top request is replayed at a
      // later OnOK.
      waiting_for_request_top = true;
    } else if (requesting_top) {
      requesting_top = false;
      RequestTop();
    }
  }

  /// <summary>
  /// The leaderboard icon shows only at level 20 or higher when a live board exists and the current
  /// board, if any, has not finished. The GUI is updated only when visibility changes.
  /// </summary>
  public static void Every10FramesUpdate() {
    bool active =
        MainGame.player != null &&
        MainGame.player.leaderbords != null &&
        MainGame.player.leaderbords.GetLiveLeaderbord() != null &&
        MainGame.player.level >= 20;
    if (active && MainGame.player.leaderbords.cur_leaderbord != null &&
        MainGame.player.leaderbords.cur_leaderbord.leaderbord_info
            .IsFinished()) {
      active = false;
    }
    if (GameGUI.leaderboard_icon_visible != active) {
      GameGUI.leaderboard_icon_visible = active;
      GameGUI.UpdateRightIconsVisibility();
    }
  }

  /// <summary>
  /// Sets ST_NEED_NEAR_100 for Update to act on when idle; otherwise it flags the request for OnOK
  /// to replay.
  /// </summary>
  public void RequestNearTop() {
    Debug.Log("[Leaderboards]:RequestNearTop()");

    if (cur_state == ST_OK) {
      cur_state = ST_NEED_NEAR_100;
    } else {
      requesting_near_top = true;
    }
  }

  /// <summary>
  /// Same pattern as RequestNearTop, for the top list.
  /// </summary>
  public void
  RequestTop() {
    Debug.Log("[Leaderboards]:RequestTop()");

    if (cur_state == ST_OK) {
      cur_state = ST_NEED_TOP_100;
    } else {
      requesting_top = true;
    }
  }
}
