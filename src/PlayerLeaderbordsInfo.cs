/*
 * Holds one player's leaderboard entry and converts it to and from three formats. The formats are
 * a string-keyed table with numbers as doubles, a compact binary record led by a presence-flags
 * byte, and a '|'-separated text code with '^'-joined lists. Timing checks compare
 * GJCommon.current_timestamp against the stored times. ToEncode and ToBinary leave out fields that
 * are zero, empty or false, so the matching readers fall back to field defaults.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.IO;
using System.Text;
using UniSeks.Utilities;

[Serializable]
public class PlayerLeaderbordsInfo
{
    public int leader_id;
    /// <summary>
    /// No constructor assigns this, so it must be set before IsAbleToFreeRefresh or
    /// GetLeftTimeForOrder are called.
    /// </summary>
    public LeaderBoardInfo leaderbord_info; // ссылка на ББ

    public int global_refresh_time;

    public string nick_name;

    public int score;

    /// <summary>
    /// These two lists are parallel: FromGJCode fills them in step, and GetLeftTimeForOrder reads
    /// cur_order_time by order index.
    /// </summary>
    public List<int> cur_orders = new List<int>();
    public List<int> cur_order_time = new List<int>();

    public int position;

    public bool is_curent = false;

    public List<int> revard_you_get = new List<int>();  // все полученные награды 

    public PlayerLeaderbordsInfo()
    {
    }

    /// <summary>
    /// Missing "ors", "ot" or "ryg" leave their lists empty, an absent "grt" keeps 0, and is_curent
    /// is true only when "ic" is exactly 1.
    /// </summary>
    public PlayerLeaderbordsInfo(Dictionary<string, object> table)
    {
        leader_id = table.GetInt("id");
        ArrayList arr = table.GetArray("ors");
        if (arr != null)
        {
            // The foreach casts each element to double, so any other boxed type in the array
            // throws InvalidCastException.
            foreach (double val in arr)
                cur_orders.Add(Convert.ToInt32(val));
        }
        arr = table.GetArray("ot");
        if (arr != null)
        {
            foreach (double val in arr)
                cur_order_time.Add(Convert.ToInt32(val));
        }
        global_refresh_time = table.GetInt("grt", global_refresh_time);
        nick_name = table.GetString("nn");
        is_curent = table.GetInt("ic") == 1;
        if (table.ContainsKey("ryg"))
        {
            arr = table.GetArray("ryg");
            if (arr != null)
            {
                foreach (double val in arr)
                    revard_you_get.Add(Convert.ToInt32(val));
            }
        }
    }

    /// <summary>
    /// Reads what ToBinary writes: the id, then the flags byte, then only the fields whose bits are
    /// set, in bit order 1, 2, 4, 8, 16, 32; bit 64 carries is_curent with no payload. For example,
    /// flags 10 (8|2) means a nick string followed by the orders list.
    /// </summary>
    public PlayerLeaderbordsInfo(BinaryReader reader)
    {
        leader_id = reader.ReadInt32();

        byte flags = reader.ReadByte();

        if ((flags & 1) != 0)
            global_refresh_time = reader.ReadInt32();
        if ((flags & 2) != 0)
            nick_name = reader.ReadString();
        // The int under bit 4 is read and discarded so that the later fields stay aligned in the
        // stream.
        if ((flags & 4) != 0)
            reader.ReadInt32();
        if ((flags & 8) != 0)
        {
            // Each list count is a single byte, so it is in the range 0 to 255.
            int count = reader.ReadByte();
            cur_orders = new List<int>(count);
            for (int i = 0; i < count; i++)
                cur_orders.Add(reader.ReadInt32());
        }

        if ((flags & 16) != 0)
        {
            int count = reader.ReadByte();
            cur_order_time = new List<int>(count);
            for (int i = 0; i < count; i++)
                cur_order_time.Add(reader.ReadInt32());
        }

        if ((flags & 32) != 0)
        {
            int count = reader.ReadByte();
            revard_you_get = new List<int>(count);
            for (int i = 0; i < count; i++)
                revard_you_get.Add(reader.ReadInt32());
        }

        is_curent = (flags & 64) != 0;
    }

    public bool IsAbleToFreeRefresh()
    {
        // The period is multiplied by 3600 before the strict comparison: with period 24 and grt
        // 1000, this is true once the timestamp exceeds 87400.
        return GJCommon.current_timestamp - global_refresh_time > leaderbord_info.free_refresh_period * 3600;
    }
    public int GetLeftTimeForOrder(int i)
    {
        // The period is used unscaled here; with period 100, order time 500 and timestamp 550 the
        // result is 50, and it turns negative after that. An index outside cur_order_time throws
        // ArgumentOutOfRangeException.
        return leaderbord_info.free_refresh_period - (GJCommon.current_timestamp - cur_order_time[i]);
    }
    
    /// <summary>
    /// The table holds the live lists rather than copies, so later changes to the fields show up in
    /// it.
    /// </summary>
    public Dictionary<string, object> ToEncode()
    {
        Dictionary<string, object> table = new Dictionary<string, object>();

        table.Add("id", leader_id);
        if (global_refresh_time != 0)
            table.Add("grt", global_refresh_time);
        table.Add("nn", nick_name);
        if (score != 0)
            table.Add("sc", score);

        if (cur_orders.Count > 0)
            table.Add("ors", cur_orders);
        if (cur_order_time.Count > 0)
            table.Add("ot", cur_order_time);
        if (revard_you_get.Count > 0)
            table.Add("ryg", revard_you_get);
        if (is_curent)
            table.Add("ic", 1);

        return table;
    }

    /// <summary>
    /// Each payload condition must match its flag bit exactly, or the reader's offsets shift.
    /// </summary>
    public void ToBinary(BinaryWriter writer)
    {
        writer.Write(leader_id);

        byte flags = 0;
        if (global_refresh_time != 0)
            flags |= 1;
        if (!string.IsNullOrEmpty(nick_name))
            flags |= 2;
        if (score != 0)
            flags |= 4;
        if (cur_orders.Count > 0)
            flags |= 8;
        if (cur_order_time.Count > 0)
            flags |= 16;
        if (revard_you_get.Count > 0)
            flags |= 32;
        if (is_curent)
            flags |= 64;
        writer.Write(flags);

        if (global_refresh_time != 0)
            writer.Write(global_refresh_time);

        if (!string.IsNullOrEmpty(nick_name))
            writer.Write(nick_name);

        if (score != 0)
            writer.Write(score);

        if (cur_orders.Count > 0)
        {
            // The count goes out as one byte to match the ReadByte in the binary constructor.
            writer.Write((byte)cur_orders.Count);

            for (int i = 0, lim = cur_orders.Count; i < lim; ++i)
            {
                writer.Write(cur_orders[i]);
            }
        }
        if (cur_order_time.Count > 0)
        {
            writer.Write((byte)cur_order_time.Count);

            for (int i = 0, lim = cur_order_time.Count; i < lim; ++i)
            {
                writer.Write(cur_order_time[i]);
            }
        }
        if (revard_you_get.Count > 0)
        {
            writer.Write((byte)revard_you_get.Count);

            for (int i = 0, lim = revard_you_get.Count; i < lim; ++i)
            {
                writer.Write(revard_you_get[i]);
            }
        }

    }

    /// <summary>
    /// Writes the fields id, orders, order times, grt, nick, score, current and rewards, with empty
    /// lists giving empty fields. For example, id 5, orders [3,7], times [100,200], grt 0, nick
    /// "A", score 0, current, no rewards gives "5|3^7|100^200|0|A|0|1|".
    /// </summary>
    public string ToGJCode()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(leader_id.ToString());
        sb.Append("|");
        for (int i = 0; i < cur_orders.Count; i++)
        {
            if (i != 0)
                sb.Append("^");
            sb.Append(cur_orders[i].ToString());
        }
        sb.Append("|");
        for (int i = 0; i < cur_order_time.Count; i++)
        {
            if (i != 0)
                sb.Append("^");
            sb.Append(cur_order_time[i].ToString());
        }

        sb.Append("|");

        sb.Append(global_refresh_time.ToString());
        sb.Append("|");
        // The nick is written as-is, so it must not contain '|' for FromGJCode to split the fields
        // back the same way.
        sb.Append(nick_name);
        sb.Append("|");
        sb.Append(score.ToString());
        sb.Append("|");
        sb.Append(is_curent ? "1" : "0");
        sb.Append("|");
        for (int i = 0; i < revard_you_get.Count; i++)
        {
            if (i != 0)
                sb.Append("^");
            sb.Append(revard_you_get[i].ToString());
        }

        return sb.ToString();
    }

    /// <summary>
    /// Values are appended to the existing lists without clearing them, so this expects a freshly
    /// built instance.
    /// </summary>
    public void FromGJCode(string s)
    {
        string[] strs = s.Split('|');
        leader_id = int.Parse(strs[0]);

        string[] st_arr1 = strs[1].Split('^');
        string[] st_arr2 = strs[2].Split('^');
        // Order times are indexed by position in the orders field, so that field needs at least as
        // many entries; empty pieces are skipped, so an empty field adds nothing.
        for (int i = 0; i < st_arr1.Length; i++)
        {
            if (st_arr1[i] == string.Empty)
                continue;
            cur_orders.Add(int.Parse(st_arr1[i]));
            cur_order_time.Add(int.Parse(st_arr2[i]));
        }

        global_refresh_time = int.Parse(strs[3]);

        nick_name = strs[4];


        is_curent = strs[6] == "1";


        // The rewards field is optional, so a code with only seven fields still parses.
        if (strs.Length > 7)
        {
            string[] st_arr = strs[7].Split('^');
            for (int i = 0; i < st_arr.Length; i++)
            {
                if (st_arr[i] == string.Empty)
                    continue;
                revard_you_get.Add(int.Parse(st_arr[i]));
            }
        }

    }

    public string ToServerJSon()
    {
        string s = string.Empty;
        return s;
    }

}
