/*
 * Tracks a requirement for one resource kind or item, taking its localization key and icon from
 * the type setter and pricing the shortfall or held amount in premium currency through
 * MainGame.game_data. Item requirements are looked up by item_id, so item_id must be set before
 * type is assigned. ToGameRes turns the requirement into a GameRes bundle, and DrawOnInterface
 * shows the needed amount and icon on a GUI scene.
 */
using UnityEngine;
using static GJCommons;
//using ELNEVEX.Game.UI;
/// <summary>
/// One required resource or item, with its needed and current amounts, display name and icon, and
/// premium-currency price.
/// </summary>
public class GameResDescription
{
	/// <summary>
	/// Type codes stored in _type; T_ITEM means the requirement refers to item_id rather than a
	/// base resource.
	/// </summary>
	public const int T_XP = 1;
	public const int T_CRI = 2;
	public const int T_COINS = 3;
	public const int T_FOOD = 4;
	public const int T_AMBER = 5;
	public const int T_WOOD = 6;
	public const int T_ORE = 7;
	public const int T_POPULATION = 8;
	public const int T_FRIENDS = 9;
	public const int T_ITEM = 77;
	public float cur_amount;
	public float need_amount;
	[UnityEngine.SerializeField]
	int _type;
	public string name = "res_name";
	public string icon = string.Empty;
	public int fr_type = 1; // need_get 
	/// <summary>
	/// Used as the per-unit multiplier for T_FRIENDS in both price properties.
	/// </summary>
	public int fr_price; // если не получил, то что тратим
	/// <summary>
	/// Returns a classifier key per resource kind, with items keyed by id, e.g. "item_12"; XP,
	/// population, friends and unknown codes give "notype".
	/// </summary>
	public string GetStatClassificator()
	{
		switch (_type)
		{
			case T_COINS:
				return "r_coins";
			case T_AMBER:
				return "r_amber";
			case T_ORE:
				return "r_ore";
			case T_WOOD:
				return "r_wood";
			case T_FOOD:
				return "r_food";
			case T_CRI:
				return "r_cri";
			case T_ITEM:
				return "item_" + item_id;
		}
		return "notype";
	}

	/// <summary>
	/// Every type takes the default branch: "res_coin2" is mapped to "res_coins" before the "s_"
	/// prefix, so coins give "s_res_coins".
	/// </summary>
	public string GetShopIconName()
	{
		string result = string.Empty;
		switch (type)
		{
			default:
				string icon_name = icon;
				if (icon_name == "res_coin2") icon_name = "res_coins";
				result = "s_" + icon_name;
				break;
		}
		return result;
	}
	public string GetLargeIconName()
	{
		string result = string.Empty;
		switch (type)
		{
			default:
				string icon_name = icon;
				result = icon_name;
				break;
		}
		return result;
	}
	public int item_id;
	/// <summary>
	/// Assigning through the type property fills name and icon; for T_ITEM, item_id is still 0 when
	/// that lookup runs here.
	/// </summary>
	public GameResDescription(int type)
	{
		this.type = type;
	}
	public GameResDescription(int item, int item_n)
	{
		item_id = item;
		need_amount = item_n;
		// item_id is set before type so the setter's item lookup uses it.
		type = T_ITEM;
	}
	/// <summary>
	/// Leaves _type at 0, which no constant uses, so name stays "res_name" and icon stays empty.
	/// </summary>
	public GameResDescription()
	{
	}

