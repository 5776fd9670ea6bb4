/// <summary>
/// Charmed objects: ends the uncharm timer, and in the main state a click opens the uncharm dialog
/// (or the timer hint while uncharming). Decorations have no other click in any state, so their
/// clicks end here.
/// </summary>
public class R_COCharm : GJGameRule
{
	/// <summary>Set after the first pass over the loaded objects (uncharms finished offline are done).</summary>
	public static bool charming_checked = false;

	public R_COCharm (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		bool main = MainGame.IfGlobalStateIs (MainGame.GSTATE_MAIN);
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			CityObject co = groups[0].objects[i] as CityObject;
			if (co.uncharm_processing && co.IsUncharmFinished ())
				co.DoForcedUncharm ();
			if (!co.is_clicked)
				continue;
			if (main && co.is_charmed && co.IsObjectAvailable ())
			{
				if (co.uncharm_processing)
					co.ShowUncharmInProgressHint ();
				else
					new UncharmDialog (co);
				co.UnClick ();
			}
			else if (co.co_type == CityObject.T_DECOR)
			{
				co.UnClick ();
			}
		}
		if (groups[0].objects.Count > 0)
			charming_checked = true;
	}
}
