/*
 * Represents a locked expansion plot. It stores only an expansion id on top of the base object
 * state and looks up that plot's price data lazily. When particle fog is enabled in preferences,
 * it spawns one or two fog sprites the first time its animation changes. UpdateEffectsPos scatters
 * those sprites again around the main sprite, and KillFogOfWar removes them along with any
 * particle emitter object. The static counter and atlas cache are shared by every instance, so
 * consecutive plots alternate between two fog sprites and one, and the fog atlas lookup runs only
 * once.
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

/// <summary>
/// Locked land plot shown under fog. Besides the base state it saves only expansion_id: JSON key
/// "eid", binary after the base fields, or as the whole ELNEVEX code string.
/// </summary>
public class COExpansion : CityObject
{
    public const int FENCE_ID = 1046;

    /// <summary>
    /// Shared across instances and flipped on each fog build: starting from 0, the first plot gets
    /// FOGS_NUM2 sprites, the next gets FOGS_NUM, and so on.
    /// </summary>
    private static int counter = 0;
    private const int FOGS_NUM = 1;
    private const int FOGS_NUM2 = 2;
    /// <summary>
    /// Half-width of the random scatter; UpdateEffectsPos multiplies it by
    /// GlobalPrefs.retina_factor.
    /// </summary>
    private const float POSITION_RANDOM = 30.0f;
    public int expansion_id;

    public GameObject particle_fog = null;
    protected List<GameObject> rotating_go = new List<GameObject>();
    protected List<Transform> rotating_tr = new List<Transform>();
    protected List<GJSprite> rotating_spr = new List<GJSprite>();
    protected List<Vector3> rotating_speed = new List<Vector3>();

    /// <summary>
    /// Cached on the first GetFOWAtlas call, and fow_spr_index is set in the same step, so the
    /// index is only valid after that call.
    /// </summary>
    private static tk2dSpriteCollectionData fow_atlas;
    private static int fow_spr_index;

    /// <summary>
    /// Null means not fetched yet; the expansion_data getter fills it on first read.
    /// </summary>
    private CityExpansionData _expansion_data = null;

    public COExpansion() : base()
    {
        co_type = T_TERR_EXPANSION;
        List<int> getypes = new List<int>();
        getypes.Add(14);
        InitGETypes(getypes);
    }

    public COExpansion(int id, Dictionary<string, object> table) : base(id, table)
    {
        co_type = T_TERR_EXPANSION;
        List<int> getypes = new List<int>();
        getypes.Add(14);
        InitGETypes(getypes);
        expansion_id = table.GetInt("eid");
    }

    public COExpansion(int id, BinaryReader reader, ushort version) : base(id, reader, version)
    {
        co_type = T_TERR_EXPANSION;
        List<int> getypes = new List<int>();
        getypes.Add(14);
        InitGETypes(getypes);
        expansion_id = reader.ReadInt32();
    }

    protected override void OnPreInit()
    {
        base.OnPreInit();
        need_text = false;
    }

    public CityExpansionData expansion_data
    {
        get
        {
            // Looked up by expansion_id on first access and then kept. Assigning null makes the
            // next read fetch again, and ReinitExpPrice forces a fresh lookup.
            if (_expansion_data == null)
            {
                _expansion_data = MainGame.game_data.GetExpansionPrice(expansion_id);
            }
            return _expansion_data;
        }
        set
        {
            _expansion_data = value;
        }
    }

    public override Dictionary<string, object> ToEncode()
    {
        Dictionary<string, object> tmp = base.ToEncode();
        tmp.Add("eid", expansion_id);
        return tmp;
    }

    public override void ToBinary(BinaryWriter writer)
    {
        base.ToBinary(writer);
        writer.Write(expansion_id);
    }

    /// <summary>
    /// Only the id goes into the ELNEVEX code. FromObjGJCode expects a plain integer string.
    /// </summary>
    public override void ToObjGJCode(StringBuilder sb)
    {
        sb.Append(expansion_id);
    }

    public override bool FromObjGJCode(string s, Player from)
    {
        expansion_id = int.Parse(s);
        return true;
    }

    protected override void UpdateEffectsPos()
    {
        base.UpdateEffectsPos();
        if (rotating_spr != null)
        {
            for (int i = 0; i < rotating_spr.Count; i++)
            {
                // Uses new random values on every call, so each sprite lands at the main sprite's
                // position shifted by -30..30 horizontally and 10..70 downward (times
                // retina_factor), with z lowered by 0.0001.
                rotating_spr[i].transform.position = (spr[0].transform.position - new Vector3(UnityEngine.Random.Range(-POSITION_RANDOM, POSITION_RANDOM) * GlobalPrefs.retina_factor, (UnityEngine.Random.Range(-POSITION_RANDOM, POSITION_RANDOM) + 40) * GlobalPrefs.retina_factor, 0.0001f));
            }
        }
    }

    protected tk2dSpriteCollectionData GetFOWAtlas()
    {
        if (fow_atlas == null)
        {
            fow_atlas = GJGfxCore.FindAtlasForSprite("fow_texture_sb");
            fow_spr_index = fow_atlas.GetSpriteIdByName("fow_texture_sb");
        }
        return fow_atlas;
    }

    protected override void OnAnimationChanged()
    {
        base.OnAnimationChanged();
        if (MainGame.prefs.particle_fog_of_war)
        {
            // Fog is built only while the list is empty, so later animation changes add no sprites
            // until KillFogOfWar clears it.
            if (rotating_spr.Count == 0)
            {
                counter = (counter + 1) % 2;
                int fog_count = (counter == 0) ? FOGS_NUM : FOGS_NUM2;
                for (int i = 0; i < fog_count; i++)
                {
                    GameObject go = UnityEngine.Object.Instantiate(GJIsoEngine.sprite_prefab, Vector3.zero, Quaternion.Euler(Vector3.zero)) as GameObject;
                    GJSprite gjspr = go.GetComponent<GJSprite>();
                    gjspr.Init();
                    tk2dSpriteCollectionData atlas = GetFOWAtlas();
                    gjspr.SetSprite(atlas, fow_spr_index, false);
                    GameObject spr_go = gjspr.GetSprite().gameObject;
                    // Keeps the sprite's local x and y and sets local z to -0.0001.
                    spr_go.transform.localPosition = new Vector3(spr_go.transform.localPosition.x, spr_go.transform.localPosition.y, -0.0001f);
                    rotating_go.Add(spr_go);
                    // Random.Range with int bounds returns -60..59, so the tilt around z lies
                    // between -0.3 and 0.295 degrees.
                    spr_go.transform.Rotate(new Vector3(0f, 0f, UnityEngine.Random.Range(-60, 60) / 200f));
                    rotating_tr.Add(spr_go.transform);
                    rotating_spr.Add(gjspr);
                    // Registered in the engine's particle list; KillFogOfWar removes its stored
                    // entries from that list.
                    GJIsoEngine.particles.Add(go);
                }
            }
        }
    }

    /// <summary>
    /// Overrides the base update so that no per-frame work is done.
    /// </summary>
    public override void Update()
    {
    }

    public void KillFogOfWar()
    {
        // Loops by rotating_spr.Count but indexes rotating_go, which relies on OnAnimationChanged
        // filling both lists together.
        for (int i = 0; i < rotating_spr.Count; ++i)
        {
            GJIsoEngine.particles.Remove(rotating_go[i]);
            UnityEngine.Object.Destroy(rotating_go[i]);
        }
        rotating_go.Clear();
        rotating_spr.Clear();
        rotating_speed.Clear();
        rotating_tr.Clear();


        // The sprite fog above is cleared even when there is no particle object.
        if (particle_fog == null)
            return;

        GJIsoEngine.particles.Remove(particle_fog);
        particle_fog.GetComponent<ParticleEmitter>().ClearParticles();
        // Stops emission and disables the emitter before the object is destroyed.
        particle_fog.GetComponent<ParticleEmitter>().enabled = particle_fog.GetComponent<ParticleEmitter>().emit = false;
        UnityEngine.Object.Destroy(particle_fog);
        particle_fog = null;
    }

    public void ReinitExpPrice()
    {
        // Goes through the setter, so any cached value is replaced by a new lookup.
        expansion_data = MainGame.game_data.GetExpansionPrice(expansion_id);
    }
}
