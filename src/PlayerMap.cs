/*
 * Holds one player's city map: typed lists of placed city objects, the expansion areas still
 * locked, the set of building ids in use, and the grids derived from them. A map is built from a
 * key/value dictionary, a binary stream, a '#'-separated text code or a GJIsoMap template, and it
 * writes back to the first three forms. InitMap must run after loading: it fills map_grid (cell
 * occupancy), map_walk (blocked walking cells) and the road byte map from the lists. Fit checks,
 * junk generation and expansion removal read those grids, so the lists and grids have to be kept
 * in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NorteNia.Utilities;
using UnityEngine;

/// <summary>
/// Fields marked NonSerialized (map_walk, isomap) are left out when the class is serialized and
/// have to be rebuilt afterwards.
/// </summary>
[Serializable]
public class PlayerMap
{
    // Флаг, включающий/выключающий оптимизацию разреженной травы.
    public const bool DO_GRASS_OPTIMIZATION = true;

    /// <summary>
    /// Caps new junk on one expansion at 30% of its area in cells; a 10×10 expansion gets at most
    /// (int)(100 * 0.3) = 30 junk cells.
    /// </summary>
    const float MAX_JUNK_PERCENT = 0.3f;
    /// <summary>
    /// GenerateJunk sets ask_for_junk_remove when existing junk on such an expansion covers more
    /// than this share, e.g. more than 29 cells of a 10×10 one.
    /// </summary>
    const float MAX_JUNK_PERCENT_TO_REMOVE = 0.29f;

    /// <summary>
    /// Both grids are MAP_SIZE × MAP_SIZE bytes, indexed by map coordinate plus the offset, so map
    /// x from -70 to 441 lands on grid indices 0..511.
    /// </summary>
    public const int MAP_SIZE = 512;
    /// <summary>
    /// Added to every map x before it indexes map_grid or map_walk; a map x of -70 becomes grid
    /// column 0.
    /// </summary>
    public const int MAP_OFFSET_X = 70;
    public const int MAP_OFFSET_Y = 70;
    /// <summary>
    /// Written only by GenerateJunk, which resets it to false at the start of each run.
    /// </summary>
    public bool ask_for_junk_remove;
    protected string isomap_name;
    /// <summary>
    /// One byte per cell holding the map_type of the object over it, 0 meaning empty; allocated
    /// lazily by ClearGrids and filled by FillGridMap.
    /// </summary>
    private byte[,] map_grid;
    /// <summary>
    /// 1 where an object whose co.map_walk_busy is set covers the cell; IsFreeToWalk reads it.
    /// </summary>
    [NonSerialized] public byte[,] map_walk;

    /// <summary>
    /// Each category list keeps its objects in .objs; the map_* properties below return those same
    /// lists.
    /// </summary>
    public ListOfCityObjects cos_house = new ListOfCityObjects();
    public ListOfCityObjects cos_pophouse = new ListOfCityObjects();
    public ListOfCityObjects cos_product = new ListOfCityObjects();
    public ListOfCityObjects cos_farm = new ListOfCityObjects();
    public ListOfCityObjects cos_decor = new ListOfCityObjects();
    public ListOfCityObjects cos_junk = new ListOfCityObjects();
    public ListOfCityObjects cos_untyped = new ListOfCityObjects();  
    public ListOfCityObjects cos_block = new ListOfCityObjects();
    /// <summary>
    /// Moving objects are not registered in typeToList, so none of the save formats write them and
    /// FillGridMap does not stamp them.
    /// </summary>
    public ListOfCityObjects cos_moving = new ListOfCityObjects();
    public ListOfCityObjects cos_road = new ListOfCityObjects();
    public ListOfCityObjects cos_dummy = new ListOfCityObjects();
    public ListOfCityObjects cos_market = new ListOfCityObjects();
    /// <summary>
    /// Maps the numeric type code used by the dictionary and binary formats to its list; filled
    /// once per instance by InitTypesList.
    /// </summary>
    private Dictionary<int, ListOfCityObjects> typeToList = new Dictionary<int, ListOfCityObjects>();

    /// <summary>
    /// Created by StartBuildRoad, then consumed and set back to null when PlaceBuilding finishes a
    /// building.
    /// </summary>
    public RoadBuilder road_builder;
    [NonSerialized] public GJIsoMap isomap;

    /// <summary>
    /// FindObjectOfType returns this directly for type -2 when the id list contains 15.
    /// </summary>
    public CityObject castle;

    /// <summary>
    /// Bounds start inverted so the first value seen replaces them; ParseMaxBorder widens them in
    /// iso coordinates, SearchForBoundaries in map coordinates, and InitMap passes them to
    /// GJIsoMouseInput.
    /// </summary>
    public int max_x = -10000;
    public int min_x = 10000;
    public int max_y = -10000;
    public int min_y = 10000;

    /// <summary>
    /// Written by all three save forms; the dictionary and binary forms omit it when it is 0.
    /// </summary>
    public int ver;

    /// <summary>
    /// Road cells live in their own grid, not in map_grid; FillRoadMap rebuilds it from map_road.
    /// </summary>
    GJIsoRoadMap road_byte_map = new GJIsoRoadMap(MAP_SIZE);
    /// <summary>
    /// Expansion rectangles that are still locked: CheckPointBought treats points inside any of
    /// them as not bought, and RemoveExpansion takes one out when it is bought.
    /// </summary>
    public List<GJIsoMapExpansion> expansions = new List<GJIsoMapExpansion>();
    /// <summary>
    /// Distinct ids of placed buildings; TryAddBuildingVariant skips duplicates and
    /// TryRemBuildingVariant drops an id once no object with it is left.
    /// </summary>
    public List<int> various_building = new List<int>();

    /// <summary>
    /// Objects with a linked friend request, gathered by FillFriendHouseList and searched by
    /// GetRequestCo.
    /// </summary>
    public List<CityObject> co_waiting_friends = new List<CityObject>();
    public static GameObject grass_plane = null;

    
    //инициализируем конструктор
    public PlayerMap()
    {
        // Only registers the type lists; FromGJCode and CreateFromIsoMap fill in the rest.
        InitTypesList();
    }
    
    /// <summary>
    /// Reads the dictionary that ToEncode produces: "name", one key per type code "0".."10" holding
    /// id → array of object dictionaries, and the optional "ex", "varb" and "ver" keys.
    /// </summary>
    public PlayerMap(Dictionary<string, object> input)
    {
        InitTypesList();

        // Turns a project asset path into a Resources-relative name, e.g.
        // "Assets/Resources/Maps/a.asset" → "Maps/a", so that LoadResource can find it.
        isomap_name = input.GetString("name")
            .Replace(@"Assets/Resources/", string.Empty)
            .Replace(@".asset", string.Empty);
        isomap = GJCommons.LoadResource<GJIsoMap>(isomap_name);
        // The current ver (0 at this point) is passed as the fallback when the key is absent.
        ver = input.GetInt("ver", ver);

        // Visits every registered type code; a type with no key yields a null dictionary and is
        // skipped.
        for (int i = 0; i < typeToList.Count; i++)
        {
            var dict1 = input.GetDict(i.ToString());
            if (dict1 != null)
            {
                foreach (var key1 in dict1.Keys)
                {
                    // Inner keys are object ids as decimal strings; a key that is not a number
                    // makes Int32.Parse throw and aborts the load.
                    Int32 id = Int32.Parse(key1);
                    var array1 = dict1.GetArray(key1);
                    if (array1 != null)
                    {
                        foreach (Dictionary<string, object> sub1 in array1)
                        {
                            // CityObjectFactory receives the type code, so objects are built as
                            // the class for the list they come from.
                            typeToList[i].objs.Add(CityObjectFactory.create(i, id, sub1));
                        }
                    }
                }
            }
        }  

        if (input.ContainsKey("ex"))
        {
            var array4 = input.GetArray("ex");
            foreach (Dictionary<string, object> sub5 in array4)
            {
                expansions.Add(new GJIsoMapExpansion(sub5));
            }
        }

        if (input.ContainsKey("varb"))
        {
            var array6 = input.GetArray("varb");
            // Numbers here are expected as doubles, as a JSON decoder yields them; Convert.ToInt32
            // rounds them to the nearest integer.
            foreach (double sub7 in array6)
            {
                TryAddBuildingVariant((System.Convert.ToInt32(sub7)));
            }
        }

    }

    /// <summary>
    /// Reads the layout ToBinary writes: name string, a byte count of non-empty types, then per
    /// type a code byte and that list's own data, then a flags byte and the optional sections it
    /// announces.
    /// </summary>
    public PlayerMap(BinaryReader reader, UInt16 version)
    {
        InitTypesList();

        isomap_name = reader.ReadString()
            .Replace(@"Assets/Resources/", string.Empty)
            .Replace(@".asset", string.Empty);
        isomap = GJCommons.LoadResource<GJIsoMap>(isomap_name);
        
        var typesToRead = reader.ReadByte();
        for (int typeIdx = 0; typeIdx < typesToRead; typeIdx++){
            // A code byte outside the registered 0..10 makes the dictionary indexer throw
            // KeyNotFoundException.
            var type = reader.ReadByte();
            typeToList[type].FromBinary(type, reader, version);
        }


        // Bit 1 announces expansions (byte count), bit 2 building variants (Int16 count, Int32
        // each), bit 4 ver (Int32); the sections follow in that order and must be read in it.
        byte optionalFieldsFlags = reader.ReadByte();

        if ((optionalFieldsFlags & 1) != 0) {    
            int count4 = reader.ReadByte();
            for (int _1 = 0; _1 < count4; _1++)
                expansions.Add(new GJIsoMapExpansion(reader));
        }

        if ((optionalFieldsFlags & 2) != 0) {
            int count6 = reader.ReadInt16();
            for (int _1 = 0; _1 < count6; _1++)
                TryAddBuildingVariant(reader.ReadInt32());
        }

        if ((optionalFieldsFlags & 4) != 0) {
            ver = reader.ReadInt32();
        }
    }

    /// <summary>
    /// Fixes the type codes shared with the dictionary and binary forms; Dictionary.Add would throw
    /// on a second call for the same instance, so each constructor calls it exactly once.
    /// </summary>
    private void InitTypesList()
    {
        typeToList.Add(0, cos_untyped);
        typeToList.Add(1, cos_house);
        typeToList.Add(2, cos_product);
        typeToList.Add(3, cos_junk);
        typeToList.Add(4, cos_block);
        typeToList.Add(5, cos_farm);
        typeToList.Add(6, cos_decor);
        typeToList.Add(7, cos_road);
        typeToList.Add(8, cos_pophouse);
        typeToList.Add(9, cos_dummy);
        typeToList.Add(10, cos_market);
    }

    /// <summary>
    /// Empty lists, an empty expansion or variant list and a zero ver are left out; the dictionary
    /// constructor treats each missing key as empty or default.
    /// </summary>
    public Dictionary<string, object> ToEncode()
    {
        Dictionary<string, object> result = new Dictionary<string, object>();
        result.Add("name", isomap_name);
        
        foreach(int listIx in typeToList.Keys){
            if(typeToList[listIx].objs.Count > 0){
                result.Add(listIx.ToString(), typeToList[listIx].ToEncode());
            }
        }    

        if (expansions.Count > 0) {
            var exs = new List<object>();
            foreach (var ex in expansions) {
                exs.Add(ex.ToEncode());
            }
            result.Add("ex", exs);
        }        
        
        if (various_building.Count > 0) {
            // Copies the ids into a new list, so the encoded value does not share the live
            // various_building list.
            var vars = new List<int>();
            foreach (var var_ in various_building) {
                vars.Add(var_);
            }
            result.Add("varb", vars);
        }        

        if (ver != 0) {
            result.Add("ver", ver);
        }

        return result;
    }

    /// <summary>
    /// Field order must stay exactly as the binary constructor reads it; any change to one needs
    /// the same change in the other.
    /// </summary>
    public void ToBinary(BinaryWriter writer)
    {
        writer.Write(isomap_name);

        // The non-empty count is written ahead of the entries, so it takes a separate counting
        // pass over the lists.
        int nonEmptyTypes = 0;
        foreach (var listIx in typeToList.Keys)
            if (typeToList[listIx].objs.Count > 0) nonEmptyTypes++;

        // Type count and codes are single bytes, which is enough for the 11 registered codes.
        writer.Write((byte)nonEmptyTypes);
        foreach (var listIx in typeToList.Keys)
            if (typeToList[listIx].objs.Count > 0) {
                writer.Write((byte)listIx);
                typeToList[listIx].ToBinary(writer);
            }

        

        // Bits match the reader: 1 expansions, 2 variants, 4 ver.
        byte optionalFieldFlags = 0;
        if (expansions.Count > 0)
            optionalFieldFlags |= 1;
        if (various_building.Count > 0)
            optionalFieldFlags |= 1 << 1;
        if (ver != 0)
            optionalFieldFlags |= 1 << 2;

        writer.Write(optionalFieldFlags);

        if (expansions.Count > 0) {
            // The expansion count is written as one byte, and the reader reads one byte back.
            writer.Write((byte) expansions.Count);
            for (int i = 0, n = expansions.Count; i < n; i++) {
                expansions[i].ToBinary(writer);
            }
        }

        if (various_building.Count > 0) {
            writer.Write((Int16) various_building.Count);
            for (int i = 0, n = various_building.Count; i < n; i++) {
                writer.Write(various_building[i]);
            }
        }

        if (ver != 0) {
            writer.Write((Int32) ver);
        }
    }

    /// <summary>
    /// Emits the text form FromGJCode parses as 15 '#'-separated fields: 0 house, 1 product, 2
    /// farm, 3 junk, 4 untyped, 5 block, 6 name, 7 expansions, 8 decor, 9 road, 10 pophouse, 11
    /// dummy, 12 variants, 13 market, 14 ver. Only three '#' are appended here, so each of the 11
    /// list writers has to end its field with one '#' for the split to give 15 fields.
    /// </summary>
    public void ToGJCode(StringBuilder sb)
    {
        cos_house.ToGJCode(sb);
        cos_product.ToGJCode(sb);
        cos_farm.ToGJCode(sb);
        cos_junk.ToGJCode(sb);
        cos_untyped.ToGJCode(sb);
        cos_block.ToGJCode(sb);
        sb.Append(isomap_name);
        sb.Append("#");
        var first = true;
        // Expansions are joined with '|' and no leading or trailing separator, e.g. two expansions
        // give "A|B".
        foreach (var gjIsoMapExpansion in expansions) {
            if (!first)
                sb.Append("|");
            gjIsoMapExpansion.ToGJCode(sb);
            first = false;
        }
        sb.Append("#");
        cos_decor.ToGJCode(sb);
        cos_road.ToGJCode(sb);
        cos_pophouse.ToGJCode(sb);
        cos_dummy.ToGJCode(sb);
        VariousToGJCode(sb);
        sb.Append("#");
        cos_market.ToGJCode(sb);
        // ver is always written, even when 0, because FromGJCode parses field 14 with int.Parse
        // and an empty field would throw.
        sb.Append(this.ver + string.Empty);
    }

    #region --] accessor to map items [--

    /// <summary>
    /// Each accessor returns the live list, so adding or removing through it changes the map
    /// without marking the list dirty; PlaceObject and RemoveObject call SetDirty themselves.
    /// </summary>
    public List<CityObject> map_house  {
        get{
            return cos_house.objs;
        }        
    }

    public List<CityObject> map_pophouse     {
        get{
            return cos_pophouse.objs;
        }        
    }

    public List<CityObject> map_product     {
        get{
            return cos_product.objs;
        }        
    }

    public List<CityObject> map_farm   {
        get{
            return cos_farm.objs;
        }        
    }

    public List<CityObject> map_decor {
        get{
            return cos_decor.objs;
        }        
    }    

    public List<CityObject> map_junk  {
        get{
            return cos_junk.objs;
        }        
    }    

    public List<CityObject> map_untyped  {
        get{
            return cos_untyped.objs;
        }        
    }

    public List<CityObject> map_block  {
        get{
            return cos_block.objs;
        }        
    }

    public List<CityObject> map_moving_objs    {
        get{
            return cos_moving.objs;
        }        
    }

    public List<CityObject> map_road    {
        get{
            return cos_road.objs;
        }        
    }

    public List<CityObject> map_dummy   {
        get{
            return cos_dummy.objs;
        }        
    }    

    public List<CityObject> map_market   {
        get{
            return cos_market.objs;
        }        
    }

    #endregion

    /// <summary>
    /// Builds a new map from the text code and appends it to destination only after every field
    /// parses; any object that fails FromGJCode returns false and leaves destination untouched,
    /// while malformed integers in fields 12 and 14 throw.
    /// </summary>
    static public bool FromGJCode(string input, List<PlayerMap> destination)
    {
        var obj_to_add = new PlayerMap();
        obj_to_add.expansions = new List<GJIsoMapExpansion>();

        // Anything other than exactly 15 '#'-separated fields is rejected before parsing starts.
        const int delimiters_count = 15;
        var args = input.Split('#');
        if (args.Length != delimiters_count) return false;

        for (int i = 0; i < delimiters_count; i++)
        {
            string list = args[i];

            Debug.Log("Parsing map step: " + i);
            // Split for every field, but only the object fields in the default branch use the
            // pieces.
            string[] obj_args = list.Split('|');
            switch (i)
            {
                case 6:
                    // Same prefix and extension stripping as the constructors, so the name can be
                    // loaded from Resources.
                    obj_to_add.isomap_name = list;
                    obj_to_add.isomap_name = obj_to_add.isomap_name.Replace(@"Assets/Resources/", string.Empty);
                    obj_to_add.isomap_name = obj_to_add.isomap_name.Replace(@".asset", string.Empty);
                    obj_to_add.isomap = GJCommons.LoadResource<GJIsoMap>(obj_to_add.isomap_name);
                    break;

                case 14:
                    obj_to_add.ver = int.Parse(list);
                    break;

                default:
                {
                    for (int j = 0, n = obj_args.Length; j < n; j++)
                    {
                        string obj_string = obj_args[j];
                        // Empty pieces, from an empty field or doubled '|', are skipped and add no
                        // object.
                        if (obj_string.Length == 0)
                            continue;

                        switch (i)
                        {
                            case 0:
                                COHouse coh = new COHouse();
                                if (!coh.FromGJCode(obj_string)) return false;
                                obj_to_add.map_house.Add(coh);
                                break;

                            case 1:
                                COProduct cop = new COProduct();
                                if (!cop.FromGJCode(obj_string)) return false;
                                obj_to_add.map_product.Add(cop);
                                break;

                            case 2:
                                COFarm cof = new COFarm();
                                if (!cof.FromGJCode(obj_string)) return false;
                                obj_to_add.map_farm.Add(cof);
                                break;

                            case 3:
                                COJunk coj = new COJunk();
                                if (!coj.FromGJCode(obj_string)) return false;
                                obj_to_add.map_junk.Add(coj);
                                break;

                            case 4:
                                CityObject coe = new CityObject();
                                if (!coe.FromGJCode(obj_string)) return false;
                                obj_to_add.map_untyped.Add(coe);
                                break;

                            case 5:
                                var coex = new COExpansion();
                                if (!coex.FromGJCode(obj_string)) return false;
                                obj_to_add.map_block.Add(coex);
                                break;

                            case 7:
                                // Expansion entries have no success flag; whatever
                                // GJIsoMapExpansion.FromGJCode returns is added.
                                obj_to_add.expansions.Add(GJIsoMapExpansion.FromGJCode(obj_string));
                                break;

                            case 8:
                                CODecoration cod = new CODecoration();
                                if (!cod.FromGJCode(obj_string)) return false;
                                obj_to_add.map_decor.Add(cod);
                                break;

                            case 9: //roads
                                CORoad cor = new CORoad();
                                if (!cor.FromGJCode(obj_string)) return false;
                                obj_to_add.map_road.Add(cor);
                                break;
                            case 10:
                                COPopHouse cpo = new COPopHouse();
                                if (!cpo.FromGJCode(obj_string)) return false;
                                obj_to_add.map_pophouse.Add(cpo);
                                break;

                            case 11:
                                CODummy cd = new CODummy();
                                if (!cd.FromGJCode(obj_string)) return false;
                                obj_to_add.map_dummy.Add(cd);
                                break;

                            case 12:
                                // Variant ids go through TryAddBuildingVariant, so a repeated id
                                // is stored once.
                                obj_to_add.TryAddBuildingVariant(int.Parse(obj_string));
                                break;
                                
                            case 13:
                                COMarket com = new COMarket();
                                if (!com.FromGJCode(obj_string)) return false;
                                obj_to_add.map_market.Add(com);
                                break;
                        }
                    }
                }
                break;
            }
        }


        destination.Add(obj_to_add);
        return true;
    }

    /// <summary>
    /// Counts house_population of the current build phase for finished, uncharmed pophouses only;
    /// one still being built or charmed adds nothing.
    /// </summary>
    public int GetPopulation()
    {
        int ret = 0;
        foreach (COPopHouse cOPopHouse in map_pophouse) {
            if(cOPopHouse.is_build_ready && !cOPopHouse.is_charmed) {
                ret += cOPopHouse.GetCurBuildPhase().house_population;
            }
        }
        return ret;
    }

    /// <summary>
    /// A cell accepts a road when map_grid is 0 there or a road is already there. There is no
    /// bounds check, so x and y must lie in -70..441 and FillGridMap must have run.
    /// </summary>
    public bool CanMakeRoadTo(int x, int y)
    {
        return map_grid[x + MAP_OFFSET_X, y + MAP_OFFSET_Y] == 0 || road_byte_map.IsRoad(x, y);
    }

    /// <summary>
    /// true picks objects being built (build_is_in_progress), false picks objects being upgraded.
    /// </summary>
    public List<CityObject> GetBuildingCOOfType(List<CityObject> input, bool build_or_upgrade)
    {
        List<CityObject> ret = new List<CityObject>();
        foreach (CityObject col in input)
        {
            if(build_or_upgrade)
            {
                if (col.build_is_in_progress)
                {
                    ret.Add(col);
                }

            }
            else
            {
                if (col.upgrading)
                {
                    ret.Add(col);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Each InsertRange goes to index 0, so the result lists pophouses first, then products, then
    /// houses.
    /// </summary>
    public List<CityObject> GetAllBuildingCO(bool build_or_upgrade)
    {
        List<CityObject> ret = new List<CityObject>();
        ret.InsertRange(0, GetBuildingCOOfType(map_house, build_or_upgrade));
        ret.InsertRange(0, GetBuildingCOOfType(map_product, build_or_upgrade));
        ret.InsertRange(0, GetBuildingCOOfType(map_pophouse, build_or_upgrade));
        return ret;
    }

    /// <summary>
    /// The builder writes into the shared road_byte_map; PlaceBuilding later calls BuildAllRoads
    /// and drops it.
    /// </summary>
    public void StartBuildRoad(int r_id)
    {
        road_builder = new RoadBuilder(r_id);
        road_builder.parent_map = road_byte_map;
    }

    /// <summary>
    /// Untyped objects with id 99999 act as border markers; their rotation decides which bound
    /// ParseMaxBorder widens.
    /// </summary>
    public void GetMaxBorder()
    {
        foreach(CityObject ob in map_untyped)
        {
            if(ob.id == 99999)
            {
                ParseMaxBorder((int)ob.x, (int)ob.y, ob.rotation);
            }
        }
    }

    /// <summary>
    /// Starts a fresh map from a template: copies name and ver, adds expansions with id 3 and up,
    /// places every template object with its default phase, then covers those expansions with fog
    /// and border objects.
    /// </summary>
    public void CreateFromIsoMap(GJIsoMap s_map)
    {
        isomap_name = s_map.filename;
        isomap = s_map;
        ver = isomap.ver;

        // These locals hide the bound fields and only feed the log line; the fields are changed
        // only by ParseMaxBorder.
        int min_x = 9999, min_y = 9999;
        int max_x = -9999, max_y = -9999;

        foreach (GJIsoMapExpansion ex in isomap.expansions)
        {
            if (ex.id < 3)
                continue;
            expansions.Add(ex);
        }

        foreach (GJIsoObjectPlaced pl_obj in s_map.objects)
        {
            if (pl_obj.obj_id == 99999)
            {
                ParseMaxBorder(pl_obj.x, pl_obj.y, pl_obj.rotation);
            }
            PlaceObject(pl_obj);
            if (pl_obj.x > max_x)
                max_x = pl_obj.x;
            if (pl_obj.y > max_y)
                max_y = pl_obj.y;
            if (pl_obj.x < min_x)
                min_x = pl_obj.x;
            if (pl_obj.y < min_y)
                min_y = pl_obj.y;
        }


        // With do_reinit_saved true, ReinitExpansionsFromId does not add expansions to the list,
        // which is why the loop above adds them.
        ReinitExpansionsFromId(s_map, 3, true);
        
        Debug.Log("Objects on map min-x max(" + min_x  + ".." + max_x  + "), y("+ min_y + ".." + max_y + ")");
    }

    /// <summary>
    /// Widens the bound fields with raw map coordinates, unlike ParseMaxBorder, which stores iso
    /// screen coordinates.
    /// </summary>
    public void SearchForBoundaries(GJIsoMap s_map)
    {
        foreach (GJIsoObjectPlaced pl_obj in s_map.objects)
        {
            if (pl_obj.x > max_x)
                max_x = pl_obj.x;
            if (pl_obj.y > max_y)
                max_y = pl_obj.y;
            if (pl_obj.x < min_x)
                min_x = pl_obj.x;
            if (pl_obj.y < min_y)
                min_y = pl_obj.y;
        }
    }

    /// <summary>
    /// Prepends without clearing, so calling it twice lists each object twice; the final order is
    /// pophouses, products, houses.
    /// </summary>
    public void FillFriendHouseList()
    {
        co_waiting_friends.InsertRange(0, GetFriendHouseFromList(map_house));
        co_waiting_friends.InsertRange(0, GetFriendHouseFromList(map_product));
        co_waiting_friends.InsertRange(0, GetFriendHouseFromList(map_pophouse));
        
        UnityEngine.Debug.Log("FillFriendHouseList count = " + co_waiting_friends.Count);
    }

    /// <summary>
    /// Returns the first waiting object linked to this request id, or null when none is.
    /// </summary>
    public CityObject GetRequestCo(string r_id)
    {
        foreach (CityObject ob in co_waiting_friends)
        {
            if (ob.IsLinkedRequest(r_id))
            {
                return ob;
            }
        }
        return null;
    }

    /// <summary>
    /// The Contains check keeps each object in the list at most once.
    /// </summary>
    public void AddRequestLinkedCo(CityObject r_co)
    {
        if(!co_waiting_friends.Contains(r_co))
        {
            co_waiting_friends.Add(r_co);
        }
    }

    public void RemRequestLinkedCo(CityObject r_co)
    {
        if (co_waiting_friends.Contains(r_co))
        {
            co_waiting_friends.Remove(r_co);
        }

    }

    List<CityObject> GetFriendHouseFromList(List<CityObject> serch_list)
    {
        List<CityObject> ret_collect = new List<CityObject>();
        foreach (CityObject ob in serch_list)
        {
            if(ob.has_linked_request)
            {
                ret_collect.Add(ob);
            }
        }
        return ret_collect;
    }   
   
    /// <summary>
    /// For each template expansion with id ≥ from_id, tiles its rectangle with fog objects and
    /// rings it with id-1046 border pieces every 2 cells, then refreshes expansion prices and
    /// re-sorts. With do_reinit_saved false it also appends those expansions to the list without
    /// checking for duplicates, and the placed objects are not reinitialised.
    /// </summary>
    public void ReinitExpansionsFromId(GJIsoMap s_map, int from_id, bool do_reinit_saved)
    {
        if (!do_reinit_saved)
        {
            foreach (GJIsoMapExpansion ex in s_map.expansions)
            {
                if (ex.id < from_id)
                    continue;

                expansions.Add(ex);
            }
        }

        // Only one square size, 4, is offered. Every tile FillRectWithSquares returns must have
        // width 4, because any other width gives IndexOf -1 and indexing decor_id with it throws.
        List<int> base_id = new List<int>();
        base_id.Add(4);

        List<int> decor_id = new List<int>();
        decor_id.Add(MainGame.prefs.fog_of_war_co_id);
        

        foreach (GJIsoMapExpansion ex in s_map.expansions)
        {
            if (ex.id < from_id)
                continue;

            List<Rect> rects = GJCommon.FillRectWithSquares(base_id, new Vector2(ex.width, ex.height));

            foreach (var rect in rects)
            {
                // The type passed here does not decide the list: PlaceObject routes by the
                // game-data type of the fog id. exp_id ties each tile to its expansion.
                GJIsoObjectPlaced pl_obj = new GJIsoObjectPlaced(decor_id[base_id.IndexOf((int)rect.width)], CityObject.T_TERR_EXPANSION, (int)rect.x + ex.x, (int)rect.y + ex.y);
                pl_obj.exp_id = ex.id;
                PlaceObject(pl_obj, -1, do_reinit_saved);
            }

            // Top edge at ex.y with rotation 0 and bottom edge at ex.y+height-2 with rotation 2,
            // one piece every 2 cells; a width of 6 gives d_x 0, 2, 4, so three pieces per edge.
            for (int d_x = 0; d_x < ex.width; d_x += 2)
            {
                GJIsoObjectPlaced e_bus_1 = new GJIsoObjectPlaced(1046, CityObject.T_UNTYPED, ex.x + d_x, ex.y);
                e_bus_1.exp_id = ex.id;
                e_bus_1.rotation = 0;
                PlaceObject(e_bus_1, -1, do_reinit_saved);

                e_bus_1 = new GJIsoObjectPlaced(1046, CityObject.T_UNTYPED, ex.x + d_x, ex.y + ex.height - 2);
                e_bus_1.exp_id = ex.id;
                e_bus_1.rotation = 2;
                PlaceObject(e_bus_1, -1, do_reinit_saved);
            }

            // Left edge with rotation 3 and right edge with rotation 1; corner cells get a piece
            // from both loops.
            for (int d_y = 0; d_y < ex.height; d_y += 2)
            {
                GJIsoObjectPlaced e_bus_1 = new GJIsoObjectPlaced(1046, CityObject.T_UNTYPED, ex.x, ex.y + d_y);
                e_bus_1.exp_id = ex.id;
                e_bus_1.rotation = 3;
                PlaceObject(e_bus_1, -1, do_reinit_saved);

                e_bus_1 = new GJIsoObjectPlaced(1046, CityObject.T_UNTYPED, ex.x + ex.width - 2, ex.y + d_y);
                e_bus_1.exp_id = ex.id;
                e_bus_1.rotation = 1;
                PlaceObject(e_bus_1, -1, do_reinit_saved);
            }
        }

        ReInitExpansions();

        GJIsoEngine.Sort();        

        Debug.Log("Objects on map min-max: x(" + min_x  + ".." + max_x  + "), y("+ min_y + ".." + max_y + ")");
    }

    /// <summary>
    /// Among the block objects of exp_id, picks the one whose centre lies nearest the centre of the
    /// expansion rectangle under the first of them. For a rectangle x=10, width=8 the centre x is
    /// 14, and a 4-wide block at x=12 also centres at 14. Logs an error and returns null when there
    /// are no blocks or no rectangle.
    /// </summary>
    public COExpansion GetCenterExpansionCO(int exp_id)
    {
        List<COExpansion> conLex = GetListOfCOExpansionsByID(exp_id);

        if(conLex.Count == 0) {
            Debug.LogError("GetCenterExpansionCO ex is empty!");
            return null;
        }

        GJIsoMapExpansion gM = GJIsoMapExpansion.FindExpansionUnderXY(expansions, (int)conLex[0].x, (int)conLex[0].y);

        if(gM == null) {
            Debug.LogError("Expansion " + exp_id + " not found, expansions array len = " + expansions.Count);
            return null;
        }

        COExpansion ret = conLex[0];
        // A huge starting distance lets the first candidate always win; ret is preset to it in
        // case every distance is larger.
        float max_dist = 1.0E+08f;

        int mapcenter_x = gM.x + gM.width / 2;
        int mapcenter_y = gM.y + gM.height / 2;

        foreach(COExpansion ex in conLex) {
            // Block centres are truncated to int, like the integer rectangle centre.
            int ex_x = (int)(ex.x + ex.size_x / 2.0f) ; 
            int ex_y = (int)(ex.y + ex.size_y / 2.0f);

            Vector2 dif = new Vector2(ex_x - mapcenter_x, ex_y - mapcenter_y);
            float _dist = dif.magnitude;

            if(_dist < max_dist)
            {
                max_dist = _dist;
                ret = ex;
            }
        }
        return ret;
    }

    List<COExpansion> GetListOfCOExpansionsByID(int exp_id)
    {
        List<COExpansion> ret_collect = new List<COExpansion>();
        foreach(COExpansion ex in map_block)
        {
            if(ex.expansion_id == exp_id)
            {
                ret_collect.Add(ex);
            }
        }
        return ret_collect;
    }

    /// <summary>
    /// Unlocks an expansion: drops its rectangle from the list, removes and un-fogs its block
    /// objects, removes the id-1046 border pieces inside the rectangle, refreshes availability and
    /// counts one more bought expansion. With no block objects for exp_id, only the refresh and the
    /// counter run.
    /// </summary>
    public void RemoveExpansion(int exp_id)
    {
        List<COExpansion> exps2remove = GetListOfCOExpansionsByID(exp_id);
        GJIsoMapExpansion expEx = null;
        if(exps2remove.Count > 0) {
            expEx = GJIsoMapExpansion.FindExpansionUnderXY(expansions, (int)exps2remove[0].x, (int)exps2remove[0].y);
            expansions.Remove(expEx);
        }
            
        foreach (COExpansion exp in exps2remove)
        {
            RemoveObject(exp);
            exp.KillFogOfWar();
            exp.SetBubble(string.Empty);
        }

        // Matches are collected first because RemoveObject takes them out of map_untyped, and
        // changing a list inside its own foreach throws.
        List<CityObject> pathToRemove = new List<CityObject>();
        foreach(var obj in map_untyped) {
            if(expEx != null && obj.id == 1046 && obj.x >= expEx.x && obj.y >= expEx.y && obj.x < expEx.x + expEx.width && obj.y < expEx.y + expEx.height){
                pathToRemove.Add(obj);
            }
        }
        foreach(CityObject obj in pathToRemove) {
            RemoveObject(obj);
        }

        RefreshAvailabilityCache();

        MainGame.player.total_exp_bought++;
    }

    /// <summary>
    /// Converts the marker's map cell to iso screen coordinates and only ever widens one bound:
    /// rotation 0 raises max_y, 1 lowers min_x, 2 lowers min_y, 3 raises max_x. Other rotations
    /// change nothing.
    /// </summary>
    public void ParseMaxBorder(int obj_x, int obj_y, int rot)
    {
        Vector2 cor = GJIsoEngine.GetMe().GetIsoCoords(obj_x, obj_y);
        
        switch (rot)
        {
            case 0: 
                if (max_y < cor.y)
                    max_y = (int)cor.y;
               break;
            case 1:           
                if (min_x > cor.x)
                    min_x = (int)cor.x;
               break;
            case 2: 
                if (min_y > cor.y)
                    min_y = (int)cor.y;
                break;
            case 3:
                if (max_x < cor.x)
                    max_x = (int)cor.x;
                break;
        }        
    }

    /// <summary>
    /// Allocates a grid on first use. A new byte array is already all zero, so its flag is cleared
    /// to skip the zeroing loop, which runs only for a grid that already existed.
    /// </summary>
    public void ClearGrids(bool clear_grid, bool clear_walk)
    {
        if(clear_grid && this.map_grid == null)
        {
            this.map_grid = new byte[MAP_SIZE, MAP_SIZE];
            clear_grid = false;
        }

        if (clear_walk && this.map_walk == null)
        {
            this.map_walk = new byte[MAP_SIZE, MAP_SIZE];
            clear_walk = false;
        }

        if (!clear_grid && !clear_walk)
        {
            return;
        }
        
        for (int i = 0; i < MAP_SIZE; i++)
        {
            for (int j = 0; j < MAP_SIZE; j++)
            {
                if (clear_grid)
                {
                    map_grid[i, j] = 0;
                }
                if (clear_walk)
                {
                    map_walk[i, j] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds both grids from every stamped list, then tells BuildGrid. Roads and expansion
    /// blocks are not stamped: roads live in road_byte_map and locked areas are tested with
    /// IsPointOnExpansion.
    /// </summary>
    public void FillGridMap()
    {
        ClearGrids(true, true);

        FillGridMapFromList(map_house);
        FillGridMapFromList(map_product);
        FillGridMapFromList(map_farm);
        FillGridMapFromList(map_decor);
        FillGridMapFromList(map_junk);
        FillGridMapFromList(map_untyped);
        FillGridMapFromList(map_pophouse);
        FillGridMapFromList(map_dummy);
        FillGridMapFromList(map_market);

        BuildGrid.OnMapGridChanged(map_grid);
    }

    public void FillRoadMap()
    {
        road_byte_map.ClearMap();
        FillRoadMapFromList(map_road);
    }

    /// <summary>
    /// GetMaxBorder has to run before InitMaxCoord so the mouse limits get the border bounds; the
    /// grids and road map have to be filled before availability and decoration bonuses are worked
    /// out.
    /// </summary>
    public void InitMap()
    {
        GetMaxBorder();
        GJIsoMouseInput.InitMaxCoord(this.min_x, this.max_x, this.min_y, this.max_y);
        FillGridMap();
        FillRoadMap();
        ReInitExpansions();
        MainGame.game_data.InitExpansions();
        RefreshAvailabilityCache();
        InitDecorationBonusForAllObj();
        GJIsoEngine.Sort();
    }

    void ReInitExpansions()
    {
        
        foreach (COExpansion ex in map_block)
        {
            ex.ReinitExpPrice();
        }

    }

    /// <summary>
    /// Stamps each object's footprint into both grids. A footprint cell outside the grid moves the
    /// object to (-10, 2) and forces another full pass, repeated until a pass finds no stray cell.
    /// Cells stamped in earlier passes are not cleared, and objects added after the call began are
    /// not looked at, because the count is taken on entry.
    /// </summary>
    void FillGridMapFromList(List<CityObject> objs)
    {
        int initial_count = objs.Count;
        bool need_recount;

        do
        {
            need_recount = false;
            for (int obj_ix = 0; obj_ix < initial_count; obj_ix++)
            {
                CityObject co_obj = objs[obj_ix];
                
                //Ignore building CO object
                if (co_obj == MainGame.building_object)
                    continue;
                
                // Objects without iso data have no map_type or walk flag and are skipped.
                if (co_obj.co == null)
                {
                    continue;
                }

                byte map_type = co_obj.co.map_type;
    
                int _x = (int)(co_obj._x + MAP_OFFSET_X);
                for (int i = 0; i < co_obj.size_x; i++)
                {
                    int _y = (int)(co_obj._y + MAP_OFFSET_Y);
                    for (int j = 0; j < co_obj.size_y; j++)
                    {
                        if (!(_x >= MAP_SIZE || _y >= MAP_SIZE || _x < 0 || _y < 0))
                        {                        
                            // A map_type of 0 leaves the cell as it is, so such objects never
                            // occupy space in map_grid.
                            if(map_type != 0)
                            {
                                map_grid[_x, _y] = map_type;                        
                            }

                            if(co_obj.co.map_walk_busy){
                                map_walk[_x, _y] = (byte)1;
                            }
                        }
                        else
                        {
                            // (-10, 2) maps to grid cell (60, 72), so most footprints fit there on
                            // the next pass.
                            co_obj.SetPosition(-10F, 2F);
                            need_recount = true;
                        }
                        _y++;
                    }
                    _x++;
                }                
            }
        } while(need_recount);
    }

    /// <summary>
    /// Marks only the cell at each road object's x/y, taking roads as one cell each.
    /// </summary>
    void FillRoadMapFromList(List<CityObject> objs)
    {
        foreach (CityObject co_obj in objs)
        {
            road_byte_map.SetRoadAtCoord((int)co_obj.x, (int)co_obj.y, 1);
        }
    }

    /// <summary>
    /// Stamps one object's footprint into map_grid alone, with no bounds check and no map_walk
    /// update; GenerateJunk uses it so that junk placed later in the same run sees the new one.
    /// </summary>
    void FillGridMapFromObj(CityObject co)
    {
        for(int x = 0; x < co.size_x ; x++)
        {
            for(int y = 0; y < co.size_y; y++)
            {            
                byte mapTyp = co.co.map_type;
                if(mapTyp != 0)
                {
                    map_grid[(int)(co.x + x + MAP_OFFSET_X), (int)(co.y + y + MAP_OFFSET_Y)] = mapTyp;
                }
            }
        }
    }

    /// <summary>
    /// true when the point is in none of the locked expansion rectangles.
    /// </summary>
    public bool CheckPointBought(int x, int y)
    {
        return !GJIsoMapExpansion.IsPointOnExpansion(expansions, x, y);
    }

    /// <summary>
    /// Checks every footprint cell at (obj.x+dx+i, obj.y+dy+j). Any cell in a locked expansion
    /// fails. Cells inside ignoring_obj are skipped (a width of 0 turns this off). Every other cell
    /// must hold exactly data.all_need_map_type, and the object's origin must lie outside several
    /// fixed regions. An object with size 0 passes untested.
    /// </summary>
    public bool CheckObjectFit(CityObject obj, Rect ignoring_obj, int dx, int dy)
    {
        if (obj == null)
            return false;

        bool check_ignoring_obj = true;

        if (ignoring_obj.width == 0)
            check_ignoring_obj = false;

        int obj_x = (int)(obj.x + dx);
        int obj_y = (int)(obj.y + dy);
        for (int j = 0; j < obj.size_y; j++)
        {
            for (int i = 0; i < obj.size_x; i++)
            {
                if (GJIsoMapExpansion.IsPointOnExpansion(expansions, i + obj_x, j + obj_y))
                    return false;

                if (check_ignoring_obj)
                {
                    //Ignore points at ignore_rect, because we allow gameobject to intersect them
                    if ((i + obj_x >= ignoring_obj.x) &&
                        (j + obj_y >= ignoring_obj.y) &&
                        (i + obj_x < ignoring_obj.x + ignoring_obj.width) &&
                        (j + obj_y < ignoring_obj.y + ignoring_obj.height))
                    {
                        continue;
                    }

                }

                // Equality, not emptiness: an object needing a value of 0 fits only on empty
                // cells, and one needing another value fits only where that value has been
                // stamped.
                if (map_grid[i + obj_x + MAP_OFFSET_X, j + obj_y + MAP_OFFSET_Y] != obj.data.all_need_map_type)
                    return false;


                // Fixed regions where placement is refused, tested on the shifted origin only;
                // e.g. origin (60, -5) fails the first rule. They are reached only for cells
                // outside ignoring_obj.
                if (obj_x < 70 && obj_x > 54 && obj_y < -3)
                    return false;

                if (obj_x < 52 && obj_x > 48 && obj_y < -8)
                    return false;

                if (obj_x < 48 && obj_x > 42 && obj_y < -12)
                    return false;

                if (obj_x < 39 && obj_y < -31)
                    return false;

                if (obj_x < 22 && obj_y < 15)
                    return false;

                if (obj_x < -11 && obj_y < 50)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same cell test as CheckObjectFit, but road cells also fail and the fixed origin regions are
    /// not tested.
    /// </summary>
    public bool CheckObjectFitWithRoad(CityObject obj, Rect ignoring_obj, int dx, int dy)
    {
        if (obj == null)
            return false;

        bool check_ignoring_obj = true;

        if (ignoring_obj.width == 0)
            check_ignoring_obj = false;

        int obj_x = (int)(obj.x + dx);
        int obj_y = (int)(obj.y + dy);
        for (int j = 0; j < obj.size_y; j++)
        {
            for (int i = 0; i < obj.size_x; i++)
            {
                if (GJIsoMapExpansion.IsPointOnExpansion(expansions, i + obj_x, j + obj_y))
                    return false;

                if (check_ignoring_obj)
                {
                    //Ignore points at ignore_rect, because we allow gameobject to intersect them
                    if ((i + obj_x >= ignoring_obj.x) &&
                        (j + obj_y >= ignoring_obj.y) &&
                        (i + obj_x < ignoring_obj.x + ignoring_obj.width) &&
                        (j + obj_y < ignoring_obj.y + ignoring_obj.height))
                    {
                        continue;
                    }

                }
                
                if (map_grid[i + obj_x + MAP_OFFSET_X, j + obj_y + MAP_OFFSET_Y] != obj.data.all_need_map_type || road_byte_map.IsRoad(i + obj_x , j + obj_y))
                    return false;
            }
        }

        return true;
    }

    public bool CheckObjectFit(CityObject obj, Rect ignoring_obj)
    {
        return CheckObjectFit(obj, ignoring_obj, 0, 0);
    }

    public bool CheckObjectFit(CityObject obj)
    {
        // A zero-width rectangle turns the ignore area off.
        return CheckObjectFit(obj, new Rect(0, 0, 0, 0));
    }    

    public bool CheckObjectFitWithRoad(CityObject obj)
    {
        return CheckObjectFitWithRoad(obj, new Rect(0, 0, 0, 0), 0, 0);
    }    

    /// <summary>
    /// A single cell fits when it is outside every locked expansion and map_grid holds 0; there is
    /// no bounds check.
    /// </summary>
    public bool CheckPointFit(int x, int y)
    {
        if (GJIsoMapExpansion.IsPointOnExpansion(expansions, x, y))
            return false;

        if (map_grid[x + MAP_OFFSET_X, y + MAP_OFFSET_Y] != 0)
            return false;

        return true;
    }

    /// <summary>
    /// Gathers decorations with the same bonus_type that have obj within their radius.
    /// </summary>
    public List<CODecoration> GetDecorLinkedToObj(CityObject obj)
    {
        List<CODecoration> ret = new List<CODecoration>();
        foreach (CODecoration dec in map_decor)
        {
            if(obj.bonus_type == dec.bonus_type && obj.IsObjectInArea(dec, dec.radius))
            {
                ret.Add(dec);
            }
        }
        return ret;
    }

    public void AddOrRemoveObjLinkedToDecor(CODecoration obj, List<CityObject> list_obj, int val)
    {
        AddOrRemoveObjLinkedToDecor(obj, list_obj, val, false);
    }

    /// <summary>
    /// The sign of val picks the action: &gt; 0 adds the bonus to matching objects in range and
    /// links them, &lt; 0 subtracts it from every object of the bonus type whatever the range, and
    /// 0 only links. A charmed decoration changes no bonus unless ignore_charm is set, and val &lt;
    /// 0 leaves linked_object untouched.
    /// </summary>
    public void AddOrRemoveObjLinkedToDecor(CODecoration obj, List<CityObject> list_obj, int val, bool ignore_charm)
    {
        foreach (CityObject con in list_obj)
        {
            if(obj.bonus_type == con.bonus_type)
            {
                if(val < 0 || con.IsObjectInArea(obj, obj.radius))
                {
                    Debug.Log("Bonus change to obj = " + con.GetCurBuildPhase().all_name + " value = " + (val * obj.bonus));
                    if(val > 0)
                    {
                        if(!obj.is_charmed || ignore_charm)
                        {
                            con.income_bonus += obj.bonus;
                        }
                        obj.linked_object.Add(con);
                    }else if(val < 0)
                    {
                        if(!obj.is_charmed || ignore_charm)
                        {
                            con.income_bonus -= obj.bonus;
                        }
                    }else if(val == 0)
                    {
                        obj.linked_object.Add(con);
                    }
                }
            }
        }

        Debug.Log("Bonus object = " + obj.linked_object.Count);

    }

    public void ShowAllBonus()
    {
        ShowListBonus(map_farm);
        ShowListBonus(map_house);
        ShowListBonus(map_product);
        ShowListBonus(map_pophouse);
    }

    public void HideAllBonus()
    {
        HideListBonus(map_farm);
        HideListBonus(map_house);
        HideListBonus(map_product);
        HideListBonus(map_pophouse);
    }

    public void HideListBonus(List<CityObject> list_obj)
    {
        foreach (CityObject c_obj in list_obj)
        {
            c_obj.SetText(string.Empty);
        }
    }

    /// <summary>
    /// Only objects with a non-zero bonus get text, e.g. a bonus of 15 shows "+15%"; others keep
    /// whatever text they had.
    /// </summary>
    public void ShowListBonus(List<CityObject> list_obj)
    {
        foreach (CityObject c_obj in list_obj)
        {
            if(c_obj.income_bonus != 0)
            {
                c_obj.SetText("+" + c_obj.income_bonus + "%");
            }
        }
    }

    /// <summary>
    /// Only houses, products, farms and pophouses receive decoration bonuses.
    /// </summary>
    public void InitDecorationBonusForAllObj()
    {
        InitDecorationBonusForObjInList(map_house);
        InitDecorationBonusForObjInList(map_product);
        InitDecorationBonusForObjInList(map_farm);
        InitDecorationBonusForObjInList(map_pophouse);
    }
    public void InitDecorationBonusForObjInList(List<CityObject> obj_list)
    {
        foreach (CityObject o_list in obj_list)
        {
            o_list.UpdateBonus(GetDecorLinkedToObj(o_list));
        }
    }

    /// <summary>
    /// Builds a new list holding the objects of every category except roads, blocks and moving
    /// objects, with untyped ones added only when asked.
    /// </summary>
    public ListOfCityObjects GetListOfAllObjects(bool add_untyped)
    {
        ListOfCityObjects ret = new ListOfCityObjects();
        ret.objs.InsertRange(ret.objs.Count, map_house);
        ret.objs.InsertRange(ret.objs.Count, map_product);
        ret.objs.InsertRange(ret.objs.Count, map_farm);
        ret.objs.InsertRange(ret.objs.Count, map_decor);
        ret.objs.InsertRange(ret.objs.Count, map_junk);
        ret.objs.InsertRange(ret.objs.Count, map_pophouse);
        ret.objs.InsertRange(ret.objs.Count, map_dummy);
        ret.objs.InsertRange(ret.objs.Count, map_market);
        if (add_untyped)
            ret.objs.InsertRange(ret.objs.Count, map_untyped);
        return ret;
    }

    /// <summary>
    /// Returns the matching object of the given type nearest to the main camera,
    /// NULL if not found
    /// </summary>
    public CityObject FindObjectOfType(int type, List<int> list_of_ids, Func<CityObject, bool> special_condition)
    {
        CityObject fobj = null;

        ListOfCityObjects objList = null;
        bool has_spec_cond = ( special_condition != null );

        switch(type){
            case CityObject.T_HOUSE:
                objList = cos_house;
                break;
            case CityObject.T_PRODUCT:
                objList = cos_product;
                break;
            case CityObject.T_FARM:
                objList = cos_farm;
                break;
            case CityObject.T_DECOR:
                objList = cos_decor;
                break;
            case CityObject.T_JUNK:
                objList = cos_junk;
                break;
            case CityObject.T_TERR_EXPANSION:
                objList = cos_block;
                break;
            case CityObject.T_ROAD:
                objList = cos_road;
                break;                  
            case CityObject.T_POPHOUSE:
                objList = cos_pophouse;
                break;  
            case CityObject.T_UNTYPED:
                objList = cos_untyped;
                break;  
            case CityObject.T_DUMMY:
                objList = cos_dummy;
                break;  
            case CityObject.T_MARKET:
                objList = cos_market;
                break;   
             case -2:
                {
                    objList = GetListOfAllObjects(false);
                    if(list_of_ids.Contains(15))
                    {
                        return castle;
                    }
                    break;
                }
        }

        float maxDistance = 9999999F;
        int cnt = objList.objs.Count;

        Vector2 mainCam_pos = GJScreenCore.GetMainCameraXY();
        bool list_of_ids_not_null = ((list_of_ids != null) && list_of_ids.Count > 0);
        for(int i = 0; i < cnt; i++)
        {
            CityObject co = objList.objs[i];
            if(list_of_ids_not_null)
            {
                if(!list_of_ids.Contains(co.id))
                    continue;
            }

            if(has_spec_cond)
            {
                if(!special_condition(co)) 
                    continue;
            }

            // Objects with no sprite have no world position and cannot be ranked.
            if(co.spr.Count == 0)
                continue;

            float new_distance = (new Vector2(co.spr[0].transform.position.x - mainCam_pos.x, co.spr[0].transform.position.y - mainCam_pos.y)).magnitude;

            if(new_distance < maxDistance)
            {
                maxDistance = new_distance;
                fobj = co;
            }
        }

        UnityEngine.Debug.Log("FindObjectOfType(" + type + "): " + fobj);

        return fobj;
    }

    public CityObject FindObjectOfType(int type, List<int> list_of_ids)
    {
        return FindObjectOfType(type, list_of_ids, null);
    }

    public CityObject FindObjectOfType(int type)
    {
        return FindObjectOfType(type, null);
    }    

    public CityObject FindObjectOfType(int type, int id, Func<CityObject, bool> special_condition)
    {
        var idList = new List<int>();
        idList.Add(id);
        return FindObjectOfType(type, idList, special_condition);
    }
    
    public CityObject FindObjectOfType(int type, int id)
    {
        return FindObjectOfType(type, id, null);
    }

    public CityObject PlaceObject(GJIsoObjectPlaced o, int build_phase, bool do_reinit_saved)
    {
        return PlaceObject(o, build_phase, do_reinit_saved, true);
    }

    /// <summary>
    /// Ids 1000 and 1001 are never placed. An id without game data goes to map_untyped; otherwise
    /// all_type picks the list and class. build_step takes build_phase, or the template's def_phase
    /// when build_phase is -1 (so -1 with def_phase 2 gives step 2). The quest check runs only for
    /// typed objects when both do_reinit_saved and count_trigger are set. The player is always
    /// marked dirty.
    /// </summary>
    public CityObject PlaceObject(GJIsoObjectPlaced o, int build_phase, bool do_reinit_saved, bool count_trigger)
    {
        if (o.obj_id == 1000 || o.obj_id == 1001)
        {
            return null;
        }

        CityObjectData cod = MainGame.game_data.GetCOD(o.obj_id);
        CityObject pl_obj = null;

        if (cod == null)
        {
            CityObject untyped_obj = CityObject.CreateCObyType(o);
            map_untyped.Add(untyped_obj);

            if (do_reinit_saved)
            {
                untyped_obj.ReInitSavedObject(this);
            }

            pl_obj = untyped_obj;
        }
        else
        {
            switch (cod.all_type)
            {
                case 1:
                    COHouse obj_to_add = (CityObject.CreateCObyType(o) as COHouse);
                    obj_to_add.build_step = build_phase == -1 ? o.def_phase : build_phase;
                    map_house.Add(obj_to_add);
                    if (do_reinit_saved)
                    {
                        obj_to_add.ReInitSavedObject(this);
                    }
                    cos_house.SetDirty();

                    pl_obj = obj_to_add;
                    // Buildings placed unfinished lose their particle effects.
                    if(!pl_obj.is_build_ready)
                    {
                        pl_obj.KillParticleEffects();
                    }

                break; 

                case 8:
                    COPopHouse obj_to_add_pop = (CityObject.CreateCObyType(o) as COPopHouse);
                    obj_to_add_pop.build_step = build_phase == -1 ? o.def_phase : build_phase;
                    map_pophouse.Add(obj_to_add_pop);
                    if (do_reinit_saved)
                    {
                        obj_to_add_pop.ReInitSavedObject(this);
                    }
                    cos_pophouse.SetDirty();

                    pl_obj = obj_to_add_pop;

                    if(!pl_obj.is_build_ready)
                    {
                        pl_obj.KillParticleEffects();
                    }

                break;       
                                        
                case 2:
                    COProduct obj_to_add_prod = (CityObject.CreateCObyType(o) as COProduct);
                    obj_to_add_prod.build_step = build_phase == -1 ? o.def_phase : build_phase;
                    map_product.Add(obj_to_add_prod);
                    if (do_reinit_saved)
                    {
                        obj_to_add_prod.ReInitSavedObject(this);
                    }
                    cos_product.SetDirty();

                    pl_obj = obj_to_add_prod;

                    if(!pl_obj.is_build_ready)
                    {
                        pl_obj.KillParticleEffects();
                    }
                break;      
                
                case 10:
                    COMarket obj_to_add_market = (CityObject.CreateCObyType(o) as COMarket);
                    obj_to_add_market.build_step = build_phase == -1 ? o.def_phase : build_phase;
                    map_market.Add(obj_to_add_market);
                    if (do_reinit_saved)
                    {
                        obj_to_add_market.ReInitSavedObject(this);
                    }
                    cos_market.SetDirty();

                    pl_obj = obj_to_add_market;

                    if(!pl_obj.is_build_ready)
                    {
                        pl_obj.KillParticleEffects();
                    }
                break;                    
            
                case 5:
                    COFarm obj_to_add_farm = (CityObject.CreateCObyType(o) as COFarm);
                    obj_to_add_farm.build_step = build_phase == -1 ? o.def_phase : build_phase;
                    map_farm.Add(obj_to_add_farm);
                    if (do_reinit_saved)
                    {
                        obj_to_add_farm.ReInitSavedObject(this);
                    }
                    cos_farm.SetDirty();

                    pl_obj = obj_to_add_farm;

                break;
                
                case 6:
                    CODecoration obj_to_add_decor = (CityObject.CreateCObyType(o) as CODecoration);
                    obj_to_add_decor.build_step = build_phase == -1 ? o.def_phase : build_phase;
                    map_decor.Add(obj_to_add_decor);
                    if (do_reinit_saved)
                    {
                        obj_to_add_decor.ReInitSavedObject(this);
                    }
                    cos_decor.SetDirty();

                    pl_obj = obj_to_add_decor;
                    
                break;

                case 9:
                    CODummy obj_to_add_dummy = (CityObject.CreateCObyType(o) as CODummy);
                    obj_to_add_dummy.build_step = build_phase == -1 ? o.def_phase : build_phase;
                    map_dummy.Add(obj_to_add_dummy);
                    if (do_reinit_saved)
                    {
                        obj_to_add_dummy.ReInitSavedObject(this);
                    }
                    cos_dummy.SetDirty();

                    pl_obj = obj_to_add_dummy;
                    
                break;

                case 3:
                    COJunk obj_to_add_junk = (CityObject.CreateCObyType(o) as COJunk);
                    obj_to_add_junk.build_step = build_phase == -1 ? o.def_phase : build_phase;
                    map_junk.Add(obj_to_add_junk);

                    // The disappear time is absolute: now plus the configured duration. A duration
                    // of 0 leaves it unset.
                    if (cod.junk_dissappear_time != 0)
                    {
                        obj_to_add_junk.dissappear_time = GJCommon.current_timestamp + cod.junk_dissappear_time;
                    }

                    if (do_reinit_saved)
                    {
                        obj_to_add_junk.ReInitSavedObject(this);
                    }
                    cos_junk.SetDirty();

                    pl_obj = obj_to_add_junk;

                break;
                case CityObject.T_ROAD:
                    CORoad obj_to_add_road = (CityObject.CreateCObyType(o) as CORoad);
                    obj_to_add_road.build_step = build_phase == -1 ? o.def_phase : build_phase;
                    map_road.Add(obj_to_add_road);
                    if (do_reinit_saved)
                    {
                        obj_to_add_road.ReInitSavedObject(this);
                    }
                    cos_road.SetDirty();

                    pl_obj = obj_to_add_road;
                break;

                case CityObject.T_TERR_EXPANSION:

                    // Changes all_id on the CityObjectData instance GetCOD returned, replacing id
                    // 9104 with the preference fog id when particle fog is off.
                    if (!MainGame.prefs.particle_fog_of_war && cod.all_id == 9104)
                    {
                        cod.all_id = MainGame.prefs.fog_of_war_co_id;
                    }
                    
                    // Expansion blocks get no build_step and cos_block is not marked dirty here.
                    COExpansion expansion_object = (CityObject.CreateCObyType(o) as COExpansion);
                    map_block.Add(expansion_object);
                    if (do_reinit_saved)
                    {
                        expansion_object.ReInitSavedObject(this);
                    }
                    pl_obj = expansion_object;

                break;
            }

            if (do_reinit_saved && count_trigger)
            {
                MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_PLACE_BUILDING, o.obj_id);
            }
        }

        MainGame.player.SetDirty();

        // Objects whose template says def_charmed are charmed right after creation.
        if(o.def_charmed)
        {
            pl_obj.Charm();
        }

        return pl_obj;
    }

	public CityObject PlaceObject(GJIsoObjectPlaced o, int build_phase)
	{
		return PlaceObject(o, build_phase, true); // Вызываем новую версию функции
	} 

    public CityObject PlaceObject(GJIsoObjectPlaced o)
    {
        return PlaceObject(o, -1);
    }  

    /// <summary>
    /// Only appends to the list; it neither marks road_byte_map nor calls SetDirty.
    /// </summary>
    public void PlaceRoad(CORoad obj_road)
    {
        map_road.Add(obj_road);
    }

    /// <summary>
    /// Returns the cell and its four orthogonal neighbours that road_byte_map reports as old roads,
    /// keyed by cell; a value is null when no CORoad in map_road sits there.
    /// </summary>
    public Dictionary<UnityEngine.Vector2, CORoad> GetRoadNearXY(int x, int y)
    {
        Dictionary<UnityEngine.Vector2, CORoad> ret = new Dictionary<UnityEngine.Vector2, CORoad>();


        if(road_byte_map.IsOldRoad(x, y))
        {
            ret.Add(new UnityEngine.Vector2(x, y), GetRoadUnderXY(x, y));
        }

        if (road_byte_map.IsOldRoad(x - 1, y))
        {
            ret.Add( new UnityEngine.Vector2(x - 1, y) , GetRoadUnderXY(x - 1, y));
        }
    
        if (road_byte_map.IsOldRoad(x, y - 1))
        {
            ret.Add( new UnityEngine.Vector2(x, y - 1) , GetRoadUnderXY(x, y - 1));
        }
       
        if (road_byte_map.IsOldRoad(x + 1, y))
        {
            ret.Add( new UnityEngine.Vector2(x + 1, y) , GetRoadUnderXY(x + 1, y));
        }
    
        if (road_byte_map.IsOldRoad(x, y + 1))
        {
            ret.Add( new UnityEngine.Vector2(x, y + 1) , GetRoadUnderXY(x, y + 1));
        }

        return ret;
    }

    /// <summary>
    /// Linear search by exact cell; null when no road object is there.
    /// </summary>
    public CORoad GetRoadUnderXY(int x, int y)
    {
        foreach(CORoad rod in map_road)
        {
            if(rod._x == x && rod._y == y)
            {
                return rod;
            }
        }
        return null;
    }

    public void MakeRoadsDirty()
    {
        cos_road.SetDirty();
    }

    /// <summary>
    /// Releases friend use, removes the object from the list chosen by co_type, drops its building
    /// id once none is left, marks the list dirty and destroys the object. The grids are not
    /// updated, so FillGridMap is needed before the next fit check.
    /// </summary>
    public void RemoveObject(CityObject co_obj)
    {
        co_obj.RemUsingFr();
        switch (co_obj.co_type)
        {
            case CityObject.T_HOUSE:
                map_house.Remove(co_obj as COHouse);
                // The variant check runs after removal, so the count no longer includes this
                // object.
                TryRemBuildingVariant(co_obj.data.all_id);
                cos_house.SetDirty();
                break;
            case CityObject.T_POPHOUSE:
                map_pophouse.Remove(co_obj as COPopHouse);
                MainGame.player.OnPopulationChange();
                TryRemBuildingVariant(co_obj.data.all_id);
                cos_pophouse.SetDirty();
                break;
            case CityObject.T_PRODUCT:
                map_product.Remove(co_obj as COProduct);
                TryRemBuildingVariant(co_obj.data.all_id);
                cos_product.SetDirty();
                break;
            case CityObject.T_MARKET:
                map_market.Remove(co_obj as COMarket);
                TryRemBuildingVariant(co_obj.data.all_id);
                cos_market.SetDirty();
                break;
            case CityObject.T_FARM:
                map_farm.Remove(co_obj as COFarm);
                TryRemBuildingVariant(co_obj.data.all_id);
                cos_farm.SetDirty();
                break;
            case CityObject.T_JUNK:
                map_junk.Remove(co_obj as COJunk);
                cos_junk.SetDirty();
                break;
            case CityObject.T_UNTYPED:
                map_untyped.Remove(co_obj);
                cos_untyped.SetDirty();
                break;
             case CityObject.T_TERR_EXPANSION:       
                map_block.Remove(co_obj);
                cos_block.SetDirty();
                break;
            case CityObject.T_DECOR:
                map_decor.Remove(co_obj);
                TryRemBuildingVariant(co_obj.data.all_id);
                cos_decor.SetDirty();
                break;
            case CityObject.T_DUMMY:
                map_dummy.Remove(co_obj);
                TryRemBuildingVariant(co_obj.data.all_id);
                cos_dummy.SetDirty();
                break;
            case CityObject.T_ROAD:
                // The road cell is cleared before neighbours are gathered, so the neighbour skins
                // are recomputed without it.
                road_byte_map.RemRoadAtCoord((int)co_obj.x, (int)co_obj.y);
                Dictionary<UnityEngine.Vector2, CORoad> update_near_skins = GetRoadNearXY((int)co_obj.x, (int)co_obj.y);

                foreach(CORoad neight in update_near_skins.Values)
                {
                    MainGame.road_mask.GetRoad(neight, road_byte_map);
                }
                map_road.Remove(co_obj);
                cos_road.SetDirty();
            break;
            
            default:
                Debug.LogWarning("RemoveObject of unknown type = " + co_obj.co_type);
                break;
        }

        co_obj.KillMe();
    }

    public int GetObjectCountOnMap(int id)
    {
        return GetObjectsOnMap(id, 0).Count;
    }

    public int GetObjectCountOnMap(int id, int upgrade)
    {
        return GetObjectsOnMap(id, upgrade).Count;
    }

    public List<CityObject> GetObjectsOnMap(int id)
    {
        return GetObjectsOnMap(id, 0, -1, true);
    }

    public List<CityObject> GetObjectsOnMap(int id, int upgrade)
    {
        return GetObjectsOnMap(id, upgrade, -1, true);
    }

    /// <summary>
    /// only_phase -1 turns the phase filter off; otherwise phase_more_or_equal keeps build_step ≥
    /// only_phase (phase 2: step 1 dropped, step 3 kept) or == only_phase. upgrade 0 ignores
    /// upgrades, otherwise cur_upgrade ≥ upgrade is needed. Decor and market ignore both filters,
    /// junk ignores upgrade, dummy also searches untyped, and ids without game data search untyped
    /// only.
    /// </summary>
    public List<CityObject> GetObjectsOnMap(int id, int upgrade, int only_phase, bool phase_more_or_equal)
    {
        List<CityObject> ret_collect = new List<CityObject>();

        CityObjectData cod = MainGame.game_data.GetCOD(id);

        if (cod == null)
        {

            foreach (CityObject col in map_untyped)
            {
                if (col.id == id)
                {
                    ret_collect.Add(col);
                }
            }

            return ret_collect;
        }
        
        // Road and block types match no case and return an empty list.
        switch (cod.all_type)
        {
            case CityObject.T_HOUSE:
                foreach (COHouse col in map_house)
                {
                    if (col.id == id)
                    {
                        if (only_phase != -1)
                        {
                            if (phase_more_or_equal && col.build_step < only_phase)
                                continue;
                            else if (!phase_more_or_equal && col.build_step != only_phase)
                                continue;
                        }
                        if(upgrade == 0)
                        {
                            ret_collect.Add(col);
                        }
                        else
                        {
                            if(col.cur_upgrade >= upgrade)
                            {
                                ret_collect.Add(col);
                            }
                        }
                    }
                }
                break;

            case CityObject.T_POPHOUSE:
                foreach (COPopHouse col in map_pophouse)
                {
                    if (col.id == id)
                    {
                        if (only_phase != -1)
                        {
                            if (phase_more_or_equal && col.build_step < only_phase)
                                continue;
                            else if (!phase_more_or_equal && col.build_step != only_phase)
                                continue;
                        }
                        if(upgrade == 0)
                        {
                            ret_collect.Add(col);
                        }
                        else
                        {
                            if(col.cur_upgrade >= upgrade)
                            {
                                ret_collect.Add(col);
                            }
                        }
                    }
                }
                break;

            case CityObject.T_PRODUCT:
                foreach (COProduct col in map_product)
                {
                    if (col.id == id)
                    {
                        if (only_phase != -1)
                        {
                            if (phase_more_or_equal && col.build_step < only_phase)
                                continue;
                            else if (!phase_more_or_equal && col.build_step != only_phase)
                                continue;
                        }

                        if(upgrade == 0)
                        {
                            ret_collect.Add(col);
                        }
                        else
                        {
                            if(col.cur_upgrade >= upgrade)
                            {
                                ret_collect.Add(col);
                            }
                        }
                    }
                }
                break;

            case CityObject.T_FARM:
                foreach (COFarm col in map_farm)
                {
                    if (col.id == id)
                    {
                        if (only_phase != -1)
                        {
                            if (phase_more_or_equal && col.build_step < only_phase)
                                continue;
                            else if (!phase_more_or_equal && col.build_step != only_phase)
                                continue;
                        }

                        if(upgrade == 0)
                        {
                            ret_collect.Add(col);
                        }
                        else
                        {
                            if(col.cur_upgrade >= upgrade)
                            {
                                ret_collect.Add(col);
                            }
                        }
                    }
                }
                break;

            case CityObject.T_DECOR:
                foreach (CODecoration col in map_decor)
                {
                    if (col.id == id)
                    {
                        ret_collect.Add(col);
                    }
                }
                break;   
                         
             case CityObject.T_MARKET:
                foreach (COMarket col in map_market)
                {
                    if (col.id == id)
                    {
                        ret_collect.Add(col);
                    }
                }
                break;

            case CityObject.T_DUMMY:
                foreach (CODummy col in map_dummy)
                {
                    if (col.id == id)
                    {
                        ret_collect.Add(col);
                    }
                }
                foreach (CityObject col in map_untyped)
                {
                    if (col.id == id)
                    {
                        ret_collect.Add(col);
                    }
                }
                break;

            case CityObject.T_JUNK:
                foreach (COJunk col in map_junk)
                {
                    if (only_phase != -1)
                    {
                        if (phase_more_or_equal && col.build_step < only_phase)
                            continue;
                        else if (!phase_more_or_equal && col.build_step != only_phase)
                            continue;
                    }

                    if (col.id == id)
                    {
                        ret_collect.Add(col);
                    }
                }
                break;
        }
        
        return ret_collect;
    }

    /// <summary>
    /// Creates the ghost object for placement mode: shows the build grid, refreshes map_grid,
    /// creates the object with ignore_rules and builds its grid UI. It is not added to any map
    /// list. Returns null when the id has no game data.
    /// </summary>
    public CityObject PlaceBuildingObject(GJIsoObjectPlaced o)
    {
        BuildGrid.Show();
        FillGridMap();

        CityObjectData cod = MainGame.game_data.GetCOD(o.obj_id);
        if (cod == null)
        {
            Debug.LogError("PlaceBuildingObject id = " + o.obj_id + " not found in game data");
            return null;
        }

        CityObject building_obj = CityObject.CreateCObyType(o);
        building_obj.ignore_rules = true;
        MainGame.instance.AddObject(building_obj);
        building_obj.co = GJIsoEngineBase.GetGJIsoObject(o.obj_id);
        building_obj.data = cod;
        building_obj.Create();
        building_obj.SwitchToBuildingAnimation();

		if (cod.all_type == CityObject.T_DECOR)
		{
            BonusGrid.Show();  //включаем сетку декораций
			BonusGrid.SetBonusRange(cod.decor_rad);
		}

		GameGUI.CreateBuildHouseGrid(building_obj);

        return building_obj;
    }

    /// <summary>
    /// Return first free place from base XY with size of rad
    /// </summary>
    public Vector2 GetXYAvale(int rad)
    {
        Rect rect = new Rect(0, 0, 0, 0);

        int k = rad * 2 + 1;
        int s = k * k;
        int x = 0, y = 0;

        int delta = 0;

        int step = 0;

        for (int i = 0; i < s; ++i)
        {
            if (CheckObjectFit(MainGame.building_object, rect, x, y))
            {
                return new Vector2(MainGame.building_object.x, MainGame.building_object.y) + new Vector2(x, y);
            }

            // After a full ring (4·delta steps) the walk moves one cell out diagonally and widens
            // the ring side by 2.
            if (step >= delta * 4)
            {
                ++x;
                ++y;
         
                delta += 2;
                step = 0;
            }

            // step / delta picks the side being walked: down, left, up, then right.
            switch ((int)Mathf.Floor((step * 1.0f) / delta))
            {
                case 0:
                    y--;
                    break;
                case 1:
                    x--;
                    break;
                case 2:
                    y++;
                    break;
                case 3:
                    x++;
                    break;
            }

            step++;
        }
        

        return new Vector2(MainGame.building_object.x, MainGame.building_object.y);
    }

    /// <summary>
    /// Moving objects go only to map_moving_objs, which is neither saved nor stamped into the
    /// grids.
    /// </summary>
    public CityObject PlaceMovingObject(int obj_id, Vector2 pos , int obj_type)
    {

        var o = new GJIsoObjectPlaced(obj_id, obj_type, (int)pos.x, (int)pos.y);

        CityObject new_moving_object = CityObject.CreateCObyType(o);
        map_moving_objs.Add(new_moving_object);

        new_moving_object.ReInitSavedObject(this);

        return new_moving_object;
    }

    public CityObject PlaceBuilding(CityObjectData obj_to_place, Vector3 pos, bool finish_build, int build_step)
    {
		return PlaceBuilding(obj_to_place, pos, finish_build, build_step, true);
    }

    /// <summary>
    /// finish_build true places a real object at build_step, runs pending roads from road_builder
    /// and recalculates walkers. false enters building mode (unless inventory building is already
    /// active) and creates the ghost object. pos.z carries the rotation.
    /// </summary>
    public CityObject PlaceBuilding(CityObjectData obj_to_place, Vector3 pos, bool finish_build, int build_step, bool count_trigger)
    {
        var o = new GJIsoObjectPlaced(obj_to_place.all_id, obj_to_place.all_type, (int)pos.x, (int)pos.y);
        UnityEngine.Debug.Log("PlaceBuilding build_step = " + build_step);
        CityObject building_obj = null;
        o.rotation = (int)pos.z;
        if(finish_build)
        {
            building_obj = PlaceObject(o, build_step);

            if (road_builder != null)
            {
                road_builder.BuildAllRoads();
                road_builder = null;
            }

            WalkingChars.Recalc();

        }else
        {
            if(!MainGame.IfGlobalStateIs(MainGame.GSTATE_INV_BUILDING))
            {
                MainGame.SetGlobalState(MainGame.GSTATE_OBJ_BUILDING);
            }
            building_obj = PlaceBuildingObject(o);
            MainGame.SetBuildingObject(building_obj);
        }

        return building_obj;
    }
    
    public CityObject PlaceBuilding(CityObjectData obj_to_place, Vector3 pos, bool finish_build)
    {
        return PlaceBuilding(obj_to_place, pos, finish_build, -1, true);
    }

    public CityObject PlaceBuilding(CityObjectData obj_to_place, Vector3 pos)
    {
        return PlaceBuilding(obj_to_place, pos, true, -1, true);
    }

    /// <summary>
    /// true while that expansion is still locked, i.e. still in the list.
    /// </summary>
    public bool ExpansionOnMap(int id)
    {
        foreach (GJIsoMapExpansion ex in this.expansions)
        {
            if (ex.id == id)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the live grid, not a copy.
    /// </summary>
    public byte[,] map_fill_grid {
        get {
            return this.map_grid; 
        }
    }

    /// <summary>
    /// Coordinates are truncated toward zero, so -0.5 reads cell 0 rather than -1; no bounds check.
    /// </summary>
    public bool IsFreeToWalk(float x, float y)
    {
        return map_walk[(int)x + MAP_OFFSET_X, (int)y + MAP_OFFSET_Y] == 0;
    }

    public bool IsRoadAt(float x, float y)
    {
        return road_byte_map.IsRoad((int)x, (int)y);
    }    

    public byte GetMapGridXY(int x, int y)
    {
        return map_grid[x+MAP_OFFSET_X, y+MAP_OFFSET_Y];
    }

    /// <summary>
    /// Counts empty cells in the inclusive rectangle min_coord..max_coord, row by row; min (0,0)
    /// and max (2,1) cover 6 cells.
    /// </summary>
    public int GetFreePlaceUnderExpansion(CityExpansionData exp)
    {
        int free_place_counter = 0;

        int tmax_x = (int)exp.min_coord.x;
        int tmax_y = (int)exp.min_coord.y;
        while (tmax_y <= exp.max_coord.y)
        {
            if (map_grid[tmax_x+MAP_OFFSET_X, tmax_y+MAP_OFFSET_Y] == 0)
                free_place_counter++;

            tmax_x++;
            if (tmax_x > exp.max_coord.x)
            {
                tmax_x = (int)exp.min_coord.x;
                tmax_y++;
            }
        }

        return free_place_counter;
    }

    /// <summary>
    /// Spawns a 50×50 block of half-transparent green cell sprites at map cells 0 down to -49 on
    /// both axes; the sprites are not kept anywhere.
    /// </summary>
    public void DrawMapGrid()
    {
        GJIsoEngine jw_engine = GJIsoEngine.GetMe();
        exAtlas _atlas = GJIsoEngineBase.atlas_dict["world_cell_build_1x1"];
        int i = _atlas.GetIndexByName("world_cell_build_1x1");

        for (int y = 0; y < 50; y++)
        {
            for (int x = 0; x < 50; x++)
            {
                Vector2 coord = jw_engine.GetIsoCoords(-x, -y);
                GameObject sprite_go = UnityEngine.Object.Instantiate(GJIsoEngine.sprite_prefab, new Vector3(coord.x, coord.y, 0), Quaternion.Euler(Vector3.zero)) as GameObject;
                exSprite sprite_ex = sprite_go.GetComponent<exSprite>();
                sprite_ex.SetSprite(_atlas, i, false);
                sprite_ex.color = new Color(0.3f, 1.0f, 0.3f, 0.5f);
            }
        }
    }

    /// <summary>
    /// Clears map_grid, stamps only junk, counts junk cells, then rebuilds both grids with
    /// FillGridMap. The bounds are inclusive, so a 10×10 expansion scans 11×11 cells.
    /// </summary>
    public int GetExpansionJunks(CityExpansionData exp)
    {
        this.ClearGrids(true, false);

        FillGridMapFromList(map_junk);

        int count = 0;

        //Check if in all expansion rect exists junks
        for (int j = exp.x; j <= exp.x + exp.width; j++)
        {
            for (int i = exp.y; i <= exp.y + exp.height; i++)
            {
                if (map_grid[j+MAP_OFFSET_X, i+MAP_OFFSET_Y] != 0)
                {
                    count++;
                }
            }
        }
        this.FillGridMap();
        return count;
    }

    /// <summary>
    /// Moves co_junk itself row by row from its current position until CheckObjectFitWithRoad
    /// passes, wrapping x back to min_coord when it passes max_coord.x minus the junk width. Stops
    /// at the end of the area or after 1000 tries and returns (-100500, 0), which callers test for.
    /// </summary>
    public Vector2 FindFreePlaceFoJunk(CityExpansionData exp, COJunk co_junk)
    {
        Vector2 before_find = new Vector2(co_junk.x, co_junk.y);

        if (before_find.x < exp.min_coord.x || before_find.y < exp.min_coord.y)
        {
            before_find.x = exp.min_coord.x;
            before_find.y = exp.min_coord.y;
        }

        int searchcounter = 0;
        while(true)
        {
            searchcounter++;
            
            if (this.CheckObjectFitWithRoad(co_junk))
            {
                return new Vector2(co_junk._x, co_junk._y);
            }

            co_junk.IncrementX();
            if (co_junk._x > (exp.max_coord.x - co_junk.size_x) )
            {
                co_junk.easy_x = exp.min_coord.x;
                co_junk.IncrementY();
                if (co_junk._y > (exp.max_coord.y - co_junk.size_y))
                {
                    co_junk.easy_y = exp.min_coord.y;
                    break;
                }
            } 
            if(searchcounter > 1000) {
                break;
            }
        }

        Debug.Log("no place");
        return new Vector2(-100500, 0);
    }

    /// <summary>
    /// Castle level 0 gives "castle_1".
    /// </summary>
    public string GetCastleAtlasName()
    {
        return "castle_" + (MainGame.player.cur_castle_lvl + 1);
    }

    /// <summary>
    /// Untyped and moving objects have no availability cache refreshed here.
    /// </summary>
    public void RefreshAvailabilityCache()
    {
        cos_block.RefreshAvailabilityCache();
        cos_decor.RefreshAvailabilityCache();
        cos_farm.RefreshAvailabilityCache();
        cos_house.RefreshAvailabilityCache();
        cos_junk.RefreshAvailabilityCache();
        cos_market.RefreshAvailabilityCache();
        cos_product.RefreshAvailabilityCache();
        cos_road.RefreshAvailabilityCache();
        cos_pophouse.RefreshAvailabilityCache();
        cos_dummy.RefreshAvailabilityCache();
    }


    /// <summary>
    /// Format of param is "id n", where id - CO id, which to charm, and n - max count of CO to charm (optional)
    /// </summary>
    public void CharmCO(string param)
    {
        string[] args = param.Split(' ');
        int co_id = int.Parse(args[0]);
        int co_count = 99999999;
        if (args.Length > 1)
        {
            co_count = int.Parse(args[1]);
        }

        List<CityObject> objs = GetObjectsOnMap(co_id);

        int charmed_count = 0;

        foreach (var obj in objs)
        {
            if (!obj.is_charmed)
            {
                obj.Charm();
            }

            charmed_count++;

            if (charmed_count >= co_count)
                break;
        }
    }

    /// <summary>
    /// Replaces objects of from_id with new_id, keeping position and rotation (reset to 0 when the
    /// new object has fewer rotations). With use_fx it only plays the change effect on every match
    /// and schedules the same call without fx on GJTimer after 3.5, which then does the
    /// replacement. max_count -1 means no limit; old_build_phase -1 means any phase.
    /// </summary>
    public void ChangeCO(int from_id, int new_id, int new_build_phase, int old_build_phase, int max_count, bool more_or_eq, bool use_fx)
    {
        // GetObjectsOnMap returns a fresh list, so removing objects from the map inside the loop
        // is allowed.
        var objs = old_build_phase == -1 ? GetObjectsOnMap(from_id) : GetObjectsOnMap(from_id, 0, old_build_phase, more_or_eq);
        int cr_count = 0;
        GJIsoObject newObj = GJIsoEngineBase.GetGJIsoObject(new_id);

        UnityEngine.Debug.Log("ChangeCO " + from_id + " -> " + new_id + " (build_step = " + new_build_phase + "). Total "+ objs.Count + " objects, use_fx = " + use_fx);

        foreach (var cO in objs)
        {
            if (use_fx)
            {
                cO.DrawBuildChangeFX();
            } else
            {
                var cx = cO.x;
                var cy = cO.y;
                var cr = cO.rotation;
                this.RemoveObject(cO);

                var cData = MainGame.game_data.GetCOD(new_id);

                // An id without game data is placed as untyped through PlaceObject; one with data
                // goes through PlaceBuilding as a finished building.
                if (cData == null)
                {
                    var newPlObj = new GJIsoObjectPlaced(new_id, CityObject.T_UNTYPED, (int)cx, (int)cy);
                    cr = cr >= newObj.rotations.Count ? 0 : cr;
                    newPlObj.rotation = cr;
                    var result = PlaceObject(newPlObj, new_build_phase);
                    if(use_fx) {
                        result.DrawBuildChangeFX();
                    }
                } else
                {
                    cr = cr >= newObj.rotations.Count ? 0 : cr;
                    this.PlaceBuilding(cData, new Vector3(cx, cy, cr), true, new_build_phase, false);
                }

                if (max_count > -1)
                {
                    cr_count++;
                    if (cr_count >= max_count)
                        break;
                }
            }
        }

        if(use_fx) {
            GJTimer.AddTimer(3.5F, () => {
                this.ChangeCO(from_id, new_id, new_build_phase, old_build_phase, max_count, more_or_eq, false);
            }); 
        } else {
            GJIsoEngine.Sort();
        }
    }

    /// <summary>
    /// Expects "from new step [==N|&gt;=N] [count]"; "10 11 2 &gt;=1 5" turns up to 5 objects of id
    /// 10 at phase ≥ 1 into id 11 at step 2. Parse errors are logged, not thrown. An unknown
    /// operator is logged, falls back to ==, and its first two characters are still cut off.
    /// </summary>
    public void ChangeCO(string param, bool use_fx)
    {
        string[] args = param.Split(' ');
        if (args.Length < 3)
        {
            UnityEngine.Debug.LogError("Error parsing ChangeCO command: " + param);
            return;
        }


        try
        {
            int from_id = int.Parse(args[0]);
            int new_id = int.Parse(args[1]);
            int build_step = int.Parse(args[2]);

            int cur_build_step = -1;
            int count = -1;
            bool more = false;

            if (args.Length >= 4)
            {
                switch (args[3].Substring(0, 2))
                {
                    case "==":
                        more = false;
                        break;
                    case ">=":
                        more = true;
                        break;
                    default:
                        UnityEngine.Debug.LogError("wrong parameter: " + args[3]); 
                        break;
                }
                args[3] = args[3].Substring(2, args[3].Length - 2);
                cur_build_step = int.Parse(args[3]);
            }
            if (args.Length >= 5)
            {
                count = int.Parse(args[4]);
            }

            ChangeCO(from_id, new_id, build_step, cur_build_step, count, more, use_fx);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError("Error parsing ChangeCO command: " + param + "\n" + e);
        }
    }




    /// <summary>
    /// While any window, script, background picture or simple window is open, it reschedules itself
    /// on GJTimer with a delay of 15 and keeps retrying; players below level 3 never see the
    /// dialog.
    /// </summary>
    public void ShowJunkRemoveDialog()
    {
        if (WindowStacker.opened || GameScriptEngine.running.Count > 0
            || BackgroundPictureCS.visible 
            || SimpleWindow.me != null)
        {
            GJTimer.AddTimer(15, ShowJunkRemoveDialog);
            return;
        }
        
        if(MainGame.player.level < 3)
        {
            return;
        }

        WindowStacker.OpenWindow(DoShowJunkRemoveDialog);
    }

    private static void DoShowJunkRemoveDialog()
    {
        var win = new SimpleWindow(GJL.L("REMOVE_ALL_JUNK_HDR"), GJL.L("REMOVE_ALL_JUNK_TXT"), GJL.L("REMOVE_ALL_JUNK_BTN"), TryRemoveAllJunk, true, true);
        win.SetCri(GetRemovePrice(), GJL.L("REMOVE_ALL_JUNK_HDR2"));
    }

    /// <summary>
    /// Fixed price, used both for the dialog display and as the sixth GameRes component spent.
    /// </summary>
    private static int GetRemovePrice()
    {
        return 10;
    }

    /// <summary>
    /// The junk is removed only in SpendRes's success callback.
    /// </summary>
    private static void TryRemoveAllJunk(SimpleWindow win)
    {
        MainGame.player.SpendRes(new StatCriSpend("removealljunk", 1), new GameRes(0,0,0,0,0,GetRemovePrice()), ()=>{
            RemoveAllJunk(win);
        }, win);
    }

    /// <summary>
    /// Works on the player's current map. i is not advanced after a removal because RemoveObject
    /// deletes the element at i and shifts the next one down into it. Only available junk with data
    /// and junk_mass_remove is removed.
    /// </summary>
    private static void RemoveAllJunk(SimpleWindow win)
    {
        UnityEngine.Debug.Log("RemoveAllJunk");
        win.OnClosePressed();
        var map = MainGame.player.GetCurrentMap();
        int i = 0;
        while (i < map.map_junk.Count)
        {
            var co = map.map_junk[i];
            if (co.IsObjectAvailable() && co.data != null && co.data.junk_mass_remove)
            {
                map.RemoveObject(co);
            }else
            {
                i++;
            }
        }
        GJIsoEngine.Sort();
    }

    /// <summary>
    /// For each expansion that is no longer locked (id -1 skipped), generates candidate junk, trims
    /// it to the 30% cap and places each piece at the first free spot, falling back to a size-one
    /// junk. Example for 10×10: cap 30; existing 25 plus candidates 4+4+1 = 34 exceeds it, so the
    /// first (4) is dropped, leaving 30.
    /// </summary>
    public void GenerateJunk(int last_time)
    {
        ask_for_junk_remove = false;
        foreach (CityExpansionData exp in MainGame.game_data.expansion_data)
        {
            if (exp.expansion_id == -1)
                continue;

            if (this.ExpansionOnMap(exp.expansion_id))
                continue;

            List<GJIsoObjectPlaced> new_junk_list = exp.GenerateJunkList(last_time, GetFreePlaceUnderExpansion(exp));

            int junk_on_exp = GetExpansionJunks(exp);

            // The remove prompt is evaluated before the empty-list check, so it is set even when
            // nothing new is generated.
            int junk_max_count_onexp = (int)(exp.width * exp.height * MAX_JUNK_PERCENT);
            if (exp.calc_while_junk_remove && junk_on_exp > (exp.width * exp.height * MAX_JUNK_PERCENT_TO_REMOVE))
            {
                ask_for_junk_remove = true;
            }

            if (new_junk_list.Count == 0)
            {
                continue;
            }

            while (true)
            {
                int calc_points = 0;
                foreach (GJIsoObjectPlaced plo in new_junk_list)
                {
                    calc_points += (plo.co.size_x * plo.co.size_y);
                }

                if (calc_points + junk_on_exp <= junk_max_count_onexp)
                {
                    break;
                }

                // Candidates are dropped from the front until their footprint plus the existing
                // junk fits under the cap, or the list is empty.
                new_junk_list.RemoveAt(0);
                if (new_junk_list.Count == 0)
                    break;
            }

            foreach (GJIsoObjectPlaced plo in new_junk_list)
            {
				
                if (plo == null)
                    continue;

                // This COJunk only serves the position search; the placed object comes from
                // PlaceObject with plo's updated coordinates, and the temporary one is killed
                // afterwards.
                var new_junk = CityObject.CreateCObyType(plo) as COJunk;
                new_junk.MakeLinks();
                new_junk.Init();

                Vector2 free_place = FindFreePlaceFoJunk(exp, new_junk);
                if (free_place.x != -100500)
                {
                    plo.x = (int)free_place.x;
                    plo.y = (int)free_place.y;
                    var go = this.PlaceObject(plo);
                    // Stamps the new junk at once so the next search in this run sees it as
                    // occupied.
                    FillGridMapFromObj(go);
                }else{
                    Vector2 current_position = new Vector2(new_junk.x, new_junk.y);
                    new_junk.KillMe();
                    // A size-one replacement starts at the failed piece's last position and takes
                    // over plo's id if it finds room.
                    new_junk = exp.GetJunkSizeOne();
                    if(new_junk != null) {
                        new_junk.Init();
                        new_junk.x = current_position.x;
                        new_junk.y = current_position.y;
                        free_place = FindFreePlaceFoJunk(exp, new_junk);
                        if (free_place.x != -100500)
                        {
                            plo.x = (int)free_place.x;
                            plo.y = (int)free_place.y;
                            plo.obj_id = new_junk.id;
                            var go = this.PlaceObject(plo);
                            FillGridMapFromObj(go);
                        } else {
                            // When even a size-one piece finds no room, the rest of this
                            // expansion's candidates are left unplaced.
                            break;
                        }
                    } 
                }
                if (new_junk != null)
                    new_junk.KillMe();


            }
        }
        // Rebuilds the grids so map_walk and the other categories match the lists again after the
        // junk-only stamping.
        FillGridMap();
        GJIsoEngine.Sort();

    }

    public int GetBuildingVariantCount()
    {
        return various_building.Count;
    }

    public bool TryAddBuildingVariant(int id)
    {
        if (!various_building.Contains(id))
        {
            various_building.Add(id);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes the id only when no object with it remains on the map in any phase; returns false
    /// otherwise or when the id was not listed.
    /// </summary>
    public bool TryRemBuildingVariant(int id)
    {
        if (various_building.Contains(id))
        {
            if (GetObjectCountOnMap(id) == 0)
            {
                various_building.Remove(id);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Writes the ids joined by '|', e.g. [3, 7] → "3|7", which FromGJCode field 12 reads back.
    /// </summary>
    private void VariousToGJCode(StringBuilder sb)
    {
        var first = true;

        foreach (var anInt in various_building)
        {
            if (!first)
                sb.Append("|");
            first = false;
            sb.Append(anInt);
        }
    }

    // Метод выполняет постпроцессинг карты на предмет имеющихся ошибок.
    public void OptimizeMap() {
        // защита от сэйвов с DUMMY объектами - эти объекты были неправильным способом введены в очередной проект ELNEVEX и такой код выкидывает их при загрузке карты.
        List<CityObject> cols = cos_untyped.objs;
        // Backwards iteration keeps RemoveAt from shifting unvisited entries; objects are dropped
        // from the list directly, without KillMe or SetDirty.
        for (int i = cols.Count - 1; i >= 0; i--)
        {
            CityObject c = cols[i];
            if (c.id == 1000 || c.id == 1001)
            {
                // Нашли такой объект - его надо удалить.
                cols.RemoveAt(i);
            }
        }
        // защита от сдвоенных FOW CO.

        cols = cos_block.objs;
        // Each block is compared with every earlier one; a later entry with the same cell and id
        // is removed, so the first occurrence survives (three copies at 0, 1, 2 → 2 then 1
        // removed).
        for (int i = cols.Count - 1; i >= 0; i--)
        {
            CityObject c = cols[i];
            for (int j = i - 1; j >= 0; j--)
            {
                CityObject c2 = cols[j];
                if (c2._x == c._x && c2._y == c._y && c.id == c2.id)
                {
                    cols.RemoveAt(i);
                    break;
                }
            }
        }
    }

    #region --] grass optimization [--
    public static void CreateGrassPlane()
    {
        // Loads the prefab from Resources at a fixed world position and keeps it in the static
        // field.
        grass_plane = GameObject.Instantiate(Resources.Load<GameObject>("Other_Prefabs/Grass Plane 2"), new Vector3(-430, -764, 700), Quaternion.Euler(Vector3.zero)) as GameObject;
    }

    /// <summary>
    /// Waits until R_COCharm.charming_checked is set, needs at least 5 charmed totems, retries on
    /// GJTimer after 2 while any UI is busy, and skips players below level 3.
    /// </summary>
    public void ShowUncarmTotemeDialog()
    {
        if (!R_COCharm.charming_checked)
        {
            GJTimer.AddTimer(2F, ShowUncarmTotemeDialog);
            return;
        }
        
        int count = CharmedTotemCount();
        if(count < 5)
        {
            return;
        }
        
        if (WindowStacker.opened || GameScriptEngine.running.Count > 0
            || BackgroundPictureCS.visible 
            || SimpleWindow.me != null)
        {
            GJTimer.AddTimer(2F, ShowUncarmTotemeDialog);
            return;
        }
        
        if(MainGame.player.level < 3)
        {
            return;
        }

        WindowStacker.OpenWindow(DoShowUncarmTotemeDialog);
    }

    private static void DoShowUncarmTotemeDialog()
    {
        UnityEngine.Debug.LogWarning("DoShowUncarmTotemeDialog");
        var win = new SimpleWindow(GJL.L("UNCHARM_ALL_TOTEM_HDR"), GJL.L("UNCHARM_ALL_TOTEM_TXT"), GJL.L("UNCHARM_ALL_TOTEM_BTN"), TryUncharmAllTotem, true, true);
        // The price shown equals the number of charmed totems.
        win.SetCri(MainGame.player.GetCurrentMap().CharmedTotemCount(), GJL.L("UNCHARM_ALL_TOTEM_HDR2"));
    }

    private static void TryUncharmAllTotem(SimpleWindow win)
    {
        // The price is counted again at spend time, so it reflects any change since the dialog
        // opened.
        MainGame.player.SpendRes(new StatCriSpend("uncharmalltotem", 1), new GameRes(0,0,0,0,0,MainGame.player.GetCurrentMap().CharmedTotemCount()), ()=>{
            MainGame.player.GetCurrentMap().UncharmAllTotems(win);
        }, win);
    }

    /// <summary>
    /// A totem is a decoration whose data has decor_profit &gt; 0; only charmed ones are counted.
    /// </summary>
    private int CharmedTotemCount()
    {
        var count = 0;
        foreach(CODecoration deco in this.cos_decor.objs)
        {
            if(deco.data.decor_profit > 0 && deco.is_charmed)
            {
                count++;
            }
        }
        UnityEngine.Debug.LogWarning("CharmedTotemCount = " + count);

        return count;
    }

    /// <summary>
    /// Uncharms every charmed totem, then closes the dialog.
    /// </summary>
    private void UncharmAllTotems(SimpleWindow win)
    {
        foreach(CODecoration deco in this.cos_decor.objs)
        {
            if(deco.data.decor_profit > 0 && deco.is_charmed)
            {
                deco.OnUncharm();
            }
        }
        win.OnClosePressed();
    }

    #endregion
}
