/// <summary>
/// Fog of war: in the main state a click on a locked plot opens its expansion dialog.
/// </summary>
public class R_COExpansion : GJGameRule
{
	public R_COExpansion (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		bool main = MainGame.IfGlobalStateIs (MainGame.GSTATE_MAIN);
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			COExpansion ex = groups[0].objects[i] as COExpansion;
			if (ex == null || !ex.is_clicked)
				continue;
			ex.UnClick ();
			if (main)
				GameGUI.ShowExpansionDialog (ex);
		}
	}
}
