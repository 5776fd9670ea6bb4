/*
 * Describes an inventory or shop item and carries out its use. Ids at or above ID_CITY_OBJECT
 * stand for city objects: the id constructor fills such an item from city object data, and using
 * one enters inventory building. UseItem either spends items through the player, with OnUseItem as
 * the callback, or calls OnUseItem directly. OnUseItem drops income, updates the inventory dialog,
 * runs a script or a quest check and marks the player dirty. ItemsCount pairs an item id with a
 * count, writes and reads both as caret-separated text and resolves the item lazily.
 */
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;

[System.Serializable]
public class GameItem
{
	public GameItem()
	{
	}
	
	/// <summary>
	/// Below ID_CITY_OBJECT only the id is set. A city object id such as 10003 gets group 4,
	/// TYPE_BUILD, the name of city object data 3 and the icon of the item stored under the full
	/// id. If that data is missing, only an error is logged.
	/// </summary>
	public GameItem(int id)
	{
		_id = id;
		if(id >= ID_CITY_OBJECT)
		{
			group = 4;
			type = TYPE_BUILD;
			
			CityObjectData cod_item = MainGame.game_data.GetCOD(id % ID_CITY_OBJECT);
			if(cod_item == null)
			{
				Debug.LogError("GetCOD(" + id % ID_CITY_OBJECT + ") is null for item id = " + id);
			}
			else {
				_name = cod_item.all_name;
				
				GameItem co_item = MainGame.game_data._GetItem_ItemAnyway(id);
				if(co_item != null)
				{
					_icon = co_item._icon;
				}
			}
		}
	}
	
	public string icon
	{
		// Without an icon the name is built from the id, so item 42 yields "item_42".
		get { return string.IsNullOrEmpty(_icon) ? "item_" + id : _icon; }
	}
	
	
	///Типы вещей
	public const int TYPE_DROP_RES = 0;//выкидывает res за items_count штук, например сундук.
	public const int TYPE_JUST_USE = 1;//выкидывает res за items_count штук и удаляется, например фонарик.
	//выкидывает именно то что res, ибо он фиксирован.
	
	public const int TYPE_DONT_SPEND = 2;//не тратит, применяется где хочет, например склеивалка.

	public const int TYPE_BUILD = 3;//требуется нажать на постройку
	public const int TYPE_DONT_USE = 4;//нельзя использовать и отображается только в инвентаре
	public const int TYPE_AUTO_USE_AND_RES = 5;//срабатывает само и выкидывает use_income

	///Тут стоимость покупки в ресурсах.
	[SerializeField]
	public GameRes buy_res;
	///Сколько нужно купить нажатий, например, для сундуков большое число
	[SerializeField]
	public  int min_buy_count;
	///Сколько штук выкидывает сундук
	[SerializeField]
	public  GameRes use_income;
	///группа вещей для сортировки в магазине и инвентаре
	[SerializeField]
	public int group;
	///видимость для магазина и инвентаря
	public const int INVIS_VISIBLE = 0;
	public const int INVIS_DROP = 1;
	public const int INVIS_INVENTORY = 2;
	[SerializeField]
	public int invisibility;
	///Тип вещи
	[SerializeField]
	public int type;
	///после использования не выкидывает из инвентаря.
	[SerializeField]
	public bool leave_inventory;
	/// Продажа неиспользуемой вещи за монеты.
	[SerializeField]
	public int sell_coins = -1;
	///id скрипта при запуске от использования
	[SerializeField]
	public int script_id = -1;
	///id скрипта при запуске от таймера
	[SerializeField]
	public int script_timer_id = -1;
	///начать квест после использования.
	[SerializeField]
	public int start_quest = -1;
	///где поискать вещь, для подсказки
	[SerializeField]
	public int find_coid;
	[SerializeField]
	public int find_coid2;
	[SerializeField]
	public int find_coid3;
	[SerializeField]
	public bool is_collectable;
	
	///хинты в квест-подсказке
	public List<QuestObjectiveHint> hints = new List<QuestObjectiveHint>();

	/// <summary>
	/// The remainder by this value is the city object data id, and the quotient minus one is the
	/// build phase, so 20005 means object 5 in phase 1.
	/// </summary>
	public const int ID_CITY_OBJECT = 10000;
	///Сколько использовать штук за раз.
	[SerializeField]
	public int pack_use;

	///время уничтожения вещи после использования. -1 не истекает
	[SerializeField]
	public int life_time = -1;
	
	[SerializeField] public int _id;
	[SerializeField] public string _name;
	[SerializeField] public string _icon=string.Empty;
	
	public int id {get{return _id;}}
	public string name {get{return _name;}}
	

