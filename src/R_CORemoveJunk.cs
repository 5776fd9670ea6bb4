/// <summary>
/// Junk: removes junk whose lifetime is over, and in the main state a click opens the removal
/// window (or starts removal at once when it costs nothing). Junk has no other click, so every
/// click on it ends here.
/// </summary>
public class R_CORemoveJunk : GJGameRule
{
	public R_CORemoveJunk (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		bool main = MainGame.IfGlobalStateIs (MainGame.GSTATE_MAIN);
		// Backwards, since removing junk takes it out of the group.
		for (int i = groups[0].objects.Count - 1; i >= 0; i--)
		{
			COJunk j = groups[0].objects[i] as COJunk;
			if (j.dissappear_time != -1 && !j.removing_is_in_progress && !j.showing_progressbar && j.IsTimeToDissappear ())
			{
				j.UnClick ();
				MainGame.player.GetCurrentMap ().RemoveObject (j);
				MainGame.player.GetCurrentMap ().FillGridMap ();
				continue;
			}
			if (!j.is_clicked)
				continue;
			if (main && !j.removing_is_in_progress && !j.showing_progressbar && RemoveJunkWindow.me == null && j.IsObjectAvailable ())
			{
				GameRes price = j.GetCurBuildPhase ().price;
				if (price.IsResEmpty ())
					j.removing_is_in_progress = true;
				else
					new RemoveJunkWindow (j, price);
			}
			j.UnClick ();
		}
	}
}
