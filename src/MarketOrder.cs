/*
 * Holds one market order (order id, reward id, count, optional timer) and converts it to and from
 * a key/value table, a flag-byte binary record and a caret-separated string. GetNewOrderFromCo
 * rolls a new order from the market's lists, MakeOrder pays it out and starts the timer, and
 * GetRefreshTime counts down and re-rolls the order when it expires. The order and rew properties
 * load game data by id on first use, and only GetNewOrder replaces those cached values.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using NorteNia.Utilities;

public class MarketOrder {
	
	public bool choose_item_you_have;

	/// <summary>
	/// -1 marks an empty order; MakeEmptyOrder sets it and GetNewOrderFromCo tests for it.
	/// </summary>
	public int order_id;
	public int rew_id;
	public int count;
	public int ref_time;

	/// <summary>
	/// -1 means no timer, and the table and binary forms then leave the timer out.
	/// </summary>
	public int timer = -1;

	public bool need_redraw;
	
	private MarketOrderPrice _order = null;
	private MarketOrderRew _rew = null;
	
	public MarketOrder() {}
	
	/// <summary>
	/// Short keys win over long ones, and "chit" or "ch" equal to 1 sets the flag.
	/// </summary>
	public MarketOrder(Dictionary<string,object> table) {
		if(table.ContainsKey("i")) {
			order_id = table.GetInt("i",order_id);
		} else {
			order_id = table.GetInt("oid",order_id);
		}
		
		choose_item_you_have = table.GetInt("chit") == 1 || table.GetInt("ch") == 1;
		
		if(table.ContainsKey("r")) {
			rew_id = table.GetInt("r");
		} else {
			rew_id = table.GetInt("rid");
		}
		
		count = table.GetInt("c");
		if(table.ContainsKey("s")) {
			timer = table.GetInt("s") *1000; // переводим в миллисекунды.
		} else {
			timer = table.GetInt("t",timer);
		}
	}
	
	/// <summary>
	/// The layout, which ToBinary writes in the same order, is three Int32s, then a flag byte (0x01
	/// for the choose flag, 0x02 for a timer), then the timer only when 0x02 is set.
	/// </summary>
	public MarketOrder(BinaryReader reader) {
		order_id 						= reader.ReadInt32();
		rew_id 							= reader.ReadInt32();
		count 							= reader.ReadInt32();
			
		byte flag = reader.ReadByte();
		
		choose_item_you_have 		= (flag & 0x01) != 0; 
		if((flag & 0x02) != 0) { // есть таймер
			timer 						= reader.ReadInt32();
		}
	}
	
	public MarketOrder(bool choose_item) {
		choose_item_you_have = choose_item;
	}
	
	public Dictionary<string,object> ToEncode() {
		var table = new Dictionary<string,object>();
		table.Add("i",order_id);
		if(choose_item_you_have)
			table.Add("ch",1);
		
		table.Add("r",rew_id);
		table.Add("c",count);
		
		// This is integer division, so a timer of 30500 goes out as 30 and reads back as 30000.
		if(timer != -1)
			table.Add("s",timer/1000);// Сервер принимает их в секундах
		
		return table;
	}
	
	public void ToBinary(BinaryWriter writer) {
		writer.Write(order_id);
		writer.Write(rew_id);
		writer.Write(count);
		
		byte flag = 0;
		if(choose_item_you_have)
			flag |= 0x01;
		if(timer != -1)
			flag |= 0x02;
		
		writer.Write(flag);
		
		if(timer != -1) {
			writer.Write(timer);
		}
	}
	// i^ch^r^c^t
	public void ToObjGJCode(StringBuilder sb) {
		sb.Append(order_id); sb.Append("^");
		sb.Append(choose_item_you_have ? "1":"0"); sb.Append("^");
		sb.Append(rew_id); sb.Append("^");
		sb.Append(count); sb.Append("^");
		sb.Append(timer);
	}
	
	/// <summary>
	/// Adds rew.rew count times to a zero GameRes, so a count of 0 gives all zeros.
	/// </summary>
	public GameRes GetRealPrice() {
		GameRes price = new GameRes(0,0,0,0,0,0);
		
		for(int i=0;i<count;i++) {
			price.Add(rew.rew);
		}
		
		return price;
	}
	
	public GameRes GetRealOrder() {
		return new GameRes(order.item_id,count);
	}
	
	/// <summary>
	/// Processes the universal drop at once but shows its popup at (x, y) only 1.6 s later; two of
	/// the three quest checks are keyed by order_id.
	/// </summary>
	public void MakeOrder(int x, int y) {
		timer = GJCommon.current_timestamp;
		
		var price = GetRealPrice();
		price.SubstractToStorageCap(MainGame.player);
		MainGame.player.AddResOverCap(price);
		
		var uni_res = rew.universal_drop.GetUnidropItemAsRes();
		uni_res.ProcessDrop(); // Добавляем награду
		
		GJTimer.AddTimer(1.6f,() => {
			uni_res.ShowPopUpTextWithPlus(x,y);
		});
		
		// Проверяем ежедневные квесты
		MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_MARKET_ORDER);
		MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_MARKET_ORDER_DEF,order_id);
		MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_MARKET_ORDER_GARANT,order_id);
	}
	
	public void CheckOrderTime() {
	}
	
	public MarketOrderRew rew {
		get {
			if(_rew == null)
				_rew = MainGame.game_data.GetMarketReward(rew_id);
			
			return _rew;
		}
	}
	
	public MarketOrderPrice order {
		get {
			if(_order == null)
				_order = MainGame.game_data.GetMarketOrder(order_id);
			
			return _order;
		}
	}
	
	// Даем новый заказ
	public void GetNewOrder(List<MarketOrderPrice> order_prices, List<MarketOrderPrice> garant_prices = null) {
		if(garant_prices == null || garant_prices.Count == 0) {
			if(order_prices.Count == 0) {
				MakeEmptyOrder();
				return;
			}
			
			order_id = GetOrderIdByWeight(order_prices);
			
		} else {
			order_id = garant_prices[0].id;
			
			garant_prices.RemoveAt(0);
		}
		
		_order = MainGame.game_data.GetMarketOrder(order_id);
		
		int offset  = UnityEngine.Random.Range(0,order.counts.Count);
		count = order.counts[offset];
		
		rew_id = order.GetRndreward();
		_rew = MainGame.game_data.GetMarketReward(rew_id);
	}
	
	public int GetOrderIdByWeight(List<MarketOrderPrice> order_prices) {
		int max = 0;
		
		foreach(var order in order_prices) {
			max += order.weight;
		}
		
		// The int Range excludes the total. Weights 3 and 1: offset 0–2 picks the first id, 3 the
		// second.
		int offset = UnityEngine.Random.Range(0,max);
		
		max = 0;
		foreach(var order in order_prices) {
			max += order.weight;
			if(offset < max)
				return order.id;
		}
		
		// Reached when the weights sum to 0: Range(0, 0) gives 0 and no running total exceeds it.
		return order_prices[0].id;
	}
	
	public void MakeEmptyOrder() {
		order_id = -1;
		count = 0;
		rew_id = 0;
	}
	
	/// <summary>
	/// Falls back to the other list when the preferred one yields an empty order; only the draws
	/// from aval_order consume garant_orders.
	/// </summary>
	public void GetNewOrderFromCo(COMarket market) {
		market.FillAvalLists();
		
		if(choose_item_you_have) {
			GetNewOrder(market.aval_order_you_have,null);
			ref_time = market.data.market_local_time;
			
			if(order_id == -1) {
				GetNewOrder(market.aval_order,market.garant_orders);
				ref_time = market.data.market_local_time;
			}
			
		} else {
			GetNewOrder(market.aval_order,market.garant_orders);
			ref_time = market.data.market_local_time;
			
			if(order_id == -1) {
				GetNewOrder(market.aval_order_you_have,null);
				ref_time = market.data.market_local_time;
			}
		}
	}
	
	// Возвращает время до обновления заказа в секундах.
	// -1 означает прошло 24 часа
	public int GetRefreshTime() {
		if(timer == -1)
			return -1;
		
		// For example, ref_time 3600, timer 1000 and now 1600 leave 3000.
		int rest_time = ref_time - (GJCommon.current_timestamp - timer);
		
		// The timer is cleared even when no market dialog is open, so later calls return -1 until
		// MakeOrder sets it again.
		if(rest_time <= 0) {
			UnityEngine.Debug.Log("Rest time < 0");
			
			if(MarketDialog.me != null && MarketDialog.me.co != null) {
				GetNewOrderFromCo(MarketDialog.me.co);
				need_redraw = true;
			}
			
			
			timer = -1;
			return -1;
		}
		
		return rest_time;
	}
	
	public string AutoUpdateTimeHintListener() {
		int rest_time = GetRefreshTime();
		if(rest_time == -1)
			return "00:00";
			
		return GJL.L(GameGUI.FormatTime(rest_time));
	}

	/// <summary>
	/// Needs five caret-separated fields; the timer is read raw, unlike in the table form.
	/// </summary>
	public void FromObjGJCode(string s) {
		string[] data = s.Split('^');
		
		order_id = int.Parse(data[0]);
		choose_item_you_have = data[1] == "1";
		rew_id = int.Parse(data[2]);
		count = int.Parse(data[3]);
		timer = int.Parse(data[4]);
	}
}
