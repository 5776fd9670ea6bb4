/// <summary>
/// Houses: starts the rent timer of a newly built house, marks rent ready when the period has passed,
/// and in the main state a click on a ready house collects it.
/// </summary>
public class R_CORent : GJGameRule
{
	public R_CORent (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		bool main = MainGame.IfGlobalStateIs (MainGame.GSTATE_MAIN);
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			COHouse h = groups[0].objects[i] as COHouse;
			if (h == null || !h.is_build_ready || h.is_charmed)
				continue;
			if (h.rent_start_time == -1)
				h.rent_start_time = GJCommon.current_timestamp;
			if (!h.rent_ready && !h.showing_progressbar && h.GetRentLeftTime () <= 0)
				h.rent_ready = true;
			if (main && h.is_clicked && h.rent_ready && h.IsObjectAvailable ())
			{
				h.CollectRent ();
				h.UnClick ();
			}
		}
	}
}
