/*
 * Handles a junk object that is removed in paid, timed steps. Starting removal through
 * removing_is_in_progress first checks for a blocking lock, then spends the phase price and runs a
 * progress bar for phase_build_time. When the bar ends, setting the property to false completes
 * one step, pays its drop and advances build_step; after the last step the object is removed from
 * the map. The removal start and an optional disappear time are saved in JSON, binary and
 * colon-string form, and the in-progress flag is always false after loading.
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

public class COJunk : CityObject
{
	/// <summary>
	/// Static, so every junk object shares it; this class only ever sets it to true.
	/// </summary>
	public static bool isPBCreated = false;
    public int removing_start_time = -1;
    /// <summary>
    /// Compared with the current timestamp by IsTimeToDissappear and the disappear hint; -1 means
    /// unset.
    /// </summary>
    public int dissappear_time = -1;
    private bool _removing_is_in_progress = false;

    public COJunk() : base()
    {
        co_type = T_JUNK;
        List<int> getypes = new List<int>();
        getypes.Add(3);
        InitGETypes(getypes);
    }

    public COJunk(int id, Dictionary<string, object> table) : base(id, table)
    {
        co_type = T_JUNK;
        List<int> getypes = new List<int>();
        getypes.Add(3);
        InitGETypes(getypes);
        // "rts" and "dms" hold the time divided by 1000 and are scaled back, losing any remainder;
        // "rst" and "dtm" are read as they are and default to -1.
        if (table.ContainsKey("rts"))
        {
            removing_start_time = table.GetInt("rts") * 1000;
        }
        else
        {
            removing_start_time = table.GetInt("rst", removing_start_time);
        }
        
        if (table.ContainsKey("dms"))
        {
            dissappear_time = table.GetInt("dms") * 1000;
        }
        else
        {
            dissappear_time = table.GetInt("dtm", dissappear_time);
        }

        _removing_is_in_progress = false;
    }

    public COJunk(int id, BinaryReader reader, ushort version) : base(id, reader, version)
    {
        co_type = T_JUNK;
        List<int> getypes = new List<int>();
        getypes.Add(3);
        InitGETypes(getypes);
        // Bit 0 marks a removal start time and bit 1 a disappear time; each value follows only
        // when its bit is set, in that order.
        byte flags = reader.ReadByte();
        if ((flags & 1) != 0)
            removing_start_time = reader.ReadInt32();
        if ((flags & 2) != 0)
            dissappear_time = reader.ReadInt32();
        _removing_is_in_progress = false;
    }

    protected override void OnPreInit()
    {
        base.OnPreInit();
        need_text = false;
    }

    public override Dictionary<string, object> ToEncode()
    {
        Dictionary<string, object> tmp = base.ToEncode();
        if (removing_start_time != -1)
        {
            // Written divided by 1000 to match the table constructor's scaling: 123456 saves as
            // 123 and loads as 123000.
            tmp.Add("rts", (removing_start_time / 1000));
        }
        if (dissappear_time != -1)
        {
            tmp.Add("dms", (dissappear_time / 1000));
        }
        return tmp;
    }

    public override void ToBinary(BinaryWriter writer)
    {
        base.ToBinary(writer);
        byte flags = 0;
        if (removing_start_time != -1)
            flags |= 1;
        if (dissappear_time != -1)
            flags |= 2;
        writer.Write(flags);
        if (removing_start_time != -1)
            writer.Write(removing_start_time);
        if (dissappear_time != -1)
            writer.Write(dissappear_time);
    }

    public override void ToObjGJCode(StringBuilder sb)
    {
        // Format is "start:progress:disappear", e.g. "1000:0:-1"; FromObjGJCode reads only the
        // first field and, when present, the third.
        sb.Append(removing_start_time);
        sb.Append(":");
        sb.Append((_removing_is_in_progress) ? "1" : "0");
        sb.Append(":");
        sb.Append(dissappear_time);
    }

    public override string GetCurrentOrbID()
    {
        // A comma list gives one orb per step, indexed by build_step and clamped: for "a,b,c",
        // step 5 gives "c" and step -1 gives "a".
        if (data.all_orb_icon.IndexOf(",") == -1)
        {
            return data.all_orb_icon;
        }
        else
        {
            string[] orbs = data.all_orb_icon.Split(new char[] { ',' });
            int step = build_step;
            if (step >= orbs.Length)
            {
                step = orbs.Length - 1;
            }
            if (step < 0)
            {
                step = 0;
            }
            return orbs[step];
        }
    }

    public override bool FromObjGJCode(string s, Player from)
    {
        string[] strs = s.Split(new char[] { ':' });
        removing_start_time = int.Parse(strs[0]);
        _removing_is_in_progress = false;
        if (strs.Length > 2)
        {
            dissappear_time = int.Parse(strs[2]);
        }
        return true;
    }

    public bool removing_is_in_progress
    {
        get
        {
            return _removing_is_in_progress;
        }
        set
        {
            // False completes the current step through RemoveJunkPhase before clearing the flag;
            // StartRemove takes this path when the progress bar ends.
            if (value == false)
            {
                RemoveJunkPhase();
                _removing_is_in_progress = false;
            }
            else
            {
                if (showing_progressbar)
                {
                    return;
                }
                // An evolution lock stops removal and opens a window naming the required item
                // instead of charging.
                if (data.all_unlock_data.IsLocked(MainGame.player) && data.all_unlock_data.last_lock_case.type == GJCommonEnums.ConstructLockType.NEED_EVO)
                {
                    SimpleWindow wnd = new SimpleWindow(
                        data.all_unlock_data.last_lock_case.lock_text,
                        data.all_unlock_data.last_lock_case.lock_obj_text,
                        string.Empty,
                        null,
                        true);
                    wnd.SetItem(GJL.L("Need_to_remove_junk"), MainGame.game_data.GetItem(data.all_unlock_data.last_lock_case.lock_obj_id));
                    return;
                }
                // The price is spent first, and OnStartRemove runs only if that succeeds.
                MainGame.player.SpendRes(
                    new StatCriSpend("removejunk_" + data.all_id, 1),
                    GetCurBuildPhase().price,
                    OnStartRemove,
                    GetPopTextCoords());
            }
        }
    }

    public void OnStartRemove()
    {
        DoClickBounce();
        removing_start_time = GJCommon.current_timestamp;

        // The bar lasts phase_build_time, the same span GetRemoveLeftTime counts down from
        // removing_start_time.
        ProgressBar.Create(this, phase_build_time, StartRemove);
        COJunk.isPBCreated = true;

        if (data.all_custom_sound != 0)
        {
            Sound.Play(data.all_custom_sound);
        }
        ShowJunkPopTxt();
        _removing_is_in_progress = true;
    }

    public void ShowJunkPopTxt()
    {
        Debug.Log("ShowJunkPopTxt " + data.junk_pop_txt);

        if (data.junk_pop_txt != string.Empty)
        {
            Vector2 v = GetPopTextCoords();
            // Places the text 90 (times retina_factor) above the bubble. "count" shows step
            // progress, e.g. build_step 0 of 3 shows "1/3".
            v = ConvertPopTextCoords(bubble_pos) + new Vector2(0, 90 * GlobalPrefs.retina_factor);
            if (data.junk_pop_txt == "count")
                PopupText.DrawPopUp((build_step + 1) + "/" + data.all_build_step, v.x, v.y, true);
            else
                PopupText.DrawPopUp(GJL.L(data.junk_pop_txt), v.x, v.y, true);
        }
    }

    public void StartRemove()
    {
        removing_is_in_progress = false;
    }

    public string AutoUpdateDissapperHintListener()
    {
        int tm = dissappear_time - GJCommon.current_timestamp;
        if (tm < 0)
        {
            CityObjectHint.Hide();
            return "00:00";
        }
        return GJL.L(GameGUI.FormatTime(tm + 1));
    }

    public bool IsTimeToDissappear()
    {
        // With the default -1, this is true for any non-negative timestamp.
        return dissappear_time <= GJCommon.current_timestamp;
    }

    private void RemoveJunkPhase()
    {
        Debug.Log("RemoveJunkPhase");
        // Read before build_step increments, so the transition can start from the finished phase's
        // animation.
        string remove_animation_name = data.build_phase[build_step].animation_name;

        Debug.Log(data.all_id + "," + build_step);
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_OBJECT_IN_PHASE, data.all_id, build_step, 1);
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_TAP_JUNK, data.all_id);
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_OBJECT_TYPE_IN_PHASE, data.all_id);

        GetCurBuildPhase().universal_drop.ProcessDrop(this);
        build_step++;
        Debug.Log("build_step = " + build_step + ", data.all_build_step = " + data.all_build_step);
        GameScriptEngine.Tend(id);

        // Reaching all_build_step removes the object and rebuilds the grid map; otherwise the next
        // phase animation plays if build_phase has an entry for it.
        if (build_step == data.all_build_step)
        {
            MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_REMOVE_JUNK, data.all_id);
            MainGame.player.GetCurrentMap().RemoveObject(this);
            MainGame.player.GetCurrentMap().FillGridMap();
        }
        else
        {
            if (data.build_phase.Count > build_step)
            {
                PlayPhaseChangeAnimation(remove_animation_name, data.build_phase[build_step].animation_name);
            }
        }
    }

    public string AutoUpdateTimeHintListener()
    {
        int tm = GetRemoveLeftTime();
        // Nothing is shown once built; a negative remainder hides the hint but still returns the
        // formatted value.
        if (is_build_ready)
        {
            return string.Empty;
        }
        if (tm < 0)
        {
            CityObjectHint.Hide();
        }
        return GJL.L(GameGUI.FormatTime(tm + 1));
    }

    public int GetRemoveLeftTime()
    {
        // Reads GJCommon.GetNowTimestamp(), whereas the other timers here read current_timestamp.
        return (phase_build_time - (GJCommon.GetNowTimestamp() - removing_start_time));
    }

    public override Vector2 GetBubbleOffset()
    {
        Vector2 offset = base.GetBubbleOffset();
        // The extra lift applies only on the last step and only for the listed object ids; other
        // ids keep the base offset.
        if (build_step < data.all_build_step - 1)
        {
            return offset;
        }
        switch (id)
        {
            case 500:
            case 578:
                offset.y += 115.0f;
                break;
            case 502:
            case 579:
                offset.y += 100.0f;
                break;
        }

        return offset;
    }
}
