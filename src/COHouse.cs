/*
 * Runs a house's rent cycle. rent_start_time and the rent-ready flag are loaded from JSON, binary
 * or the colon string and written back the same ways. GetRentLeftTime counts down from
 * rent_start_time, and a ready house shows an orb bubble. Collecting runs a 1.2 progress bar and
 * then asks player storage to accept the drop: success restarts the timer and pays out, while
 * failure restores the bubble and the ready flag. Fasten and the ad path shorten the wait by
 * moving rent_start_time back; before the house is built, both defer to the base construction
 * logic.
 */
using System;
using System.IO;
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

public class COHouse : CityObject
{
    /// <summary>
    /// Bit position inside the shared "cof" flags integer, so the rent-ready mask is 1 &lt;&lt; 5 =
    /// 32.
    /// </summary>
    public const int FLAG_RENT_READY = 5;
    [SerializeField]
    private bool _rent_ready = false;
    /// <summary>
    /// Track which orb the bubble shows, so SetBubbleOrb can skip redrawing the same one.
    /// </summary>
    private bool is_orb_bubble = false;
    private string orb_bubble_name = string.Empty;
    /// <summary>
    /// -1 means unset; in that case the time is left out of JSON and binary output.
    /// </summary>
    public int rent_start_time = -1;

    public COHouse() : base()
    {
        co_type = T_HOUSE;
        List<int> getypes = new List<int>();
        getypes.Add(5);
        getypes.Add(4);
        getypes.Add(6);
        getypes.Add(1);
        getypes.Add(16);
        getypes.Add(15);
        InitGETypes(getypes);
    }

    public COHouse(int id, Dictionary<string, object> table) : base(id, table)
    {
        co_type = T_HOUSE;
        List<int> getypes = new List<int>();
        getypes.Add(5);
        getypes.Add(4);
        getypes.Add(6);
        getypes.Add(1);
        getypes.Add(16);
        getypes.Add(15);
        InitGETypes(getypes);
        // "rts", in older saves, holds the value divided by 1000, so it is scaled back. Remainders
        // are lost: 123456 loads as 123000. "rst", which ToEncode writes, is read unscaled.
        if (table.ContainsKey("rts"))
        {
            rent_start_time = table.GetInt("rts") * 1000;
        }
        else
        {
            rent_start_time = table.GetInt("rst", rent_start_time);
        }

        if (table.ContainsKey("cof"))
        {
            // "cof" takes priority over the "rr" key when both are present.
            _rent_ready = ((table.GetInt("cof") & (1 << FLAG_RENT_READY)) != 0);
        }
        else
        {
            _rent_ready = (table.GetInt("rr") == 1);
        }
    }

    public COHouse(int id, BinaryReader reader, ushort version) : base(id, reader, version)
    {
        co_type = T_HOUSE;
        List<int> getypes = new List<int>();
        getypes.Add(5);
        getypes.Add(4);
        getypes.Add(6);
        getypes.Add(1);
        getypes.Add(16);
        getypes.Add(15);
        InitGETypes(getypes);
        // Bit 0 says a rent start time follows and bit 1 holds the ready flag; without bit 0 the
        // time stays -1.
        byte flags = reader.ReadByte();
        if ((flags & 1) != 0)
            rent_start_time = reader.ReadInt32();
        _rent_ready = ((flags & 2) != 0);
    }

    public override Dictionary<string, object> ToEncode()
    {
        Dictionary<string, object> tmp = base.ToEncode();
        if (rent_start_time != -1)
        {
            tmp.Add("rst", rent_start_time);
        }
        if (_rent_ready)
        {
            // Merges the bit into any "cof" value the base already wrote instead of replacing it.
            int flags = tmp.GetInt("cof", 0);
            flags |= (1 << FLAG_RENT_READY);
            tmp["cof"] = flags;
        }
        return tmp;
    }

    public override void ToBinary(BinaryWriter writer)
    {
        base.ToBinary(writer);
        byte flags = 0;
        if (rent_start_time != -1)
            flags |= 1;
        if (_rent_ready)
            flags |= 2;
        writer.Write(flags);
        if (rent_start_time != -1)
            writer.Write(rent_start_time);
    }

