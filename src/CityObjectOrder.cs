/*
 * Serializable definition of one production order: its cost, duration in seconds, payout drop and
 * display strings.
 */
using System;

[Serializable]
public class CityObjectOrder
{
    public int id;    
    public int upgrade;

	public UnlockData unlock_craft;
    public string name;
    public GameRes order_cost;
    public int order_time; // seconds
    public string order_desc;
    /// <summary>
    /// The getter reads universal_drop.res directly, so universal_drop must exist first; the setter
    /// creates it when null.
    /// </summary>
    public GameRes order_income {
        get {
            return universal_drop.res; 
        }
        set {
            if( universal_drop == null ) {
                universal_drop = new UniversalDrop();
            }
            universal_drop.res = value;
        }
    }
    public UniversalDrop universal_drop;
    public GameRes fasten_price;

    public string orb_tid;
    public string icon_tid;
    public string icon_chance;
    public string income_name;
    public string income_value;
}
