/*
 * Runs the game's script layer. GameScriptItem describes one script step with numeric command,
 * event, condition and alignment codes; the command and event codes are positions in the COMMANDS
 * and EVENTS name tables. GameScriptEngine keeps a static running list of GameScript objects taken
 * by id from MainGame.game_data, starts them, forwards each game event to every one of them, and
 * saves or restores which scripts run and where they stopped. A regular script runs only when no
 * other regular script is ahead of it in the list, while a script with options bit 1 set starts at
 * once. GameTrigger measures one player or game value against an amount range and reports a change
 * from off to on to its linked quests. Both engine and trigger state have dictionary, binary and
 * delimited-text forms, and each reader expects exactly the layout its matching writer produces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using UnityEngine;
using NorteNia.Utilities;

[System.Serializable]
public class GameScriptItem {
  /// <summary>
  /// Each CMD_ value is the index of its name in COMMANDS (0 is "goto", 51 is "clicks"), so a new
  /// command must be appended to both at the same position; ToString depends on this mapping.
  /// </summary>
  public const int CMD_GOTO = 0;
  public const int CMD_SET_ZOOM = 1;
  public const int CMD_ZOOM_TO = 2;
  public const int CMD_ENABLE_ZOOM = 3;
  public const int CMD_ENABLE_DRAG = 4;
  public const int CMD_WAIT = 5;         
  public const int CMD_GIVE_QUEST = 6;
  public const int CMD_ARROW_CO = 7;
  public const int CMD_SPEECH_SHOW = 8;
  public const int CMD_SPEECH_HIDE = 9;
  public const int CMD_FAIRY_SHOW = 10;
  public const int CMD_FAIRY_HIDE = 11;
  public const int CMD_SET_CAMERA_POS = 12;
  public const int CMD_SLIDE_CAMERA_TO = 13;
  public const int CMD_CINEMATIC = 14;
  public const int CMD_FAIRY_MOVE_TO = 15;
  public const int CMD_HUD_SHOW = 16;
  public const int CMD_GIVE_ITEM = 17;
  public const int CMD_FADE_TO_BLACK = 18;
  public const int CMD_SHOW_BACK = 19;
  public const int CMD_MAP_ENABLE = 20;
  public const int CMD_ARROW_SHOP_CO = 21;
  public const int CMD_MASKOT = 22;
  public const int CMD_MAP_ONLY = 23;
  public const int CMD_BACK_MASKOT = 24;
  public const int CMD_BACK_TEXT = 25;
  public const int CMD_HUD_ONLY = 26;
  public const int CMD_ARROW_GUI = 27;
  public const int CMD_SHOP_ONLY = 28;
  public const int CMD_ORDER_ONLY = 29;
  public const int CMD_CHANGE_CO = 30;
  public const int CMD_SIMPLE_WINDOW = 31;
  public const int CMD_SAVE = 32;
  public const int CMD_NO_CLOSE = 33;
  public const int CMD_END_TUTORIAL = 34;
  public const int CMD_NO_CLOSE_OFF = 35;
  public const int CMD_SPEECH_SHOW_DOWN = 36;
  public const int CMD_TAPJOY_TRIGGER = 37;
  public const int CMD_DROP_ITEM = 38;
  public const int CMD_SKIP = 39;
  public const int CMD_SKIP_LABEL = 40;
  public const int CMD_BENCHMARK_START = 41;
  public const int CMD_BENCHMARK_END = 42;
  public const int CMD_CHANGE_CO_FX = 43;
  public const int CMD_SAVE_PLAYER = 44;
  public const int CMD_CHARM = 45;
  public const int CMD_LOG_EVENT = 46;
  public const int CMD_WIN_ONLY = 47;
  public const int CMD_OPEN_SHOP_CO = 48;
  public const int CMD_ARROW = 49;
  public const int CMD_ARROW_CO_G = 50;
  public const int CMD_CLICKS = 51;
  
  /// <summary>
  /// EVENT_ values index the EVENTS table the same way (EVENT_TAP 1 is "tap"), and ParseEvent turns
  /// a name back into this number.
  /// </summary>
  public const int EVENT_ZOOM_END = 0;
  public const int EVENT_TAP = 1;
  public const int EVENT_CAM_SLIDE_END = 2;
  public const int EVENT_CINEMATIC_END = 3;
  public const int EVENT_TEND = 4;
  public const int EVENT_UNCHARM = 5;
  public const int EVENT_FAIRY_REACHED = 6;
  public const int EVENT_BUILD_PLACE = 7;
  public const int EVENT_CASTLE = 8;
  public const int EVENT_CASTLE_CLOSE = 9;
  public const int EVENT_CASTLE_TAX = 10;
  public const int EVENT_CO_HINT = 11;
  public const int EVENT_BUILD_2 = 12;
  public const int EVENT_BUILD_FINISH = 13;
  public const int EVENT_OPEN_UNCHARM = 14;
  public const int EVENT_CLOSE_QUEST = 15;
  public const int EVENT_CLOSE_QUESTCOMPLETE = 16;
  public const int EVENT_EDIT_PRESS = 17;
  public const int EVENT_NO_WINDOWS = 18;
  public const int EVENT_BUILD_CO_WINDOW = 19;
  public const int EVENT_TEND_START = 20;
  
  /// <summary>
  /// Condition kinds start at 1, while the sign codes below start at 0.
  /// </summary>
  public const int COND_QUEST_PROGRESS = 1;
  public const int COND_QUEST_ACTIVE = 2;
  public const int COND_QUEST_COMPLETE = 3;
  public const int COND_CO_COUNT = 4;
  public const int COND_IPHONE = 5;
  public const int COND_INTERNET = 6;
  
  /// <summary>
  /// Comparison codes for condition_sign: equal, not equal, greater and less.
  /// </summary>
  public const int COND_SIGN_EQUAL = 0;
  public const int COND_SIGN_NOT_EQUAL = 1;
  public const int COND_SIGN_MORE = 2;
  public const int COND_SIGN_LESS = 3;
  
  /// <summary>
  /// Alignment values are separate bits, so ParsePosParams can add them: "top left" gives 1 + 8 =
  /// 9, and "bottom center" gives 2 + 32 = 34.
  /// </summary>
  public const int POS_V_TOP = 1;
  public const int POS_V_BOTTOM = 2;
  public const int POS_V_MIDDLE = 4;
  public const int POS_H_LEFT = 8;
  public const int POS_H_RIGHT = 16;
  public const int POS_H_CENTER = 32;
  
  /// <summary>
  /// Static, so a single value is shared by every item instead of being stored per step.
  /// </summary>
  public static string win_only = "";
  
  public int command;
  public int param_i = 0;
  public int param_i2 = 0;
  
  public int condition;
  public int condition_sign;
  public bool use_param2 = false;
  
  public float param = 0;
  public float param2 = 0;
  
  public int condition_param_1;
  public int condition_param_2;

  public int condition_need;
  
  public string param_s;
  public string param_s2;
  
  /// <summary>
  /// Each new item starts with its own empty list.
  /// </summary>
  public List<int> param_list = new List<int>();
  
  /// <summary>
  /// parse_error gathers all messages for this item, while was_error_during_parse is static; once
  /// Error sets it, it stays true for every later item because nothing shown clears it.
  /// </summary>
  private string parse_error = "";
  private static bool was_error_during_parse = false;
 
  /// <summary>
  /// Script names for the commands; the index of a name is its CMD_ constant, so the order must not
  /// change.
  /// </summary>
  public static string[] COMMANDS = {
    "goto", "zoom", "zoomto", "enable_zoom", "enable_dragmap", "wait", "give_quest", "arrow_co", "speech_show", "speech_hide", 
    "fairy_show", "fairy_hide", "camerapos", "cameraslide", "cinematic", "fairy_move", "hud", "give_item", "fade", "back", "map",
    "arrow_shop_co", "maskot", "map_only", "back_maskot", "back_text", "hud_only", "arrow_gui", "shop_only", "order_only", "change_co", "window",
    "save", "noclose", "end_tutorial", "noclose_off", "speech_show_d", "tapjoy_trigger", "drop_item", "skip", "-skip", "benchmark_start",
    "benchmark_end", "change_co_fx", "save_player", "charm", "log", "win_only", "shop_co", "arrow", "arrow_co_g", "clicks"
  };
  
  /// <summary>
  /// Event names; the index of a name is its EVENT_ constant.
  /// </summary>
  public static string[] EVENTS = {
    "zoom_end", "tap", "slide_end", "cinematic_end", "tend", "uncharm", "fairy", "build", "castle", "castle_close", 
    "tax", "co_hint", "build_2", "build_finish", "open_uncharm", "questclose", "questcompleteclose", "edit", "nowindows", "buildwindow",
    "tendstart"
  };

  public GameScriptItem() {

  }
  
  /// <summary>
  /// Appends err to this item's messages and puts "; " only between them, so two errors give "a;
  /// b". The first argument is not used in the message.
  /// </summary>
  private void Error(string s, string err) {
    if (parse_error.Length > 0) {
      parse_error += "; ";
    }
    parse_error += err;
    was_error_during_parse = true;
  }
  
  /// <summary>
  /// Searches EVENTS by exact, case-sensitive match and returns the index of the first hit, or -1
  /// when the name is unknown.
  /// </summary>
  static int ParseEvent(string ev) {
    int result = -1;
    for (int i = 0; i < EVENTS.Length; i++) {
      if (EVENTS[i] == ev) {
        result = i;
        break;
      }
    }
    if (result == -1) {
    } 
    
    return result;   
  }
  
  /// <summary>
  /// The range check comes first because an out-of-range command would make the COMMANDS lookup
  /// throw; in that case the method logs the parameters and returns an empty string.
  /// </summary>
  public override string ToString () {
    if (command < 0 || command >= COMMANDS.Length) {
      Debug.LogError("GameScriptItem command = " + command + " is out of range! param=" + param + ", param2=" + param2 + ", param_s=" + param_s);
      return "";
    }
    
    return "[GameScriptItem command: " + COMMANDS[command] + "]";
    
  }    
      
  /// <summary>
  /// Splits on single spaces, skips the empty tokens that repeated spaces produce, and adds each
  /// word's bit. An unknown word is recorded through Error and adds nothing. The same word twice is
  /// added twice, so "top top" yields 2, the value of POS_V_BOTTOM.
  /// </summary>
  private int ParsePosParams(string s) {
    int result = 0;
    string[] a = s.Split(' ');
    foreach (string pos in a) {
      if (pos.Length == 0) {
        continue;
      }
      
      switch (pos) {
        case "top": result += POS_V_TOP; break;
        case "bottom": result += POS_V_BOTTOM; break;
        case "middle": result += POS_V_MIDDLE; break;
        
        case "left": result += POS_H_LEFT; break;
        case "right": result += POS_H_RIGHT; break;
        case "center": result += POS_H_CENTER; break;
          
        default: Error(s, "Wrong align parameter '" + pos + "'"); break;
      }
    }
    
    return result;
  }
  
  public string FromString(string s) {
      Debug.LogError("This method is not implemented!!");
      return "";
  }
}


/// <summary>
/// Static registry of running GameScript objects: ExecuteScript queues scripts, TerminateScript
/// removes them and starts the next one, and the dispatch methods pass game events to every entry.
/// </summary>
public class GameScriptEngine {
  /// <summary>
  /// Order matters: the first entry without options bit 1 is the one regular script allowed to run,
  /// and later regular entries wait behind it.
  /// </summary>
  public static List<GameScript> running = new List<GameScript>();
  
  public GameScriptEngine() {
  }
  
  /// <summary>
  /// Updates scripts in list order; Count is read again on each pass, so a script appended during
  /// the loop is also updated in the same call.
  /// </summary>
  public static void Update() {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.Update();            
    }
  }  

  /// <summary>
  /// Builds one encoded entry per running script in list order, which ToDecode restores in that
  /// same order.
  /// </summary>
  public static List<object> ToEncode() {
    List<object> result = new List<object>();
    for (int i = 0; i < running.Count; i++) {
      result.Add(running[i].ToEncode());
    }
    return result;
  }

  /// <summary>
  /// Expects dictionaries with "id" and "pos" keys, in the shape ToArrayList builds, and drops ids
  /// that game data no longer has. Restored scripts are appended after any already running, then
  /// RunFirstQueuedScript(true) resumes all instant scripts and the first regular one at their
  /// saved positions.
  /// </summary>
  public static void ToDecode(ArrayList list) {  
    foreach (Dictionary<string, object> item in list) {
      GameScript script = GetScriptByID(item.GetInt("id"));
      if (script == null) continue;
      script.SetPosAfterLoad(item.GetInt("pos"));
      running.Add(script);
    }

    RunFirstQueuedScript(true);
  }

  /// <summary>
  /// Layout: a 16-bit count, then for each script a 32-bit id and a one-byte flag, followed by a
  /// 32-bit position only when the flag is 1. For scripts (id 5, pos 0) and (id 7, pos 3) that
  /// comes to 2 + 5 + 9 = 16 bytes.
  /// </summary>
  public static void ToBinary(BinaryWriter writer) {
    writer.Write((short)running.Count);
    for (int i = 0, cnt = running.Count; i < cnt; i++) {
      GameScript script = running[i];
      writer.Write((int)script.id);
      if (script.pos != 0) {
        writer.Write((byte)1);  
        writer.Write((int)script.pos);
      } else {
        writer.Write((byte)0);
      }
    }
  }

  /// <summary>
  /// Reads the ToBinary layout back into the dictionary shape ToDecode takes. When the flag byte is
  /// 0, no "pos" key is added, and ToDecode then gets whatever GetInt returns for a missing key.
  /// </summary>
  public static ArrayList ToArrayList(BinaryReader reader) {
    ArrayList result = new ArrayList();
    short total = reader.ReadInt16();
    for (int i = 0; i < total; i++) {
      Dictionary<string, object> item = new Dictionary<string, object>();
      item["id"] = reader.ReadInt32();
      if (reader.ReadByte() != 0) {
        item["pos"] = reader.ReadInt32();
      }
      result.Add(item);
    }
    return result;
  }

  /// <summary>
  /// Joins each script's own text with "?" and puts no separator before the first or after the
  /// last, so an empty list appends nothing.
  /// </summary>
  public static void ToGJCode(StringBuilder sb) {
    for (int i = 0, cnt = running.Count; i < cnt; i++) {
      if (i > 0) {
        sb.Append("?");
      }
      running[i].ToGJCode(sb);
    }
  }

  /// <summary>
  /// Each "?"-separated item must begin with "id[pos", so "12[3?40[0" resumes script 12 at 3 and
  /// script 40 at 0. Empty items are skipped, and items without "[" are logged and skipped. A
  /// non-numeric id or position makes int.Parse throw out of this method.
  /// </summary>
  public static void FromGJCode(string s) {
    string[] items = s.Split('?');
    foreach (string item in items) {
      if (item.Length == 0) {
        continue;
      }
      string[] parts = item.Split('[');
      if (parts.Length < 2) {
        Debug.LogError("GameScriptEngine.FromGJCode error: " + item);
        continue;
      }
      // Only the text before the first "[" and the text between the first and second "[" are read;
      // anything after a second "[" is ignored here.
      int id = int.Parse(parts[0]);
      GameScript script = GetScriptByID(id);
      if (script == null) continue;
      script.SetPosAfterLoad(int.Parse(parts[1]));
      running.Add(script);
    }

    // Uses the same start-up step as ToDecode, so both load paths resume scripts the same way.
    RunFirstQueuedScript(true);
  }

  /// <summary>
  /// From here on, each dispatch method walks running by index and calls the matching handler on
  /// every script, not only on the one that is currently executing.
  /// </summary>
  public static void FadeDone() {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnFadeDone();      
    }
  }
  
  public static void Tap() {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnTap();      
    }
  }

  public static void TextIDEvent(string id) {
    for (int i = 0; i < running.Count; i++) {
      GameScript sci = running[i];
      sci.OnTextIDEvent(id);
    }
  }

  public static void DoEvent(int state) {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnEvent(state);      
    }
  }
  
  public static void FairyReached() {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnFairyReached();      
    }
  }
  
  /// <summary>
  /// co_id goes through unchanged, as it does in the other object-id events below.
  /// </summary>
  public static void Uncharm(int co_id) {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnUncharm(co_id);      
    }
  }      
    
  public static void BuildPlace(int co_id) {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnBuildPlace(co_id);      
    }
  }    

  public static void Build2(int co_id) {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnBuild2(co_id);      
    }
  }    

  public static void BuildFinish(int co_id) {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnBuildFinish(co_id);      
    }
  }  
  
  public static void OpenedUncharm(int co_id) {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnOpenedUncharm(co_id);      
    }
  }
  
  public static void OpenedBuildCOWindow(int co_id) {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnOpenedBuildCOWindow(co_id);      
    }
  }      
  
  public static void CityObjectHint(int co_id) {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnCityObjectHint(co_id);      
    }
  }    
  
  public static void CastleOpened() {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnCastleOpened();      
    }
  }
  
  public static void CastleClosed() {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnCastleClosed();      
    }
  }
  
  public static void QuestClosed() {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnQuestClosed();      
    }
  }
  
  public static void QuestCompleteClosed() {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnQuestCompleteClosed();      
    }
  }
  
  public static void TaxCollected() {
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnTaxCollected();      
    }
  }

  /// <summary>
  /// Before notifying scripts, this hides all tutorial arrows and reports the tend action to the
  /// quest system, so the quest objective counts even when no script is running.
  /// </summary>
  public static void Tend(int co_id) {
    GameGUI.HideAllTutorialArrows();  
    MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_TEND_CO, co_id);
    for(int i = 0; i < running.Count; i++) {         
      GameScript sci = running[i];             
      sci.OnTend(co_id);      
    }
  }

  /// <summary>
  /// Hides arrows like Tend does but leaves quests alone; only the finished tend is reported as an
  /// objective.
  /// </summary>
  public static void TendStart(int co_id)
  {
      GameGUI.HideAllTutorialArrows();
      for (int i = 0; i < running.Count; i++)
      {
          GameScript sci = running[i];
          sci.OnTendStart(co_id);
      }
  } 

  /// <summary>
  /// OnTerminate runs before the removal, so the handler still finds the script in running. Only
  /// the end of a regular script starts the next queued regular one; an instant script that ends
  /// leaves the queue as it is.
  /// </summary>
  public static void TerminateScript(GameScript script) {
    Debug.Log("TerminateScript " + script);
    script.OnTerminate();
    running.Remove(script);

    // Builds a list of "#id " entries for the remaining scripts, used only for the log line.
    string q = string.Empty;
    for (int i = 0; i < running.Count; i++) {
      q += "#" + running[i].id + " ";
    }
    Debug.Log("script pool size = " + running.Count + ", " + q);

    if ((script.options & 1) == 0) {
      RunFirstQueuedScript(false);
    }
  }

  /// <summary>
  /// With true, as after a load, every instant script and the first regular script resume through
  /// OnExecute(pos) at their saved positions. With false, as after a regular script ends, instant
  /// scripts are left alone and the first regular script starts through OnExecute(). Example: for
  /// [instant A, regular B, regular C], true runs A and B, and false runs only B.
  /// </summary>
  private static void RunFirstQueuedScript(bool run_also_all_immidiate_scripts) {
    if (running.Count == 0) {
      return;
    }

    bool executed_regular_script = false;
    foreach (var s in running) {
      if ((s.options & 1) != 0) {
        //instantly
        if (run_also_all_immidiate_scripts) {
          s.OnExecute(s.pos);
        }
        continue;
      }  
      // Later regular scripts stay queued, so each call starts at most one regular script.
      if (executed_regular_script) continue;
      if (run_also_all_immidiate_scripts) {
        s.OnExecute(s.pos);
      } else {
        s.OnExecute();
      }
      executed_regular_script = true;
    }
  }

  /// <summary>
  /// script_ids and scripts are parallel lists in game data: the position of id in the first
  /// selects the entry in the second, and the caller gets that entry's Clone. Returns null when the
  /// id is absent.
  /// </summary>
  public static GameScript GetScriptByID(int id) {
    int index = MainGame.game_data.script_ids.IndexOf(id);
    if (index == -1) {             
      return null;
    }
    return MainGame.game_data.scripts[index].Clone();
  }

  /// <summary>
  /// An instant script goes straight to ExecuteScript. A regular one is handed to
  /// WindowStacker.OpenWindow as a callback, so it joins running only when that callback is
  /// invoked. The clone is returned in both cases, and null when the id is unknown.
  /// </summary>
  public static GameScript ExecuteScriptByID(int id) {
    Debug.Log("<color='#FFFF00'>ExecuteScriptByID(" + id + ")</color>");
    GameScript script = GetScriptByID(id);
    if (script == null) {
      Debug.LogError("Script not found!");
      return null;
    }
    if ((script.options & 1) != 0) {
      //instantly
      ExecuteScript(script);
    } else {
      WindowStacker.OpenWindow(() => {
        ExecuteScript(script);  
      });
    }
    return script;
  }

  /// <summary>
  /// A regular script added behind another one waits until TerminateScript promotes it. An instant
  /// script, or the only regular script in the list, starts now.
  /// </summary>
  public static void ExecuteScript(GameScript script) {
    // The script is appended before the check, so the Exists test has to exclude the script
    // itself. Example: with regular A running, adding regular B leaves B waiting, while adding
    // instant C starts C at once next to A.
    Debug.Log("ExecuteScript " + script + ", queue = " + running.Count);
    if (script == null) {
      Debug.LogError("ExecuteScript script is null");
      return;
    }
    running.Add(script);
    if ((script.options & 1) != 0 || !running.Exists(s => s != script && (s.options & 1) == 0)) {
      Debug.Log("Executing right now");
      script.OnExecute();
    }
  }
}

[System.Serializable]
public class GameTrigger {
  /// <summary>
  /// Names used in trigger text; the index of each name is its TR_ constant (1 is "lvl", 29 is
  /// "income"), and index 0 is an empty name with no type.
  /// </summary>
  public static string[] TRIGGER_TYPES = {"", "lvl", "coins", "food", "item", "bld", "rew", "q", "qdone", "time", "qexp", "cri", "wood", "ore", "amber", "payment", "fb",
                                             "notqdone", "notq", "notqexp", "session", "inetok", "firstbank", "leader", "offer", "bclose", "bfclose", "voffer", "lng", "income"};
  
  public const int TR_PLAYER_LEVEL = 1;
  public const int TR_HAVE_COINS = 2;
  public const int TR_HAVE_FOOD = 3;
  public const int TR_HAVE_ITEM = 4;
  public const int TR_HAVE_BUILDING = 5;
  public const int TR_HAVE_REWARD = 6;
  public const int TR_QUEST_TAKEN = 7;
  public const int TR_QUEST_COMPLETE = 8;
  public const int TR_TIME_SPENT = 9;
  public const int TR_QUEST_EXP = 10;
  public const int TR_HAVE_CRI = 11;
  public const int TR_HAVE_WOOD = 12;
  public const int TR_HAVE_ORE = 13;
  public const int TR_HAVE_AMBER = 14;
  public const int TR_PAYMENT_FLAG = 15;
  public const int TR_LOGINE_FB = 16;
  public const int TR_NO_QUEST_COMPLETE = 17;
  public const int TR_NO_QUEST_TAKEN = 18;
  public const int TR_NO_QUEST_EXP = 19;
  public const int TR_SESSION_COUNT = 20;
  public const int TR_INTERNET_CONECTED = 21;
  public const int TR_BANK_FIRST_OPENING = 22;
  public const int TR_LEADERBOARD_ACTIVE = 23;
  public const int TR_OFFER_BOUGHT = 24;
  public const int TR_BANK_CLOSE = 25;
  public const int TR_BANK_FIRST_CLOSE = 26;
  public const int TR_VIDEO_OFFER = 27;
  public const int TR_LANGUAGE_SPECICIFIC_QUEST_TAKEN = 28;
  public const int TR_INCOME_QUEST_TAKEN = 29;
  
  /// <summary>
  /// -1 marks a trigger whose type name was not found; CheckState reports such a trigger as off.
  /// </summary>
  public int type = -1;
  public int obj_id;
  /// <summary>
  /// These defaults mean "at least 1, no upper limit", and the serializers skip any field that
  /// still holds its default.
  /// </summary>
  public int amount_min = 1;
  public int amount_max = -1;
  private int _amount_cur = 0;
  /// <summary>
  /// Constructors and FromGJCode write this field directly, which bypasses the is_on setter, so no
  /// quest check fires on load.
  /// </summary>
  private bool _trigger_on = false;
  public List<int> linked_quest = new List<int>();
  /// <summary>
  /// Extra text; for the "lng" type it holds the locale list that CheckState matches against.
  /// </summary>
  public string _params = "";
  
  public GameTrigger() {
  }
  
  /// <summary>
  /// Reads either short keys ("i", "n", "x", "c", "p", "t") or long keys ("id", "min", "max",
  /// "cur", "par", "ton"); the short key wins when both are present, and it is the form ToEncode
  /// writes. The table holds no type, so the caller must supply it.
  /// </summary>
  public GameTrigger(int type, Dictionary<string, object> table) {
    this.type = type;
    if (table.ContainsKey("i")) obj_id = table.GetInt("i"); else obj_id = table.GetInt("id");
    if (table.ContainsKey("n")) amount_min = table.GetInt("n", amount_min); else amount_min = table.GetInt("min", amount_min);
    if (table.ContainsKey("x")) amount_max = table.GetInt("x", amount_max); else amount_max = table.GetInt("max", amount_max);
    if (table.ContainsKey("c")) _amount_cur = table.GetInt("c", _amount_cur); else _amount_cur = table.GetInt("cur", _amount_cur);
    if (table.ContainsKey("p")) _params = table.GetString("p", _params);  else _params = table.GetString("par", _params);
    if (table.ContainsKey("t")) _trigger_on = table.GetInt("t") == 1; else _trigger_on = table.GetInt("ton") == 1;
  }

  /// <summary>
  /// Reads the ToBinary layout: one flag byte, then each flagged field in the order obj_id (1), min
  /// (2), max (4), cur (8) and params (32); bit 16 holds the on state and carries no extra data.
  /// The 16 mask is written as TR_LOGINE_FB, whose value is 16, and ToBinary uses the same
  /// constant, so editing it changes both sides. Flags 3 followed by 12 and 3 give obj_id 12 and
  /// amount_min 3.
  /// </summary>
  public GameTrigger(int type, BinaryReader reader) {
    this.type = type;
    byte flags = reader.ReadByte();
    if ((flags & 1) != 0) obj_id = reader.ReadInt32();
    if ((flags & 2) != 0) amount_min = reader.ReadInt32();
    if ((flags & 4) != 0) amount_max = reader.ReadInt32();
    if ((flags & 8) != 0) _amount_cur = reader.ReadInt32();
    _trigger_on = (flags & TR_LOGINE_FB) != 0;
    if ((flags & 32) != 0) _params = reader.ReadString();
  }
  
  /// <summary>
  /// Splits "name,description" at the first comma: "item,12,3:5" becomes type 4 with description
  /// "12,3:5". Without a comma it logs the error and keeps the defaults, including type -1.
  /// </summary>
  public GameTrigger(string trigger) {
    int comma = trigger.IndexOf(',');
    if (comma == -1) {
      Debug.LogError("GameTrigger constructor: syntax error in parameter '" + trigger + "'!");
      return;
    }       
    
    InitTriger(trigger.Substring(0, comma), trigger.Substring(comma+1));
  }
  
  public GameTrigger(string trigger_type, string trigger_desc) {
    InitTriger(trigger_type, trigger_desc);
  }

  /// <summary>
  /// Measures the current value for the type and stores whether it lies in range through the is_on
  /// setter, so a change from off to on fires the linked quest check. Example: with amount 5:10 the
  /// trigger is on for 7, off for 11 and off for 4.
  /// </summary>
  public void CheckState() {
    int cur = 0;    
            
    switch (type) {
      case TR_PLAYER_LEVEL: cur = MainGame.player.level; break;
      case TR_HAVE_COINS: cur = MainGame.player.coins; break;
      case TR_HAVE_FOOD: cur = MainGame.player.food; break;
      case TR_HAVE_CRI: cur = MainGame.player.cri; break;
      case TR_HAVE_ORE: cur = MainGame.player.ore; break;
      case TR_HAVE_AMBER: cur = MainGame.player.amber; break;
      case TR_HAVE_WOOD: cur = MainGame.player.wood; break;
      case TR_HAVE_ITEM: cur = MainGame.player.resources.GetItemsCount(obj_id); break;
      case TR_HAVE_BUILDING: cur = MainGame.player.GetCurrentMap().GetObjectCountOnMap(obj_id); break;
      // Reward and time triggers leave cur at 0, so they are on only when the range includes 0.
      case TR_HAVE_REWARD: break;
      case TR_QUEST_TAKEN: cur = MainGame.player.quests.QuestIsAlreadyTake(obj_id) ? 1 : 0; break;
      case TR_QUEST_COMPLETE: cur = MainGame.player.quests.quest_done.Contains(obj_id) ? 1 : 0; break;          
      case TR_QUEST_EXP: cur = MainGame.player.quests.quest_expired.Contains(obj_id) ? 1 : 0; break;          
      case TR_TIME_SPENT: break;
      case TR_PAYMENT_FLAG: cur = PaymentFlag.GetCurentFlag(); break;
      case TR_LOGINE_FB: cur = MainGame.player.unistorage.GetIntValueOrDefault("fb_have_conected", 0); break;
      case TR_NO_QUEST_COMPLETE: cur = MainGame.player.quests.quest_done.Contains(obj_id) ? 0 : 1; break;          
      case TR_NO_QUEST_TAKEN: cur = MainGame.player.quests.QuestIsAlreadyTake(obj_id) ? 0 : 1; break;
      case TR_NO_QUEST_EXP: cur = MainGame.player.quests.quest_expired.Contains(obj_id) ? 0 : 1; break;          
      case TR_SESSION_COUNT: cur = MainGame.player.session_count; break;          
      case TR_INTERNET_CONECTED: cur = RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up ? 1 : 0; break;      
      case TR_BANK_CLOSE: cur = BankWindowNew.payment_done == false && BankWindowNew.bank_was_just_closed ? 1 : 0; break;      
      case TR_BANK_FIRST_CLOSE: cur = BankWindowNew.payment_done == false && BankWindowNew.bank_was_just_closed && MainGame.player.bank_first_exit == 0 ? 1 : 0; break;      
      // Gives -1 before the first bank opening and the elapsed timestamp difference after it. A
      // range such as 0:3600 is therefore off before any opening and on until 3600 units have
      // passed.
      case TR_BANK_FIRST_OPENING: 
        if (BankWindowNew.first_bank_open == 0) {
          cur = -1;
        } else {
          cur = GJCommon.current_timestamp - BankWindowNew.first_bank_open;
        }
      break;          
      case TR_LEADERBOARD_ACTIVE: cur = MainGame.player.leaderbords.cur_leaderbord != null ? 1 : 0; break;      
      case TR_OFFER_BOUGHT: cur = MainGame.player.GetBoughtOfferCount(obj_id + "") ; break;          
      case TR_VIDEO_OFFER: cur = SpecialOfferItem.add_video_offer ? 1 : 0; break;          
      case TR_LANGUAGE_SPECICIFIC_QUEST_TAKEN: cur = string.IsNullOrEmpty(_params) || _params.Contains(GJL.GetLocaleCode()) ? 1 : 0; break; 
      // Types without a measurement here, namely -1, 0 and TR_INCOME_QUEST_TAKEN, always read as
      // off.
      default: 
        is_on = false; 
        return;
    }
    
    is_on = cur >= amount_min && (amount_max == -1 || cur <= amount_max);
  }
  
  /// <summary>
  /// Compares only the definition (type, object and range), not the current value, the on state or
  /// the params.
  /// </summary>
  public bool IsEqualTo(GameTrigger trigger) {
    return(type == trigger.type && obj_id == trigger.obj_id && amount_min == trigger.amount_min && amount_max == trigger.amount_max);
  }

  /// <summary>
  /// Only the first-bank-opening type has a limit here: amount_max minus the time since the first
  /// opening, clamped at 0, so a max of 3600 with 1000 elapsed leaves 2600. Every other type
  /// returns 0.
  /// </summary>
  public int LeftToMax() {
    int result = 0;
    switch (type) {
      case TR_BANK_FIRST_OPENING: { 
        result = amount_max - (GJCommon.current_timestamp - BankWindowNew.first_bank_open);
      }
      break;
    }
    if (result < 0) result = 0;
    return result;
  }

  /// <summary>
  /// An obj_id of -1 matches any object of the given type.
  /// </summary>
  public bool IsEqualTo(int type, int obj_id) {
    return this.type == type && (obj_id == -1 || this.obj_id == obj_id);
  }
  
  /// <summary>
  /// Copies the definition only, so the copy starts off, with cur at 0 and an empty linked_quest
  /// list.
  /// </summary>
  public GameTrigger Clone() {
    return new GameTrigger() { obj_id = obj_id, amount_max = amount_max, amount_min = amount_min, type = type, _params = _params };
  }

  /// <summary>
  /// Resolves the name through TRIGGER_TYPES and fills the fields from the comma-separated
  /// description. Parse failures are caught and logged; fields set before the failure keep their
  /// values, and type stays resolved even when its parameters were bad.
  /// </summary>
  protected void InitTriger(string trigger_type, string trigger_desc) {
    Debug.Log("InitTriger(" + trigger_type + ", " + trigger_desc + ")");
    
    type = -1;
    for (int i = 0; i < TRIGGER_TYPES.Length; i++) {
      if (trigger_type == TRIGGER_TYPES[i]) {
        type = i;
        break;
      }
    }
          
    string[] s = trigger_desc.Split(',');
    
    if (s.Length == 0 || trigger_desc.Length == 0) {
      Debug.LogError("GameTrigger '" + trigger_type + "' creation failed! No parameters: " + trigger_desc);
      return;
    }
    
    try {
      switch (type) {
        case -1: Debug.LogError("GameTrigger creation failed! Trigger type '" + trigger_type + "' not found."); return;
        case TR_PLAYER_LEVEL:
        case TR_HAVE_COINS:
        case TR_HAVE_FOOD:
        case TR_TIME_SPENT:
        case TR_HAVE_CRI:
        case TR_HAVE_WOOD:
        case TR_HAVE_ORE:
        case TR_HAVE_AMBER:
        case TR_PAYMENT_FLAG:
        case TR_LOGINE_FB:
        case TR_SESSION_COUNT:
        case TR_INTERNET_CONECTED:
        case TR_BANK_FIRST_OPENING:
        case TR_BANK_CLOSE:
        case TR_BANK_FIRST_CLOSE:
        case TR_VIDEO_OFFER:
          // Amount-only types read their first field as "min" or "min:max", for example "lvl" with
          // "5:10", and ignore any further fields.
          ParseAmountFromString(s[0]);
        break;
        // Object types read the object id first and an optional amount second: "12" means at least
        // one of object 12, and "12,3:5" means three to five.
        case TR_HAVE_ITEM:
        case TR_HAVE_BUILDING:     
        case TR_OFFER_BOUGHT: 
          obj_id = Int32.Parse(s[0]);
          if (s.Length == 1) {
            amount_min = 1;
            amount_max = -1;
          } else {
            ParseAmountFromString(s[1]);
          }
        break;
        // Quest-style types take only the id, and their amount stays at the default of at least 1,
        // which matches the 0 or 1 that CheckState computes for them.
        case TR_HAVE_REWARD:
        case TR_QUEST_COMPLETE:
        case TR_QUEST_TAKEN: 
        case TR_QUEST_EXP: 
        case TR_NO_QUEST_COMPLETE: 
        case TR_NO_QUEST_TAKEN:         
        case TR_NO_QUEST_EXP:         
        case TR_LEADERBOARD_ACTIVE: 
          obj_id = Int32.Parse(s[0]);
        break;
        // The whole description, commas included, becomes the locale list; CheckState tests
        // whether it contains the current locale code as a substring.
        case TR_LANGUAGE_SPECICIFIC_QUEST_TAKEN: 
          Debug.Log("InitTriger TR_LANGUAGE_SPECICIFIC_QUEST_TAKEN" + trigger_desc);
          _params = trigger_desc;
          break;          
        // Accepted without reading any parameters.
        case TR_INCOME_QUEST_TAKEN:           
        break;
      }
    } catch {
      Debug.LogError("GameTrigger '" + trigger_type + "' creation failed! Syntax error in parameters: " + trigger_desc);
    }
  }
  
  /// <summary>
  /// Accepts "min" or "min:max": "5" gives 5 with no limit (max -1), "5:10" gives 5 to 10, and
  /// three or more parts are rejected with the fields left as they were. Parse exceptions are
  /// caught here and logged.
  /// </summary>
  void ParseAmountFromString(string s) {
    try {
      string[] range = s.Split(':');
      if (range.Length == 0 || range.Length > 2) {
        Debug.LogError("GameTrigger '" + TRIGGER_TYPES[type] + "' creation failed! Syntax error in amount: " + s);
        return;
      }
      amount_min = int.Parse(range[0]);
      amount_max = range.Length == 1 ? -1 : int.Parse(range[1]);
    } catch(Exception e) {
      Debug.LogError("GameTrigger '" + TRIGGER_TYPES[type] + "' creation failed! Syntax error in amount: " + s + "\n" + e);
    }
  }
  
  /// <summary>
  /// Reading this property is not passive: the getter runs CheckState again, which writes through
  /// the setter and can start the linked quest check. The setter fires that check only on a change
  /// from off to on, so repeated reads while the trigger stays on do not repeat it.
  /// </summary>
  public bool is_on {
    get {
      CheckState();
      return _trigger_on;
    }
    set {
      bool old_value = _trigger_on;
      _trigger_on = value;
      if (_trigger_on && !old_value) {
        CheckLinkedToTrigerOnEvents();
      }
    }
  }
  
  /// <summary>
  /// Hands linked_quest to the quest system so it can check the triggers of those quests.
  /// </summary>
  public void CheckLinkedToTrigerOnEvents() {
    MainGame.player.quests.CheckTriggerQuest(linked_quest);
  }
  
  /// <summary>
  /// Writes only fields that differ from their defaults, using the short keys that the dictionary
  /// constructor reads first. The type is not stored, and obj_id is kept only when positive.
  /// Example: obj_id 12 and min 3 give {"i":12,"n":3}.
  /// </summary>
  public Dictionary<string, object> ToEncode() {
    Dictionary<string, object> result = new Dictionary<string, object>();
    if (obj_id > 0) result.Add("i", obj_id);
    if (amount_min != 1) result.Add("n", amount_min);
    if (amount_max != -1) result.Add("x", amount_max);
    if (_amount_cur != 0) result.Add("c", _amount_cur);
    if (_trigger_on) result.Add("t", 1);
    if (_params != string.Empty) result.Add("p", _params);
    
    return result;
  }

  /// <summary>
  /// Writes the flag byte first, then the flagged fields in a fixed order, and leaves the type out.
  /// Example: obj_id 12 and min 3 give flags 3 and then two 32-bit values, 9 bytes in all.
  /// </summary>
  public void ToBinary(BinaryWriter writer) {
    byte flags = 0;
    if (obj_id > 0) flags |= 1;
    if (amount_min != 1) flags |= 2;
    if (amount_max != -1) flags |= 4;
    if (_amount_cur != 0) flags |= 8;
    if (_trigger_on) flags |= TR_LOGINE_FB;
    if (_params != string.Empty) flags |= 32;
    writer.Write((byte)flags);
    if (obj_id > 0) writer.Write((int)obj_id);
    if (amount_min != 1) writer.Write((int)amount_min);
    if (amount_max != -1) writer.Write((int)amount_max);
    if (_amount_cur != 0) writer.Write((int)_amount_cur);
    if (_params != string.Empty) writer.Write(_params);
  }

  /// <summary>
  /// Writes all seven fields, type included, separated by "{": type 4, object 12, range 3 to -1,
  /// cur 0, off and no params give "4{12{3{-1{0{0{".
  /// </summary>
  public void ToGJCode(StringBuilder sb) {
    sb.Append(type); sb.Append("{");
    sb.Append(obj_id); sb.Append("{");
    sb.Append(amount_min); sb.Append("{");
    sb.Append(amount_max); sb.Append("{");
    sb.Append(_amount_cur); sb.Append("{");
    sb.Append(_trigger_on ? "1" : "0"); sb.Append("{");
    sb.Append(_params);
  }

  /// <summary>
  /// Needs at least six fields, and the seventh (params) is optional. Unlike the other readers it
  /// restores type as well, and it sets the on state directly, so no quest check fires. A
  /// non-numeric field makes int.Parse throw out of the method.
  /// </summary>
  public bool FromGJCode(string input) {
    string[] parts = input.Split('{');
    if (parts.Length < 6) {
      Debug.LogError("GameTrigger.FromGJCode error: " + input);
      return false;
    }

    type = int.Parse(parts[0]);
    obj_id = int.Parse(parts[1]);
    amount_min = int.Parse(parts[2]);
    amount_max = int.Parse(parts[3]);
    _amount_cur = int.Parse(parts[4]);
    _trigger_on = parts[5] == "1";
    if (parts.Length > 6) {
      _params = parts[6];
    }

    return true;
  }

  public override string ToString () {
    return "[GameTrigger type=" + type + ", obj_id=" + obj_id + ", amount=" + amount_min + ".." + amount_max + "]";
  }    
}