    public override void ToObjGJCode(StringBuilder sb)
    {
        // Format is "time:flag", e.g. "1500:1" for a ready house whose rent started at 1500;
        // FromObjGJCode splits this back on ':'.
        sb.Append(rent_start_time);
        sb.Append(":");
        sb.Append((_rent_ready) ? "1" : "0");
    }

    public override bool FromObjGJCode(string s, Player from)
    {
        string[] strs = s.Split(new char[] { ':' });
        rent_start_time = int.Parse(strs[0]);
        _rent_ready = (strs[1] == "1");
        return true;
    }

    public void CollectRent()
    {
        // Ignored while a progress bar is already running, so repeated taps do not start parallel
        // collections.
        if (showing_progressbar) return;

        DoClickBounce();
        SetBubble(string.Empty);
        if (current_rt.GetAnimationByName("tending") != null)
        {
            PlayAnimation("tending");
        }
        ProgressBar.Create(this, 1.2f, CollectRentDone);
        GameScriptEngine.TendStart(id);
        Sound.Play(Sound.SND_COLLECT_FROM_HOUSE);
    }

    public void CollectRentDone()
    {
        // Storage decides the outcome: OnCollectRent runs if the drop fits, and OnFailCollectRent
        // runs otherwise.
        MainGame.player.TryStorage(GetCurBuildPhase().all_universal_drop.res, OnCollectRent, OnFailCollectRent, false);
    }