	public int need_more
	{
		get
		{
			// The cast truncates toward zero and negatives clamp to 0: needing 10.7 with 3 held
			// gives 7, and holding more than needed gives 0.
			int nm = (int)(need_amount - cur_amount);
			if (nm < 0) nm = 0;
			return nm;
		}
	}
	public string popup_text
	{
		get
		{
			// Only the six priced resources and items produce text; XP, population, friends and
			// other codes log a warning and return null.
			switch (_type)
			{
				case T_COINS:
					return need_amount + " " + GJL.L("RES_COINS");
				case T_AMBER:
					return need_amount + " " + GJL.L("RES_AMBER");
				case T_ORE:
					return need_amount + " " + GJL.L("RES_ORE");
				case T_WOOD:
					return need_amount + " " + GJL.L("RES_WOOD");
				case T_FOOD:
					return need_amount + " " + GJL.L("RES_FOOD");
				case T_CRI:
					return need_amount + " " + GJL.L("RES_CRI");
				case T_ITEM:
					var item = MainGame.game_data.GetItem(item_id);
					return need_amount + " " + (item != null ? GJL.L(item.name) : string.Empty);
			}
			Debug.LogWarning("Unknown type = " + _type);
			return null;
		}
	}
	public float buy_need_price
	{
		get
		{
			// Prices the shortfall: each base resource multiplies need_more by its atomic price
			// and rounds up, T_CRI costs one per unit, friends cost fr_price each, and unlisted
			// types cost 0.
			switch (_type)
			{
				case T_COINS:
					return Mathf.Ceil(need_more * MainGame.game_data.GetAtomResPrice(T_COINS));
				case T_AMBER:
					return Mathf.Ceil(need_more * MainGame.game_data.GetAtomResPrice(T_AMBER));
				case T_ORE:
					return Mathf.Ceil(need_more * MainGame.game_data.GetAtomResPrice(T_ORE));
				case T_WOOD:
					return Mathf.Ceil(need_more * MainGame.game_data.GetAtomResPrice(T_WOOD));
				case T_FOOD:
					return Mathf.Ceil(need_more * MainGame.game_data.GetAtomResPrice(T_FOOD));
				case T_CRI:
					return Mathf.Ceil(need_more * 1);
				case T_FRIENDS:
					return Mathf.Ceil(need_more * fr_price);
				case T_ITEM:
					var item = MainGame.game_data.GetItem(item_id);
					if (item == null)
					{
						Debug.LogError("Error getting item " + item_id);
						return 0;
					}
					if (item.buy_res == null)
					{
						Debug.LogError("Error! Item " + item_id + " has no buy price!");
						return 0;
					}
					float res_count = 0;
					// With a pack size, whole packs are charged: need_more 7, min_buy_count 5 and
					// cri 3 give Ceil(1.4) * 3 = 6.
					if (item.min_buy_count != 0)
					{
						res_count = Mathf.Ceil((need_more * 1.0f / item.min_buy_count)) * item.buy_res.cri; // округляем в большую сторону всегда
					}
					else
					{
						res_count = Mathf.Ceil(need_more * 1.0f * item.buy_res.cri); // округляем в большую сторону всегда
					}
					return res_count;
			}
			return 0;
		}
	}
	public float buy_cur_price
	{
		get
		{
			// Same pricing as buy_need_price, but applied to cur_amount, which is used as a float
			// without truncation.
			switch (_type)
			{
				case T_COINS:
					return Mathf.Ceil(cur_amount * MainGame.game_data.GetAtomResPrice(T_COINS));
				case T_AMBER:
					return Mathf.Ceil(cur_amount * MainGame.game_data.GetAtomResPrice(T_AMBER));
				case T_ORE:
					return Mathf.Ceil(cur_amount * MainGame.game_data.GetAtomResPrice(T_ORE));
				case T_WOOD:
					return Mathf.Ceil(cur_amount * MainGame.game_data.GetAtomResPrice(T_WOOD));
				case T_FOOD:
					return Mathf.Ceil(cur_amount * MainGame.game_data.GetAtomResPrice(T_FOOD));
				case T_CRI:
					return Mathf.Ceil(cur_amount * 1);
				case T_FRIENDS:
					return Mathf.Ceil(cur_amount * fr_price);
				case T_ITEM:
					var item = MainGame.game_data.GetItem(item_id);
					if (item == null)
					{
						Debug.LogError("Error getting item " + item_id);
						return 0;
					}
					Debug.Log(item._name + " " + item._id);
					if (item.buy_res == null)
					{
						Debug.LogError("Error! Item " + item_id + " has no buy price!");
						return 0;
					}
					Debug.Log(cur_amount + "  " + item.buy_res.cri);
					float res_count = 0;
					if (item.min_buy_count != 0)
					{
						res_count = Mathf.Ceil(cur_amount / item.min_buy_count) * item.buy_res.cri; // округляем в большую сторону всегда
					}
					else
					{
						res_count = Mathf.Ceil(cur_amount * item.buy_res.cri); // округляем в большую сторону всегда
					}
					return res_count;
			}
			return 0;
		}
	}
	public int type
	{
		set
		{
			// _type is stored before the lookup, so a missing item leaves the new type paired with
			// the previous name and icon.
			_type = value;
			switch (_type)
			{
				case T_COINS:
					name = "RES_COINS";
					icon = "res_coin2";
					break;
				case T_CRI:
					name = "RES_CRI";
					icon = "res_cri";
					break;
				case T_AMBER:
					name = "RES_AMBER";
					icon = "res_amber";
					break;
				case T_ORE:
					name = "RES_ORE";
					icon = "res_ore";
					break;
				case T_WOOD:
					name = "RES_WOOD";
					icon = "res_wood";
					break;
				case T_FOOD:
					name = "RES_FOOD";
					icon = "res_food";
					break;
				case T_XP:
					name = "RES_XP";
					icon = "res_xp";
					break;
				case T_POPULATION:
					name = "RES_POPULATION";
					icon = "res_population";
					break;
				case T_FRIENDS:
					name = "RES_FRIEND";
					icon = "invite_icon";
					break;
				case T_ITEM:
					var item = MainGame.game_data.GetItem(item_id);
					if (item == null) 
					{
						Debug.LogError("Item is null, id = " + item_id);
						return;
					}
					name = item.name;
					icon = item.icon;
					break;
			}
		}
		get { return _type; }
	}
	public string GetResAmountStr()
	{
		return need_amount + "/" + cur_amount;
	}
	public GameRes ToGameRes(int n)
	{
		GameRes gr;
		// Each base resource puts n in a different positional slot of the GameRes constructor, and
		// items use the (item_id, n) overload; population, friends and unknown codes return null.
		switch (type)
		{
			case T_COINS:
				gr = new GameRes(n, 0, 0, 0, 0, 0);
				return gr;
			case T_CRI:
				gr = new GameRes(0, 0, 0, 0, 0, n);
				return gr;
			case T_ORE:
				gr = new GameRes(0, 0, 0, 0, n);
				return gr;
			case T_WOOD:
				gr = new GameRes(0, n, 0, 0, 0);
				return gr;
			case T_AMBER:
				gr = new GameRes(0, 0, 0, n);
				return gr;
			case T_FOOD:
				gr = new GameRes(0, 0, n, 0, 0, 0);
				return gr;
			case T_XP:
				gr = new GameRes(0, 0, 0, 0, 0, 0, n);
				return gr;
			case T_ITEM:
				return new GameRes(item_id, n);						
		}
		return null;
	}
	public override string ToString()
	{
		// Converts the full need_amount, not the shortfall.
		return ToGameRes().ToString();
	}

