/// <summary>
/// Deleting mode (global state 3): the clicked object becomes the building object and the delete
/// dialog asks for confirmation (GameGUI.OnDeleteCO removes MainGame.building_object).
/// </summary>
public class R_CORemove : GJGameRule
{
	public R_CORemove (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		if (!MainGame.IfGlobalStateIs (MainGame.GSTATE_OBJ_DELETING))
			return;
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			CityObject co = groups[0].objects[i] as CityObject;
			if (!co.is_clicked)
				continue;
			co.UnClick ();
			// Dummies go only when their data allows it.
			if (MainGame.building_object != null || !co.IsObjectAvailable () || (co.co_type == CityObject.T_DUMMY && !co.data.dummy_can_delete))
				continue;
			MainGame.SetBuildingObject (co);
			GameGUI.ShowDeleteCODialog (co);
		}
	}
}
