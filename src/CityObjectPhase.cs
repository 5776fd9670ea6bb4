/*
 * Serializable data for one build or upgrade phase of a city object: price, timing, drops, and
 * house and pop-house settings. all_friend_build_list drives the friend requirement, exposed
 * through friends_requared, friends_need_count and AddFriendToResDescription, while reward writes
 * into universal_drop.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CityObjectPhase
{
    public const int PHASE_BUILDING = 0;
    public const int PHASE_UPGRADE = 1;

    public const int PARAM_NEED_BUILDER_DWARF = 1;

    public GameRes price;
	public UniversalDrop universal_drop;
	public UniversalDrop uni_pre_drop;
	
	public GameRes fasten_price;

    public int phase_time; // s, object disabled 
    public string animation_name; // play this animation

    public int custom_param; // yes, no it's need dwarf
    public int phase_type; // only if custom_param exist, 0 object_updated, 1 - object_upgraded 
    public bool is_usable; // in ithis moment
           
    // houses part
    public string all_name;
    public int all_charm_start_time;
    public GameRes all_uncharm_price;
    public UniversalDrop all_uncharm_drop_income;
    public int all_uncharm_time;
    public int all_uncharm_fast_price;
    public UnlockData all_unlock_data;

    public UniversalDrop all_universal_drop;

    public UniversalDrop all_sell_drop_income;

    public List<BuildByFriendData> all_friend_build_list;

    public int house_rent_time;
    public int house_population;
    public GameRes house_rent_fasten;

    //pop_houses part
    public int pophouse_period;
    public int pophouse_variation;
    public List<CityObjectMiniEvent> pophouse_events = new List<CityObjectMiniEvent>();

    /// <summary>
    /// Only the animation name is set here; all_friend_build_list stays null until assigned, which
    /// the friend properties below allow for.
    /// </summary>
    public CityObjectPhase(string _name)
    {
        animation_name = _name;
    }

    public bool friends_requared
    {
        get
        {
            return all_friend_build_list != null && all_friend_build_list.Count != 0;
        }
    }
    public int friends_need_count
    {
        get
        {
            return (all_friend_build_list == null) ? 0 : all_friend_build_list.Count;
        }
    }
    /// <summary>
    /// Adds one T_FRIENDS entry per friend, each needing 1 with 0 present and carrying that
    /// friend's cri_price. Each is inserted at index 0, so they end up at the front in reverse
    /// order: prices 5 then 7 leave the entry for 7 first.
    /// </summary>
    public void AddFriendToResDescription(List<GameResDescription> desc)
    {
        UnityEngine.Debug.Log("friends_requared " + friends_requared);
        if (!friends_requared)
        {
            return;
        }
        for (int i = 0; i < all_friend_build_list.Count; i++)
        {
            UnityEngine.Debug.Log("Add");
            GameResDescription temp = new GameResDescription(GameResDescription.T_FRIENDS);
            temp.cur_amount = 0;
            temp.need_amount = 1;
            temp.fr_price = all_friend_build_list[i].cri_price;
            desc.Insert(0, temp);
        }


        UnityEngine.Debug.Log(desc.Count);
    }

    /// <summary>
    /// Write-only; creates universal_drop when null so the assignment always has a target.
    /// </summary>
    public GameRes reward
    {
        set
        {
            if (universal_drop == null)
            {
                universal_drop = new UniversalDrop();
            }
            universal_drop.res = value;
        }
    }
}
