using UnityEngine;

/// <summary>
/// Edit mode (global state 1): the clicked object becomes the building object and starts moving.
/// Its place and rotation are kept so a cancelled move can put it back.
/// </summary>
public class R_COMove : GJGameRule
{
	public R_COMove (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		if (!MainGame.IfGlobalStateIs (MainGame.GSTATE_MAP_EDITING))
			return;
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			CityObject co = groups[0].objects[i] as CityObject;
			if (!co.is_clicked)
				continue;
			co.UnClick ();
			// One object moves at a time; clicks on others wait until it is placed.
			if (MainGame.building_object != null || !co.IsObjectAvailable () || !co.data.all_movable)
				continue;
			MainGame.old_building_position = new Vector3 (co.x, co.y, co.z);
			MainGame.old_building_position_rot = co.rotation;
			MainGame.SetBuildingObject (co);
			MainGame.instance.StartMoving ();
		}
	}
}
