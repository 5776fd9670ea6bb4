/// <summary>
/// Population houses: COPopHouse.CheckPeriod runs every update (mini-event generation, bubbles,
/// upgrade and mini-event clicks). Outside the main state clicks are dropped first.
/// </summary>
public class R_COMiniEvent : GJGameRule
{
	public R_COMiniEvent (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		bool main = MainGame.IfGlobalStateIs (MainGame.GSTATE_MAIN);
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			COPopHouse ph = groups[0].objects[i] as COPopHouse;
			if (ph == null)
				continue;
			if (!main || !ph.IsObjectAvailable ())
				ph.UnClick ();
			ph.CheckPeriod ();
		}
	}
}
