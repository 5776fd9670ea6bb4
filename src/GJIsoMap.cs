/*
 * Describes a saved map asset, with its name, placed objects, required sprite packs and expansion
 * areas, and provides hit lookups over those objects and expansions.
 */
using UnityEngine;
using System.Collections.Generic;
using NorteNia.Utilities;

public class GJIsoMap : ScriptableObject
{
    public int ver;
    public static string ASSETS_PATH = "Assets/Resources/GJ_Iso_Maps";

    #region Members

    public string map_name = string.Empty;
    public List<GJIsoObjectPlaced> objects = new List<GJIsoObjectPlaced>();
    public List<string> pack_names = new List<string>();
    public List<GJIsoMapExpansion> expansions = new List<GJIsoMapExpansion>();

    #endregion

    #region Bootstrapping

    public void Init()
    {

    }

    public static GJIsoMap Create(string name)
    {
        GJIsoMap it = GJIsoMap.CreateInstance<GJIsoMap>();
        it.Init();
        it.map_name = name;
        return it;
    }

    #endregion

    #region Properties
    public string filename { get { return ASSETS_PATH + "/" + map_name + ".asset"; } }
    #endregion

    #region API

    public GJIsoObjectPlaced GetObjectUnderXY(int x, int y)
    {
        int c = objects.Count;
        // Scans from the end so the last listed object wins where footprints overlap; objects
        // whose id has no definition are skipped.
        for (int i = c - 1; i >= 0; i--)
        {
            GJIsoObjectPlaced o = objects[i];
            GJIsoObject g = GJIsoEngineBase.GetGJIsoObject(o.obj_id);
            if (g == null)
                continue;
            // The footprint is half-open: an object at (5,5) with size 2x3 covers x 5..6 and y
            // 5..7.
            if (o.x <= x && o.y <= y && o.x + g.size_x > x && o.y + g.size_y > y)
                return o;
        }
        return null;
    }

    public GJIsoMapExpansion GetExpansionById(int id)
    {
        foreach (GJIsoMapExpansion e in expansions)
            if (id == e.id)
                return e;
        return null;
    }

    #endregion
}