	public bool usable {get { return type != TYPE_DONT_USE; }}

	/// <summary>
	/// Consuming types spend pack_use items (at least one) through SpendRes, with OnUseItem as the
	/// callback. Non-consuming types call OnUseItem at once, dropping at (0, 0). TYPE_DONT_USE does
	/// nothing unless it can be sold.
	/// </summary>
	public void UseItem()
	{
		switch (type)
		{
		case TYPE_DROP_RES:
		case TYPE_JUST_USE:
                int _count = pack_use > 1 ? pack_use : 1;//базовая величина - 1. могут быть исключени
			MainGame.player.SpendRes(null,new GameRes(id,_count),OnUseItem);
			break;
		case TYPE_DONT_SPEND:
		case TYPE_BUILD:
		case TYPE_AUTO_USE_AND_RES:
			OnUseItem();
			break;
		case TYPE_DONT_USE:
			break;
		}

		// Если вещь нельзя использовать но можно продать. продаем
		if (!usable && sell_coins > 0) {
			GameRes res_to_sell = new GameRes ( sell_coins, 0, 0, 0, 0, 0 );
			// The flag is raised before spending so that OnUseItem, reached as the spend callback,
			// redraws the inventory instead of closing it and clears the flag. One item is spent,
			// and the coin drop takes sell_coins in the first GameRes slot.
			InventoryDialog.isSellingItem = true;
			MainGame.player.SpendRes (null, new GameRes (id, 1), OnUseItem);
			res_to_sell.ProcessDrop();
		}

		MainGame.player.SetDirty();
	}
	
	/// <summary>
	/// Any type other than TYPE_AUTO_USE_AND_RES only logs an error. Otherwise the coordinates
	/// place the use_income drop.
	/// </summary>
	public void AutoUseItem(float drop_x, float drop_y)
	{
		if(type != TYPE_AUTO_USE_AND_RES)
		{
			Debug.LogError("Autouse can be called only for autousable items! Item = " + id);
			return;
		}

		OnUseItem(drop_x, drop_y);
	}

	void OnUseItem()
	{
		OnUseItem(0, 0);
	}

	/// <summary>
	/// Income drops only for TYPE_DROP_RES and TYPE_AUTO_USE_AND_RES. Either the script runs or the
	/// use-item quest objective is checked here, never both.
	/// </summary>
	void OnUseItem(float drop_x, float drop_y)
	{
		if(id >= ID_CITY_OBJECT)
		{
			MainGame.SetGlobalState(MainGame.GSTATE_INV_BUILDING);
			MainGame.build_from_inventory = true;

			MainGame.instance.BuildCO(id % ID_CITY_OBJECT);
			// The state is set again after BuildCO, so it is GSTATE_INV_BUILDING once the call
			// returns.
			MainGame.SetGlobalState(MainGame.GSTATE_INV_BUILDING);
			// Integer division gives the phase: 20005 gives 2 - 1 = 1, and 10005 gives phase 0.
			MainGame.build_from_inv_phase = Mathf.FloorToInt(id/ID_CITY_OBJECT - 1);
		}

		if(type == TYPE_DROP_RES || type == TYPE_AUTO_USE_AND_RES)
		{
			use_income.ProcessDrop(drop_x, drop_y);
		}

		// The dialog closes only when the item leaves the inventory, the dialog exists and nothing
		// is being sold. Otherwise it redraws with the player's current count and resets the
		// selling flag, which also happens when no dialog exists.
		if(!leave_inventory && InventoryDialog.me != null	&& !InventoryDialog.isSellingItem)
		{
			InventoryDialog.CloseInventory();
		}
		else {
			InventoryDialog.Redraw(_id, MainGame.player.resources.GetItems(_id));	
			InventoryDialog.isSellingItem = false;
		}
		if(script_id != -1)
		{
			GameScriptEngine.ExecuteScriptByID(script_id).check_item_use_after_end = id;
		}
		else {
			MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_USE_ITEM, id);
		}
		if(start_quest != -1)
		{
			MainGame.player.GiveQuestID(start_quest);
		}

