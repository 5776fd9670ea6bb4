/*
 * A crystal deposit that pays per_day out of total once a day, with last_pay holding the timestamp
 * of the previous payout. It is stored in three formats, a short-key dictionary, a flagged binary
 * record and a '~'/'|' text code, each with a matching reader. CreateDialog opens a payout window
 * for the first deposit unpaid for over a day; accepting it runs GiveDepRew, which pays, shrinks
 * total, removes the deposit when spent and saves the wallet. The static is_open keeps a second
 * window from opening while one is pending.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using NorteNia.Utilities;
using System.Collections;


[Serializable]
public class DepCrystal
{   
    private const int DAY = 86400;
    public static bool is_open = false;

    public int total;
    public int per_day;
    public int last_pay;

    public DepCrystal()
    {

    }

    public DepCrystal(int _total, int _per_day, int _last_pay)
    {
        total = _total;
        per_day = _per_day;
        last_pay = _last_pay;
    }

    #region Dict
    public DepCrystal(Dictionary<string, object> table)
    {
        total = table.GetInt("t", total);
        per_day = table.GetInt("pd", per_day);
        last_pay = table.GetInt("lp", last_pay);
    }

    /// <summary>
    /// Fields that are 0 or negative are left out of the dictionary.
    /// </summary>
    public Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();

        if (total > 0)
        {
            dictionary.Add("t", total);
        }
        if (per_day > 0)
        {
            dictionary.Add("pd", per_day);
        }
        if (last_pay > 0)
        {
            dictionary.Add("lp", last_pay);
        }

        return dictionary;
    }
    #endregion

    #region Binary
    /// <summary>
    /// The first byte is a presence mask (1 total, 2 per_day, 4 last_pay) and the fields follow in
    /// that order, so ToBinary must write them in the same order. per_day is 16 bits on disk and
    /// must fit a short to read back unchanged.
    /// </summary>
    public DepCrystal(BinaryReader reader)
    {
        byte b = reader.ReadByte();
        if ((b & 1) != 0)
        {
            total = reader.ReadInt32();
        }
        if ((b & 2) != 0)
        {
            per_day = reader.ReadInt16();
        }
        if ((b & 4) != 0)
        {
            last_pay = reader.ReadInt32();
        }
    }

    public void ToBinary(BinaryWriter writer)
    {
        // Example: total 100, per_day 10, last_pay 0 gives mask 3, followed by an Int32 100 and an
        // Int16 10.
        byte b = 0;
        if (total > 0)
        {
            b |= 1;
        }
        if (per_day > 0)
        {
            b |= 2;
        }
        if (last_pay > 0)
        {
            b |= 4;
        }

        writer.Write(b);
        if (total > 0)
        {
            writer.Write(total);
        }
        if (per_day > 0)
        {
            writer.Write((short)per_day);
        }
        if (last_pay > 0)
        {
            writer.Write(last_pay);
        }
    }
    #endregion

    #region Gjcode
    /// <summary>
    /// Each deposit becomes total~per_day~last_pay, joined by '|', e.g. 100~10~0|50~5~0.
    /// </summary>
    public static string ListToGJCode(Player player)
    {
        StringBuilder strb = new StringBuilder();
        foreach (DepCrystal cri in player.cri_deposit)
        {           
            if (strb.Length != 0)
            {
                strb.Append("|");
            }
            strb.Append(cri.ToGJCode());
        }
        return strb.ToString();
    }

    /// <summary>
    /// Appends to the existing list without clearing it; empty segments, such as those from an
    /// empty string, are skipped.
    /// </summary>
    public static void FromGJCodeToList(string s, Player player)
    {
        string[] splittedItems = s.Split('|');
	

        foreach (string str in splittedItems)
        {
            if (str == string.Empty)
            {
                continue;
            }

            DepCrystal dep = new DepCrystal();
            dep.FromGJCode(str);
            player.cri_deposit.Add(dep);
        }
    }

    public string ToGJCode()
    {
        return total + "~" + per_day + "~" + last_pay;
    }

    /// <summary>
    /// Needs at least three numeric parts; int.Parse throws on anything else.
    /// </summary>
    public void FromGJCode(string s)
    {
        string[] splittedItems = s.Split('~');
        total = int.Parse(splittedItems[0]);
        per_day = int.Parse(splittedItems[1]);
        last_pay = int.Parse(splittedItems[2]);
    }
    #endregion

    public static void CreateDialog()
    {
        foreach (DepCrystal dep in MainGame.player.cri_deposit)
        {
            // Only the first deposit whose last payout is over 86400 seconds old opens a window;
            // when none qualifies or a window is already open, the window stack is told to move
            // on.
            if (!is_open && GJCommon.current_timestamp - dep.last_pay > DAY)
            {
                is_open = true;
                dep.ShowDialog();
                return;
            }
        }
        WindowStacker.OnClosed();
    }

    public void ShowDialog()
    {
        // Days left after this payout by integer division: total 30 and per_day 10 give 2, while
        // total 10 gives 0 and selects the last-day text.
        int temp = (int)Mathf.Floor((total - per_day) / per_day);
        if (temp == 0)
        {
            SimpleWindow win = new SimpleWindow(
                GJL.L("DEPOSIT_INCOME_HDR"),
                GJL.L("DEPOSIT_LAST_DAY"),
                GJL.L("DEPOSIT_INCOME"),
                CloseWindow, 
                true, 
                true, 
                GiveDepRew);
            win.SetCri(per_day, GJL.L("DEPOSIT_LAST_DAY"));
        }
        else
        {
            SimpleWindow win = new SimpleWindow(
                GJL.L("DEPOSIT_INCOME_HDR"),
                GJL.L("DEPOSIT_DAY", temp),
                GJL.L("DEPOSIT_INCOME"),
                CloseWindow,
                true,
                true,
                GiveDepRew);
            win.SetCri(per_day, GJL.L("DEPOSIT_DAY", temp));
        }
    }

    public void CloseWindow(SimpleWindow win)
    {
        win.OnClosePressed();
    }

    public void GiveDepRew()
    {
        GameRes res = new GameRes(0,0,0, 0, 0, per_day);
        res.ProcessDrop();
        last_pay = GJCommon.current_timestamp;
        total -= per_day;
        if (total <= 0)
        {
            // CreateDialog has already returned from its loop when this runs, so the removal does
            // not happen while it enumerates the list.
            MainGame.player.cri_deposit.Remove(this);
        }
        MainGame.player.SerializeAndSave(SaveType.player_wallet);
        // Clearing is_open lets the next CreateDialog call show another due deposit.
        is_open = false;
    }

    public static List<object> ToEncode(Player player)
    {
        List<object> list = new List<object>();
        foreach (DepCrystal dep in player.cri_deposit)
        {
            list.Add(dep.ToDict());
        }
        return list;
    }

    /// <summary>
    /// A null list is ignored; each element must be a Dictionary&lt;string, object&gt;, and the
    /// deposits are appended to the player's list.
    /// </summary>
    public static void ToDecode(ArrayList list, Player player)
    {
        if (list != null)
        {
            foreach (Dictionary<string, object> table in list)
            {
                player.cri_deposit.Add(new DepCrystal(table));
            }
        }
    }
}
