/*
 * Represents one quest objective: an action type code, target ids with optional sub ids at
 * matching indexes, a required count, and display and reward data. CheckObjective compares count
 * with GetCurrentProgress. For event-counted types, GetCurrentProgress passes the caller's running
 * progress straight through. For "have"-style types, it reads live state from MainGame.player, the
 * current map or other globals. CheckMe asks the player's quest list to re-check state-based
 * objectives. ActRule_1 takes the required amount from the player, and IsEqual and IsObjectTarget
 * match objectives against each other and against objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class QuestObjective
{
    /// <summary>
    /// A progress value of -99 makes CheckObjective return true whatever the type, count or special
    /// rule.
    /// </summary>
    public const int IS_DONATED = -99;
    /// <summary>
    /// The ACT_ codes are the values stored in type. GetCurrentProgress, CheckMe and ActRule_1 each
    /// switch on them to decide where progress comes from or what to spend.
    /// </summary>
    public const int ACT_COLLECT_ITEM = 1;
    public const int ACT_HAVE_ITEM = 2;
    public const int ACT_HARVEST = 3;
    public const int ACT_COLLECT_BUSINESS = 4;
    public const int ACT_COLLECT_HOUSE_RENT = 5;
    public const int ACT_PLACE_BUILDING = 6;
    public const int ACT_HAVE_POPULATION = 7;
    public const int ACT_HAVE_COINS = 8;
    public const int ACT_BUY_EXPANSION = 9;
    public const int ACT_FINISH_BUILD = 10;
    public const int ACT_PLANT = 11;
    public const int ACT_HAVE_BUILDING = 12;
    public const int ACT_REMOVE_JUNK = 13;
    public const int ACT_SUPPLY_BUSINESS = 14;
    public const int ACT_COLLECT_COMMUNITY = 15;
    public const int ACT_MOVE = 16;
    public const int ACT_PLACE_DECOR = 17;
    public const int ACT_UNCHARM = 18;
    public const int ACT_HAVE_FOOD = 19;
    public const int ACT_HAVE_WOOD = 20;
    public const int ACT_HAVE_ORE = 21;
    public const int ACT_HAVE_AMBER = 22;
    public const int ACT_COMPLETE_MINI_EVENT = 23;
    public const int ACT_USE_ITEM = 24;
    public const int ACT_TEND_CO = 25;
    public const int ACT_SPEND_COINS = 26;
    public const int ACT_SPEND_CRI = 27;
    public const int ACT_SPEND_ORE = 28;
    public const int ACT_SPEND_WOOD = 29;
    public const int ACT_SPEND_FOOD = 30;
    public const int ACT_SPEND_AMBER = 31;
    public const int ACT_SPEND_ITEM = 32;
    public const int ACT_UPGRADE_OBJ = 33;
    public const int ACT_COLLECT_TAX = 34;
    public const int ACT_FAST_BUILD = 35;
    public const int ACT_FAST_ACTION = 36;
    public const int ACT_CRAFT_START = 37;
    public const int ACT_CRAFT_DONE = 38;
    public const int ACT_HAVE_CASTLE_LVL = 39;
    public const int ACT_HAVE_CHEST_LVL = 40;
    public const int ACT_FINISH_BUILD_POPH = 41;
    public const int ACT_FINISH_QUEST = 42;
    public const int ACT_PURCHASE = 43;
    public const int ACT_BUILD_N_BUILDING = 44;
    public const int ACT_COLLECT_FOOD = 45;
    public const int ACT_COLLECT_WOOD = 46;
    public const int ACT_COLLECT_ORE = 47;
    public const int ACT_COLLECT_AMBER = 48;
    public const int ACT_COLLECT_COINS = 49;
    public const int ACT_RATE_US = 50;
    public const int ACT_HAVE_STORAGE = 51;
    public const int ACT_HAVE_UPGRADE = 52;
    public const int ACT_INVREF_USE = 53;
    public const int ACT_FACEBOOK_LOGIN = 54;
    public const int ACT_GET_SPONSORPAY_CRY = 55;
    public const int ACT_FACEBOOK_GROUP = 56;
    public const int ACT_ROTATE = 57;
    public const int ACT_POST_FB = 58;
    public const int ACT_OO_CRI = 59;
    public const int ACT_OO_PROD = 60;
    public const int ACT_PLACE_DUMMY = 61;
    public const int ACT_FINISH_ANY_COLLECTION = 62;
    public const int ACT_FINISH_COLLECTION = 63;
    public const int ACT_HAVE_CRI = 64;
    public const int ACT_COLLECT_CRI = 65;
    public const int ACT_SPIN = 66;
    public const int ACT_CROWN = 67;
    public const int ACT_MARKET_ORDER = 68;
    public const int ACT_MARKET_ORDER_DEF = 69;
    public const int ACT_MARKET_ORDER_GARANT = 70;
    public const int ACT_GO_URL = 71;
    public const int ACT_GET_ACHIVE = 72;
    public const int ACT_TAKEPART_LEADER = 73;
    public const int ACT_MAKEORDER_LEADER = 74;
    public const int ACT_TAKEPLACE_LEADER = 75;
    public const int ACT_FINISH_QUEST_REP = 76;
    public const int ACT_FB_FRIENS_INV = 77;
    public const int ACT_TAP_JUNK = 78;
    public const int ACT_LOGIN_INSTAGRAM = 79;
    public const int ACT_FOLOW_INSTAGRAM = 80;
    public const int ACT_HAVE_BUILDINGTYPE = 81;
    public const int ACT_HAVE_INTERNET = 82;
    public const int ACT_OBJECT_IN_PHASE = 83;
    public const int ACT_OBJECT_TYPE_IN_PHASE = 84;
    public const int ACT_BANK_CLOSE = 85;
    public const int ACT_FIRST_BANK_CLOSE = 86;
    public const int ACT_SEE_VIDEOOFFER = 87;
    public const int ACT_GO_INSTAGRAM = 88;
    public const int ACT_GET_INCOME = 89;
    public const int ACT_GET_INCOME_2 = 90;
    /// <summary>
    /// When special_rule equals this value, CheckObjective never reports completion from measured
    /// progress, so only the IS_DONATED progress value completes the objective.
    /// </summary>
    public const int SR_SPEND_OBJ_RES = 1;
	public int type;
    /// <summary>
    /// When sub ids are present, target_id and sub_target_id are read in pairs by index. An empty
    /// sub_target_id is treated by IsObjectTarget as matching any sub id.
    /// </summary>
    public List<int> target_id = new List<int>();
    public List<int> sub_target_id = new List<int>();
	public int count;
    /// <summary>
    /// Not serialized; within this class it is only used to identify the objective in error log
    /// messages.
    /// </summary>
    [System.NonSerialized]
    public string text;
    public string icon_tid;
    public GameRes price;
    /// <summary>
    /// Value 1 is SR_SPEND_OBJ_RES. Value 2 makes the two phase-counting objective types also count
    /// bought objects.
    /// </summary>
    public int special_rule;
    public List<QuestObjectiveHint> hints = new List<QuestObjectiveHint>();
    public GameRes obj_reward;
    public string url;

    /// <summary>
    /// Passes null sub ids, so sub_target_id stays empty.
    /// </summary>
    public QuestObjective(int _type, List<int> _target_id, int _count) : this(_type, _target_id, null, _count) { }

	/// <summary>
	/// Copies the lists element by element rather than keeping the caller's lists. A non-null
	/// _sub_target_id must be at least as long as _target_id, or the indexed read throws.
	/// </summary>
	public QuestObjective(int _type, List<int> _target_id, List<int> _sub_target_id, int _count) {
		type = _type;
        for (int i = 0; i < _target_id.Count; ++i)
        {
            target_id.Add(_target_id[i]);
            if (_sub_target_id != null)
                sub_target_id.Add(_sub_target_id[i]);
        }
		count = _count;
	}

    /// <summary>
    /// Example: with count 5, a measured progress of 4 gives false and 5 gives true. An unknown
    /// type measures -1, so it never completes unless count is -1 or lower.
    /// </summary>
    public bool CheckObjective(int progress) {
        if (progress == IS_DONATED)
            return true;

        return (special_rule != SR_SPEND_OBJ_RES) && (count <= GetCurrentProgress(progress));
    }

    /// <summary>
    /// Returns progress in the same unit as count. The result starts at -1, which is returned
    /// unchanged for unknown types and for cases whose loop never runs.
    /// </summary>
    public int GetCurrentProgress(int progress)
    {
        int cur_progress = -1;

        switch (type)
        {
            case ACT_COLLECT_ITEM:
            case ACT_HARVEST:
            case ACT_COLLECT_BUSINESS:
            case ACT_COLLECT_HOUSE_RENT:
            case ACT_PLACE_BUILDING:
            case ACT_BUY_EXPANSION:
            case ACT_FINISH_BUILD:
            case ACT_PLANT:
            case ACT_REMOVE_JUNK:
            case ACT_SUPPLY_BUSINESS:
            case ACT_COLLECT_COMMUNITY:
            case ACT_MOVE:
            case ACT_PLACE_DECOR:
            case ACT_UNCHARM:
            case ACT_COMPLETE_MINI_EVENT:
            case ACT_USE_ITEM:
            case ACT_TEND_CO:
            case ACT_SPEND_COINS:
            case ACT_SPEND_CRI:
            case ACT_SPEND_ORE:
            case ACT_SPEND_WOOD:
            case ACT_SPEND_FOOD:
            case ACT_SPEND_AMBER:
            case ACT_SPEND_ITEM:
            case ACT_UPGRADE_OBJ:
            case ACT_COLLECT_TAX:
            case ACT_FAST_BUILD:
            case ACT_FAST_ACTION:
            case ACT_CRAFT_START:
            case ACT_CRAFT_DONE:
            case ACT_FINISH_BUILD_POPH:
            case ACT_FINISH_QUEST:
            case ACT_PURCHASE:
            case ACT_COLLECT_FOOD:
            case ACT_COLLECT_WOOD:
            case ACT_COLLECT_ORE:
            case ACT_COLLECT_AMBER:
            case ACT_COLLECT_COINS:
            case ACT_RATE_US:
            case ACT_INVREF_USE:
            case ACT_GET_SPONSORPAY_CRY:
            case ACT_FACEBOOK_GROUP:
            case ACT_ROTATE:
            case ACT_POST_FB:
            case ACT_PLACE_DUMMY:
            case ACT_FINISH_ANY_COLLECTION:
            case ACT_FINISH_COLLECTION:
            case ACT_COLLECT_CRI:
            case ACT_SPIN:
            case ACT_CROWN:
            case ACT_MARKET_ORDER:
            case ACT_MARKET_ORDER_DEF:
            case ACT_MARKET_ORDER_GARANT:
            case ACT_GO_URL:
            case ACT_TAKEPART_LEADER:
            case ACT_MAKEORDER_LEADER:
            case ACT_TAKEPLACE_LEADER:
            case ACT_FINISH_QUEST_REP:
            case ACT_FB_FRIENS_INV:
            case ACT_TAP_JUNK:
            case ACT_FOLOW_INSTAGRAM:
            case ACT_BANK_CLOSE:
            case ACT_FIRST_BANK_CLOSE:
            case ACT_SEE_VIDEOOFFER:
            case ACT_GO_INSTAGRAM:
            case ACT_GET_INCOME:
            case ACT_GET_INCOME_2:

                // For these types the objective keeps no state of its own, so the caller's
                // accumulated progress is used as-is.
                cur_progress = progress;
                break;
                
            // From here on the progress argument is ignored and the value is read fresh on every
            // call.
            case ACT_HAVE_POPULATION:
                cur_progress = MainGame.player.population;
                break;

            case ACT_HAVE_COINS:
                cur_progress = MainGame.player.coins;
                break;

            case ACT_HAVE_CRI:
                cur_progress = MainGame.player.cri;
                break;

            case ACT_HAVE_AMBER:
                cur_progress = MainGame.player.amber;
                break;

            case ACT_HAVE_FOOD:
                cur_progress = MainGame.player.food;
                break;

            case ACT_HAVE_ORE:
                cur_progress = MainGame.player.ore;
                break;

            case ACT_HAVE_WOOD:
                cur_progress = MainGame.player.wood;
                break;
                
            case ACT_LOGIN_INSTAGRAM:
                // Gives 1 when an Instagram token is stored (any non-empty string), otherwise 0.
                cur_progress = GJInstagram.instagram_token != string.Empty ? 1 : 0;
                break;

            case ACT_HAVE_CASTLE_LVL:
                cur_progress = MainGame.player.cur_castle_lvl;
                break;

            case ACT_HAVE_CHEST_LVL:
                cur_progress = MainGame.player.cur_chest_lvl;
                break;
                
            // Sums the player's stock over all target item ids. Example: targets A and B with 3
            // and 4 in stock give 7. The -1 start is reset to 0 on the first pass so it does not
            // reduce the sum.
            case ACT_HAVE_ITEM:
            {
                if (target_id.Count == 0)
                {
                    Debug.LogError("QuestObjective.GetCurrentProgress target_id is empty! type = " + type + ", text: " + text);
                    return 0;
                }
                for (int i=0; i < target_id.Count; i++)
                {
                    int cur_data_id = MainGame.player.resources.GetItemsCount(target_id[i]);
                    if (cur_progress == -1)
                        cur_progress = 0;

                    cur_progress += cur_data_id;
                }
                break;
            }
            
            case ACT_BUILD_N_BUILDING:
                cur_progress = MainGame.player.GetBuildingVariantCount();
            break;
            
            case ACT_HAVE_INTERNET:
                cur_progress = RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up ? 1 : 0;
            break;
            
            // Each pass overwrites cur_progress, so only the last target id decides the result.
            // Star values -1 and 0 map to 0, 4 maps to 1, and any other value passes through. An
            // empty target list leaves -1.
            case ACT_GET_ACHIVE:
            {
                for (int i=0; i<target_id.Count; ++i)
                {
                    Quest q = MainGame.player.achievments.GetQuest(target_id[i]);
                    int stars = q.GetAchStars();
                    if (stars == -1 || stars == 0)
                        cur_progress = 0;
                    else if (stars == 4) // done, but we don't save it, just for safe 
                        cur_progress = 1;
                    else // (skipped or any star level)
                        cur_progress = stars;
                }
            }
            break;

            // Gives 1 if the player owns any listed building. Once a match sets 1, later ids are
            // skipped so a missing building cannot reset it. Example: targets A and B with only A
            // owned give 1.
            case ACT_HAVE_BUILDING:
            {
                if (target_id.Count == 0)
                {
                    Debug.LogError("QuestObjective.GetCurrentProgress target_id is empty! type = " + type + ", text: " + text);
                    return 0;
                }
                for (int i = 0; i < target_id.Count; i++)
                {
                    if (cur_progress != 1)
                        cur_progress = MainGame.player.HasBuilding(target_id[i]) ? 1 : 0;
                }
                break;
            }

            // Counts how many listed building ids the player owns, one per id. Example: three ids
            // with two owned give 2, so count sets how many distinct ones are required.
            case ACT_HAVE_BUILDINGTYPE:
            {
                if (target_id.Count == 0)
                {
                    Debug.LogError("QuestObjective.GetCurrentProgress target_id is empty! type = " + type + ", text: " + text);
                    return 0;
                }
                cur_progress = 0;
                for (int i = 0; i < target_id.Count; i++)
                {
                    cur_progress += MainGame.player.HasBuilding(target_id[i]) ? 1 : 0;
                }
                break;
            }

            case ACT_HAVE_STORAGE:
            {
                if (target_id.Count == 0)
                {
                    Debug.LogError("QuestObjective.GetCurrentProgress target_id is empty! type = " + type + ", text: " + text);
                    return 0;
                }
                // Compares the storage level plus one with target_id[0]. Example: level 2 and
                // target 3 give 1, while level 1 and target 3 give 0.
                cur_progress = MainGame.player.cur_storage_lvl + 1 >= target_id[0] ? 1 : 0;
                break;
            }

            // Needs at least two target ids; the first two are passed as the pair of arguments to
            // GetObjectCountOnMap.
            case ACT_HAVE_UPGRADE:
            {
                if (target_id.Count < 2)
                {
                    cur_progress = 0;
                    Debug.LogError("QuestObjective.GetCurrentProgress target_id is wrong! type = " + type + ", text: " + text);
                    return 0;
                }
                cur_progress = MainGame.player.GetCurrentMap().GetObjectCountOnMap(target_id[0], target_id[1]);
                break;
            }
            // Needs one sub id per target id, each used as the phase argument for that pair. Adds
            // up every matching object across all pairs.
            case ACT_OBJECT_IN_PHASE:
                if (sub_target_id.Count != target_id.Count)
                {
                Debug.LogError("QuestObjective.GetCurrentProgress  ACT_OBJECT_IN_PHASE  no sub_id!!!");
                    return 0;
                }
                cur_progress = 0;
                for (int i = 0; i < target_id.Count; i++)
                {
                    cur_progress += MainGame.player.GetCurrentMap().GetObjectsOnMap(target_id[i], 0, sub_target_id[i], special_rule == 2).Count; // HACK: special rule '2' is to count also bought objects
                }
            
                break;
            
            // Unlike the case above, each pair adds at most 1. Example: three pairs where only two
            // have matching objects on the map give 2.
            case ACT_OBJECT_TYPE_IN_PHASE:
                if (sub_target_id.Count != target_id.Count)
                {
                    Debug.LogError("QuestObjective.GetCurrentProgress  ACT_OBJECT_IN_PHASE  no sub_id!!!");
                    return 0;
                }
            cur_progress = 0;
                
                for (int i = 0; i < target_id.Count; i++)
                {
                    cur_progress += MainGame.player.GetCurrentMap().GetObjectsOnMap(target_id[i], 0, sub_target_id[i], special_rule == 2).Count > 0 ? 1 : 0; // HACK: special rule '2' is to count also bought objects
                }
                break;
                
            case ACT_FACEBOOK_LOGIN:
                // Reads the stored connection flag, defaulting to 0 when nothing has been saved.
                cur_progress = MainGame.player.unistorage.GetIntValueOrDefault("fb_have_conected", 0);
                break;
                
            default:
                Debug.LogError("GetCurrentProgress, type not found = " + type);
                break;
        }

        return cur_progress;
    }

    /// <summary>
    /// Asks the player's quest list to re-check state-based objectives without any new event.
    /// General state types pass -1. Item and building types pass target_id[0], so they need a
    /// non-empty target list. A quest-finish objective is re-checked only if its target quest is
    /// already in quest_done.
    /// </summary>
    public void CheckMe()
    {

        switch (type)
        {
          
            case ACT_HAVE_FOOD:
            case ACT_HAVE_WOOD:
            case ACT_HAVE_ORE:
            case ACT_HAVE_AMBER:
            case ACT_HAVE_CASTLE_LVL:
            case ACT_HAVE_CHEST_LVL:
            case ACT_HAVE_INTERNET:
            case ACT_OBJECT_IN_PHASE:
            case ACT_OBJECT_TYPE_IN_PHASE:
            case ACT_HAVE_POPULATION:
            case ACT_HAVE_COINS:
            case ACT_HAVE_STORAGE:
            case ACT_FACEBOOK_LOGIN:
            case ACT_HAVE_CRI:

                MainGame.player.quests.CheckQuestObjective(type, -1);
                break;

              case ACT_BUILD_N_BUILDING:
              case ACT_HAVE_BUILDINGTYPE:
              case ACT_HAVE_BUILDING:
              case ACT_HAVE_UPGRADE:
              case ACT_GET_ACHIVE:
              case ACT_HAVE_ITEM:

                MainGame.player.quests.CheckQuestObjective(type, target_id[0]);
                break;
            
            case ACT_FINISH_QUEST:
                if (MainGame.player.quests.quest_done.Contains(target_id[0]))
                    MainGame.player.quests.CheckQuestObjective(type, target_id[0]);
            break;
            
        }
    }

    public void ActSpecialRules(int progress)
    {
    }
   
    /// <summary>
    /// Takes the objective's count of the matching resource from the player through SpendRes and
    /// passes on_done to it. Types not listed spend nothing, and on_done is not called here.
    /// </summary>
    public void ActRule_1(Action on_done) // spend (not in storage)
    {
        switch (type)
        {
            case ACT_COLLECT_ITEM:
                {
                    MainGame.player.SpendRes(null, new GameRes(target_id[0], count), on_done, null);
                }
                break;
            case ACT_HAVE_ITEM:
                {
                    // Spreads count over the target items in list order, taking each one's full
                    // stock until the rest is covered. Example: count 5 with A=3 and B=4 takes A=3
                    // and then B=2. Any shortfall goes to the first id: count 10 with A=3 and B=4
                    // takes A=6 and B=4.
                    int temp_count = count;
                    List<int> count_per_type = new List<int>();
                    for (int i = 0; i < target_id.Count; i++)
                    {
                        int cur_data_id = MainGame.player.resources.GetItemsCount(target_id[i]);
                        int delta = temp_count - cur_data_id;
                        if (delta < 0)
                        {
                            if (temp_count == 0)
                            {
                                count_per_type.Add(0);
                            }
                            else
                            {
                                count_per_type.Add(cur_data_id + delta);
                                temp_count = 0;
                            }
                        }
                        else
                        {
                            count_per_type.Add(cur_data_id);
                            temp_count = delta;
                        }
                    }
                    
                    if (temp_count > 0)
                        count_per_type[0] += temp_count;
                    
                    GameRes res = new GameRes();
                    for (int i = 0; i < target_id.Count; i++)
                    {
                        res.AddItem(target_id[i], count_per_type[i]);
                    }
                    MainGame.player.SpendRes(null, res, on_done, null);
                }
                break;
            case ACT_HAVE_ORE:
                {
                    // The six GameRes arguments, as used across these cases, are coins, wood,
                    // food, amber, ore and cri in that order; ore is the fifth.
                    MainGame.player.SpendRes(null, new GameRes(0, 0, 0, 0, count, 0), on_done, null);
                }
                break;
            case ACT_HAVE_FOOD:
                {
                    MainGame.player.SpendRes(null, new GameRes(0, 0, count, 0, 0, 0), on_done, null);
                }
                break;
            case ACT_HAVE_WOOD:
                {
                    MainGame.player.SpendRes(null, new GameRes(0, count, 0, 0, 0, 0), on_done, null);
                }
                break;
            case ACT_HAVE_AMBER:
                {
                    MainGame.player.SpendRes(null, new GameRes(0, 0, 0, count, 0, 0), on_done, null);
                }
                break;
            case ACT_HAVE_COINS:
                {
                    MainGame.player.SpendRes(null, new GameRes(count, 0, 0, 0, 0, 0), on_done, null);
                }
                break;
            case ACT_HAVE_CRI:
                {
                    MainGame.player.SpendRes(null, new GameRes(0, 0, 0, 0, 0, count), on_done, null);
                }
                break;

            default:
                break;

        }
    }

    /// <summary>
    /// Two objectives are equal when type, count and every target id match in order. Sub ids,
    /// special_rule, texts and rewards are not compared.
    /// </summary>
    public bool IsEqual(QuestObjective q_o)
    {
        if (q_o.type != type || q_o.count != count)
            return false;

        if (target_id.Count != q_o.target_id.Count)
            return false;

        for (int i = 0; i < target_id.Count; ++i)
        {
            if (target_id[i] != q_o.target_id[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// An icon_tid starting with ':' is used without the colon, so ":abc" gives "abc". Any other
    /// value gets the "qi_" prefix, so "abc" gives "qi_abc".
    /// </summary>
    public string GetIconName()
    {
        return (icon_tid[0] == ':')
            ? icon_tid.Substring(1, icon_tid.Length - 1)
                : "qi_" + icon_tid;
    }

    /// <summary>
    /// An object matches when some target id equals id and the sub id test passes. The test passes
    /// when there are no sub ids, when the caller passes -1, or when the sub id at the same index
    /// equals sub_id or is -1. Example: targets [7] with subs [-1] match (7, 3).
    /// </summary>
    public bool IsObjectTarget(int id, int sub_id)
    {
        for (int i = 0; i < target_id.Count; ++i)
        {
            if (target_id[i] == id)
                if(sub_target_id.Count==0 || sub_id == -1 || sub_target_id.Count > i && (sub_target_id[i] == sub_id || sub_target_id[i] == -1))
                    return true;
        }
        return false;
    }
}
