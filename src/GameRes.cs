/*
 * Holds a bundle of game resources (coins, cri, wood, food, amber, ore, xp and a list of item
 * counts) and lets it be built, compared, added, subtracted, serialized and drawn in dialogs.
 * Every numeric getter returns the stored value plus its GameResBonus, and the items getter can
 * append rolled bonus items, so code going through the properties sees bonus-inclusive totals
 * while constructors and some methods write the raw fields. Coins and cri are stored XORed with a
 * random key that is replaced on every write, so each value and its key must be read and written
 * together through the properties. The same data round-trips through three formats: a
 * '}'-separated text code, a short-key dictionary and a bitmask-prefixed binary record. Display
 * helpers turn the bundle into GameResDescription entries measured against MainGame.player and
 * fill GJGUIScene elements from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using static GJCommons;
using Spine;
using NorteNia.Utilities;

[Serializable]
public partial class GameRes
{
	/// <summary>
	/// Raw item list without bonus entries; the items property returns either this same list or a
	/// copy with bonus rolls appended, so code that adds or removes entries must know which one it
	/// holds.
	/// </summary>
	[SerializeField]	
	private List<ItemsCount> _items = new List<ItemsCount>();

	/// <summary>
	/// Stays true only for an instance built by the parameterless constructor and not yet changed;
	/// every other constructor and every property setter clears it, while direct writes to the
	/// backing fields leave it as it is.
	/// </summary>
	[SerializeField]
	public bool is_free = true;

	/// <summary>
	/// Holds coins XORed with _ckey, not the plain amount; read and write it only through the coins
	/// property.
	/// </summary>
	[SerializeField]	
	private int _coins;
	/// <summary>
	/// Same scheme as _coins, paired with _rkey instead of _ckey.
	/// </summary>
	[SerializeField]
	private int _cri;
	[SerializeField]
	private int _wood;
	[SerializeField]
	private int _food;
	[SerializeField]
	private int _amber;
	[SerializeField]
	private int _ore;
	[SerializeField]
	private int _xp;
	/// <summary>
	/// XOR key for _coins, replaced with a fresh random value on every coins write; it is
	/// serialized next to _coins so the pair still decodes after loading.
	/// </summary>
	[SerializeField]
	private int _ckey;
	/// <summary>
	/// XOR key for _cri, replaced on every cri write and serialized alongside it for the same
	/// reason as _ckey.
	/// </summary>
	[SerializeField]
	private int _rkey;
	
	/// <summary>
	/// Each bonus below is added on top of its resource by the matching getter; _item_bonus instead
	/// supplies extra ItemsCount entries through GetItemWithBonus.
	/// </summary>
	[SerializeField]
	public GameResBonus _cri_bonus		= new GameResBonus();
	[SerializeField]
	public GameResBonus _coins_bonus	= new GameResBonus();
	[SerializeField]																					
	public GameResBonus _wood_bonus		= new GameResBonus();
	[SerializeField]
	public GameResBonus _food_bonus		= new GameResBonus();
	[SerializeField]
	public GameResBonus _amber_bonus	= new GameResBonus();
	[SerializeField]
	public GameResBonus _ore_bonus		= new GameResBonus();
	[SerializeField]
	public GameResBonus _xp_bonus		= new GameResBonus();
	[SerializeField]
	public GameResBonus _item_bonus		= new GameResBonus();

	/// <summary>
	/// Coins and cri go through their setters so that their XOR keys get generated; the other
	/// amounts are written raw. Example: new GameRes(100, 5, 0, 0) stores 100 XORed with a random
	/// key in _coins and a plain 5 in _wood.
	/// </summary>
	public GameRes(int t_coins, int t_wood, int t_food, int t_amber, int t_ore = 0, int t_cri = 0)
	{
		_items.Clear();
		
		this.coins	= t_coins;
		this._wood	= t_wood;
		this._food	= t_food;
		this._amber	= t_amber;
		this._ore	= t_ore;
		this.cri	= t_cri;
		
		is_free = false;
	}

	/// <summary>
	/// Same as the six-amount constructor plus a raw xp value; because t_ore and t_cri have no
	/// defaults here, a seven-argument call can only resolve to this overload.
	/// </summary>
	public GameRes(int t_coins, int t_wood, int t_food, int t_amber, int t_ore, int t_cri, int t_xp)
	{
		_items.Clear();

		this.coins	= t_coins;
		this._wood	= t_wood;
		this._food	= t_food;
		this._amber	= t_amber;
		this._ore	= t_ore;
		this.cri	= t_cri;
		this._xp	= t_xp;

		is_free = false;
	}
	
	/// <summary>
	/// Builds a bundle holding a single item entry and no resource amounts.
	/// </summary>
	public GameRes(int item_id, int count)
	{
		_items.Clear();

		_items.Add(new ItemsCount(item_id, count));
		
		is_free = false;
	}
	
	/// <summary>
	/// A string that parses as an int and names an existing game item becomes an item entry; any
	/// other string is matched against resource names. An unknown name only logs a warning and
	/// leaves an empty bundle that is still marked not free. Example: ("coins", 50) sets coins to
	/// 50, while ("17", 3) becomes item 17 only if game data holds item 17.
	/// </summary>
	public GameRes(string item_id, int count)
	{
		int item_id_int = 0;
		// ID given as int ?
		if (int.TryParse(item_id, out item_id_int) && MainGame.game_data.GetItem(item_id_int)!=null)
		{
			_items.Clear();
			_items.Add(new ItemsCount(item_id_int, count));
		}
		else
		{
			switch (item_id)
			{
			case "coins":
				coins = count;
				
				break;
			case "wood":
				_wood = count;
				
				break;
			case "food":
				_food = count;
				
				break;
			case "amber":
				_amber = count;
				
				break;
			case "ore":
				_ore = count;
				
				break;
			case "cri":
				cri = count;
				
				break;
			case "xp":
				_xp = count;
				
				break;
			default:
				Debug.LogWarning("Unknown item id " + item_id);
				break;
			}		
		}
		is_free = false;
	}
	
	/// <summary>
	/// Leaves every amount at zero and is the only constructor that keeps is_free true.
	/// </summary>
	public GameRes()
	{
		is_free = true;
	}
	
	/// <summary>
	/// Reads the short keys written by ToEncode: c, w, f, a, o, x and cr for amounts and "it" for a
	/// nested item map. Each GetInt call receives the field's current value as its second argument.
	/// Item keys go through int.Parse, so a non-numeric key throws FormatException.
	/// </summary>
	public GameRes(Dictionary<string, object> table)
	{
		_items.Clear();

		coins	= table.GetInt ("c", coins);
		_wood	= table.GetInt ("w", _wood);
		_food	= table.GetInt ("f", _food);
		_amber	= table.GetInt ("a", _amber);
		_ore	= table.GetInt ("o", _ore);
		_xp		= table.GetInt ("x", _xp);
		cri		= table.GetInt ("cr", cri);
		
		is_free = false;
		
		if (table.ContainsKey("it"))
		{
			Dictionary<string, int> dict = table.GetDictionaryInt("it");
			foreach(string key in dict.Keys)
			{
				this._items.Add(new ItemsCount(int.Parse(key), dict[key]));
			}
		}
	}
	
	/// <summary>
	/// Reads the layout written by ToBinary: one mask byte, then an Int32 for each set bit in the
	/// order coins, cri, wood, food, amber, ore, xp, then the item block when bit 128 is set.
	/// Cleared bits leave their amount at zero.
	/// </summary>
	public GameRes(System.IO.BinaryReader reader, ushort version, int addCount = 0)
	{
		byte mask = reader.ReadByte ();

		if ( (mask & 1) != 0 ) coins	= reader.ReadInt32 ();
		if ( (mask & 2) != 0 ) cri		= reader.ReadInt32 ();
		if ( (mask & 4) != 0 ) _wood	= reader.ReadInt32 ();
		if ( (mask & 8) != 0 ) _food	= reader.ReadInt32 ();
		if ( (mask & 16) != 0 ) _amber	= reader.ReadInt32 ();
		if ( (mask & 32) != 0 ) _ore	= reader.ReadInt32 ();
		if ( (mask & 64) != 0 ) _xp		= reader.ReadInt32 ();

		if ( (mask & 128) != 0 )
		{
			// Version 1 records store the item count as a single byte and later versions as an
			// Int32; ToBinary always writes an Int32.
			int c =(version == 1) ? reader.ReadByte () : reader.ReadInt32 ();

			// addCount raises the number of id/count pairs read past the stored count; for example
			// a stored count of 2 with addCount 1 reads three pairs.
			c = c + addCount;
			for (int i = 0; i < c; ++i)
			{
				int id		= reader.ReadInt32 ();
				int count	= reader.ReadInt32 ();

				_items.Add(new ItemsCount(id, count));
			}
		}
		
		is_free = false;
	}
	
	/// <summary>
	/// An xor of 0 leaves every value unchanged, since n ^ 0 == n.
	/// </summary>
	public void ToGJCode(StringBuilder sb)
	{
		ToGJCode(sb, 0);
	}

	/// <summary>
	/// Values come from the getters, so bonuses are included, and each one is XORed with xor;
	/// FromGJCode with the same xor restores them. Every amount ends with '}' and items are joined
	/// by '~' with no trailing separator. Example with xor 0 and only 10 coins: "10}0}0}0}0}0}0}".
	/// </summary>
	public void ToGJCode(StringBuilder sb, int xor)
	{
		//{c,w,f,a,o,cr,xp,[iid1,c1~iid2,c2....]}
		sb.Append(coins ^ xor); sb.Append("}");
		sb.Append(wood ^ xor); sb.Append("}");
		sb.Append(food ^ xor); sb.Append("}");
		sb.Append(amber ^ xor); sb.Append("}");
		sb.Append(ore ^ xor); sb.Append("}");
		sb.Append(cri ^ xor); sb.Append("}");
		sb.Append(xp ^ xor); sb.Append("}");
		
		bool first = true;
		foreach (ItemsCount itc in _items)
		{
			if (!first) sb.Append("~");
			first = false;
			itc.ToGJCode(sb);
		}
	}
	
	/// <summary>
	/// Only positive totals are stored, so zero and negative amounts disappear after a round trip
	/// through the dictionary constructor.
	/// </summary>
	public Dictionary<string, object> ToEncode()
	{
		Dictionary<string, object> table = new Dictionary<string, object>();
		
		{
			int _val = this.coins;
			if (_val > 0)
				table.Add("c", _val);
		}

		{
			int _val = this.cri;
			if (_val > 0)
				table.Add("cr", _val);
		}

		{
			int _val = this.wood;
			if (_val > 0)
				table.Add("w", _val);
		}

		{
			int _val = this.food;
			if (_val > 0)
				table.Add("f", _val);
		}

		{
			int _val = this.amber;
			if (_val > 0)
				table.Add("a", _val);
		}

		{
			int _val = this.ore;
			if (_val > 0)
				table.Add("o", _val);
		}

		{
			int _val = this.xp;
			if (_val > 0)
				table.Add("x", _val);
		}

		// Items are keyed by id and taken from the raw _items list; Dictionary.Add throws
		// ArgumentException when two entries share an id.
		if (_items.Count > 0)
		{
			Dictionary<int, int> dict = new Dictionary<int, int>();
			foreach (ItemsCount item in this._items)
			{
				dict.Add(item.getItemId(), item.getCount());
			}
			
			table.Add("it", dict);
		}

		return table;
	}
	
	/// <summary>
	/// Each amount is read once into a local so the mask bit and the written value come from the
	/// same getter call. Bits are 1 coins, 2 cri, 4 wood, 8 food, 16 amber, 32 ore, 64 xp and 128
	/// items, and only positive amounts are written. Example: coins 5 and ore 3 give mask 33
	/// followed by two Int32 values. Items come from the raw _items list, so bonus items are not
	/// saved.
	/// </summary>
	public void ToBinary(System.IO.BinaryWriter writer)
	{
		int t_coins = this.coins; 
		int t_cri = this.cri; 
		int t_wood = this.wood; 
		int t_food = this.food;
		int t_amber = this.amber; 
		int t_ore = this.ore; 
		int t_xp = this.xp;
		
		byte mask = 0;
		
		if (t_coins > 0) mask |= 1;
		if (t_cri > 0) mask |= 2;
		if (t_wood > 0) mask |= 4;
		if (t_food > 0) mask |= 8;
		if (t_amber > 0) mask |= 16;
		if (t_ore > 0) mask |= 32;
		if (t_xp > 0) mask |= 64;
		
		if (_items.Count > 0) mask |= 128;
		
		writer.Write(mask);
		
		if (t_coins > 0) writer.Write(t_coins);
		if (t_cri > 0) writer.Write(t_cri);
		if (t_wood > 0) writer.Write(t_wood);
		if (t_food > 0) writer.Write(t_food);
		if (t_amber > 0) writer.Write(t_amber);
		if (t_ore > 0) writer.Write(t_ore);
		if (t_xp > 0) writer.Write(t_xp);
		
		if (_items.Count > 0)
		{
			writer.Write(_items.Count);

			for (int i = 0, n = _items.Count; i < n; ++i)
			{
				ItemsCount item = _items[i];
				
				writer.Write(item.getItemId());
				writer.Write(item.getCount());
			}
		}
	}
	
	public void FromGJCode(string input)
	{
		FromGJCode(input, 0);
	}
		
	/// <summary>
	/// Clears the items first and overwrites the amounts as it goes, so a failing parse can leave a
	/// partly filled bundle. It needs at least eight '}'-separated parts, and int.Parse throws on a
	/// non-numeric part rather than returning false. Coins and cri go through their setters and get
	/// new keys, while the other amounts are written raw.
	/// </summary>
	public bool FromGJCode(string input, int xor)
	{
		_items.Clear();
		string[] p = input.Split('}');
		if (p.Length < 8)
		{
			Debug.LogError("GameRes.FromGJCode error: "+input);
			return false;
		}
		
		coins = int.Parse(p[0]) ^ xor;
		_wood = int.Parse(p[1]) ^ xor;
		_food = int.Parse(p[2]) ^ xor;
		_amber = int.Parse(p[3]) ^ xor;
		_ore = int.Parse(p[4]) ^ xor;
		cri = int.Parse(p[5]) ^ xor;	
		_xp = int.Parse(p[6]) ^ xor;
		
		// Empty segments are skipped, so an empty text after the seventh '}' yields no items. The
		// first ItemsCount that fails to parse makes the method return false, and items added
		// before it are kept.
		string[] i2 = p[7].Split('~');
		foreach (string s in i2)
		{
			if (s.Length == 0) continue;
			ItemsCount itc = new ItemsCount();
			if (!itc.FromGJCode(s)) return false;
			_items.Add(itc);
		}
		
		return true;
	}
	
	/// <summary>
	/// Only the first entry of items is compared with item type 5; later entries are ignored, and
	/// an empty list returns false.
	/// </summary>
	public bool IsAutoUseItem()
	{
		if (this.items.Count ==0) return false;
		if (this.items[0].item.type == 5) return true;
		return false;
	}
	
	/// <summary>
	/// True when cri is the single nonzero part; items count only while MainGame.player exists,
	/// because GetResourcesDescription lists them only then.
	/// </summary>
	public bool IsCriOnly()
	{
		List<GameResDescription> l = GetResourcesDescription();
		return (l.Count == 1) && (l[0].type == GameResDescription.T_CRI);
	}
	
	/// <summary>
	/// Returns the first item description whose game item has a cri price of zero. Items missing
	/// from game data or lacking buy_res are logged and skipped. Returns null when no item
	/// qualifies, which includes every case where MainGame.player is null.
	/// </summary>
	public GameResDescription ResHasZeroCostItem()
	{
		List<GameResDescription> l = GetResourcesDescription();
		foreach (GameResDescription d in l)
		{
			if (d.type != GameResDescription.T_ITEM) continue;
			GameItem gi = MainGame.game_data.GetItem(d.item_id);
			if (gi == null ) 
			{
			   Debug.LogError("Game item ID = "+d.item_id + " not found during GameRes ResHasZeroCostItem()");
			   continue;
			}
			if (gi.buy_res == null)
			{
			   Debug.LogError("Game buy_res item ID = "+d.item_id + " not found during GameRes ResHasZeroCostItem()");
			   continue;
			}
			
			if (gi.buy_res.cri == 0) return d;	
		}
		return null;
	}

	/// <summary>
	/// A new Random is created on each call, and Next treats its upper bound as exclusive, so keys
	/// fall in 0..999998.
	/// </summary>
	private void GenerateRandomCKey()
	{
		_ckey = new System.Random().Next(0, 999999);
	}
	
	private void GenerateRandomRKey()
	{
		_rkey = new System.Random().Next(0, 999999);
	}
	
	/// <summary>
	/// A null bonus counts as zero.
	/// </summary>
	public int GetBonusValue(GameResBonus res_bonus)
	{
		if (res_bonus == null) return 0;
		return res_bonus.GetValue();
	}

	/// <summary>
	/// With no parsed bonuses and an empty bonus string this returns _items itself, so changes made
	/// through items reach the stored list. Otherwise it returns a new list holding the stored
	/// entries followed by the non-null rolled entries; adding or removing entries in that copy
	/// leaves _items unchanged, though the stored ItemsCount objects are shared. A null roll logs a
	/// warning and falls back to _items.
	/// </summary>
	private List<ItemsCount> GetItemWithBonus()
	{
		if (this._item_bonus.bonuses.Count == 0 && this._item_bonus.bonuses_str.Length == 0)
			return this._items;
		
		List<ItemsCount> bonus = this._item_bonus.GetItemIdValue(this._item_bonus.is_set_of);
		if (bonus == null)
		{
			Debug.LogWarning("Bonus null!");
			return this._items;
		}
		
		List<ItemsCount> new_items = new List<ItemsCount>();	
		foreach (ItemsCount i in this._items)
			new_items.Add(i);
		
		foreach (ItemsCount i in bonus)
		{
			if (i == null)
				continue;
			new_items.Add(i);
		}
		return new_items;
	}
	
	
	/// <summary>
	/// The getter XORs the stored value with the current key and then adds the coins bonus; the
	/// setter stores value XORed with a newly generated key. Example: with key 1234, writing 50
	/// stores 50 ^ 1234, and reading gives 50 plus the bonus.
	/// </summary>
	public int coins
	{
		get
		{
			return (_coins ^ _ckey) + GetBonusValue(this._coins_bonus);
		}
		set
		{
			GenerateRandomCKey();
			_coins = value ^ _ckey;
			is_free = false;
		}
	}

	/// <summary>
	/// Same scheme as coins, using _rkey and the cri bonus.
	/// </summary>
	public int cri
	{
		get
		{
			return (_cri ^ _rkey) + GetBonusValue(this._cri_bonus);
		}
		set
		{
			GenerateRandomRKey();
			_cri = value ^ _rkey;
			is_free = false;
		}
	}

	/// <summary>
	/// Wood, ore, amber, food and xp share one pattern: the value is stored plain, the getter adds
	/// the matching bonus and the setter clears is_free.
	/// </summary>
	public int wood
	{
		get
		{
			return _wood + GetBonusValue(this._wood_bonus);
		}
		set
		{
			this._wood = value;
			is_free = false;
		}
	}
 
	public int ore
	{
		get
		{
			return _ore + GetBonusValue(this._ore_bonus);
		}
		set
		{
			this._ore = value;
			is_free = false;
		}
	}

	public int amber
	{
		get
		{
			return _amber + GetBonusValue(this._amber_bonus);
		}
		set
		{
			this._amber = value;
			is_free = false;
		}
	}
	
	public int food
	{
		get
		{
			return _food + GetBonusValue(this._food_bonus);
		}
		set
		{
			this._food = value;
			is_free = false;
		}
	}

	public int xp
	{
		get
		{
			return this._xp + GetBonusValue(this._xp_bonus);
		}
		set
		{
			this._xp = value;
			is_free = false;
		}
	}
	
	/// <summary>
	/// Every read calls GetItemWithBonus again, so while an item bonus is set each access yields a
	/// different list.
	/// </summary>
	public List<ItemsCount> items
	{
		get
		{
            return GetItemWithBonus();
		}
	}
	
	/// <summary>
	/// Only coins, food, ore, wood and amber map to amounts; every other type, including cri, xp
	/// and items, returns 1.
	/// </summary>
	public int GetValueOfType(int type)
	{
		switch (type)
		{
   		case GameResDescription.T_COINS:
			return coins;
			
		case GameResDescription.T_FOOD:
			return food;
			
		case GameResDescription.T_ORE:
			return ore;

		case GameResDescription.T_WOOD:
			return wood;

		case GameResDescription.T_AMBER:
			return amber;
			
		default:
			return 1;
		}
	}
	
	/// <summary>
	/// Compares the bonus-inclusive totals one by one, then requires each of substractor's items to
	/// appear in items with at least the same count. Only the first entry with a matching id is
	/// compared, and a missing id fails even when its requested count is zero. An empty substractor
	/// passes whenever none of this bundle's amounts is negative.
	/// </summary>
	public bool IsEnough(GameRes substractor)
	{
		if (coins < substractor.coins) return false;
		if (cri < substractor.cri) return false;
		if (wood < substractor.wood) return false;
		if (food < substractor.food) return false;
		if (amber < substractor.amber) return false;
		if (ore < substractor.ore) return false;
		if (xp < substractor.xp) return false;
		
		foreach (ItemsCount sub_item in substractor.items)
		{
			bool item_founded = false;
			
			foreach (ItemsCount item in items)
			{
				if (sub_item.item.id == item.item.id)
				{
					item_founded = true;
					if (sub_item.count > item.count) return false;
					break;
				}
			}
			
			if (!item_founded) return false;
		}
		
		return true;
	}

	/// <summary>
	/// Reports positive coins, cri, wood, food, amber and ore amounts and each positive item count
	/// as spend objectives; xp is not reported.
	/// </summary>
	public void CheckQuestSpendTarget(Player p)
	{

		if (this.coins > 0) p.quests.CheckQuestObjective(QuestObjective.ACT_SPEND_COINS, 0, this.coins);
		if (this.cri > 0) p.quests.CheckQuestObjective(QuestObjective.ACT_SPEND_CRI, 0, this.cri);
		if (this.wood > 0) p.quests.CheckQuestObjective(QuestObjective.ACT_SPEND_WOOD, 0, this.wood);
		if (this.food > 0) p.quests.CheckQuestObjective(QuestObjective.ACT_SPEND_FOOD, 0, this.food);
		if (this.amber > 0) p.quests.CheckQuestObjective(QuestObjective.ACT_SPEND_AMBER, 0, this.amber);
		if (this.ore > 0) p.quests.CheckQuestObjective(QuestObjective.ACT_SPEND_ORE, 0, this.ore);

		foreach (ItemsCount item in this.items)
		{
			if (item.count > 0) p.quests.CheckQuestObjective(QuestObjective.ACT_SPEND_ITEM, item.item.id, item.count);
		}			
	}
	
	/// <summary>
	/// Passes count_add as true, so the collect objectives receive the amounts as well.
	/// </summary>
	public void CheckQuestAddTarget(Player p)
	{
		this.CheckQuestAddTarget(p, true);
	}
	
	/// <summary>
	/// For each positive resource it fires the matching have trigger, checks the have objective
	/// with -1 and, only when count_add is set, checks the collect objective with the amount.
	/// </summary>
	public void CheckQuestAddTarget(Player p, bool count_add)
	{
		
		if (this.coins > 0) 
		{
			p.triggers.CheckGameTrigger(GameTrigger.TR_HAVE_COINS);
			p.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_COINS, -1);
			if (count_add) p.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_COINS, 0, this.coins);
		}
		if (this.cri > 0) 
		{
			p.triggers.CheckGameTrigger(GameTrigger.TR_HAVE_CRI);
			p.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_CRI, -1);
			if (count_add) p.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_CRI, 0, this.cri);
		}
		if (this.wood > 0) 
		{
			p.triggers.CheckGameTrigger(GameTrigger.TR_HAVE_WOOD);
			p.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_WOOD, -1);
			if (count_add) p.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_WOOD, 0, this.wood);
		}
		if (this.food > 0) 
		{

			p.triggers.CheckGameTrigger(GameTrigger.TR_HAVE_FOOD);
			p.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_FOOD, -1);
			if (count_add) p.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_FOOD, 0, this.food);
		}
		if (this.amber > 0) 
		{
			p.triggers.CheckGameTrigger(GameTrigger.TR_HAVE_AMBER);
			p.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_AMBER, -1);
			if (count_add) p.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_AMBER, 0, this.amber);
		}
		if (this.ore > 0) 
		{
			p.triggers.CheckGameTrigger(GameTrigger.TR_HAVE_ORE);
			p.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_ORE, -1);
			if (count_add) p.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_ORE, 0, this.ore);
		}
		
		// The level check ignores how large this.xp is and compares the levels derived from
		// p.prew_xp and p.xp, so the player's xp must already include the gain when this runs.
		// p.cur_level is overwritten even when the level is unchanged, and reaching level 3 also
		// calls GJSocial.GameStartInit.
		if (this.xp > 0) 
		{
			int previous_level = MainGame.game_data.GetLevelFromXP(p.prew_xp);
			p.cur_level = MainGame.game_data.GetLevelFromXP(p.xp);
			
			if (previous_level != p.cur_level)
			{				
				p.triggers.CheckGameTrigger(GameTrigger.TR_PLAYER_LEVEL);
				WindowStacker.OpenWindow((Action)LevelUpDialog.OpenWindow);
				if (p.cur_level == 3)
					GJSocial.GameStartInit();
			}
		}

		
		// Each positive item gets the same three checks, with the item id passed to the collect
		// objective.
		foreach (ItemsCount itc in this.items)
		{
			if (itc.count > 0)
			{
				if (count_add) p.quests.CheckQuestObjective(QuestObjective.ACT_COLLECT_ITEM, itc.item.id, itc.count);
				p.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_ITEM, -1);
				p.triggers.CheckGameTrigger(GameTrigger.TR_HAVE_ITEM);
			}				
		}
	}
	
	/// <summary>
	/// Friend entries are counted in order, and the n-th one needs co to have at least n approved
	/// friends. Example: two friend entries with one approved friend pass the first and fail the
	/// second. Because of &amp;&amp; short-circuiting, no further IsEnough calls run once ret is
	/// false. co must be non-null when the list contains friend entries.
	/// </summary>
	public bool IsEnough(List<GameResDescription> substractor, CityObject co)
	{
		bool ret = true;
		int friend_num = 0;
		foreach (GameResDescription grd_item in substractor)
		{
			if (grd_item.type == GameResDescription.T_FRIENDS)
			{
				++friend_num;
				ret = ret && ((friend_num > co.approved_friends.count) ? false : true);
			}
			else
				ret = ret && IsEnough(grd_item.ToGameRes());
		}
		return ret;
	}
	
	/// <summary>
	/// Each entry is converted with ToGameRes and checked on its own against the current stock;
	/// checking stops after the first failure.
	/// </summary>
	public bool IsEnough(List<GameResDescription> substractors)
	{
		bool ret = true;
		foreach (GameResDescription s in substractors)
		{
			ret = ret && IsEnough(s.ToGameRes());
		}
		return ret;
	}
	
	/// <summary>
	/// Returns 0 when no entry matches; the search runs over items, so bonus entries count.
	/// </summary>
	public int GetItemsCount(int item_id)
	{
		ItemsCount item = GetItems(item_id);
		if (item == null) return 0;
		return item.count;
	}
	
	// get CI object
	public ItemsCount GetItems(int item_id)
	{
		// Returns the first entry of items (bonus entries included) with this id, skipping null
		// entries and entries whose item is null; returns null when none matches.
		foreach (ItemsCount item in items) 
		{
			if (item == null || item.item == null) continue;
			if (item.item.id == item_id) 
			{
				return item;
			}
		} 
		return null;
	}
	
	public void AddItem(int item_id, int count)
	{
		AddItem(new ItemsCount(item_id, count), false);			
	}
	
	public void AddItem(int item_id, int count, bool check_item)
	{
		AddItem(new ItemsCount(item_id, count), check_item);			
	}
		
	public void AddItem(ItemsCount item)
	{
		AddItem(item, false);
	}
	
	/// <summary>
	/// Merges into the first entry of items with the same id, and a null item or a zero count is
	/// ignored. When the merged count drops to zero or below, that entry is removed from _items. A
	/// new entry is appended only when no match stayed positive and the incoming count is positive,
	/// so a negative count for an absent item changes nothing.
	/// </summary>
	public void AddItem(ItemsCount item, bool check_item)
	{
		if (item == null || item.count == 0) return;

		bool found = false;
		ItemsCount remove_item = null;
		foreach(ItemsCount dst_item in this.items)
		{
			if (item.item.id == dst_item.item.id)
			{
				// With check_item and a nonzero min_buy_count, the entry first gains min_buy_count
				// - count % min_buy_count and then the count itself. Example with minimum 5: count
				// 3 adds 2 and then 3, for 5 in total; count 5 adds 5 and then 5, for 10 in total.
				if (check_item && item.item.min_buy_count != 0)
				{
					// it_s roll back actions
					dst_item.count += item.item.min_buy_count - item.count % item.item.min_buy_count;
				}
				dst_item.count += item.count;
				
				
				if (dst_item.count <= 0) remove_item = dst_item; 
				else found = true;
				
				break;
			}
		}
		
		if (remove_item != null)
		{
			this._items.Remove(remove_item);
		}
		
		if (!found && item.count > 0) 
		{
			this._items.Add(new ItemsCount(item.item.id, item.count));
		}			
	}
	
	/// <summary>
	/// Parses the same way as the string constructor, but item ids are appended without merging or
	/// clearing, and named resources are assigned rather than added to. Unknown names return false.
	/// </summary>
	public bool Add(string item_id, int count)
	{
		int item_id_int = 0;
		// ID given as int ?
		if (int.TryParse(item_id, out item_id_int) && MainGame.game_data.GetItem(item_id_int)!=null)
		{
			_items.Add(new ItemsCount(item_id_int, count));
		}
		else
		{
			switch (item_id)
			{
			case "coins":
				coins = count;
				
				break;
			case "wood":
				_wood = count;
				
				break;
			case "food":
				_food = count;
				
				break;
			case "amber":
				_amber = count;
				
				break;
			case "ore":
				_ore = count;
				
				break;
			case "cri":
				cri = count;
				
				break;
			case "xp":
				_xp = count;
				
				break;
			default:
				return false;
			}
		}
		return true;
	}
	
	public void Add(GameRes adder)
	{
		Add(adder, false);
	}
	
	/// <summary>
	/// Adds the seven bonus-inclusive totals through the setters, then merges each of adder's
	/// items, bonus entries included, through AddItem.
	/// </summary>
	public void Add(GameRes adder, bool check_item)
	{
		this.coins	+= adder.coins;
		this.cri	+= adder.cri;
		this.wood	+= adder.wood;
		this.food	+= adder.food;
		this.amber	+= adder.amber;
		this.ore	+= adder.ore;
		this.xp		+= adder.xp;
		
		foreach (ItemsCount item in adder.items)
		{
			AddItem(item, check_item);			
		}
	}
	
	/// <summary>
	/// Only wood, food, ore and amber are clamped, while coins, cri, xp and items stay untouched.
	/// Example: with player wood 90, capacity 100 and this wood 30, the sum 120 exceeds the
	/// capacity, so wood becomes 10. A clamped amount also gets a new GameResBonus, and the result
	/// is true when any amount was clamped.
	/// </summary>
	public bool SubstractToStorageCap(Player player)	/// Substracts only cur resources
	{
		GameRes cap = player.GetCurStorageCapacity();
		
		bool modified = false;
		
		if (wood > 0) if (player.wood + wood > cap.wood) { wood = cap.wood - player.wood; _wood_bonus = new GameResBonus(); modified = true; }
		if (food > 0) if (player.food + food > cap.food) { food = cap.food - player.food; _food_bonus = new GameResBonus(); modified = true; }
		if (ore > 0) if (player.ore + ore > cap.ore) { ore = cap.ore - player.ore; _ore_bonus = new GameResBonus(); modified = true; }
		if (amber > 0) if (player.amber + amber > cap.amber) { amber = cap.amber - player.amber; _amber_bonus = new GameResBonus(); modified = true; }		
		
		return modified;
	}
	
	/// <summary>
	/// IsEnough runs first, so a failed check leaves this bundle unchanged.
	/// </summary>
	public bool Substract(GameRes substractor)
	{
		if (!this.IsEnough(substractor)) return false;
		
		this.coins -= substractor.coins;
		this.cri -= substractor.cri;
		this.wood -= substractor.wood;
		this.food -= substractor.food;
		this.amber -= substractor.amber;
		this.ore -= substractor.ore;
		this.xp -= substractor.xp;
		
		// Each requested item decrements the first entry with the same id, and an entry that
		// reaches exactly zero is removed by index. The break right after RemoveAt is required,
		// because continuing a foreach over a List after it changed throws
		// InvalidOperationException. An entry whose count goes negative stays in the list.
		foreach (ItemsCount sub_item in substractor.items)
		{
			int i=0;
			foreach (ItemsCount item in items)
			{
				if (sub_item.item.id == item.item.id)
				{
					item.count -= sub_item.count;
					if (item.count == 0)
					{
						items.RemoveAt(i);
					}				
						
					break;
				}
				++i;
			}
		}
		
		return true;

	}
	
	/// <summary>
	/// Returns the first entry of items, or null when there are none.
	/// </summary>
	public ItemsCount GetItemCraftReward()
	{
		if (items.Count > 0)
			return this.items[0];
		else return null;
	}
	
	/// <summary>
	/// Coins and cri are printed through their getters with bonuses, while wood, food, amber and
	/// ore print their raw fields. xp is not printed, and items come from the raw list as id:count
	/// pairs.
	/// </summary>
	public override string ToString ()
	{
		StringBuilder sb = new StringBuilder().Append("[GameRes ");
		if (coins != 0)sb.Append("coins = ").Append(coins);
		if (cri != 0) sb.Append(sb.Length >= 9 ? ", " : string.Empty).Append ("cri = ").Append (cri);
		if (_wood != 0) sb.Append(sb.Length >= 9 ? ", " : string.Empty).Append ("wood = ").Append (_wood);
		if (_food != 0) sb.Append(sb.Length >= 9 ? ", " : string.Empty).Append ("food = ").Append (_food);
		if (_amber != 0) sb.Append(sb.Length >= 9 ? ", " : string.Empty).Append ("amber = ").Append (_amber);
		if (_ore != 0) sb.Append(sb.Length >= 9 ? ", " : string.Empty).Append ("ore = ").Append (_ore);
		if (_items.Count > 0)
		{
			sb.Append(sb.Length >= 9 ? ", " : string.Empty).Append ("items (").Append(_items.Count).Append ("): ");
			for (int i=0; i<_items.Count; ++i)
			{
				if (i>0) sb.Append (", ");
				sb.Append(_items[i].item._id).Append (":").Append(_items[i].count);
			}
		}
		sb.Append("]");
		return sb.ToString();
	}
	
	/// <summary>
	/// Replaces each description's need_amount with need_more and then adds the descriptions back
	/// through ToGameRes, giving a bundle of only what is still missing. The current amounts and
	/// the item entries both depend on MainGame.player.
	/// </summary>
	public GameRes GetNeededRes()
	{
		List<GameResDescription> l = GetResourcesDescription();
		foreach (GameResDescription grd in l)
		{
			grd.need_amount = grd.need_more;				
		}
		
		GameRes ret = new GameRes();
		ret.Add(l);
		
		return ret;
	}

	/// <summary>
	/// Converts integer screen coordinates to a Vector2 and shows the popups as income.
	/// </summary>
	public void ShowPopUpTextWithPlus(int x, int y)
	{
		ShowPopUpText(new Vector2(x, y), true);
	}
	
	public void ShowPopUpText(Vector2 pos, bool income)
	{
		ShowPopUpText(pos, income, false);
	}
	
	/// <summary>
	/// Popups are scheduled with a delay of POPUP_DELAY * i, so they appear one after another, and
	/// the sign is '+' for income and '-' otherwise. With no_plus the first space-separated word of
	/// popup_text is dropped: "12 wood" becomes "+ wood", while a single-word text is kept whole.
	/// </summary>
	public void ShowPopUpText(Vector2 pos, bool income, bool no_plus)
	{
		List<GameResDescription> l = GetResourcesDescription();		
		int res_count = l.Count;
		
		// The factory takes text and position as parameters, so each timer callback keeps its own
		// values.
		Func<string, float, float, bool, Action> fa = (tt, xx, yy, iin) =>
		{
			return () =>
			{
				PopupText.DrawPopUp(tt, xx, yy, iin);
			};
		};
		
		for (int i = 0; i < res_count; ++i)
		{
			var g = l[i];
			var st = new StringBuilder();
			if (no_plus) {
				st.Append(income ? "+" : "-");
				var strs = g.popup_text.Split(' ');
				if (strs.Length > 1) {
					for (var j = 1; j < strs.Length; ++j) {
						st.Append(" ").Append(strs[j]);
					}
				} else {
					st.Append(strs[0]);
				}
			} else {
				st.Append(income ? "+" : "-").Append(g.popup_text);
			}
			GJTimer.AddTimer(PopupText.POPUP_DELAY * i, fa(st.ToString(), pos.x, pos.y, income));
		}
	}

	public void DrawOnItemInfo(GJGUIScene dlg, Action close_func)
	{
		DrawOnItemInfo(dlg, close_func, false);
	}
	/// <summary>
	/// Slots are addressed by description index, so the first description uses info_1. Only item
	/// descriptions whose game item has hints or a nonzero find_coid get a visible info element,
	/// and with only_need set any entry with nothing missing is skipped. The info element and any
	/// icon, icon_ and b_res_i_ element with the same index, plus ord_icon, then open ShowInfo for
	/// that item.
	/// </summary>
	public void DrawOnItemInfo(GJGUIScene dlg, Action close_func, bool only_need)
	{	
		List<GameResDescription> l = GetResourcesDescription();
		Func<int, Action> fa = (ii) =>
		{
			return () =>
			{
				ShowInfo(ii, close_func);
			};
		};
		for (int i = 0; i < l.Count; i++)
		{
			if (!dlg.IsElementPresent("info_"+(i+1)))
			{
				Debug.LogWarning("No element info_"+(i+1));
				continue;
			}
			GameResDescription g = l[i];
			if (g.need_more == 0 && only_need) continue;
			if (g.type != GameResDescription.T_ITEM) continue;
			GameItem gi = MainGame.game_data.GetItem(g.item_id);
			if (gi == null)
			{
				Debug.LogError("Item not found");
				continue;
			}
			bool have_hint = false;
			if (gi.hints != null && gi.hints.Count > 0)
				have_hint = true;
			if (gi.find_coid != 0) 
				have_hint = true;
			if (!have_hint) continue;
			dlg.GetElementByName("info_"+(i+1)).visible = true;
			dlg.AddListener("info_"+(i+1), fa(g.item_id));
			if (dlg.IsElementPresent("icon"+(i+1)))
				dlg.AddListener("icon"+(i+1), fa(g.item_id));
			if (dlg.IsElementPresent("icon_"+(i+1)))
				dlg.AddListener("icon_"+(i+1), fa(g.item_id));
			if (dlg.IsElementPresent("b_res_i_"+(i+1)))
				dlg.AddListener("b_res_i_"+(i+1), fa(g.item_id));
			if (dlg.IsElementPresent("ord_icon"))
				dlg.AddListener("ord_icon", fa(g.item_id));
        }
    }

	/// <summary>
	/// Calls on_close only when ShowHintCO returns true and on_close is set.
	/// </summary>
	public static void ShowInfo(int item_id, Action on_close)
	{
		Debug.LogWarning("Show info  " + item_id);
		GameItem gi = MainGame.game_data.GetItem(item_id);
		if (gi == null)
		{
			Debug.LogError("Item not found, id = " + item_id);
			return;
		}
        if (gi.ShowHintCO() && on_close != null)
		{		
			on_close();
		}
	}
	
	/// <summary>
	/// Keeps iback_1's horizontal spacing from before the last DrawOnDialog so that
	/// RestoreDrawOnDialog can put it back after centering.
	/// </summary>
	int _dlg_drawn_initial_x = 0;
	
	public int DrawOnDialog(GJGUIScene dlg, bool draw_cur_res, bool center_align, int icons_num)
	{
		return this.DrawOnDialog(dlg, draw_cur_res, center_align, icons_num, null);
	}
	
	/// <summary>
	/// Descriptions come from this bundle, plus friend entries from co's current build phase.
	/// Elements icon_n, n_n and iback_n, and name_n when name_1 exists, are looked up for n =
	/// 1..icons_num; icons_num must be at least 1, because backs[0] is read.
	/// </summary>
	public int DrawOnDialog(GJGUIScene dlg, bool draw_cur_res, bool center_align, int icons_num, CityObject co)
	{
		List<GameResDescription> l = GetResourcesDescription();
		
		if (co != null)
		{
			CityObjectPhase cop = co.GetCurBuildPhase();
			if (cop != null)
			{
				cop.AddFriendToResDescription(l);
			}
		}		
				
		List<GJGUIElement> icons = new List<GJGUIElement>();
		List<GJGUIElement> numbers = new List<GJGUIElement>();
		List<GJGUIElement> names = new List<GJGUIElement>();
		List<GJGUIElement> backs = new List<GJGUIElement>();
		
		bool res_have_name = true;
		if (!dlg.IsElementPresent("name_1"))
		{
			res_have_name = false;
		}

		for (int i = 1; i <= icons_num; ++i)
		{
			icons.Add(dlg.GetElementByName("icon_" + i));
			numbers.Add(dlg.GetElementByName("n_" + i));
			if (res_have_name)
				names.Add(dlg.GetElementByName("name_" + i));
			backs.Add(dlg.GetElementByName("iback_" + i));
		}

		_dlg_drawn_initial_x = (int)backs[0].spacing_hor;
		for (int i = 0; i < l.Count; ++i)
		{
			bool draw_icon = true;
			// At most three descriptions are drawn whatever icons_num is, yet the returned value
			// still counts all of them.
			if (i >= 3) 
			{
				Debug.LogError("GameRes count : " + l.Count);
				break;
			}

			icons[i].visible = true;
			numbers[i].visible = true;
			backs[i].visible = true;
			
			
			// Friend slot i shows as appointed when co has at least i + 1 approved friends: it
			// gets a placeholder sprite, a picture load kept in icon_loaders, and a name key
			// chosen by whether the friend id equals "maskot".
			if (l[i].type == GameResDescription.T_FRIENDS)
			{
				if ((co != null) && (co.approved_friends.count >= i + 1))
				{
					numbers[i].SetText(GJL.L("APPOINTED"));
					icons[i].SetSprite("Invite_none");
					draw_icon = false;
					
					FacebookFriend fb_t = FacebookFriends.FindFriendByID(co.approved_friends.friends_id[i]);
					if (fb_t != null)
					{
						Debug.Log("Loading icon for id = " + co.approved_friends.friends_id[i]);
						icon_loaders.Add(WWWIconLoader.Create(fb_t.pic_url, icons[i], null, 0f));
					}
					
					if (co.approved_friends.friends_id[i]=="maskot")
						l[i].name = "F_MASKOT";
					else 
						l[i].name = "F_FRIEND";
				}
				else 
				{
					// Shows "cur / need" with cur capped at need: cur 7 and need 5 give "5 / 5",
					// cur 3 gives "3 / 5", and without draw_cur_res the text is just "5".
					numbers[i].SetText((draw_cur_res ? (l[i].cur_amount > l[i].need_amount ? l[i].need_amount : l[i].cur_amount) + " / " : string.Empty) + l[i].need_amount);
				}
			}
			else 
			{
				numbers[i].SetText((draw_cur_res ? (l[i].cur_amount > l[i].need_amount ? l[i].need_amount : l[i].cur_amount) + " / " : string.Empty) + l[i].need_amount);
			}
	
			if (res_have_name)
			{
				names[i].visible = true;
				names[i].SetText(GJL.L(l[i].name));
			}

            if (draw_icon) icons[i].SetIcon(l[i]);
			
			// Icons take retina_factor as scale unless retina_drop is set.
			if (!MainGame.prefs.retina_drop)
			{
            	icons[i].scale = GlobalPrefs.retina_factor;	
			}
		}

		// Centering shifts the first back left by a fixed step for each extra entry, 80 per entry
		// on retina phones and 57 otherwise, with no shift for a single entry; other counts leave
		// the spacing as it was.
		if (center_align)
		{
			if (GlobalPrefs.retina_phone)
			{
				switch(l.Count)
				{
				case 3: 
					backs[0].spacing_hor = -160; break;
				case 2: 
					backs[0].spacing_hor = -80; break;
				case 1: 
					backs[0].spacing_hor = 0; break;
				}				
			}
			else
			{
				switch(l.Count)
				{
				case 3: 
					backs[0].spacing_hor = -114; break;
				case 2: 
					backs[0].spacing_hor = -57; break;
				case 1: 
					backs[0].spacing_hor = 0; break;				
				}
			}
		}
		
		// Hides the slots from l.Count up to icons_num, and UpdatePosition then applies the new
		// spacing and visibility.
		for (int i = l.Count; i < icons_num; ++i)
		{
			icons[i].visible = false;
			numbers[i].visible = false;
			if (res_have_name)
				names[i].visible = false;			
			backs[i].visible = false;
		}
		
		 dlg.UpdatePosition();
		

		
		return l.Count;
	}

	/// <summary>
	/// Defaults to centered drawing over three slots.
	/// </summary>
	public int DrawOnDialog(GJGUIScene dlg, bool draw_cur_res = false)
	{
		return DrawOnDialog(dlg, draw_cur_res, true);	
	}
	public int DrawOnDialog(GJGUIScene dlg, bool draw_cur_res, bool change_pos)
	{
		return DrawOnDialog(dlg, draw_cur_res, change_pos, 3);
	}
	
	/// <summary>
	/// Targets iback_1, the same element as backs[0]. The stored value is meaningful only after
	/// DrawOnDialog has run; before that it restores 0.
	/// </summary>
	public void RestoreDrawOnDialog(GJGUIScene dlg)
	{
		dlg.GetElementByName("iback_1").spacing_hor = _dlg_drawn_initial_x;		
		dlg.UpdatePosition();
    }

    /// <summary>
    /// Coins and cri are checked through their bonus-inclusive getters, and the rest through raw
    /// fields and _items, so item bonuses and the other bonuses don't count here.
    /// </summary>
    public bool IsResEmpty()
    {
        return this._amber == 0 &&
            this.coins == 0 &&
            this.cri == 0 &&
            this._food == 0 &&
            this._items.Count == 0 &&
            this._ore == 0 &&
            this._wood == 0 &&
            this._xp == 0;
    }
	
	public int DrawNeedLargeIconDialog(GJGUIScene dlg, string prefix) {
		return DrawNeedLargeIconDialog(dlg, prefix, true);
	}
	
	/// <summary>
	/// Looks at up to four descriptions (indices 0..3). With only_need, entries with nothing
	/// missing are skipped and the rest are packed into consecutive prefix i_/txt_ slots. Icons are
	/// dimmed to 0.35 alpha when the player holds none. Returns the next unused slot number, which
	/// is the drawn count plus one.
	/// </summary>
	public int DrawNeedLargeIconDialog(GJGUIScene dlg, string prefix, bool only_need)
	{
		List<GameResDescription> l = GetResourcesDescription();
		int elem_num = 1;
		for (int i = 0; i < l.Count; ++i)
		{
			if (i > 3) 
				break;
			if (l[i].need_more == 0 && only_need)
				continue;
			GJGUIElement icon = dlg.GetElementByName(prefix+"i_" + elem_num);
			GJGUIElement text = dlg.GetElementByName(prefix+"txt_" + elem_num);

			icon.visible = text.visible = true;
		    if (only_need)
			{
				text.SetText(l[i].need_more+"");
				icon.SetSprite(l[i].GetLargeIconName(), GJGUIEngine.atlas_dict);
			}
			else
			{
				text.SetText(l[i].need_amount+"");
				icon.SetSprite(l[i].GetLargeIconName(), GJGUIEngine.atlas_dict);
			}
			icon.spr.color = new Color(1f, 1f, 1f, l[i].cur_amount == 0 ? 0.35f : 1f);
			++elem_num;
		}
		return elem_num;
	}

    /// <summary>
    /// Writes cur_amount for the first four descriptions without skipping any, so the slot numbers
    /// match DrawNeedLargeIconDialog only when that call skipped nothing.
    /// </summary>
    public void DrawNeedLargeIconDialogCurAmount(GJGUIScene dlg, string prefix)
    {
        List<GameResDescription> l = GetResourcesDescription();
        int elem_num = 1;
        for (int i = 0; i < l.Count; ++i)
        {   
            if (i > 3)
                break;

            GJGUIElement text = dlg.GetElementByName(prefix + "txt_" + elem_num);
            text.visible = true;             
            text.SetText(l[i].cur_amount.ToString());            
            ++elem_num;
        }       
    }
	
	public int DrawNeedOnSmallIconDialog(GJGUIScene dlg, string prefix) {
		return DrawNeedOnSmallIconDialog(dlg, prefix, true);
	}
	
	/// <summary>
	/// Selects and packs entries like the large-icon variant. For item entries with only_need, the
	/// icon and text are hidden and the prefix item_/ic_ elements show the item name and "N item",
	/// so those elements must exist in that case. The need bundle built from need_more drives
	/// SetTextEnoughColor.
	/// </summary>
	public int DrawNeedOnSmallIconDialog(GJGUIScene dlg, string prefix, bool only_need)
	{
		List<GameResDescription> l = GetResourcesDescription();
		int elem_num = 1;
		for (int i = 0; i < l.Count; ++i)
		{
			if (i > 3) 
				break;
			if (l[i].need_more == 0 && only_need)
				continue;
			GJGUIElement icon = dlg.GetElementByName(prefix+"i_" + elem_num);
			GJGUIElement text = dlg.GetElementByName(prefix+"txt_" + elem_num);
			icon.visible = text.visible = true;
			GJGUIElement item_name = dlg.IsElementPresent(prefix+"item_" + elem_num) ? dlg.GetElementByName(prefix+"item_" + elem_num) : null;
			GJGUIElement item_label = dlg.IsElementPresent(prefix+"ic_" + elem_num) ? dlg.GetElementByName(prefix+"ic_" + elem_num) : null;
			
			GameRes need = l[i].ToGameRes(l[i].need_more);
			
			if(item_name != null)
				item_name.visible = item_label.visible = false;
		    if (only_need)
			{
				if (l[i].type == GameResDescription.T_ITEM)
				{
					icon.SetSprite(l[i].icon);
					icon.visible = text.visible = false;
					item_name.visible = item_label.visible = true;
					item_label.SetText(l[i].need_more + " " + GJL.L("item"));
					item_label.SetTextEnoughColor(need);
					item_name.SetText(GJL.L(MainGame.game_data.GetItem(l[i].item_id).name));
					// The minimalistic HUD uses a larger scale with a different offset than the
					// normal HUD.
					if (MainGame.prefs.minimalistic_hud)
					{
						icon.user_dy = 6;
						icon.user_dx = 7;
						icon.transform.localScale = new Vector3(0.45f, 0.45f, 1);
					}
					else
					{
						icon.user_dy = -2;
						icon.user_dx = -3;
						icon.transform.localScale = new Vector3(0.35f, 0.35f, 1);
					}
				}
				else
				{
					text.SetText(l[i].need_more + "");
					text.SetTextEnoughColor(need);
					icon.SetSprite(l[i].GetShopIconName());
					icon.user_dy = 0;
					icon.user_dx = 0;
					icon.transform.localScale = new Vector3(1, 1, 1);
				}
			}
			else
			{
				text.SetText(l[i].need_amount + "");
				text.SetTextEnoughColor(need);
				if (l[i].type == GameResDescription.T_ITEM)
				{
					icon.SetSprite(l[i].icon);
					if (MainGame.prefs.minimalistic_hud)
					{
						if (GlobalPrefs.retina_phone)
						{
							icon.user_dy = 6;
							icon.user_dx = 3;
							icon.transform.localScale = new Vector3(0.45f, 0.45f, 1);
						}
						else
						{
							icon.user_dy = 6;
							icon.user_dx = 7;
							icon.transform.localScale = new Vector3(0.45f, 0.45f, 1);
						}
					}
					else
					{
						icon.user_dy = -2;
						icon.user_dx = -3;
						icon.transform.localScale = new Vector3(0.35f, 0.35f, 1);
					}
				}
				else
				{
					icon.SetSprite(l[i].GetShopIconName());
					icon.user_dy = -1;
					icon.user_dx = 0;
					icon.transform.localScale = new Vector3(1, 1, 1);
				}
			}
			++elem_num;
		}
		
		return elem_num;
	}
	
	/// <summary>
	/// Sums buy_need_price over all descriptions, floors the total and raises it to at least 1,
	/// returning the result as a cri-only bundle. Example: 2.7 + 0.6 gives 3, and 0.4 or an empty
	/// list gives 1.
	/// </summary>
	public GameRes GetTotalBuyingPrice()
	{
		List<GameResDescription> l = GetResourcesDescription();
		
		float total_price = 0;
		foreach (GameResDescription d in l)
		{
			total_price += d.buy_need_price;
		}
		
		int c_e = (int)Mathf.Floor(total_price);
		if (c_e < 1) c_e = 1;
		
		return new GameRes(0, 0, 0, 0, 0, c_e);
	}

	/// <summary>
	/// Checks the whole list with IsEnough before subtracting any entry.
	/// </summary>
	public bool Substract(List<GameResDescription> substractors)
	{
		bool ret = IsEnough(substractors);
		if (!ret) return false;
		
		foreach (GameResDescription s in substractors)
		{
			Substract(s.ToGameRes());
		}
		return true;
	}
	
	/// <summary>
	/// Converts each description with ToGameRes and adds it in list order.
	/// </summary>
	public void Add(List<GameResDescription> adder)
	{
		foreach (GameResDescription a in adder)
		{
			Add(a.ToGameRes());
		}
	}
	
	// Check if resources can fit to storages, also count dropped resources
	public bool CanFitInStorage(Player player)
	{
		// Pending drops count toward the limit. Example: player food 80, this food 15, pending
		// drops 10 and capacity 100 give 105, which exceeds 100, so the result is false. Only
		// positive food, wood, ore and amber are checked.
		GameRes cap = player.GetCurStorageCapacity();
		bool ret = true;
		if (food > 0) ret = ret && !((player.food + food + DropObject.total_drops.food) > cap.food);
		if (wood > 0) ret = ret && !((player.wood + wood + DropObject.total_drops.wood) > cap.wood);
		if (ore > 0) ret = ret && !((player.ore + ore + DropObject.total_drops.ore) > cap.ore);
		if (amber > 0) ret = ret && !((player.amber + amber + DropObject.total_drops.amber) > cap.amber);
		
		return ret;
	}

	/// <summary>
	/// Passes this bundle to DropObject at the building's drop coordinates.
	/// </summary>
	public void ProcessDrop(CityObject drop_place)
	{
		Vector2 drop_coords = drop_place.GetDropCoords();
		DropObject.AddDrop (this, drop_coords.x, drop_coords.y);
	}
	
	public void ProcessDrop(CityObject drop_place, int bonus)
	{
		Vector2 drop_coords = drop_place.GetDropCoords();
		DropObject.AddDrop (this, bonus, drop_coords.x, drop_coords.y);
	}
	
	public void ProcessDrop(object drop_place)
	{
		ProcessDrop(drop_place as CityObject);
	}
	
	/// <summary>
	/// ProcessDrop() calls this with (0, 0), so that drop lands at the camera position divided by
	/// the zoom factor.
	/// </summary>
	public void ProcessDrop(float x, float y)
	{
		Vector3 v_pl = new Vector3(x, y) + Camera.main.transform.position / GJIsoEngine.GetZoomFactor();
		DropObject.AddDrop (this, v_pl.x, v_pl.y);
	}
	
	public void ProcessDrop()
	{
		ProcessDrop(0, 0);
	}
	
	// Processes drop far off screen (used to drop in map stats)
	public void ProcessDropInvisible()
	{
		this.ProcessDrop(-100500, 100500);
	}

	public static int ParseFromString(int n, string s, GameResBonus bonus)
	{
		return -1;
	}

	public static void ParseItemsBonusFromString(string s, GameResBonus bonus)
	{
		ParseItemsBonusFromString(s, bonus, false);
	}
	
	/// <summary>
	/// Entries are separated by ';' and written as "id-min,max:chance" or "id-min:chance", with
	/// chance in percent. Example: "7-1,3:25" gives item 7, range 1..3 and chance 0.25, and
	/// "7-2:50" gives min = max = 2 and chance 0.5. An empty s leaves the bonus unchanged.
	/// is_set_of and bonuses_str are set before parsing, so a malformed entry logs an error and
	/// returns with the earlier entries kept; int.Parse and float.Parse throw on non-numeric text.
	/// </summary>
	public static void ParseItemsBonusFromString(string s, GameResBonus bonus, bool is_set_of)
	{
		if (s.Length == 0) return;
		bonus.is_set_of = is_set_of;
		bonus.bonuses_str = s;
		string[] bonuses = s.Split(';');
		foreach (string _bonus in bonuses)
		{
			if (_bonus.Length == 0) continue;
			GameResVariation resb = new GameResVariation();
			
			string[] whole = _bonus.Split(':');
			if (whole.Length != 2)
			{
				Debug.LogError("Error parsing game res variation: " + s);
				return;
			}
			string[] vars = whole[0].Split('-');
			if (vars.Length != 2)
			{
				Debug.LogError("Error parsing game res variation: " + s);
				return;	
			}
			resb.item_id = int.Parse(vars[0]);
			string[] values = vars[1].Split(',');
			if (values.Length > 2)
			{
				Debug.LogError("Error parsing game res variation: " + s);
				return;	
			}
			resb.min = int.Parse(values[0]);
			if (values.Length == 1)
			{
				resb.max = resb.min;
			}
			else
			{
				resb.max = int.Parse(values[1]);
			}
			resb.chance = float.Parse(whole[1]) * 1.0f / 100.0f;
			bonus.bonuses.Add(resb);	
		}
		
		return;
	}

	/// <summary>
	/// Entries follow the order coins, cri, wood, amber, food, ore, xp and then items, and the
	/// dialog slots follow it too. Any nonzero amount, negatives included, gets an entry, with
	/// cur_amount taken from MainGame.player or 0. Items are listed only while a player exists,
	/// with current counts read from the player's resources.
	/// </summary>
	public List<GameResDescription> GetResourcesDescription()
	{
		List<GameResDescription> ret = new List<GameResDescription>();
		
		GameResDescription grd;
		
		if (coins != 0) 
		{
			grd = new GameResDescription(GameResDescription.T_COINS);
			grd.need_amount = coins;
			grd.cur_amount = MainGame.player == null ? 0 : MainGame.player.coins;
			ret.Add(grd);
		}
		if (cri != 0) 
		{
			grd = new GameResDescription(GameResDescription.T_CRI);
			grd.need_amount = cri;
			grd.cur_amount = MainGame.player == null ? 0 : MainGame.player.cri;
			ret.Add(grd);
		}
		if (wood != 0) 
		{
			grd = new GameResDescription(GameResDescription.T_WOOD);
			grd.need_amount = wood;
			grd.cur_amount = MainGame.player == null ? 0 : MainGame.player.wood;
			ret.Add(grd);
		}
		if (amber != 0) 
		{
			grd = new GameResDescription(GameResDescription.T_AMBER);
			grd.need_amount = amber;
			grd.cur_amount = MainGame.player == null ? 0 : MainGame.player.amber;
			ret.Add(grd);
		}
		if (food != 0) 
		{
			grd = new GameResDescription(GameResDescription.T_FOOD);
			grd.need_amount = food;
			grd.cur_amount = MainGame.player == null ? 0 : MainGame.player.food;
			ret.Add(grd);
		}
		if (ore != 0) 
		{
			grd = new GameResDescription(GameResDescription.T_ORE);
			grd.need_amount = ore;
			grd.cur_amount = MainGame.player == null ? 0 : MainGame.player.ore;
			ret.Add(grd);
		}
		if (xp != 0) 
		{
			grd = new GameResDescription(GameResDescription.T_XP);
			grd.need_amount = xp;
			grd.cur_amount = MainGame.player == null ? 0 : MainGame.player.xp;
			ret.Add(grd);
		}
		
		if (MainGame.player != null)
		{
			List<ItemsCount> l = items;
			foreach (ItemsCount ci in l)
			{
				grd = new GameResDescription(ci.item.id, ci.count);
				grd.cur_amount = MainGame.player.resources.GetItemsCount(ci.item.id);
				ret.Add(grd);		
			}
		}
		
		return ret;
	}

	/// <summary>
	/// A '#' section becomes a plain item bonus; failing that, an '@' section becomes a set-of
	/// bonus, and '#' wins when both appear. Item entries are ';'-separated, and commas become '^'
	/// before each entry goes to ItemsCount.FromGJCode. An entry whose parse throws shows an error
	/// window but is still added, and any other failure shows the window and is rethrown wrapped in
	/// a new Exception.
	/// </summary>
	public void ParseItemsDropFromString(string s_inp)
	{
		try
		{
			string[] s_split = s_inp.Split('#');
			string[] bonus = s_split[0].Split('@');
			string s = bonus[0];
			s = s.Replace(",", "^");
			string[] strs = s.Split(';');
			foreach (string s_i in strs)
			{
				if (s_i.Length == 0) continue;
				
				ItemsCount itc = new ItemsCount();
				try
				{
					itc.FromGJCode(s_i);
				}
				catch (Exception e)
				{
					Debug.LogError("Error parsing " + s_inp + ", s_i = " + s_i + "\n"
						+ e);
					// Show pop_up with error message
					new SimpleWindow(GJL.L("REFCODE_ERROR_HDR "), 
						GJL.L("REFCODE_ERROR_TXT"),
						"OK", (Action<SimpleWindow>)null, false, true);
				}
				// Items are added before the bonus text is parsed.
				items.Add(itc);
			}
			if (s_split.Length > 1)
			{
				ParseItemsBonusFromString(s_split[1], this._item_bonus);
			}
			else if (bonus.Length > 1)
			{
				ParseItemsBonusFromString(bonus[1], this._item_bonus, true);
			}
			
		}
		catch (Exception e)
		{
			Debug.LogError("Error parsing " + s_inp + "\n" + e);
			// Show pop_up with error message
			new SimpleWindow(GJL.L("REFCODE_ERROR_HDR "), 
				GJL.L("REFCODE_ERROR_TXT"),
				"OK", (Action<SimpleWindow>)null, false, true);
			throw new Exception("Error parsing " + s_inp + "\n" + e);
		}
	}
	/// <summary>
	/// Holds the friend-picture loaders started by DrawOnDialog.
	/// </summary>
	protected List<WWWIconLoader> icon_loaders = new List<WWWIconLoader>();
}
