/*
 * Serializable definition of one city object type, with fields grouped by prefix for the object
 * kinds they apply to, such as product, decor, market and junk. Per-phase data lives in
 * build_phase, and the current phase is the entry at all_build_step, which GetShopData, shop_data
 * and the display name read. GetShopIcon resolves the shop sprite key against the GUI atlas and
 * records whether it was found. CityObjectMiniEvent, defined alongside, decides its start from a
 * set of triggers combined by OR or AND.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class CityObjectData
{
    //basic data
    public int all_id;
    public int all_type;
    public byte all_need_map_type;
    
    public UnlockData all_unlock_data;
    public int all_bonus_type;
    public int all_category;
    public int all_custom_sound;
    public bool all_is_special;
    public string all_income_str = string.Empty;
    public string all_income_icon = string.Empty;
    public string all_hint_icon = string.Empty;
    public string all_income_name = string.Empty;
    public string all_custom_hint = string.Empty;
    public string all_orb_icon = string.Empty;
    public int all_custom_shop_group = -1;
    public bool all_movable = true;
    public string all_shop_icon = string.Empty;

    /// <summary>
    /// Not serialized and starts true; only GetShopIcon updates it, so it reflects the latest
    /// lookup.
    /// </summary>
    [System.NonSerialized]
    private bool icon_loaded = true;
    //common
    public int all_build_step;
    public bool all_can_put_in_inv; // can item be taken to the inv or it's static?
    public int all_bar_id; // exists if all_can_put_in_inv == true
    public int all_bar_color; // exists if all_can_put_in_inv == true

    // product
    public float ad_fasten_percentage; // how much time is shorten by

    public List<CityObjectOrder> product_order_list = new List<CityObjectOrder>();
    public int product_min_income;
    public int product_max_income;

    // decor
    public int decor_rad; // range
    public int decor_profit; // profit

    //PopHouse
    public int pophouse_char_id;
              
    // some title
    public string all_build_title = string.Empty;
    public string all_build_locale = "BUILDING";
    public string all_finish_build_locale = "FINISH_BUILD";
    public string all_build_orb = "incomplete";
    public string all_build_progressbar = "compbui";

    //res and road
    public GameRes res_price;
    public GameRes res_income;
    public string res_name;
    public GameRes road_price;
    public string road_name;

    public bool all_in_shop = true;//etiher item show in shop
    
    //special dummy objects part
    public bool dummy_can_delete=false;                
                   
    //market
    public int market_global_time;
    public int market_local_time;
    public int market_item_you_have;
    public GameRes market_refresh_price;

    //junk
    public string junk_pop_txt;
    public GameRes junk_buy_price;
    public bool junk_multiple_put = false;
    public bool junk_mass_remove = true;
    public int junk_dissappear_time;

    public List<CityObjectPhase> build_phase = new List<CityObjectPhase>();  

    /// <summary>
    /// Throws if all_build_step is outside build_phase; shop_data below reads the same entry.
    /// </summary>
    public CityObjectPhase GetShopData()
    {
        return build_phase[all_build_step];
    }
	public CityObjectPhase shop_data {
		get {
			return build_phase[all_build_step];
		}
	}

	public string all_name {
		get {
			return GetAllName();
		}
	}
    
    /// <summary>
    /// Type -3 takes res_name and type 7 takes road_name; every other type uses the name on the
    /// current build phase.
    /// </summary>
    public string GetAllName()
    {
        if (all_type == -3)
        {
            return res_name;            
        }
        if (all_type == 7) {
            return road_name;
        }
        return GetShopData().all_name;
    }

    public override string ToString() {
        return "[CityObjectData id=" + all_id + ", name: " + GetAllName() + ", type: " + all_type + "]";
    }
    /// <summary>
    /// Any unlock data at all counts as locked; its conditions are not checked here.
    /// </summary>
    public bool is_locked
    {
        get
        {
            return all_unlock_data != null; 
        }
    }


    /// <summary>
    /// Linear scan returning the first order with this id, or null when none matches.
    /// </summary>
    public CityObjectOrder GetProductOrderDataByID(int order_id)
    {
        foreach (CityObjectOrder order in product_order_list)
        {
            if (order.id == order_id)
            {
                return order;
            }
        }
        return null;
    }
    public string GetShopIcon()
    {
        // An empty all_shop_icon falls back to an id-based key, e.g. all_id 42 gives coi_42.
        string key = all_shop_icon == string.Empty ? ("coi_" + all_id) : all_shop_icon;
        // If the atlas has no such sprite the placeholder key is returned instead and the miss is
        // stored in icon_loaded.
        if (GJGUIEngine.atlas_dict.GetAtlasForSprite(key) == null)
        {
            key = "coi_unknown";
            icon_loaded = false;
        }
        else
        {
            icon_loaded = true;
        }

        return key;
    }

    public bool CheckIconLoaded()
    {
        // Called only for its side effect on icon_loaded; the returned key is discarded.
        GetShopIcon();
        return icon_loaded;
    }
}

[Serializable]
public class CityObjectMiniEvent
{
    public int id;
    public string txt;
    public GameRes need;
    public UniversalDrop drop_uni;
    public string icon;
    public bool use_or_trigers;
    public int life_time;

    public string orb_tid = string.Empty;
    public string orb_read_tid = string.Empty;

    public List<GameTrigger> start_triggers = new List<GameTrigger>();    

    /// <summary>
    /// An empty trigger list means ready. OR mode starts false and needs one trigger on, AND mode
    /// starts true and needs every trigger on: with one trigger on and one off, OR gives true and
    /// AND gives false.
    /// </summary>
    public bool is_ready_to_start
    {
        get
		{	
			bool ok = true;
			if( start_triggers.Count == 0 ) {
				return true;
			}

			if( use_or_trigers ) {
				ok = false;
			}

			foreach( GameTrigger trig in start_triggers ) {
				if( use_or_trigers ) {
					ok = ok || trig.is_on;
				} else {
					ok = ok && trig.is_on;
				}
			}

			return ok;
        }
    }
}
