/// <summary>
/// Market: construction through R_COBuild.Process; once built, a click in the main state opens
/// the market dialog. Last rule of the market, so its clicks end here.
/// </summary>
public class R_COMarket : GJGameRule
{
	public R_COMarket (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		bool main = MainGame.IfGlobalStateIs (MainGame.GSTATE_MAIN);
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			COMarket m = groups[0].objects[i] as COMarket;
			if (m == null || R_COBuild.Process (m, main) || !m.is_clicked)
				continue;
			if (main && m.is_build_ready && !m.is_charmed && MarketDialog.me == null && m.IsObjectAvailable ())
				new MarketDialog (m);
			m.UnClick ();
		}
	}
}
