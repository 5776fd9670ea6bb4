/*
 * Rolls random loot for a source and either spawns it as drops or returns it as a resource bundle.
 * A UniversalDrop holds a fixed resource plus four item categories and any number of extra
 * category lists. Each category is rolled on its own through ProcessDropCategory, so one call
 * yields at most one item per category. Items whose trigger is set but off for the player are left
 * out of the roll. The CityObject overloads turn a world position into screen coordinates and then
 * hand off to the float overloads, which call PreprocessDrop.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
/*
 * Предмет выпадающий из универсального контейнера.
 * 
 */
[Serializable]
public class UniversalDrop {
	public GameRes res;
	public List<UniversalDropItem> ingr = new List<UniversalDropItem>();
	public List<UniversalDropItem> coll_items = new List<UniversalDropItem>();
	public List<UniversalDropItem> q_items = new List<UniversalDropItem>();
	public List<UniversalDropItem> items = new List<UniversalDropItem>();
    public List<SubUniversalDrop> var_items = new List<SubUniversalDrop>();
	
	public UniversalDrop() {
		
	}
	
	/// <summary>
	/// Rolls only the coll_items category; a miss returns an empty GameRes rather than null.
	/// </summary>
	public GameRes DropCollItem() {
		UniversalDropItem udi = ProcessDropCategory(coll_items);
		if (udi == null)
			return new GameRes();
		return udi.res;		
	}
	
	/// <summary>
	/// Picks one item by cumulative chance. r lies in [0, 1), and items are scanned in order,
	/// adding each chance until the running sum reaches r. Example: with chances 0.3 and 0.5 and r
	/// = 0.6, the sums are 0.3 then 0.8, so the second item is returned; r = 0.9 returns null
	/// because the sum stays below it.
	/// </summary>
	UniversalDropItem ProcessDropCategory(List<UniversalDropItem> cat) {
		float r = UnityEngine.Random.Range(0, 999999) / 1000000.0f;
		float sum = 0;
		Debug.Log("ProcessDropCategory("+cat.Count+" items in category)");
		foreach (UniversalDropItem udi in cat) {
			// A trigger of type -1 is cleared from the item for good, and the item then counts
			// normally; a real trigger that is off makes the item skip both the roll and the sum.
			if (udi.trigger != null) {
				// если триггер присутствует, но его тип равен -1
				if (udi.trigger.type == -1) {					
					// удаляем триггер, т.к. это был "пустой слот" триггера
					udi.trigger = null;
				} else {
					// если триггер существует, но сейчас он выключен	
					// то не считаем его, т.к. этот предмет до сих пор не выпадал
					if (!udi.real_trigger.is_on)
					continue;
				}
			}
			sum += udi.chance;
			Debug.Log("r="+r+", sum="+sum);
			if (r <= sum)
				return udi;
		}
		return null;
	}
	
	/*
	 * Получить все триггеры, которые присутствуют в этом выпадающем стафе
	 * ВАЖНО: получать необходимо ВСЕ триггеры из ВСЕХ категорий.
	 * 
	 */
	public List<GameTrigger> GetAllDropTriggers() {
		// Collects triggers category by category, including each non-null extra list, in the same
		// order PreprocessDrop rolls them.
		List<GameTrigger> tgs = new List<GameTrigger>();
		tgs.AddRange(GetTriggersList(ingr));
		tgs.AddRange(GetTriggersList(coll_items));
		tgs.AddRange(GetTriggersList(q_items));
		tgs.AddRange(GetTriggersList(items));
		foreach (SubUniversalDrop sub in var_items) {
            if (sub == null)
                continue;
			tgs.AddRange(GetTriggersList(sub.item));
		}
		return tgs;
	}
	/*
	 * Получить список триггеров, связанных с предметами списка
	 */
	List<GameTrigger> GetTriggersList(List<UniversalDropItem> list) {
		List<GameTrigger> tgs = new List<GameTrigger>();
		foreach (UniversalDropItem udi in list) {
			tgs.Add(udi.trigger);
		}			
		return tgs;
	}
	
	/*
	 * Обработать выпадение предмета: создать список ресурсов и сгенерировать дропы этих ресурсов
	 */
	public void ProcessDrop(CityObject drop_place) {
		// Projects the object's world position to screen space and divides it by cam_size_divider.
		// It then subtracts half the screen size minus the camera position divided by the zoom
		// factor, giving the point the float overload drops at.
		Vector2 screen_pt = Camera.main.WorldToScreenPoint(drop_place.abs_coord) / MainGame.prefs.cam_size_divider;
		Vector3 campos = Camera.main.transform.position;
		screen_pt -= new Vector2(GlobalPrefs.screen_width / 2, GlobalPrefs.screen_height / 2) - new Vector2(campos.x, campos.y) / GJIsoEngine.GetZoomFactor();
		ProcessDrop(screen_pt.x, screen_pt.y);
	}
	
	public void ProcessDrop(CityObject drop_place, int bonus) {
		Vector2 screen_pt = Camera.main.WorldToScreenPoint(drop_place.abs_coord) / MainGame.prefs.cam_size_divider;
		Vector3 campos = Camera.main.transform.position;
		screen_pt -= new Vector2(GlobalPrefs.screen_width / 2, GlobalPrefs.screen_height / 2) - new Vector2(campos.x, campos.y) / GJIsoEngine.GetZoomFactor();
		ProcessDrop(screen_pt.x, screen_pt.y, bonus);
	}
	
	
	
