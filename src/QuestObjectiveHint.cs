/// <summary>
/// Serializable hint data attached to a quest objective through its hints list: an id, two text
/// keys, a target id that defaults to -1, and one of the HINT_TYPE_ codes, which defaults to none.
/// </summary>
[System.Serializable]
public class QuestObjectiveHint
{
    public const int HINT_TYPE_NONE = -1;
    public const int HINT_TYPE_CO = 1;
    public const int HINT_TYPE_ITEM = 2;
    public const int HINT_TYPE_OFFER = 3;
    public const int HINT_TYPE_URL = 4;
    public const int HINT_TYPE_ACHIEVEMENT = 5;
    public const int HINT_TYPE_RUN_SCRIPT = 6;
    public const int HINT_TYPE_CO_MAPONLY = 7;
    public const int HINT_TYPE_CO_SHOP = 8;    
    public const int HINT_TYPE_CO_MINIEVENT = 9;
    public int hint_id;
    public string hint_tid;
    public string hint_sub_tid;
    public int hint_on_co = -1;
    public int hint_type = HINT_TYPE_NONE;
}
