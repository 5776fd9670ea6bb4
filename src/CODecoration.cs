/*
 * City object type for decorations. It reports its radius and profit bonus from its data. On every
 * charm change it clears linked_object and passes each of the map's house, farm, product and
 * population-house collections to the map's AddOrRemoveObjLinkedToDecor.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class CODecoration : CityObject {
	public List<CityObject> linked_object = new List<CityObject>();

	public CODecoration() : base() {
		// All three constructors set the same type and the same three GE types after the base
		// constructor has run.
		co_type = T_DECOR;
		List<int> g_types = new List<int>();
		g_types.Add(6);
		g_types.Add(4);
		g_types.Add(5);
		InitGETypes(g_types);
	}
	
	public CODecoration(int id, Dictionary<string,object> table) : base(id, table) {
		co_type = T_DECOR;
		List<int> g_types = new List<int>();
		g_types.Add(6);
		g_types.Add(4);
		g_types.Add(5);
		InitGETypes(g_types);
	}
	
	public CODecoration(int id, System.IO.BinaryReader reader, ushort version) : base(id, reader, version) {
		co_type = T_DECOR;
		List<int> g_types = new List<int>();
		g_types.Add(6);
		g_types.Add(4);
		g_types.Add(5);
		InitGETypes(g_types);
	}
	
	public int radius {
		get {
			return data.decor_rad;
		}
	}
	
	public int bonus {
		get {
			return data.decor_profit;
		}
	}
	
	public void ShowLinkedObjBonus(){
		// Labels each linked object with its own income bonus, e.g. a bonus of 15 shows as +15%.
		foreach (CityObject c in linked_object)
			c.SetText("+"+c.income_bonus+"%");
	}
	
	public override void ToObjGJCode(StringBuilder sb){
		// Serializes as the single character 1; FromObjGJCode accepts any input without reading
		// it.
		sb.Append("1");
	}
	
	public void OnDecorChange(){
		Debug.Log ("OnDecorChange  "+linked_object.Count+"charm = "+is_charmed );
		PlayerMap map = MainGame.player.GetCurrentMap();
		// Cleared before the map calls, so entries from the previous change never carry over.
		linked_object.Clear();
		if (is_charmed) {
			//changing bonus of linked FARM,PRODUCT, POP_HOUSE and HOUSE objects
			map.AddOrRemoveObjLinkedToDecor(this, map.map_house, 0);
			map.AddOrRemoveObjLinkedToDecor(this, map.map_farm, 0);
			map.AddOrRemoveObjLinkedToDecor(this, map.map_product, 0);
			map.AddOrRemoveObjLinkedToDecor(this, map.map_pophouse, 0);
			// The charmed branch passes 0 for the four map collections and then -1 with
			// linked_object itself; the uncharmed branch passes 1 and skips the list.
			map.AddOrRemoveObjLinkedToDecor(this, linked_object, -1, true);
		}else{
		    map.AddOrRemoveObjLinkedToDecor(this, map.map_house, 1);
			map.AddOrRemoveObjLinkedToDecor(this, map.map_farm, 1);
			map.AddOrRemoveObjLinkedToDecor(this, map.map_product, 1);
			map.AddOrRemoveObjLinkedToDecor(this, map.map_pophouse, 1);
		}
		map.HideAllBonus();
	}
	
	public override void Charm() {
		// The flag is set before OnDecorChange because that method branches on it.
		is_charmed = true;
		OnDecorChange();
		
		SetCharmedEffect(true);
	}
	
	public override bool FromObjGJCode(string s, Player from) {
		return true;
	}
}
