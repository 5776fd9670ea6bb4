/*
 * Queues income entries received from the server and hands them out one at a time.
 * ReadPlayerIncome fills the queue, leaving out gifts. AcceptFailedIncomes first shows entries
 * whose items could not be resolved, or falls through to GiveIncome. GiveIncome opens ShowIncome
 * through WindowStacker. ShowIncome handles the head entry, and GiveIncomeRew sends every accepted
 * id through IcomeAccept. NextIncome then grants the reward, drops the head and calls ShowIncome
 * again. The static cur_inc links ShowIncome to NextIncome, and the starts flag stays set until
 * the queue runs empty.
 */
using System.Collections.Generic;
using UnityEngine;
using NorteNia.Utilities;
using System;

[Serializable]
public class PlayerIncome
{
    /// <summary>
    /// Static, so it is shared by every PlayerIncome instance and also filled from
    /// PlayerIncomeInfo.ProcessAttributes.
    /// </summary>
    static public FacebookFriends frieends_with_gift = new FacebookFriends();
    public List<PlayerIncomeInfo>       income_list  = new List<PlayerIncomeInfo>();
    public List<string>                 processed    = new List<string>();
    public bool                 starts;
    public bool                 startsAcceptFailed;

    static private PlayerIncomeInfo cur_inc;

    public PlayerIncome()
	{
	} //constructor

    public void ReadPlayerIncome(PlayerIncomeInfo[] list)
    {
        // A null or empty list returns before Clear, so the previous queue is kept.
        if ((list == null) || (list.Length == 0))
            return;

        income_list.Clear();
        foreach (PlayerIncomeInfo info in list)
            if ((info != null) && (info.Type != PlayerIncomeInfo.TYPE_GIFT))
                income_list.Add(info);

        PlayerIncome.frieends_with_gift.ready_for_gifts = true;
    }
    public void GiveIncome()
    {
        // Guards against re-entry. ShowIncome clears starts when it finds the queue empty.
        if (starts)
            return;

        starts = true;

        if (income_list.Count == 0)
        {
            starts                   = false;
            GJInstagram.waiting_token = false;
            return;
        }

        WindowStacker.OpenWindow(ShowIncome);
    } //GiveIncome
    public void AcceptFailedIncomes()
    {
        if (startsAcceptFailed)
            return;
        startsAcceptFailed = true;

        // With no failed entries the normal income flow starts right away.
        if (PlayerIncomeInfo.failedToFind.Count == 0)
        {
            startsAcceptFailed = false;
            MainGame.player.incomes.GiveIncome();
            return;
        }

        WindowStacker.OpenWindow(ShowFailedIncomes);
    }
    public void ShowFailedIncomes()
    {
        MainGame.RefFactory.FailedIcomeAccept(PlayerIncomeInfo.failedToFind.ToArray());
    }
    public void ShowIncome()
    {
        Debug.LogWarning("ShowIncome");
        GJInstagram.waiting_token = false;

        // Drops entries at the head whose ids were already accepted. cur_inc is left pointing at
        // the last entry examined, even when it was removed.
        while (income_list.Count > 0)
        {
            cur_inc = income_list[0];

            if (processed.Contains(cur_inc.Id))
                income_list.RemoveAt(0);
            else
                break;
        }

        if (income_list.Count == 0)
        {
            starts = false;
            return;
        }

        string header = cur_inc.Msg;

        // The server message is used as the resource caption, with the localized header as the
        // fallback when it is empty.
        if (header == string.Empty)
            header = GJL.L("SERVER_INCOME_HDR");

        // Unlisted types are dropped from the queue unsent. A token entry without accessToken sends
        // no IcomeAccept, and nothing here then advances the queue from that entry.
        switch (cur_inc.Type)
        {
            case PlayerIncomeInfo.TYPE_INSTAGRAM_TOKEN:
                if (cur_inc.Attributes.ContainsKey("accessToken"))
                {
                    GJInstagram.SetToken(cur_inc.Attributes["accessToken"]);
                    GiveIncomeRew();
                }
                break;

            case PlayerIncomeInfo.TYPE_ITEM:
            case PlayerIncomeInfo.TYPE_RES:
                // The button callback is whichever GiveIncomeRewFromWindow overload matches the
                // delegate type this constructor takes.
                SimpleWindow win = new SimpleWindow(GJL.L("SERVER_INCOME_HDR"), GJL.L("SERVER_INCOME_TXT"),
                         GJL.L("SERVER_INCOME_BTN"), null, true, true, GiveIncomeRewFromWindow);
                win.SetRes(cur_inc.res, header);
                break;

            case PlayerIncomeInfo.TYPE_HIDDEN_ITEM:
            case PlayerIncomeInfo.TYPE_QUEST:
            case PlayerIncomeInfo.TYPE_QUEST_2:
                GiveIncomeRew();
                break;

            default:
                // Unknown entries are removed, and the recursion moves on to the next one.
                income_list.RemoveAt(0);
                ShowIncome();
                break;
        } //switch
    } //ShowIncome
    private void GiveIncomeRew()
    {
        if (SimpleWindow.me != null)
            SimpleWindow.me.HideButton();

        // processed keeps growing, and the whole list is sent on each call. Example: accepting A
        // and then B sends [A] and then [A,B]. Only a null faults array clears it.
        processed.Add(cur_inc.Id);
        MainGame.RefFactory.IcomeAccept(processed.ToArray());
    } //GiveIncomeRew
    public void NextIncome(string[] faults)
    {
        // Null faults clears processed and returns without advancing the queue or granting
        // anything.
        if (faults == null)
        {
            processed.Clear();
            return;
        }

        if (cur_inc == null)
            return;

        // The reward is granted only when the current id is absent from faults. Hidden items use
        // ProcessDropInvisible and the others use a visible drop.
        if (Array.IndexOf(faults, cur_inc.Id) == -1)
        {
            if (cur_inc.Type == PlayerIncomeInfo.TYPE_HIDDEN_ITEM)
                cur_inc.res.ProcessDropInvisible();
            else
                cur_inc.res.ProcessDrop(0f, 0f);
        } //если удалось получить сервере фейл - то не давать награду

        // The head is removed whether or not the reward was granted. This relies on the head still
        // being cur_inc.
        income_list.RemoveAt(0);
        ShowIncome();
    } //NextIncome
    private void GiveIncomeRewFromWindow()
    {
        // Exceptions are logged and swallowed, so a failure here leaves the queue where it was.
        try
        {
            GiveIncomeRew();
        }
        catch (Exception exc)
        {
            Debug.LogWarning("[GiveIncomeRewFromWindow]: exception:" + exc.Message);
        }
    }
    private void GiveIncomeRewFromWindow(SimpleWindow win)
    {
        try
        {
            win.OnClosePressed();
            GiveIncomeRew();
        }
        catch (Exception exc)
        {
            Debug.LogWarning("[GiveIncomeRewFromWindow]: winIsNull=" + (win == null) + " exception:" + exc.Message);
        }
    }
} //class PlayerIncome
