/*
 * Records which orders and city objects the player has unlocked. Objects are stored as Vector2
 * pairs with the object id in x and the upgrade level in y, and each add checks first to avoid
 * duplicates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UnlockedObj {
	public List<Vector2> unlock_co = new List<Vector2>();
	public List<int> unlock_order = new List<int>();
	
	public UnlockedObj() {
		
	}
	
	public void AddUnlockOrder(int o_id) {
		if (!IsOrderUnlocked(o_id))
			unlock_order.Add(o_id);
	}

    public void AddUnlockCo(int co_id) {
        if (!IsCoUnlocked(co_id))
            unlock_co.Add(new Vector2(co_id, 0));
    }
    /// <summary>
    /// Raises a stored level but never lowers it: an entry (5, 1) with upgrade 3 becomes (5, 3),
    /// while upgrade 0 leaves it unchanged. Vector2 is a struct, so the edited copy must be written
    /// back.
    /// </summary>
    public void AddUnlockCo(int co_id, int upgrade) {
        for (int i=unlock_co.Count - 1; i>=0; i--) {
            Vector2 v2 = unlock_co[i];
            if (v2.x == co_id) {
                if (v2.y < upgrade) {
                    v2.y = upgrade;
                    unlock_co[i] = v2;
                }
                return;
            }
        }
        unlock_co.Add(new Vector2(co_id, upgrade));
    }
	
	public bool IsCoUnlocked(int co_id) {
		foreach (Vector2 v2 in unlock_co) {
			if (v2.x == co_id)
				return true;
		}
		return false;
	}

    public bool IsCoUpUnlocked(int co_id, int upgrade) {
        foreach (Vector2 v2 in unlock_co) {
            if (v2.x == co_id && v2.y >= upgrade)
                return true;
        }
        return false;
    }
	
	public bool IsOrderUnlocked(int o_id) {
		return unlock_order.Contains(o_id);
	}
	
	public string ToObjGJCode() {
		return "";
	}
	
	public void FromObjGJCode(string s) {
	}
}
