/// <summary>
/// While global state 5 is active, each update checks the clicked objects in the first group.
/// TryToRemove accepts each one or refuses it with a message window. DoRemove then gives the player
/// a resource for the last accepted object and deletes that object from the current map.
/// </summary>
public class R_COToInventory : GJGameRule
{
	/// <summary>
	/// This is static, so all instances share the pending choice. It is reset at the start of each
	/// pass, and a later accepted object in the same pass replaces an earlier one.
	/// </summary>
	static private CityObject to_remove = null;
	
	public R_COToInventory (params int[] ge_types) : base ()
	{
		GJGameObjectTypeGroup gowtg_ = new GJGameObjectTypeGroup (ge_types);
		groups.Add (gowtg_);
	}
	
	public override void Update ()
	{
		if (MainGame.IfGlobalStateIs (5))
		{
			to_remove = null;
			
			for (int i = 0; i < groups[0].objects.Count; i++)
			{
				GJGameObject gowtg_ = groups[0].objects[i];
				CityObject co = gowtg_ as CityObject;
				// While an object is being placed, clicks are cleared before the check below, so
				// nothing moves to inventory.
				if (MainGame.building_object != null)
				{
					co.UnClick ();
				}
				if (co.IsObjectAvailable () && co.is_clicked)
				{
					TryToRemove (co);
				}
			}
			if (to_remove != null)
			{
				DoRemove (to_remove);
			}
		}
	}
	
	
	private void DoRemove (CityObject cur_co)
	{
		// The resource id packs build step and object id: build_step 2 and id 37 give 20000 +
		// 10000 + 37 = 30037.
		MainGame.player.AddRes (new GameRes (10000 * cur_co.build_step + 10000 + cur_co.id, 1));
		
		switch (cur_co.co_type)
		{
			case 6:
				MainGame.player.GetCurrentMap ().AddOrRemoveObjLinkedToDecor (cur_co as CODecoration, MainGame.player.GetCurrentMap ().map_house, -1);
				MainGame.player.GetCurrentMap ().AddOrRemoveObjLinkedToDecor (cur_co as CODecoration, MainGame.player.GetCurrentMap ().map_farm, -1);
				MainGame.player.GetCurrentMap ().AddOrRemoveObjLinkedToDecor (cur_co as CODecoration, MainGame.player.GetCurrentMap ().map_product, -1);
				MainGame.player.GetCurrentMap ().AddOrRemoveObjLinkedToDecor (cur_co as CODecoration, MainGame.player.GetCurrentMap ().map_pophouse, -1);
				break;
		}
		MainGame.player.GetCurrentMap ().RemoveObject (cur_co);
	}
	
	
	public void TryToRemove (CityObject cur_co)
	{
		if (cur_co.data.all_can_put_in_inv)
		{
			switch (cur_co.data.all_type)
			{
				// Type 2 is handled as a COProduct, which is refused while producing, building or
				// upgrading, with the message for the first matching state in that order.
				case 2:
					COProduct cop = (cur_co as COProduct);
					if (cop.progressing)
					{
						new SimpleWindow (GJL.L ("HDR_CANT_MOVE_TO_INV"), GJL.L ("TXT_CANT_MOVE_TO_INV_PROGRESSING"), "");
					}
					else if (cop.build_is_in_progress)
					{
						new SimpleWindow (GJL.L ("HDR_CANT_MOVE_TO_INV"), GJL.L ("TXT_CANT_MOVE_TO_INV_BUILDING"), "");
					}
					else if (cop.upgrading)
					{
						new SimpleWindow (GJL.L ("HDR_CANT_MOVE_TO_INV"), GJL.L ("TXT_CANT_MOVE_TO_INV_UPGRADING"), "");
					}
					else
					{
						to_remove = cur_co;
					}
					break;
				default:
					to_remove = cur_co;
					break;
			}
		}
		else
		{
			new SimpleWindow (GJL.L ("HDR_CANT_MOVE_TO_INV"), GJL.L ("TXT_CANT_MOVE_TO_INV"), "");
		}
		// The click is cleared whatever the outcome, so one click makes one attempt.
		cur_co.UnClick ();
	}
}
