/// <summary>
/// Production buildings: finishes upgrades and orders whose time is up (an auto-fasted order at
/// half its time), and in the main state a click collects a ready product (through a progress bar)
/// or opens the order menu (craft menu for craft buildings) of an idle one.
/// </summary>
public class R_COProduct : GJGameRule
{
	const float COLLECT_SECONDS = 1.2f;

	public R_COProduct (params int[] ge_types) : base ()
	{
		groups.Add (new GJGameObjectTypeGroup (ge_types));
	}

	public override void Update ()
	{
		bool main = MainGame.IfGlobalStateIs (MainGame.GSTATE_MAIN);
		int now = GJCommon.current_timestamp;
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			COProduct p = groups[0].objects[i] as COProduct;
			if (p == null || !p.is_build_ready || p.is_charmed)
				continue;
			if (p.upgrading && p.is_upgrade_ready)
				p.FinishUpgrade ();
			if (p.is_craft)
			{
				if (p.SomeOrderInProgress ())
					p.CheckReadyOrder ();
			}
			else if (p.product_in_progress && p.order_in_production != null)
			{
				bool fasted = p.is_avtofasted > 0 && now - p.product_start_time >= p.order_in_production.order_time / 2;
				if (fasted || p.GetProductionLeftTime () <= 0)
				{
					p.product_in_progress = false;
					p.DrawOrderCompleteBubble ();
				}
			}
			if (!main || !p.is_clicked || p.upgrading || p.progressing || !p.IsObjectAvailable ())
				continue;
			if (p.is_craft)
			{
				p.ShowCraftMenu ();
			}
			else if (p.product_is_ready && p.order_in_production != null)
			{
				p.progressing = true;
				p.DoClickBounce ();
				p.SetBubble (string.Empty);
				int at = now;
				ProgressBar.Create (p, COLLECT_SECONDS, () => p.FinishCollectProduct (at));
			}
			else if (!p.product_in_progress)
			{
				p.ShowOrderMenu ();
			}
			else
			{
				continue; // a running order: the hint rule shows its timer
			}
			p.UnClick ();
		}
	}
}
