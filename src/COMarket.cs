/*
 * Keeps a market's list of orders and the time they were last refreshed. RefreshOrders builds four
 * orders from the pools that FillAvalLists prepares, with some orders preferring items the player
 * already owns. GetOrderCount counts the orders the player can fill right now. Orders are saved in
 * JSON, in binary, or as a string using '%' and '{' separators. FromObjGJCode parks the string
 * form in temp_orders_details, and it becomes orders only when InitOrders runs.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using JsonFx.Json;
using JsonFx.Serialization;
using UnityEngine;
using ICSharpCode.SharpZipLib.GZip;

using P31RestKit;
//using ELNEVEX;
//using GJScene;
using GJCommonEnums;
using NorteNia.Utilities;

public class COMarket : CityObject
{
    public int orders_refresh_time = -1;
    public List<MarketOrder> orders_list = new List<MarketOrder>();

    /// <summary>
    /// Filled by FillAvalLists: aval_order ends up holding orders for items the player lacks, and
    /// aval_order_you_have holds orders for items the player has.
    /// </summary>
    public List<MarketOrderPrice> aval_order = new List<MarketOrderPrice>();
    public List<MarketOrderPrice> aval_order_you_have = new List<MarketOrderPrice>();
    public List<MarketOrderPrice> garant_orders = new List<MarketOrderPrice>();

    /// <summary>
    /// Set only by FromObjGJCode; when empty, InitOrders builds a new set instead of parsing.
    /// </summary>
    private string temp_orders_details = string.Empty;

    public COMarket() : base()
    {
        co_type = T_MARKET;
        List<int> getypes = new List<int>();
        getypes.Add(5);
        getypes.Add(17);
        InitGETypes(getypes);
    }

    public COMarket(int id, Dictionary<string, object> table) : base(id, table)
    {
        co_type = T_MARKET;
        List<int> getypes = new List<int>();
        getypes.Add(5);
        getypes.Add(17);
        InitGETypes(getypes);
        if (table.ContainsKey("os"))
        {
            // "os" holds the time divided by 1000, as ToEncode writes it; "ort" is read unscaled.
            orders_refresh_time = table.GetInt("os") * 1000;
        }
        else
        {
            orders_refresh_time = table.GetInt("ort", orders_refresh_time);
        }

        ArrayList gos = table.GetArray("ords");
        if (gos != null)
        {
            foreach (Dictionary<string, object> dic in gos)
            {
                orders_list.Add(new MarketOrder(dic));
            }
        }
    }

    public COMarket(int id, BinaryReader reader, ushort version)
        : base(id, reader, version)
    {
        co_type = T_MARKET;
        List<int> getypes = new List<int>();
        getypes.Add(5);
        getypes.Add(17);
        InitGETypes(getypes);
        byte flags = reader.ReadByte();
        if ((flags & 1) != 0)
        {
            orders_refresh_time = reader.ReadInt32();
        }

        if ((flags & 2) != 0)
        {
            // The order count is one byte, as ToBinary writes it.
            byte n_of_orders = reader.ReadByte();
            for (int i = 0; i < n_of_orders; ++i)
            {
                orders_list.Add(new MarketOrder(reader));
            }
        }
    }

    public override Dictionary<string, object> ToEncode()
    {
        Dictionary<string, object> tmp = base.ToEncode();
        if (orders_refresh_time != -1)
        {
            tmp.Add("os", (orders_refresh_time / 1000));
        }
        if (orders_list.Count > 0)
        {
            List<object> goss = new List<object>();
            for (int i = 0; i < orders_list.Count; ++i)
            {
                goss.Add(orders_list[i].ToEncode());
            }
            tmp.Add("ords", goss);
        }
        return tmp;
    }

    public override void ToBinary(BinaryWriter writer)
    {
        base.ToBinary(writer);

        byte flags = 0;
        if (orders_refresh_time != -1)
            flags |= 1;
        if (orders_list.Count > 0)
            flags |= 2;
        writer.Write(flags);

        if (orders_refresh_time != -1)
            writer.Write(orders_refresh_time);

        if (orders_list.Count > 0)
        {
            // Cast to byte to fit the single byte the binary constructor reads back.
            writer.Write((byte)orders_list.Count);
            for (int i = 0, m = orders_list.Count; i < m; ++i)
            {
                orders_list[i].ToBinary(writer);
            }
        }
    }

    public override void ToObjGJCode(StringBuilder sb)
    {
        // Time 5000 with two orders gives "5000%", the first order, "{", then the second order;
        // with no orders the result is just "5000%".
        sb.Append(orders_refresh_time);
        sb.Append("%");

        bool first = true;
        for (int i = 0; i < orders_list.Count; i++)
        {
            if (first == false)
            {
                sb.Append("{");
            }
            orders_list[i].ToObjGJCode(sb);
            first = false;
        }
    }

    public int GetOrderCount()
    {
        int rez = 0;
        int tmp_timer;
        foreach (MarketOrder orders in orders_list)
        {
            tmp_timer = orders.timer;
            // Any order without an id triggers a full refresh and a count of 0; returning at once
            // also ends the loop over the list that RefreshOrders just rebuilt.
            if (orders.order_id == -1)
            {
                RefreshOrders();
                return 0;
            }
            if (orders.GetRefreshTime() == -1)
            {
                // Orders whose refresh time has run out get a new order from the market, except
                // while the market dialog is open; the order then counts if the player holds
                // enough of its item.
                if (tmp_timer != -1 && MarketDialog.me == null)
                {
                    orders.GetNewOrderFromCo(this);
                }
                    if (orders.order != null && MainGame.player.resources.IsEnough(new GameRes(orders.order.item_id, orders.count)))
                    {
                        rez++;
                    }
            }
        }
        return rez;
    }

    public List<MarketOrderPrice> FillAvalLists()
    {
        aval_order.Clear();
        aval_order_you_have.Clear();
        aval_order = MainGame.game_data.GetAvalMarketOrder();
        garant_orders = MainGame.player.quests.GetGarantMarketOrder();
        MarketOrderPrice a;
        // The index advances only when nothing was removed, so each entry is checked once while
        // owned items move to aval_order_you_have.
        for (int i = 0; i < aval_order.Count;)
        {
            a = aval_order[i];
            if (MainGame.player.resources.GetItems(a.item_id) != null)
            {
                aval_order.RemoveAt(i);
                aval_order_you_have.Add(a);
            }
            else
            {
                i++;
            }
    }
        return aval_order;
    }

    public bool NeedRefresh()
    {
		// True once more than market_global_time has passed since the last refresh: with 3600, a
		// refresh at 1000 and now 4700, 3700 > 3600.
		return (data.market_global_time < (GJCommon.current_timestamp - orders_refresh_time));
		}

    public void RefreshOrders()
    {
        Debug.Log("RefreshOrders");
        orders_list.Clear();
        orders_refresh_time = GJCommon.current_timestamp;
        FillAvalLists();
        // k ends as min(market_item_you_have, 4) - 1, so the first min(n, 4) orders prefer owned
        // items: n = 2 makes orders 0 and 1 owned-first, and n of 0 or less makes none.
        int k = data.market_item_you_have;
        if (k > 4)
        {
            k = 4;
        }
        k--;
        for (int i = 0; i < 4; i++)
        {
            if (i <= k)
            {
                orders_list.Add(new MarketOrder(true));
            }
            else
            {
                orders_list.Add(new MarketOrder(false));
            }
        }

        foreach (MarketOrder a in orders_list)
        {
            // Each order draws from its preferred pool and falls back to the other pool if that
            // yields no id; in both cases ref_time restarts at market_local_time.
            if (a.choose_item_you_have)
            {
                a.GetNewOrder(aval_order_you_have);
                if (a.order_id == -1)
                {
                    a.GetNewOrder(aval_order, garant_orders);
                    a.ref_time = data.market_local_time;
                }
                else
                {
                    a.ref_time = data.market_local_time;
                }
            }
            else
            {
                a.GetNewOrder(aval_order, garant_orders);
                if (a.order_id == -1)
                {
                    a.GetNewOrder(aval_order_you_have);
                    a.ref_time = data.market_local_time;
                }
                else
                {
                    a.ref_time = data.market_local_time;
                }
            }
                Debug.Log("new market order id = " + a.order_id);
            }

        foreach (MarketOrder a in orders_list)
                {
            Debug.Log(" order id = " + a.order_id);
        }
        SetObjectTypeCollectionDirty();
    }

    public override bool FromObjGJCode(string s, Player from)
    {
        string[] strs = s.Split(new char[] { '%' });
        orders_refresh_time = int.Parse(strs[0]);
        // The order details are only stored here; InitOrders parses them later.
        temp_orders_details = strs[1];
        return true;
    }

    public override void InitOrders()
    {
        if (temp_orders_details.Length == 0)
        {
            RefreshOrders();
        }
        else
        {
            GetProdSavesDetails(temp_orders_details);
        }
        
    }
    private void GetProdSavesDetails(string s)
    {
        // Each piece between '{' separators becomes an owned-first order, with its refresh time
        // reset to market_local_time.
        string[] ss = s.Split(new char[] { '{' });
        orders_list.Clear();
        foreach (string ss_one in ss)
        {
            MarketOrder fMarketOrders = new MarketOrder(true);
            fMarketOrders.FromObjGJCode(ss_one);
            fMarketOrders.ref_time = data.market_local_time;
            orders_list.Add(fMarketOrders);
        }
    }
}
