/*
 * Describes a rectangular map expansion area and generates junk objects to spawn inside it.
 * FindCopyMapExpansion loads the iso map asset the expansion belongs to and copies its bounds into
 * x, y, width and height. GenerateJunk picks a junk id by a weighted roll over junk_to_spawn and
 * places it at a random spot within those bounds. GenerateJunkList repeats that for each elapsed
 * spawn period under a cell budget, falling back to a size-one junk from junk_size_one, which
 * InitSizeOneList must fill beforehand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CityExpansionData
{
    public const int MAP_SIZE = 100;
    /// <summary>
    /// Indexed by expansion_id / MAP_SIZE, so with one entry only ids 0 to 99 resolve to a map.
    /// </summary>
    public static string[] MAP_LIST = new string[] { "map1" };

    public int expansion_id;
    public GameRes price;
    public int x, y, spawn_period, spawn_count;
    public int width = 20, height = 20;
    public bool calc_while_junk_remove = true;
    /// <summary>
    /// Each Vector2 packs a junk object id in x and its spawn weight in y; GenerateJunk sums the
    /// weights against a roll of 0 to 99.
    /// </summary>
    public List<Vector2> junk_to_spawn = new List<Vector2>();
    public List<int> junk_size_one = new List<int>();

    public Vector2 min_coord
    {
        get
        {
            return new Vector2(x, y);
        }
    }

    public Vector2 max_coord
    {
        get
        {
            return new Vector2(x + width, y + height);
        }
    }

    public bool FindCopyMapExpansion()
    {
        // Integer division already floors: id 137 gives map index 1, which with a single-entry
        // MAP_LIST fails the next check.
        int mapId = (int)Mathf.Floor(expansion_id / MAP_SIZE);
        if (MAP_LIST.Length < mapId + 1)
        {
            Debug.LogWarning("Map Id = " + expansion_id + "too big Max_id = " + MAP_SIZE * MAP_LIST.Length);
            // An out-of-range id and a missing map asset both return true after the warning; only
            // a loaded map without this expansion returns false.
            return true;
        }

        GJIsoMap map = GJCommons.LoadResource<GJIsoMap>("GJ_Iso_Maps/" + MAP_LIST[mapId]);
        if (map == null)
        {
            Debug.LogWarning("Map Name = " + MAP_LIST[mapId] + "Name ERROR!!!");
            return true;
        }

        GJIsoMapExpansion mapExp = map.GetExpansionById(expansion_id);
        if (mapExp == null)
        {
            Debug.LogWarning("No expansion in map with  Id = " + expansion_id);
            return false;
        }

        CopyMapExpansion(mapExp);
        return true;
    }

    /// <summary>
    /// Keeps only junk ids whose object occupies one cell, so GetJunkSizeOne has substitutes; call
    /// it after junk_to_spawn changes and before GenerateJunkList.
    /// </summary>
    public void InitSizeOneList()
    {
        junk_size_one.Clear();
        foreach (Vector2 pair in junk_to_spawn)
        {
            GJIsoObject gjIsoObject = GJIsoEngineBase.GetGJIsoObject((int)pair.x);
            if (gjIsoObject.size_x == 1 && gjIsoObject.size_y == 1)
            {
                junk_size_one.Add((int)pair.x);
            }
        }
    }

    public COJunk GetJunkSizeOne()
    {
        if (junk_size_one.Count == 0)
        {
            return null;
        }
        // The int overload of Range excludes its maximum: with 3 ids the roll is 0..299, and
        // dividing by 100 gives index 0, 1 or 2 with equal odds.
        int id = UnityEngine.Random.Range(0, junk_size_one.Count * MAP_SIZE) / MAP_SIZE;
        // The object is built at 0,0; GenerateJunkList reads only its id and places that id at its
        // own coordinates.
        COJunk res = CityObject.CreateCObyType(new GJIsoObjectPlaced(junk_size_one[id], 3, 0, 0)) as COJunk;
        res.MakeLinks();
        return res;
    }

    public void CopyMapExpansion(GJIsoMapExpansion exp)
    {
        x = exp.x;
        y = exp.y;
        width = exp.width;
        height = exp.height;
    }

    public GJIsoObjectPlaced GenerateJunk()
    {
        // The int overload yields 0..99, so weights summing to 100 cover every roll; with smaller
        // sums some rolls match no entry and null is returned.
        float random = UnityEngine.Random.Range(0, MAP_SIZE);

        float cur_chance = 0;
        System.Random rand = new System.Random();
        foreach (Vector2 pair in junk_to_spawn)
        {
            // Weights accumulate: with weights 30 and 70, a roll of 45 passes the first (total 30)
            // and picks the second (total 100).
            cur_chance += pair.y;
            if (random <= cur_chance)
            {
                GJIsoObject gjIsoObject = GJIsoEngineBase.GetGJIsoObject((int)pair.x);
                if (gjIsoObject == null)
                {
                    Debug.LogWarning("no GJIsoObject with id = " + pair.x);
                    return null;
                }
                // Next excludes its upper bound, so the object stays inside the area: width 20 and
                // size_x 3 give offsets 0..16, covering cells up to 19.
                int destX = x + rand.Next(0, width - gjIsoObject.size_x);
                int destY = y + rand.Next(0, height - gjIsoObject.size_y);

                GJIsoObjectPlaced res = new GJIsoObjectPlaced((int)pair.x, 3, destX, destY);
                return res;
            }
        }
        return null;

    }

    public List<GJIsoObjectPlaced> GenerateJunkList(int j_time, int size)
    {
        List<GJIsoObjectPlaced> result = new List<GJIsoObjectPlaced>();
        int sizeCount = 0;
        int now = GJCommon.GetNowTimestamp();
        // Whole spawn periods since j_time by integer division: 3700 seconds elapsed with
        // spawn_period 1200 gives 3 cycles, then capped by the game-wide phase limit.
        int cycles = (int)Mathf.Floor((now - j_time) / spawn_period);
        if (cycles > MainGame.game_data.junk_generation_max_phases)
        {
            cycles = MainGame.game_data.junk_generation_max_phases;
        }
        for (; cycles > 0; cycles--)
        {            
            // count drops only when an object is added; every other path leaves through a return,
            // so the loop cannot spin without progress.
            for (int count = spawn_count; count > 0; )
            {
                GJIsoObjectPlaced next = GenerateJunk();
                if (next == null)
                {
                    return result;
                }
                GJIsoObject gjIsoObject = GJIsoEngineBase.GetGJIsoObject(next.obj_id);
                int curSize = gjIsoObject.size_x * gjIsoObject.size_y;
                // size is the total cell budget for the whole call; a rolled object is taken as is
                // while its area still fits.
                if (size >= sizeCount + curSize)
                {
                    result.Add(next);
                    count--;
                    sizeCount += curSize;
                }
                else
                {
                    // Otherwise a size-one junk takes its place at the same coordinates if one
                    // cell is left: with size 10, 8 used and a 2x2 roll, 12 exceeds 10, so a 1x1
                    // object is added and 9 cells are used.
                    if (size >= sizeCount + 1)
                    {
                        COJunk junk = GetJunkSizeOne();
                        if (junk != null)
                        {
                            Vector2 coor = new Vector2(next.x, next.y);
                            next = new GJIsoObjectPlaced(junk.id, 3, (int)coor.x, (int)coor.y);
                            result.Add(next);
                            count--;
                            sizeCount++;
                        }
                        else
                        {
                            return result;
                        }
                        
                    }
                    else
                    {
                        return result;
                    }
                }

                
            }
        }
        return result;
    }

        
}