    private void OnCollectRent()
    {
        Debug.Log("Collect rent");
        rent_ready = false;
        // Restarts the countdown from now; last_action_time below takes the same value.
        rent_start_time = GJCommon.current_timestamp;

        UniversalDrop res_to_collect = GetCurBuildPhase().all_universal_drop;

        // A separate GameRes copy is trimmed by SubstractToStorageCap and paid out with
        // income_bonus, while the drop itself goes through ProcessDropNoRes.
        GameRes all_collect = new GameRes();
        all_collect.Add(res_to_collect.res);
        all_collect.SubstractToStorageCap(MainGame.player);

        res_to_collect.ProcessDropNoRes(this);
        all_collect.ProcessDrop(this, income_bonus);
        last_action_time = rent_start_time;
        GameScriptEngine.Tend(id);
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_HOUSE_RENT, data.all_id);
        SetObjectTypeCollectionDirty();
    }

    public override string GetCurrentOrbID()
    {
        if (data == null)
        {
            return string.Empty;
        }
        return data.all_orb_icon;
    }

    private void OnFailCollectRent()
    {
        // Clearing first resets the orb tracking so SetBubbleOrb redraws. Setting rent_ready
        // afterwards calls SetBubbleOrb with the same orb, which returns early if the bubble is
        // present.
        SetBubble(string.Empty);
        SetBubbleOrb(GetCurrentOrbID());
        rent_ready = true;
    }

    public override void Fasten()
    {
        if (is_build_ready)
        {
            if (CanFastFree())
            {
                FastRent();
            }
            else
            {
                // The price is house_rent_fasten scaled by the remaining time against the full
                // rent time; FastRent runs only if the spend succeeds.
                MainGame.player.SpendRes(new StatCriSpend("fasthouseincome_" + data.all_id, 1), GetScaleFastPrise(GetCurBuildPhase().house_rent_fasten, GetRentLeftTime(), GetCurBuildPhase().house_rent_time), FastRent, GetPopTextCoords());
            }
        }
        else
        {
            base.Fasten();
        }
    }

    public override void OnAdFastenStart()
    {
        if (is_build_ready)
        {
            AdFastRent();
        }
        else
        {
            base.OnAdFastenStart();
        }
    }

    private void FastRent()
    {
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_FAST_ACTION, data.all_id);
        // Places the start just past a full period so GetRentLeftTime returns -3: with
        // house_rent_time 3600 and now 10000, the start becomes 6397.
        rent_start_time = GJCommon.current_timestamp - GetCurBuildPhase().house_rent_time - 3;
        CityObjectHint.Hide();
        SetObjectTypeCollectionDirty();
    }

    private void AdFastRent()
    {
        // The remaining time times ad_fasten_percentage is taken off the start. With 3600 total
        // and 600 elapsed, 3000 remain; at 0.5 the start moves back 1500, leaving 1500.
        float rent_to_fast = GetCurBuildPhase().house_rent_time - (GJCommon.current_timestamp - rent_start_time);
        rent_to_fast *= data.ad_fasten_percentage;

        Debug.Log("Time:" + (GetCurBuildPhase().house_rent_time - (GJCommon.current_timestamp - rent_start_time)) + "Faste:" + rent_to_fast);

        rent_start_time -= (int)rent_to_fast;
        CityObjectHint.Hide();
        SetObjectTypeCollectionDirty();
    }

    public override bool CanFastenWithAd()
    {
        // Once the house is built, an ad speed-up is refused when fewer than 300 remain, including
        // after the rent is already due.
        if (is_build_ready && GetCurBuildPhase().house_rent_time - (GJCommon.current_timestamp - rent_start_time) < 5 * 60)
        {
            return false;
        }
        return CanFastenWithAdGeneralRules();
    }

    public bool rent_ready
    {
        get
        {
            return _rent_ready;
        }
        set
        {
            _rent_ready = value;
            // Ready shows the data's orb icon, falling back to "task" with a warning when none is
            // set; not ready clears the bubble.
            if (_rent_ready == true)
            {
                string orb = GetCurrentOrbID();
                if (orb == string.Empty)
                {
                    Debug.LogWarning("Orb icon is not set for CO #" + id + " '" + data.all_name + "'!");
                    orb = "task";
                }
                SetBubbleOrb(orb);
            }
            else
            {
                SetBubble(string.Empty);
            }
        }
    }

    public override void SetBubble(string spr_name)
    {
        // Any plain bubble invalidates the orb tracking, so the next SetBubbleOrb call always
        // redraws.
        is_orb_bubble = false;
        orb_bubble_name = string.Empty;
        base.SetBubble(spr_name);
    }

    public void SetBubbleOrb(string orb)
    {
        // Skips the redraw only when the same orb bubble is already on screen.
        if (bubble_go_present && is_orb_bubble && orb == orb_bubble_name)
            return;

        SetBubble("orb_" + orb);
        is_orb_bubble = true;
        orb_bubble_name = orb;
    }

    public void DrawOrb()
    {
    }

    public string AutoUpdateTimeHintListener()
    {
        int tm = 0;
        if (is_build_ready)
        {
            tm = GetRentLeftTime();
        }
        else
        {
            tm = GetBuildLeftTime();
        }
        // Past zero the hint closes and shows "00:00"; otherwise tm + 1 is formatted, so 0 left
        // still reads as one unit.
        if (tm < 0)
        {
            CityObjectHint.Hide();
            return "00:00";
        }
        return GJL.L(GameGUI.FormatTime(tm + 1));
    }

    public override bool CanFastFree()
    {
        if (is_build_ready)
        {
            // Free when the rent period is at least 600 and at most 60 remain (e.g. 3600 total
            // with 45 left), or when the cri price of house_rent_fasten is 0. The else branch
            // applies the same rule to construction.
            return (GetCurBuildPhase().house_rent_time >= 600 && GetRentLeftTime() <= 60) || (GetCurBuildPhase().house_rent_fasten.cri == 0);
        }
        else
        {
            return (phase_build_time >= 600 && GetBuildLeftTime() <= 60) || (GetCurBuildPhase().fasten_price.cri == 0);
        }
    }

    public override bool ShowFastBtn()
    {
        if (is_build_ready)
        {
            // A cri price of -1 hides the speed-up button.
            return GetCurBuildPhase().house_rent_fasten.cri != -1;
        }
        else
        {
            return GetCurBuildPhase().fasten_price.cri != -1;
        }
    }

    public int GetRentLeftTime()
    {
        // Goes negative once the rent is due; FastRent relies on this by making it -3.
        return (GetCurBuildPhase().house_rent_time - (GJCommon.current_timestamp - rent_start_time));
    }
}
