/*
 * Road object: each constructor sets the road type and a one-entry GE type list, and no extra save
 * state is kept, so ToObjGJCode writes nothing and FromObjGJCode accepts any string. ChangeId
 * moves the road to another id and resolves the iso object and data again.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;

[System.Serializable]
public class CORoad : CityObject
{
    public const int ROAD_ID = 1016;
    public List<CityObject> linked_object = new List<CityObject>();

    public CORoad()
        : base()
    {
        co_type = T_ROAD;
        List<int> geTypes = new List<int>()
            {
                4
            };
        InitGETypes(geTypes);
    }

    public CORoad(int id, System.Collections.Generic.Dictionary<string, object> table)
        : base(id, table)
    {
        co_type = T_ROAD;
        List<int> geTypes = new List<int>()
            {
                4
            };
        InitGETypes(geTypes);
    }

    public CORoad(int id, BinaryReader reader, ushort version)
        : base(id, reader, version)
    {
        co_type = T_ROAD;
        List<int> geTypes = new List<int>()
            {
                4
            };
        InitGETypes(geTypes);
    }

    public override void ToObjGJCode(StringBuilder sb)
    {
    }

    /// <summary>
    /// Only id, co and data are replaced; linked_object and other state are unchanged.
    /// </summary>
    public void ChangeId(int new_id)
    {
        id = new_id;
        co = GJIsoEngineBase.GetGJIsoObject(id);
        data = MainGame.game_data.GetCOD(id);
    }


    /// <summary>
    /// Reads nothing from the string and always returns true.
    /// </summary>
    public override bool FromObjGJCode(string s, Player from)
    {
        return true;
    }
}
