/*
 * Farm variant of a production building. It drops GE type 16 from its inherited set and picks its
 * look from the current order: DrawSpecialBuildingAnimation chooses a growth phase, and
 * PlayOrderPhaseAnimation turns that phase into an animation name, preferring a clip specific to
 * the upgrade level.
 */
using System.IO;
using System.Collections.Generic;

using JsonFx.Json;
using JsonFx.Serialization;
using UnityEngine;
using ICSharpCode.SharpZipLib.GZip;

using P31RestKit;
//using ELNEVEX;
//using GJScene;
using GJCommonEnums;
using NorteNia.Utilities;

public class COFarm : COProduct
{
    public COFarm()
    : base()
    {
        co_type = T_FARM;
        RemoveGETypes(16);
    }

    public COFarm(int id, Dictionary<string, object> table) : base(id, table)
    {
        co_type = T_FARM;
        RemoveGETypes(16);
    }

    public COFarm(int id, BinaryReader reader, ushort version) : base(id, reader, version)
    {
        co_type = T_FARM;
        RemoveGETypes(16);
    }

    public override bool DrawSpecialBuildingAnimation()
    {
        if (order_in_production == null)
        {
            // With no order in production there is nothing to show, so false is returned.
            return false;
        }

        if (product_is_ready)
        {
            PlayOrderPhaseAnimation(2);
        }
        else if (GetProductionLeftTime() < (order_in_production.order_time / 3))
        {
            // Phase 1 starts once less than a third of order_time remains: with order_time 900,
            // 250 left gives phase 1 and 400 gives phase 0.
            PlayOrderPhaseAnimation(1);
        }
        else
        {
            PlayOrderPhaseAnimation(0);
        }
        return true;
    }

    public void PlayOrderPhaseAnimation(int phase)
    {
        string upg_suffix = string.Empty;
        if (cur_upgrade > 0)
        {
            upg_suffix = cur_upgrade + "_";
        }

        string only_order_suffix = "build_" + order_in_production.id + "_" + phase;
        string order_suffix = upg_suffix + only_order_suffix;
        // With upgrade 2, order 7 and phase 1, it tries "2_build_7_1" and falls back to
        // "build_7_1" if the current resource lacks that clip.
        if (current_rt.GetAnimationByName(order_suffix) == null)
        {
            order_suffix = only_order_suffix;
        }
        PlayAnimation(order_suffix);
    }

    /// <summary>
    /// Empty override, so no base work animation plays.
    /// </summary>
    public override void SetWorkAnimation(bool work)
    {
    }
}
