/// <summary>
/// Timer hints: in the main state a click on a built object whose rent, order or upgrade is running
/// shows its CityObjectHint; one without a timer shows its data's custom hint text, if any.
/// Construction of objects outside the build group goes through R_COBuild.Process. Last rule of
/// its objects, so a click left over in any state ends here.
/// </summary>
public class R_COShowHint : GJGameRule
{
	public R_COShowHint (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		bool main = MainGame.IfGlobalStateIs (MainGame.GSTATE_MAIN);
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			CityObject co = groups[0].objects[i] as CityObject;
			if (R_COBuild.Process (co, main) || !co.is_clicked)
				continue;
			if (main && co.is_build_ready && !co.is_charmed && !co.showing_progressbar && co.IsObjectAvailable ())
			{
				COHouse h = co as COHouse;
				COProduct p = co as COProduct;
				if (co.upgrading || (h != null && !h.rent_ready) || (p != null && p.product_in_progress))
					new CityObjectHint (co);
				else if (!string.IsNullOrEmpty (co.data.all_custom_hint))
					new SideFairyBubble (GJL.L (co.data.all_custom_hint), string.Empty, string.Empty, null, false);
			}
			co.UnClick ();
		}
	}
}
