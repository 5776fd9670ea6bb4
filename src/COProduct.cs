/*
 * Runs a production building with one current order, tracked by a start timestamp, in-progress and
 * ready flags, and an order id; craft-category buildings also keep a ProductionOrder entry per
 * order id. State comes from the dictionary or binary constructors, or from FromObjGJCode, but
 * stored orders and the deferred order text join production_list only when InitOrders runs with
 * data set. ChooseOrderToProduct starts an order. Fasten, OnAdFastenStart or a random auto-fast
 * can shorten it, and FinishCollectProduct pays it out after a storage check. ToObjGJCode,
 * ToEncode and ToBinary write the state back for the matching parser or constructor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;
using NorteNia;
using NorteNia.Utilities;

[System.Serializable]
public class COProduct : CityObject
{
    #region consts

    /// <summary>
    /// Compared with data.all_category: in this class, the craft value turns on the per-order list
    /// in InitOrders, and the immediate value makes ChooseOrder pay out at once.
    /// </summary>
    public const int CATEGORY_PROD = 0;
    public const int CATEGORY_BUSINESS = 1;
    public const int CATEGORY_FOOD = 2;
    public const int CATEGORY_CRAFT = 3;
    public const int CATEGORY_IMMEDEAT = 4;

    /// <summary>
    /// MAX_AVTOFAST caps player.avtofast_used in ChooseOrder, and FAST_CHANSE is a percent roll
    /// (Random.Range(0,100) &lt; 10 passes one time in ten). Orders of 5 or less cannot be
    /// auto-fasted, and CanFastFree allows a free speed-up once 60 seconds or less remain.
    /// </summary>
    public const int MAX_AVTOFAST = 1;
    public const int MIN_PROD_TIME_FOR_FASTEN = 5;
    public const int FAST_CHANSE = 10;
    public const int FREE_FAST_MAX_TIME = 60; // seconds

    /// <summary>
    /// One-based bit positions in the dictionary "cof" value: 5 is bit 4 (value 16) and 6 is bit 5
    /// (value 32). The binary format uses its own bit layout.
    /// </summary>
    public const int FLAG_PRODUCT_IN_PROGRESS = 5; //is product running
    public const int FLAG_PRODUCT_READY = 6; //is product ready

    #endregion

    #region private fields

    /// <summary>
    /// Constructors and parsers write these directly, so loading changes no bubble or animation;
    /// the properties below add those side effects.
    /// </summary>
    [SerializeField]
    private bool _product_in_progress;
    [SerializeField]
    private bool _product_is_ready;
    /// <summary>
    /// Cache filled on demand by order_in_production from _order_id.
    /// </summary>
    private CityObjectOrder _order_in_production;

    #endregion

    #region public fields

    /// <summary>
    /// Start of the current order on the GJCommon.current_timestamp clock; GetProductionLeftTime
    /// measures elapsed time from here.
    /// </summary>
    public int product_start_time = -1;
    /// <summary>
    /// Set to 1 when ChooseOrder grants the random auto-fast. Every clear must also decrement
    /// player.avtofast_used and remove this object from player.fasted_co.
    /// </summary>
    public int is_avtofasted = 0;
    /// <summary>
    /// Never serialized, so it is false after loading; while true, CheckReadyOrder and
    /// RemoveHintArrow do not draw the completion bubble.
    /// </summary>
    [System.NonSerialized]
    public bool progressing = false;
    /// <summary>
    /// -1 means no order in production.
    /// </summary>
    private int _order_id = -1;

    /// <summary>
    /// Keyed by order id and filled only by InitOrders for craft buildings.
    /// </summary>
    public Dictionary<int, ProductionOrder> production_list = new Dictionary<int, ProductionOrder>();
    /// <summary>
    /// Orders read by the constructors wait here until InitOrders links each to its
    /// CityObjectOrder.
    /// </summary>
    private Dictionary<int, ProductionOrder> loadedOrders = new Dictionary<int, ProductionOrder>();
    /// <summary>
    /// Order text from the fifth field of FromObjGJCode, kept until InitOrders has entries to match
    /// it against.
    /// </summary>
    private string temp_prod_details = string.Empty;

    #endregion

    #region constructors

    public COProduct()
        : base()
    {
        co_type = T_PRODUCT;
        // The same list is passed to InitGETypes in all three constructors; change them together.
        List<int> geTypes = new List<int>()
            {
                13,
                4,
                5,
                15,
                6,
                16,
            };
        InitGETypes(geTypes);
    }

    public COProduct(int id, System.Collections.Generic.Dictionary<string, object> table)
        : base(id, table)
    {
        co_type = T_PRODUCT;
        List<int> geTypes = new List<int>()
            {
                13,
                4,
                5,
                15,
                6,
                16,
            };
        InitGETypes(geTypes);


        #region convert v5
        // ToEncode stores "ps" divided by 1000, so it is scaled back here; the "pst" key is taken
        // as stored.
        if (table.ContainsKey("ps"))
        {
            product_start_time = table.GetInt("ps") * 1000;
        }
        else
        {
            product_start_time = table.GetInt("pst", product_start_time);
        }

        if (table.ContainsKey("cof"))
        {
            // Only the low 16 bits are kept; a value of 48 sets both in-progress and ready.
            int flags = (ushort)table.GetInt("cof");

            _product_in_progress = ((flags & 1 << (FLAG_PRODUCT_IN_PROGRESS - 1)) != 0);
            _product_is_ready = ((flags & 1 << (FLAG_PRODUCT_READY - 1)) != 0);
        }
        else
        {
            _product_in_progress = (table.GetInt("pip") == 1);
            _product_is_ready = (table.GetInt("pir") == 1);
        }

        // Missing keys keep the field defaults: -1 for the order id, 0 for auto-fast.
        _order_id = table.GetInt("oid", _order_id);

        ArrayList pjj = table.GetArray("pl");
        if (pjj != null)
        {
            // Dictionary.Add throws if two entries share an orderId.
            foreach (Dictionary<string, object> json in pjj)
            {
                ProductionOrder pr = new ProductionOrder(json);
                loadedOrders.Add(pr.orderId, pr);
            }
        }
        is_avtofasted = table.GetInt("avt", is_avtofasted);
        #endregion
    }

    /// <summary>
    /// Must read in the order ToBinary writes: Int32 start time, then a flag byte (bit 0 in
    /// progress, bit 1 ready, bit 2 order id follows, bit 3 order list follows, bit 4 auto-fasted),
    /// then the optional Int32 order id, then a count byte and that many ProductionOrder records.
    /// </summary>
    public COProduct(int id, BinaryReader reader, ushort version)
        : base(id, reader, version)
    {
        co_type = T_PRODUCT;
        List<int> geTypes = new List<int>()
            {
                13,
                4,
                5,
                15,
                6,
                16,
            };
        InitGETypes(geTypes);

        product_start_time = reader.ReadInt32();
        byte flags = reader.ReadByte();
        _product_in_progress = ((flags & 1 << 0) != 0);
        _product_is_ready = ((flags & 1 << 1) != 0);

        if ((flags & 1 << 2) != 0)
        {
            _order_id = reader.ReadInt32();
        }
        if ((flags & 1 << 3) != 0)
        {
            int cnt = reader.ReadByte();
            for (int i = 0; i < cnt; i++)
            {
                ProductionOrder pr = new ProductionOrder(reader, version);
                loadedOrders.Add(pr.orderId, pr);
            }
        }
        // Only presence is stored, so any positive value reloads as 1.
        is_avtofasted = ((flags & 1 << 4) != 0) ? 1 : 0;
    }

    #endregion

    #region haracteristics

    /// <summary>
    /// False while data is not yet set.
    /// </summary>
    public bool is_craft
    {
        get
        {
            if (data == null)
            {
                return false;
            }
            return (data.all_category == CATEGORY_CRAFT);
        }
    }

    public bool is_immediately_rewarded
    {
        get
        {
            if (data == null)
            {
                return false;
            }
            return (data.all_category == CATEGORY_IMMEDEAT);
        }
    }
    #endregion

    #region orders

    /// <summary>
    /// For each order in data.product_order_list that is not already listed, reuses the stored
    /// ProductionOrder and updates its order reference, or builds a new one. Deferred text details
    /// are then applied, and stored entries whose ids are absent from the list are dropped. Calling
    /// it again adds only missing ids. Non-craft buildings leave every collection untouched.
    /// </summary>
    public override void InitOrders()
    {
        if ((data != null) && (data.all_category == CATEGORY_CRAFT))
        {
            foreach (CityObjectOrder order in data.product_order_list)
            {
                if (!production_list.ContainsKey(order.id))
                {
                    ProductionOrder pr = null;
                    if (loadedOrders.ContainsKey(order.id))
                    {
                        pr = loadedOrders[order.id];
                        pr.order = order;
                    }
                    else
                    {
                        pr = new ProductionOrder(order);
                    }
                    production_list.Add(order.id, pr);
                }
            }
            if (temp_prod_details != string.Empty)
            {
                GetProdSavesDetails(temp_prod_details);
                temp_prod_details = string.Empty;
            }
            loadedOrders.Clear();
        }
    }


    /// <summary>
    /// Compares each entry's order id, not the dictionary key.
    /// </summary>
    public bool HasProductionInList(int p_id)
    {
        foreach (ProductionOrder o in production_list.Values)
        {
            if (o.order.id == p_id) return true;
        }
        return false;
    }

    public bool SomeOrderInProgress()
    {
        foreach (ProductionOrder o in production_list.Values)
        {
            if (o.order_is_in_progress) return true;
        }
        return false;
    }

    /// <summary>
    /// True for an idle built object: no craft order running and no finished product waiting.
    /// </summary>
    public bool BuildAndNoOrder()
    {
        return is_build_ready && (!SomeOrderInProgress()) && (!product_is_ready);
    }

    /// <summary>
    /// Stops at the first ready entry. It marks that entry not in progress and shows its bubble
    /// unless a collection is progressing. It switches to the normal animation when no other entry
    /// runs. With no ready entry, the bubble is cleared.
    /// </summary>
    public bool CheckReadyOrder()
    {
        int cnt = 0;
        foreach (ProductionOrder o in production_list.Values)
        {
            if (o != null && o.is_ready)
            {
                o.order_is_in_progress = false;
                if (!progressing) SetBubble("orb_" + o.order.orb_tid);
                if (!SomeOrderInProgress()) SetWorkAnimation(false);
                return true;
            }
            cnt++;
        }
        SetBubble(string.Empty);
        return false;
    }

    public override string GetCurrentOrbID()
    {
        if (order_in_production == null)
        {
            return string.Empty;
        }
        return order_in_production.orb_tid;
    }

    /// <summary>
    /// Needs data set; immediate-reward buildings show the XP bubble, others the current order's
    /// bubble, then any auto-fast slot is released.
    /// </summary>
    public void DrawOrderCompleteBubble()
    {
        if (data.all_category == COProduct.CATEGORY_IMMEDEAT)
        {
            SetBubble("orb_res_xp");
        }
        else
        {
            SetBubble("orb_" + GetCurrentOrbID());
        }
        AvtofastOrder();
    }
    /// <summary>
    /// Does nothing unless auto-fasted; otherwise gives the player's slot back and shows the hint.
    /// </summary>
    public void AvtofastOrder()
    {
        if (is_avtofasted > 0)
        {
            is_avtofasted = 0;
            MainGame.player.avtofast_used--;
            if (MainGame.player.fasted_co.Contains(this)) MainGame.player.fasted_co.Remove(this);
            AvtofastHint();
        }
    }

    /// <summary>
    /// Write-only; -1 also drops the cached order.
    /// </summary>
    public int order_in_production_id
    {
        set
        {
            _order_id = value;
            if (_order_id == -1)
            {
                _order_in_production = null;
            }
        }
    }

    /// <summary>
    /// Null while the id is -1; otherwise resolved once from data, which must be set.
    /// </summary>
    public CityObjectOrder order_in_production
    {
        get
        {
            if (_order_id != -1 && _order_in_production == null)
            {
                _order_in_production = data.GetProductOrderDataByID(_order_id);
            }
            return _order_in_production;
        }
    }

    #endregion

    #region ToGJCode

    /// <summary>
    /// Auto-fast needs an order in production, player level 3 or more, an order time above 5 and a
    /// fasten_price.cri other than -1, which ShowFastBtn treats as not fastenable.
    /// </summary>
    public bool CanBeFasten()
    {
        if (order_in_production == null
            || MainGame.player.level < 3
            || order_in_production.order_time <= MIN_PROD_TIME_FOR_FASTEN
            || order_in_production.fasten_price.cri == -1
           )
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Writes %-separated fields in the order FromObjGJCode reads them: start time, in-progress
    /// 0/1, ready 0/1, order id, the production orders joined by "{", and auto-fast; for example
    /// "1000%1%0%7%&lt;orders&gt;%0".
    /// </summary>
    public override void ToObjGJCode(StringBuilder sb)
    {
        //Internals
        sb.Append(product_start_time);
        sb.Append("%");
        sb.Append(_product_in_progress ? "1" : "0");
        sb.Append("%");
        sb.Append(_product_is_ready ? "1" : "0");
        sb.Append("%");
        sb.Append(_order_id == -1 ? -1 : _order_id);
        sb.Append("%");
        int i = 0;
        foreach (ProductionOrder pr in production_list.Values)
        {
            // The separator goes before every entry except the first.
            if (i++ != 0) sb.Append("{");
            pr.ToObjGJCode(sb);
        }
        sb.Append("%");
        sb.Append(is_avtofasted);
    }
    #endregion

    /// <summary>
    /// Extends the base dictionary. The production bits are merged into any "cof" the base wrote,
    /// and "cof" is stored only when non-zero. "oid" and "avt" are written only when set. "pl" is
    /// added whenever production_list is non-empty, holding only entries whose IsNeedToEncode is
    /// true, so it can be an empty list.
    /// </summary>
    public override Dictionary<string, object> ToEncode()
    {
        Dictionary<string, object> dict = base.ToEncode();

        dict.Add("ps", product_start_time / 1000);

        int flags = dict.GetInt("cof");
        if (_product_in_progress)
        {
            flags |= (0x1 << (FLAG_PRODUCT_IN_PROGRESS - 1));
        }
        if (_product_is_ready)
        {
            flags |= (0x1 << (FLAG_PRODUCT_READY - 1));
        }
        if (flags != 0) dict["cof"] = flags;
        if (_order_id != -1)
        {
            dict.Add("oid", _order_id);
        }
        if (production_list.Count > 0)
        {
            List<object> sxlist = new List<object>();
            dict.Add("pl", sxlist);
            foreach (ProductionOrder pr in production_list.Values)
            {
                if (pr.IsNeedToEncode()) sxlist.Add(pr.ToEncode());
            }
        }
        if (is_avtofasted > 0)
        {
            dict.Add("avt", is_avtofasted);
        }
        return dict;
    }

    /// <summary>
    /// Layout must stay in step with the binary constructor.
    /// </summary>
    public override void ToBinary(BinaryWriter writer)
    {
        base.ToBinary(writer);

        writer.Write(product_start_time);
        // Production flags
        byte flags = 0;
        if (_product_in_progress)
        {
            flags |= 1 << 0;
        }
        if (_product_is_ready)
        {
            flags |= 1 << 1;
        }
        if (_order_id != -1)
        {
            flags |= 1 << 2;
        }
        // The bit follows the list size, but the count written below covers only entries that need
        // encoding, so it can be 0, and the reader then reads no records.
        if (production_list.Count > 0)
        {
            flags |= 1 << 3;
        }
        if (is_avtofasted > 0)
        {
            flags |= 1 << 4;
        }

        writer.Write(flags);

        if (_order_id != -1)
        {
            writer.Write(_order_id);
        }
        if (production_list.Count > 0)
        {
            List<ProductionOrder> saved = new List<ProductionOrder>();
            foreach (ProductionOrder pr in production_list.Values)
            {
                if (pr.IsNeedToEncode()) saved.Add(pr);
            }
            // One byte, matching the reader's ReadByte count.
            writer.Write((byte)saved.Count);
            for (int i = 0, cnt = saved.Count; i < cnt; i++)
            {
                saved[i].ToBinary(writer);
            }
        }
    }

    /// <summary>
    /// Parses the text from ToObjGJCode. The order id goes through the setter, so -1 clears the
    /// cache. Order details wait in temp_prod_details for InitOrders. The sixth field is optional,
    /// and without it is_avtofasted keeps its value. An auto-fasted object is added to the given
    /// player's fasted_co. Malformed numbers make int.Parse throw.
    /// </summary>
    public override bool FromObjGJCode(string s, Player from)
    {
        string[] p = s.Split('%');

        product_start_time = int.Parse(p[0]);
        _product_in_progress = (p[1] == "1");
        _product_is_ready = (p[2] == "1");
        order_in_production_id = int.Parse(p[3]);
        temp_prod_details = p[4];

        if (p.Length > 5)
        {
            is_avtofasted = int.Parse(p[5]);
        }
        if (is_avtofasted > 0)
        {
            Debug.LogWarning("Avtofasting aad on start fo co = " + id);
            from.fasted_co.Add(this);
        }
        return true;
    }
    /// <summary>
    /// Splits records on "{" and reads the order id from the first "^" field. It passes the whole
    /// record to every entry with that id and ignores unknown ids; InitOrders calls it only with
    /// non-empty text.
    /// </summary>
    private void GetProdSavesDetails(string s)
    {
        string[] oii = s.Split('{');
        foreach (string ords in oii)
        {
            string[] lol = ords.Split('^');
            int ord_id = int.Parse(lol[0]);
            foreach (ProductionOrder pr in production_list.Values)
            {
                if (pr.order.id == ord_id)
                {
                    pr.FromObjGJCode(ords);
                }
            }
        }
    }

    #region properties

    /// <summary>
    /// Setting false marks the product ready through product_is_ready, and setting true starts the
    /// working animation; both refresh the collection.
    /// </summary>
    public bool product_in_progress
    {
        get
        {
            return _product_in_progress;
        }
        set
        {
            _product_in_progress = value;
            if (!_product_in_progress)
            {
                product_is_ready = true;
            }
            else
            {
                SetWorkAnimation(true);
            }
            SetObjectTypeCollectionDirty();
        }
    }

    public override bool DrawSpecialBuildingAnimation()
    {
        return (_product_in_progress);
    }

    /// <summary>
    /// Clearing the flag also clears the bubble.
    /// </summary>
    public bool product_is_ready
    {
        get
        {
            return _product_is_ready;
        }
        set
        {
            _product_is_ready = value;
            if (!_product_is_ready)
            {
                SetBubble(string.Empty);
            }
            SetObjectTypeCollectionDirty();
        }
    }
    #endregion

    #region animation
    /// <summary>
    /// While build steps remain, a suffix with the remaining count is added: with 3 steps and
    /// _build_step 1, the names become "working_2" and "normal_2". Particle effects follow the
    /// working state.
    /// </summary>
    public virtual void SetWorkAnimation(bool work)
    {
        string od = string.Empty;
        if (_build_step < data.all_build_step)
        {
            od = "_" + (data.all_build_step - _build_step);
        }
        if (work)
        {
            Debug.Log("Play animation working" + od);
            particle_fx_enabled = true;
            PlayAnimation("working" + od);
        }
        else
        {
            Debug.Log("Play animation normal" + od);
            particle_fx_enabled = false;
            PlayAnimation("normal" + od);
        }
    }
    #endregion

    #region game actions
    /// <summary>
    /// Needs an order in production. The drop's resources go through SubstractToStorageCap, the
    /// non-resource part is processed, then the resources with income_bonus. Quest checks run
    /// before the id is cleared because they read order_in_production.
    /// </summary>
    public void CollectProductIncome(int now)
    {
        UniversalDrop drop = order_in_production.universal_drop;
        GameRes sub = new GameRes();
        sub.Add(drop.res);
        sub.SubstractToStorageCap(MainGame.player);
        drop.ProcessDropNoRes(this);
        sub.ProcessDrop(this, income_bonus);
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_BUSINESS, order_in_production.id);

        if (data.all_type == T_FARM) MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_HARVEST, order_in_production.id);

        order_in_production_id = -1;
        last_action_time = now;
        Sound.Play(Sound.SND_COLLECT_ORDER);
        SetObjectTypeCollectionDirty();
        particle_fx_enabled = false;
    }

    /// <summary>
    /// Used for immediate-reward buildings, whose drop ChooseOrder already paid.
    /// </summary>
    public void CollectProductNoIncome(int now)
    {
        order_in_production_id = -1;
        last_action_time = now;

        SetObjectTypeCollectionDirty();
        particle_fx_enabled = false;
    }

    public void ShowProductInProgressHint()
    {
    }

    public void ShowOrderMenu()
    {
        new OrdersWindow(this);
    }

    public void ShowCraftMenu()
    {
        GameGUI.ShowCraftWindow(this);
    }

    /// <summary>
    /// When built, speeds up the upgrade if one runs, otherwise the current order. It is free when
    /// CanFastFree holds; otherwise the price is scaled from fasten_price with remaining and total
    /// time, and FastProduction runs in the spend callback. Unbuilt objects use the base behaviour.
    /// </summary>
    public override void Fasten()
    {
        if (is_build_ready)
        {
            if (upgrading)
            {
                if (CanFastFree())
                {
                    FastProduction();
                }
                else
                {
                    GameRes pr = GetScaleFastPrise(GetUpgrade(cur_upgrade + 1).fasten_price, GetUpgradeLeftTime(), GetUpgrade(cur_upgrade + 1).phase_time);
                    MainGame.player.SpendRes(new StatCriSpend("CrystalsSpent:SpeedUp:Building", "fastupgradeco_" + data.all_id), pr, () => FastProduction(pr), GetDropCoords());
                }
            }
            else
            {
                if (CanFastFree())
                {
                    FastProduction();
                }
                else
                {
                    GameRes pr = GetScaleFastPrise(order_in_production.fasten_price, GetProductionLeftTime(), order_in_production.order_time);
                    MainGame.player.SpendRes(new StatCriSpend("CrystalsSpent:SpeedUp:Order", "fastproduction_" + order_in_production.id), pr, () => FastProduction(pr), GetDropCoords());
                }
            }
            return;
        }
        base.Fasten();
    }

    public override void OnAdFastenStart()
    {
        if (is_build_ready)
        {
            AdFastProduction();
            return;
        }
        base.OnAdFastenStart();
    }

    /// <summary>
    /// paid is taken first because CanFastFree reads the remaining time this method changes. Moving
    /// the start back by the full time plus 3 leaves -3 remaining: order_time 600 at now 10000
    /// gives start 9397, and 600 - (10000 - 9397) = -3. Currency spend is recorded only when paid.
    /// </summary>
    private void FastProduction(GameRes price = null)
    {
        bool paid = !CanFastFree();
        if (upgrading)
        {
            upgrade_start_time = GJCommon.current_timestamp - GetUpgrade(cur_upgrade + 1).phase_time - 3;
            if (paid)
            {
                AppServer.StatisticsHelper.RegisterGameCurrencySpend(
                    MainGame.player.level,
                    "FastenUpgrade_" + data.all_id,
                    price,
                    1
                    );
            }
        }
        else
        {
            if (is_avtofasted > 0)
            {
                is_avtofasted = 0;
                MainGame.player.avtofast_used--;
                if (MainGame.player.fasted_co.Contains(this)) MainGame.player.fasted_co.Remove(this);
            }
            product_start_time = GJCommon.current_timestamp - order_in_production.order_time - 3;
            if (paid)
            {
                AppServer.StatisticsHelper.RegisterGameCurrencySpend(
                    MainGame.player.level,
                    "FastenOrder_" + order_in_production.id,
                    price,
                    1
                    );
            }
        }
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_FAST_ACTION, data.all_id);
        CityObjectHint.Hide();
        SetObjectTypeCollectionDirty();
    }

    /// <summary>
    /// Shortens by data.ad_fasten_percentage of the remaining time, truncated to int: 1000 seconds
    /// left at 0.5 moves the start back 500, leaving 500.
    /// </summary>
    private void AdFastProduction()
    {
        bool paid = !CanFastFree();
        float fastedtime = 0;
        if (upgrading)
        {
            fastedtime = GetUpgradeLeftTime() * data.ad_fasten_percentage;
            Debug.Log("Time:" + GetUpgradeLeftTime() + "Faste:" + fastedtime);
            upgrade_start_time -= (int)fastedtime;
        }
        else
        {
            if (is_avtofasted > 0)
            {
                is_avtofasted = 0;
                MainGame.player.avtofast_used--;
                if (MainGame.player.fasted_co.Contains(this)) MainGame.player.fasted_co.Remove(this);
            }
            fastedtime = GetProductionLeftTime() * data.ad_fasten_percentage;
            Debug.Log("Time:" + GetProductionLeftTime() + "Faste:" + fastedtime);
            product_start_time -= (int)fastedtime;
        }
        CityObjectHint.Hide();
        SetObjectTypeCollectionDirty();
    }

    /// <summary>
    /// Refuses when under 5 minutes remain on an upgrade or running order; otherwise defers to the
    /// general ad rules.
    /// </summary>
    public override bool CanFastenWithAd()
    {
        if (upgrading && GetUpgradeLeftTime() < GJCommon.SECONDS_PER_MINUTE * 5)
        {
            return false;
        }
        if (_product_in_progress && GetProductionLeftTime() < GJCommon.SECONDS_PER_MINUTE * 5)
        {
            return false;
        }
        return CanFastenWithAdGeneralRules();
    }

    public void ChooseOrderToProduct(CityObjectOrder order)
    {
        ChooseOrder(order.id);
    }

    /// <summary>
    /// The id must be set before the order is read below. Immediate-reward buildings pay out now.
    /// Others get auto-fast if the player is under MAX_AVTOFAST, the 10 percent roll passes and
    /// CanBeFasten agrees.
    /// </summary>
    private void ChooseOrder(int order_id)
    {
        product_start_time = GJCommon.current_timestamp;
        last_action_time = product_start_time;
        order_in_production_id = order_id;
        product_in_progress = true;
        if (is_immediately_rewarded)
        {
            order_in_production.universal_drop.res.ProcessDrop(this);
            MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_BUSINESS, order_in_production.id);
        }
        else
        {
            if (MainGame.player.avtofast_used < COProduct.MAX_AVTOFAST && UnityEngine.Random.Range(0, 100) < COProduct.FAST_CHANSE)
            {
                Debug.LogWarning("Good generator");
                if (CanBeFasten())
                {
                    Debug.LogWarning("Faten aprooved for co = " + data.all_id);
                    is_avtofasted = 1;
                    MainGame.player.avtofast_used++;
                    MainGame.player.fasted_co.Add(this);
                }
            }
        }
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_SUPPLY_BUSINESS, order_id);
        if (data.all_type == T_FARM) MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_PLANT, order_id);
        SetObjectTypeCollectionDirty();
    }

    /// <summary>
    /// Picks build, upgrade or production time. At 0 or below it hides the hint and returns
    /// "00:00"; otherwise one second is added before formatting, so 59 is shown as 60.
    /// </summary>
    public string AutoUpdateTimeHintListener()
    {
        int leftTime;
        if (is_build_ready)
        {
            if (upgrading)
            {
                leftTime = GetUpgradeLeftTime();
            }
            else
            {
                leftTime = GetProductionLeftTime();
            }
        }
        else
        {
            leftTime = GetBuildLeftTime();
        }

        if (leftTime <= 0)
        {
            CityObjectHint.Hide();
            return "00:00";
        }
        else
        {
            return GJL.L(GameGUI.FormatTime(leftTime + 1));
        }
    }
    #endregion

    /// <summary>
    /// Free when the phase lasts at least Player.REFAST_HINT_TIMEOUT_IN_SECONDS and at most 60
    /// seconds remain, or when fasten_price.cri is 0. It checks the upgrade, the current order
    /// (which must exist) or the build phase.
    /// </summary>
    public override bool CanFastFree() // possible fast for free
    {
        if (is_build_ready)
        {
            if (upgrading)
            {
                return (
                    ((GetUpgrade(cur_upgrade + 1).phase_time >= Player.REFAST_HINT_TIMEOUT_IN_SECONDS) && (GetUpgradeLeftTime() <= FREE_FAST_MAX_TIME))
                    || (GetUpgrade(cur_upgrade + 1).fasten_price.cri == 0)
                );
            }
            return (
                ((order_in_production.order_time >= Player.REFAST_HINT_TIMEOUT_IN_SECONDS) && (GetProductionLeftTime() <= FREE_FAST_MAX_TIME))
                || (order_in_production.fasten_price.cri == 0)
            );
        }
        return (
            ((phase_build_time >= Player.REFAST_HINT_TIMEOUT_IN_SECONDS) && (GetBuildLeftTime() <= FREE_FAST_MAX_TIME))
            || (GetCurBuildPhase().fasten_price.cri == 0)
        );
    }

    /// <summary>
    /// A fasten_price.cri of -1 hides the button.
    /// </summary>
    public override bool ShowFastBtn() // show fasten button
    {
        if (is_build_ready)
        {
            if (upgrading)
            {
                return (GetUpgrade(cur_upgrade + 1).fasten_price.cri != -1);
            }
            return (order_in_production.fasten_price.cri != -1);
        }
        return (GetCurBuildPhase().fasten_price.cri != -1);
    }

    /// <summary>
    /// Returns the largest non-negative remaining time across entries plus one second, formatted:
    /// times 30, 120 and -5 show as 121. It returns "-" when nothing runs or the result is 0.
    /// </summary>
    public string AutoUpdateLongestCraft()
    {
        if (!SomeOrderInProgress()) return "-";
        int min = 0;
        foreach (ProductionOrder pr in production_list.Values)
        {
            int lef = pr.GetProdLeftTime();
            if (lef < 0) continue;
            if (min < lef)
            {
                min = lef;
            }
        }
        if (min == 0) return "-";
        return GJL.L(GameGUI.FormatTime(min + 1));
    }

    /// <summary>
    /// Finds the entry with the smallest non-negative remaining time; ties keep the first, and none
    /// gives null.
    /// </summary>
    public ProductionOrder GetMinCraftLeftTimeProd()
    {
        int min = 999999999;
        ProductionOrder dod = null;
        foreach (ProductionOrder pr in production_list.Values)
        {
            int lef = pr.GetProdLeftTime();
            if (lef < 0) continue;
            if (min > lef)
            {
                min = lef;
                dod = pr;
            }
        }
        return dod;
    }

    /// <summary>
    /// Remaining equals order_time minus elapsed, negative once overdue: order_time 300, start
    /// 1000, now 1100 leaves 200. With no order it returns 0.
    /// </summary>
    public int GetProductionLeftTime()
    {
        if (order_in_production == null)
        {
            Debug.LogWarning("Some shit. order_in_production is null");
            return 0;
        }
        return (order_in_production.order_time - (GJCommon.current_timestamp - product_start_time));
    }
    /// <summary>
    /// The hint button closes the bubble, scrolls to this object and shows the arrow for a 4-unit
    /// GJTimer.
    /// </summary>
    private void OnAvtofastHintBtn()
    {
        SideFairyBubble.CloseAny();
        ScrollMapToMe();
        ShowTutorialArrow();
        GJTimer.AddTimer(4, HideTutorialArrow);
    }
    /// <summary>
    /// Redraws the completion bubble only when no collection is progressing.
    /// </summary>
    private void RemoveHintArrow()
    {
        GameGUI.HideAllTutorialArrows();
        if (!progressing) DrawOrderCompleteBubble();
    }

    /// <summary>
    /// The bubble's button leads to OnAvtofastHintBtn, and a timer closes it.
    /// </summary>
    public void AvtofastHint()
    {
        new SideFairyBubble(GJL.L("AVTOFAST_HINT_TXT"), string.Empty, GJL.L("AVTOFAST_HINT_BTN"), OnAvtofastHintBtn);
        GJTimer.AddTimer(5, SideFairyBubble.CloseAny);
    }

    /// <summary>
    /// TryStorage runs OnCollectProduct if the resources fit, otherwise OnUnCollectProduct.
    /// </summary>
    public void FinishCollectProduct(int now)
    {
        MainGame.player.TryStorage(order_in_production.universal_drop.res, () => { OnCollectProduct(now); }, OnUnCollectProduct);
        progressing = false;
    }

    /// <summary>
    /// Clearing ready first clears the bubble, then the payout branch depends on immediate reward.
    /// </summary>
    public void OnCollectProduct(int now)
    {
        product_is_ready = false;

        if (is_immediately_rewarded)
        {
            CollectProductNoIncome(now);
        }
        else
        {
            CollectProductIncome(now);
        }

        GameScriptEngine.Tend(id);
        progressing = false;
        SetBubble(string.Empty);
        SetObjectTypeCollectionDirty();
    }

    /// <summary>
    /// The product stays ready; the bubble is redrawn and craft entries are checked again.
    /// </summary>
    private void OnUnCollectProduct()
    {
        progressing = false;
        DrawOrderCompleteBubble();
        SetObjectTypeCollectionDirty();
        CheckReadyOrder();
    }

    public void DrawOrderAnimation()
    {
    }
}