	public void ProcessDrop(float x, float y) {
		Debug.Log("ProcessDrop()");
		
		// Category rolls drop first and the fixed res is added afterwards, so res drops on every
		// call while category items depend on the rolls.
		PreprocessDrop(x,y);
		
		Debug.Log(""+res);
		DropObject.AddDrop(res, x, y);
	}
	
	void PreprocessDrop(float x, float y) {
		// Each category gets its own roll, so a hit in one never stops the others; every hit drops
		// the item's res.items at the same point.
		UniversalDropItem udi = ProcessDropCategory(ingr);
		if (udi != null) {
			Debug.Log("ingr");
			DropObject.AddDrop(udi.res.items, x, y);
		}
		udi = ProcessDropCategory(coll_items);
		if (udi != null) {
			Debug.Log("coll_items");
			DropObject.AddDrop(udi.res.items, x, y);
		}
		udi = ProcessDropCategory(q_items);
		if (udi != null) {
			Debug.Log("q_items");
			DropObject.AddDrop(udi.res.items, x, y);
		}
		udi = ProcessDropCategory(items);
		if (udi != null) {
			Debug.Log("items");
			DropObject.AddDrop(udi.res.items, x, y);
		}		
		foreach (SubUniversalDrop sub in var_items) {
            if (sub == null)
                continue;
			udi = ProcessDropCategory(sub.item);
			if (udi != null) {
				Debug.Log("list");
				DropObject.AddDrop(udi.res.items, x, y);
			}			
		}
	}
	
	/// <summary>
	/// Same as the two-argument form, but passes bonus along with the fixed res.
	/// </summary>
	public void ProcessDrop(float x, float y, int bonus) {
		Debug.Log("ProcessDrop()");
		
		PreprocessDrop(x,y);
		DropObject.AddDrop(res, bonus, x, y);
	}
	
	public void ProcessDropNoRes(CityObject drop_place) {
		Vector2 screen_pt = Camera.main.WorldToScreenPoint(drop_place.abs_coord) / MainGame.prefs.cam_size_divider;
		Vector3 campos = Camera.main.transform.position;
		screen_pt -= new Vector2(GlobalPrefs.screen_width / 2, GlobalPrefs.screen_height / 2) - new Vector2(campos.x, campos.y) / GJIsoEngine.GetZoomFactor();
		// The screen point is truncated to int here, unlike in the other CityObject overloads.
		ProcessDropNoRes((int)screen_pt.x, (int)screen_pt.y);
	}
	
	public void ProcessDropNoRes() {
		ProcessDropNoRes(0,0);
	}
	
	/// <summary>
	/// Drops only the category rolls; the fixed res is never dropped on this path.
	/// </summary>
	public void ProcessDropNoRes(int x, int y) {
		Debug.Log("ProcessDrop()");
		
		PreprocessDrop(x,y);
	}
	
	/// <summary>
	/// Rolls the same categories as PreprocessDrop but merges the hits into one GameRes instead of
	/// spawning drops. The fixed res field is not included, and each call rolls afresh.
	/// </summary>
	public GameRes GetUnidropItemAsRes() {
		GameRes res = new GameRes();
		
		UniversalDropItem udi = ProcessDropCategory(ingr);
		if (udi != null) {			
			res.Add(udi.res);
		}
		udi = ProcessDropCategory(coll_items);
		if (udi != null) {			
			res.Add(udi.res);
		}
		udi = ProcessDropCategory(q_items);
		if (udi != null) {			
			res.Add(udi.res);
		}
		udi = ProcessDropCategory(items);
		if (udi != null) {			
			res.Add(udi.res);
		}		
		foreach (SubUniversalDrop sub in var_items) {
            if (sub == null)
                continue;
			udi = ProcessDropCategory(sub.item);
			if (udi != null) {				
				res.Add(udi.res);
			}			
		}
		
		return res;
	}
}

[Serializable]
public class SubUniversalDrop {
	/// <summary>
	/// One extra category, rolled on its own as an entry of var_items.
	/// </summary>
	public List<UniversalDropItem> item = new List<UniversalDropItem>();
	
	public SubUniversalDrop (List<UniversalDropItem> it) {
		item = it;
	}
}

[Serializable]
public class UniversalDropItem {
	public GameRes res;
	public GameTrigger trigger;
	/// <summary>
	/// Weight added to the running sum in ProcessDropCategory; with the default 1, an item that is
	/// reached always hits, since r stays below 1.
	/// </summary>
	public float chance = 1;
	
	/// <summary>
	/// Resolves this item's trigger against the player's own trigger set, falling back to
	/// TryToAddTrigerIfItAlreadyExistThenJustLink when the player has no match; returns null when
	/// the item has no trigger.
	/// </summary>
	public GameTrigger real_trigger { get { 
		if (trigger == null)
			return null;
		// проверяем наличие триггера у игрока	
		GameTrigger tg = MainGame.player.triggers.GetTrigger(trigger);
		// если его нет, пытаемся добавить
		if (tg == null)
			tg = MainGame.player.triggers.TryToAddTrigerIfItAlreadyExistThenJustLink(trigger);
		return tg;
	} }
	
	public UniversalDropItem() {
		
	}
	
	public UniversalDropItem(string from_string, GameData gd) {
	}
}
