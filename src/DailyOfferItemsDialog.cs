/// <summary>
/// Shows what a daily offer gives (scene "daily_offer": header, text and the reward icons
/// icon_N/n_N/name_N/iback_N drawn by GameRes.DrawOnDialog). The reward itself is given by the
/// caller (SpecialOfferItem.GiveDailyReward).
/// </summary>
public class DailyOfferItemsDialog : BigDialog
{
	public static void ShowDailyOfferItemsDialog (SpecialOfferItem offer)
	{
		new DailyOfferItemsDialog (offer);
	}

	public DailyOfferItemsDialog (SpecialOfferItem offer)
	{
		DrawScene ("daily_offer", false);
		scene.AddListener ("ok", Close);
		scene.GetElementByName ("txt_header").SetText (GJL.L (offer.name));
		scene.GetElementByName ("txt").SetText (GJL.L (offer.description));
		scene.GetElementByName ("txt_ok").SetText (GJL.L ("TAKE"));
		offer.reward.DrawOnDialog (scene, false);
		StartAppearAnimation ();
	}
}
