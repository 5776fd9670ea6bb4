/*
 * Describes one income entry parsed from a server dictionary. Init reads the id, type, message and
 * attributes, and maps the type string through SetType. For item-like types it adds item counts to
 * res, recording the id in the static failedToFind list whenever GameRes.Add returns false. Last,
 * ProcessAttributes applies type effects: gift entries become FacebookFriend records in
 * PlayerIncome's shared gift list, and the two quest types trigger quest objective checks.
 */
using System;
using System.Collections.Generic;
using AppServer;
using UnityEngine;

using NorteNia.Utilities;


[Serializable]
public class PlayerIncomeInfo: IValueObject
{
    /// <summary>
    /// Static and shared by all entries. An id is added once for each key that fails, so it can
    /// appear more than once. Nothing here clears it.
    /// </summary>
    static public List<string> failedToFind = new List<string>();

    public const int TYPE_UNNOWN         = 0;
    public const int TYPE_ITEM           = 1;
    public const int TYPE_RES            = 2;
    public const int TYPE_HIDDEN_ITEM    = 3;
    public const int TYPE_INSTAGRAM_TOKEN = 4;
    public const int TYPE_GIFT            = 5;
    public const int TYPE_QUEST           = 6;
    public const int TYPE_QUEST_2         = 7;

    public string                          Id         = null;
    public int                             Type       = TYPE_UNNOWN;

    public GameRes                         res        = new GameRes();
    public Dictionary<string, string>      Attributes = new Dictionary<string, string>();
    public string                          Msg        = string.Empty;

    public PlayerIncomeInfo()
    {
    } //constructor

    public void SetType(string s_type)
    {
        // Any unrecognized string, including null, falls to the default and maps to TYPE_UNNOWN.
        switch (s_type)
        {
            case "item": Type = PlayerIncomeInfo.TYPE_ITEM;
                break;

            case "res": Type = PlayerIncomeInfo.TYPE_RES;
                break;

            case "hidden_item": Type = PlayerIncomeInfo.TYPE_HIDDEN_ITEM;
                break;

            case "instagram": Type = PlayerIncomeInfo.TYPE_INSTAGRAM_TOKEN;
                break;

            case "gift": Type = PlayerIncomeInfo.TYPE_GIFT;
                break;

            case "cheetos_register": Type = PlayerIncomeInfo.TYPE_QUEST;
                break;

            case "cheetos_code": Type = PlayerIncomeInfo.TYPE_QUEST_2;
                break;

            default: Type = PlayerIncomeInfo.TYPE_UNNOWN;
                break;
        }
    } //SetType

    public void ProcessAttributes()
    {
        switch (Type)
        {
            case PlayerIncomeInfo.TYPE_GIFT:
                // A gift needs both gift_id and socialdata. Missing either turns the entry into
                // TYPE_UNNOWN, which ReadPlayerIncome then queues and ShowIncome drops. A
                // non-numeric gift_id makes int.Parse throw.
                FacebookFriend friend = new FacebookFriend();

                if (Attributes.ContainsKey("gift_id"))
                    friend.gift_id = int.Parse(Attributes["gift_id"]);
                else
                {
                    Type = PlayerIncomeInfo.TYPE_UNNOWN;
                    return;
                }

                if (Attributes.ContainsKey("socialdata"))
                {
                    string[] arr = Attributes["socialdata"].Split(',');

                    // Only exactly three parts fill in the id, name and picture. Any other count
                    // leaves those fields at their defaults, but the friend is still added.
                    if (arr.Length == 3)
                    {
                        friend.ingame_id = arr[0];
                        friend.name = arr[1];
                        friend.pic_url = arr[2];
                    }
                }
                else
                {
                    Type = PlayerIncomeInfo.TYPE_UNNOWN;
                    return;
                }

                friend.linked_income = this;

                // The friend is added to the shared gift list only when game data knows this gift
                // id.
                if (MainGame.game_data.GetGiftData(friend.gift_id) != null)
                    PlayerIncome.frieends_with_gift.AddFriendFromIncome(friend);
                else
                    Debug.LogWarning("No gift data for id = " + friend.gift_id);
                break;

            // Quest objectives are checked when the entry is parsed, before it is queued or shown.
            case PlayerIncomeInfo.TYPE_QUEST:
                MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_GET_INCOME);
                break;

            case PlayerIncomeInfo.TYPE_QUEST_2:
                MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_GET_INCOME_2);
                break;
        }
        
    } //ProcessAttributes
    public void Init(Dictionary<string, object> iDic)
    {
        Id         = iDic.GetString("id");
        SetType(iDic.GetString("type"));
        Msg        = iDic.GetString("msg");

        // Replaces the default Attributes dictionary with the parsed one.
        Attributes = iDic.GetDictionaryString("attributes");

        Dictionary<string, int> items = iDic.GetDictionaryInt("items");

        if (items != null)
        {
            foreach (string key in items.Keys)
            {
                // Item counts are used only by item, hidden item and resource entries. Other types
                // ignore them.
                switch (Type)
                {
                    case TYPE_ITEM:
                    case TYPE_HIDDEN_ITEM:
                    case TYPE_RES:
                        if (!res.Add(key, items[key]))
                            failedToFind.Add(Id);
                    break;
                } //switch
            }
        } //if (items != null)

        // Runs last, because it depends on Type and Attributes having been set above.
        ProcessAttributes();
    }

    
} //class PlayerIncomeInfo
