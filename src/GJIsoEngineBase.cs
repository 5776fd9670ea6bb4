/*
 * Caches iso object definitions from loaded sprite packs, keyed by id. InitSpritePacks clears the
 * atlas and object caches and initializes each named pack, either by loading it from resources and
 * registering it in sprite_packs or through a custom sprite_pack_initer. Lookups then fill
 * gj_iso_objs lazily, or all at once through CacheAllSprites.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GJIsoEngineBase
{
    public static readonly Dictionary<string, exAtlas> atlas_dict = new Dictionary<string, exAtlas>();
    public static readonly Dictionary<int, GJIsoObject> gj_iso_objs = new Dictionary<int, GJIsoObject>();
    public static List<exAtlas> loaded_spr_atlases = new List<exAtlas>();
    public static List<string> loaded_spr_atlases_names = new List<string>();

    #region Sprite Packs

    public static List<GJIsoPack> sprite_packs = new List<GJIsoPack>();
    public delegate GJIsoPack SpritePackIniterDelegate(string res_name);
    public static SpritePackIniterDelegate sprite_pack_initer = null;
    public static AssetBundle main_bundle = null;

    private static GJIsoPack InitSpritePack(string resource_name)
    {
        // Without a custom initer, the pack is loaded from resources, added to sprite_packs and
        // initialized; with one, the delegate's result is returned and is not added to
        // sprite_packs here.
        if (sprite_pack_initer == null)
        {
            GJIsoPack p = GJCommons.LoadResource<GJIsoPack>(GJIsoPack.RESOURCES_PATH + "/" + resource_name);
            sprite_packs.Add(p);
            p.Init();
            return p;
        }
        return sprite_pack_initer(resource_name);
    }

    public static void InitSpritePacks(IEnumerable<string> pack_names)
    {
        atlas_dict.Clear();
        Resources.UnloadUnusedAssets();
        foreach (string res_name in pack_names)
            InitSpritePack(res_name);
        gj_iso_objs.Clear();
    }

    public static GJIsoObject GetGJIsoObject(int id)
    {
        GJIsoObject obj = null;
        // Packs are searched in order and the first one holding the id wins; a miss is logged but
        // not cached, so each later lookup rescans the packs.
        if (!gj_iso_objs.TryGetValue(id, out obj))
        {
            foreach (GJIsoPack pack in sprite_packs)
            {
                if (pack.TryFindObject(id, out obj))
                {
                    gj_iso_objs[id] = obj;
                    break;
                }
            }
        }
        if (obj == null)
            Debug.Log("[GJIsoEngineBase] GetGJIsoObject id = " + id + " not found");
        return obj;
    }

    public static void CacheAllSprites()
    {
        foreach (GJIsoPack p in sprite_packs)
        {
            foreach (GJIsoObject obj in p.objects)
            {
                // Entries already cached are kept, so for duplicate ids the earliest pack or an
                // earlier lookup wins.
                if (!gj_iso_objs.ContainsKey(obj.id))
                    gj_iso_objs[obj.id] = obj;
            }
        }
    }

    public static GJIsoPack GetSpritePackByName(string name)
    {
        // Only the first entry of pack_name is compared.
        foreach (GJIsoPack p in sprite_packs)
            if (p.pack_name[0] == name)
                return p;
        Debug.LogError("[GJIsoEngineBase] GetSpritePackByName(" + name + ") not found");
        return null;
    }

    #endregion
}
