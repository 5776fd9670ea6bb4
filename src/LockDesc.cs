/// <summary>
/// One unlock condition (type, need_amount, lock_obj_id from the data) and, once checked, the
/// texts that explain it.
/// </summary>
[System.Serializable]
public class LockDesc
{
	public int type;
	public int need_amount;
	public int lock_obj_id;

	[System.NonSerialized] public string lock_text = string.Empty;
	[System.NonSerialized] public string lock_obj_text = string.Empty;
	[System.NonSerialized] public string lock_full_text = string.Empty;

	/// <summary>
	/// Checks the condition for the given player according to type; a type not handled here counts
	/// as met.
	/// </summary>
	public bool IsMet(Player p)
	{
		switch (type)
		{
			case UnlockData.LockType.level: return p.level >= need_amount;
			case UnlockData.LockType.quest: return p.quests.quest_done.Contains(lock_obj_id);
			// An item condition needs at least one unit even when need_amount is 0.
			case UnlockData.LockType.item: return p.resources.GetItemsCount(lock_obj_id) >= System.Math.Max(1, need_amount);
			case UnlockData.LockType.castle: return p.cur_castle_lvl >= need_amount;
			case UnlockData.LockType.tutorial: return !p.tutorial_active;
			case UnlockData.LockType.building: return p.HasBuilding(lock_obj_id);
			case UnlockData.LockType.population: return p.population >= need_amount;
		}
		return true;
	}

	/// <summary>
	/// Builds the texts from type and lock_obj_id. Item and building conditions fall back to the
	/// raw id when the game data lacks the object, and any other type shows need_amount.
	/// </summary>
	public void FillTexts()
	{
		lock_text = GJL.L("LOCK_TXT_" + type);
		switch (type)
		{
			case UnlockData.LockType.item:
				GameItem gi = MainGame.game_data.GetItem(lock_obj_id);
				lock_obj_text = gi == null ? lock_obj_id.ToString() : GJL.L(gi.name);
				break;
			case UnlockData.LockType.quest: lock_obj_text = GJL.L("Q_" + lock_obj_id + "_NAME"); break;
			case UnlockData.LockType.building:
				CityObjectData cod = MainGame.game_data.GetCOD(lock_obj_id);
				lock_obj_text = cod == null ? lock_obj_id.ToString() : GJL.L(cod.GetAllName());
				break;
			default: lock_obj_text = need_amount.ToString(); break;
		}
		// Must run after lock_obj_text is set, since the full text is built from it.
		lock_full_text = GJL.L("LOCK_FULL_TXT_" + type, lock_obj_text);
	}
}
