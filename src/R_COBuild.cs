/// <summary>
/// Objects under construction: ends a build phase when its time is up, and in the main state a
/// click shows the phase timer hint or, between phases, the build menu (BuildCOWindow).
/// </summary>
public class R_COBuild : GJGameRule
{
	public R_COBuild (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		bool main = MainGame.IfGlobalStateIs (MainGame.GSTATE_MAIN);
		for (int i = 0; i < groups[0].objects.Count; i++)
			Process (groups[0].objects[i] as CityObject, main);
	}

	/// <summary>
	/// Also used by the hint and market rules for objects outside this group. True when a click
	/// was handled.
	/// </summary>
	public static bool Process (CityObject co, bool main)
	{
		// Just placed: it drops in, and the first phase, which the shop paid for, starts (the
		// dwarves build it where the object has them); the build menu is for the phases after it.
		if (co.need_to_play_finish_build_effect)
		{
			co.need_to_play_finish_build_effect = false;
			co.PlayFinishBuildingEffect ();
			if (co.build_step == 0 && !co.is_build && !co.build_is_in_progress)
				co.StartBuildPhase ();
		}
		if (co.build_is_in_progress && co.GetBuildLeftTime () <= 0)
			co.build_is_in_progress = false;
		if (!main || !co.is_clicked || co.is_build || co.is_charmed || !co.IsObjectAvailable ())
			return false;
		if (co.build_is_in_progress)
			co.ShowBuildInProgressHint ();
		else
			co.ShowBuildUpMenu ();
		co.UnClick ();
		return true;
	}
}