	/// <summary>
	/// Shows need_amount in the element named by value and makes the element named by icon visible;
	/// the GameRes passed to SetTextEnoughColor is built from need_more, the shortfall.
	/// </summary>
	public void DrawOnInterface(GJGUIScene item, string icon, string value)
	{
		var tx = item.GetElementByName(value);
		tx.visible = true;
		tx.SetText(need_amount + string.Empty);
		item.GetElementByName(icon).visible = true;
		var elem = item.GetElementByName(icon);
		GameRes gr = this.ToGameRes(need_more);
		if (type == T_ITEM)
		{
			var game_item = MainGame.game_data.GetItem(item_id);
			if (game_item != null) elem.SetSprite(game_item.icon);
			tx.SetTextEnoughColor(gr);
			// Item icons are shrunk and offset by HUD mode and retina setting; the 0.45 scale with
			// positive offsets applies only to the minimalistic HUD on non-retina phones.
			if (MainGame.prefs.minimalistic_hud)
			{
				if (GlobalPrefs.retina_phone)
				{
					elem.user_dy = -2;
					elem.user_dx = -3;
					elem.transform.localScale = new Vector3(0.35f, 0.35f, 1);
				}
				else
				{
					elem.user_dy = 6;
					elem.user_dx = 7;
					elem.transform.localScale = new Vector3(0.45f, 0.45f, 1);
				}
			}
			else
			{
				elem.user_dy = -2;
				elem.user_dx = -3;
				elem.transform.localScale = new Vector3(0.35f, 0.35f, 1);
			}
		}
		else
		{
			// Non-item icons reset offsets and scale to defaults, so an element previously sized
			// for an item returns to normal size.
			tx.SetTextEnoughColor(gr);
			elem.SetSprite(GetShopIconName());
			elem.user_dy = 0;
			elem.user_dx = 0;
			elem.transform.localScale = new Vector3(1.0f, 1, 1);
		}
	}
	public GameRes ToGameRes()
	{
		// Truncates need_amount to int before converting.
		return ToGameRes((int)need_amount);
	}
}