		MainGame.player.SetDirty();
	}
	
	/// <summary>
	/// Returns whether a target was shown. Quest hints come first; failing those, find_coid,
	/// find_coid2 and find_coid3 are tried in order. With no hints and find_coid 0, it returns
	/// false.
	/// </summary>
	public bool ShowHintCO()
	{
		Debug.LogWarning("ShowHintCO item = " + id);
		if(hints != null && hints.Count > 0)
		{
			Debug.LogWarning("ShowInfo no hints, hints.Count " + hints.Count);
			QFind.OnHelp(null, hints, new List<int>());
			return true;
		}
		else if(find_coid != 0)
		{
			CityObject co = GameGUI.ShowTutorialArrowOnCOID(find_coid);
			if(co == null) co = GameGUI.ShowTutorialArrowOnCOID(find_coid2);
			if(co == null) co = GameGUI.ShowTutorialArrowOnCOID(find_coid3);
			// When no target is found, dialogs other than the shop are closed, the arrow is tried
			// on find_coid once more, and false is returned.
			if(co == null)
			{
				Debug.LogWarning("ShowInfo shop");
				if(CraftWindow.me != null && CraftWindow.visible)
				{
					CraftWindow.me.DoClose();
				}
				if(QuestDialog.me != null && QuestDialog.dlg_visible)
				{
					QuestDialog.me.DoClose();
				}
				if(BuildCOWindow.me != null)
				{
					BuildCOWindow.me.DoClose();
				}
				if(CollectionsDialog.me != null)
				{
					CollectionsDialog.me.CloseKeepArrow();
				}
				if(MarketDialog.me != null)
				{
					MarketDialog.me.Close();
				}
				if(LeaderboardDialog.me != null)
				{
					LeaderboardDialog.me.Close();
				}
				if(SideFairyBubble.me != null)
				{
					SideFairyBubble.CloseAny();
				}

				GameGUI.ShowTutorialArrowOnCOID(find_coid);//try to show arrow anyway
				return false;
			}
			else
			{
				if(GameShop.me != null) GameShop.me.CloseShop();
				if(CraftWindow.me != null && CraftWindow.visible)
				{
					CraftWindow.me.DoClose();
				}
				if(QuestDialog.me != null && QuestDialog.dlg_visible)
				{
					QuestDialog.me.DoClose();
				}
				if(BuildCOWindow.me != null)
				{
					BuildCOWindow.me.DoClose();
				}
				if(CollectionsDialog.me != null)
				{
					CollectionsDialog.me.CloseKeepArrow();
				}
				if(MarketDialog.me != null)
				{
					MarketDialog.me.Close();
				}
				if(LeaderboardDialog.me != null)
				{
					LeaderboardDialog.me.Close();
				}
				if(SideFairyBubble.me != null)
				{
					SideFairyBubble.CloseAny();
				}

				co.ScrollMapToMe();
				co.ShowTutorialArrow();
				return true;
			}
		}
		else {
			Debug.LogWarning("ShowInfo no hint_co, item id = " + id);
		}
		return false;
	}
}

[System.Serializable]
public class ItemsCount
{
	[SerializeField] int _item_id;
	[SerializeField] int _count;

	/// <summary>
	/// Not serialized, so GetItem resolves it again after loading.
	/// </summary>
	[System.NonSerialized] GameItem _item;

	public string icon_name
	{
		get { return item.icon; }
	}
	
	public ItemsCount()
	{}
	
	public ItemsCount(int item, int count)
	{
		_item_id = item;
		_count = count;
	}

	/// <summary>
	/// Item 42 with count 3 is written as "42^3", the form FromGJCode reads.
	/// </summary>
	public void ToGJCode(StringBuilder sb)
	{
		sb.Append(_item_id).Append("^").Append(_count);
	}

	public int count
	{
		get{ return _count;  }
		set{ _count = value; }
	}

	/// <summary>
	/// Parts after the second are ignored. A bad number logs and returns false, but an id parsed
	/// first is kept, so "7^x" sets _item_id to 7.
	/// </summary>
	public bool FromGJCode(string input)
	{
		string[] param = input.Split('^');
		if(param.Length < 2)
		{
			Debug.LogError("Error parsing ItemsCount: " + input + ", no count parameter");
			return false;
		}
		try
		{
			_item_id = int.Parse(param[0]);
			_count = int.Parse(param[1]);
		}
		catch(Exception ex)
		{
			Debug.LogError(ex);
			Debug.LogError("Error parsing ItemsCount: " + input);
			return false;
		}
		return true;
	}

	public int getItemId(){
		return _item_id;
	}

	public int getCount(){
		return _count;
	}

	/// <summary>
	/// A cached item with id 0 counts as unresolved. City object ids get a new GameItem built from
	/// city data; other ids come from game_data.
	/// </summary>
	public GameItem GetItem()
	{
		if(_item == null || _item.id == 0)
		{
			if(_item_id >= GameItem.ID_CITY_OBJECT)
			{
				_item = new GameItem(_item_id);
			}
			else
			{
				_item = MainGame.game_data.GetItem(_item_id);
			}			
		}

		return _item;
	}
	
	public GameItem item
	{
		get{ return GetItem(); }
	}
}
