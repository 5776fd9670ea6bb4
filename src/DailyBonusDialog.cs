/// <summary>
/// Daily login bonus (scene "daily_bonus"): days day_1..day_5 of the current streak with what each
/// pays, the current one blinking; "take" gives today's bonus (the week bonus on the last day of the
/// streak week) and closes the dialog.
/// </summary>
public class DailyBonusDialog : BigDialog
{
	public static DailyBonusDialog me = null;
	public static bool visible = false;
	private bool taken = false;

	public static void CreateDialog ()
	{
		if (me == null)
			new DailyBonusDialog ();
	}

	public DailyBonusDialog ()
	{
		DrawScene ("daily_bonus", false);
		if (scene == null)
			return;
		me = this;
		visible = true;
		DailyBonusData data = MainGame.game_data.daily_bonuses;
		int today = data.day_in_week;
		for (int i = 1; i <= DailyBonusData.DAY_IN_ROW; i++)
		{
			scene.GetElementByName ("txt_day_" + i).SetText (GJL.L ("DAILY_BONUS_DAY", i));
			scene.GetElementByName ("done_" + i).visible = i < today;
			scene.GetElementByName ("day_" + i).blinking = i == today;
			// What the day pays: the last day of the streak week pays the week bonus, as OnTake gives it.
			GameResDescription bonus = (i == DailyBonusData.DAY_IN_ROW ? data.GetThisWeekBonus () : data.daily_bonuses[i - 1].GetBonus ()).GetResourcesDescription ()[0];
			scene.GetElementByName ("i_bonus_" + i).SetSprite (bonus.GetLargeIconName (), GJGUIEngine.atlas_dict);
			scene.GetElementByName ("txt_bonus_" + i).SetText (bonus.need_amount + string.Empty);
		}
		scene.AddListener ("take", OnTake);
		scene.GetElementByName ("txt_header").SetText (GJL.L ("DAILY_BONUS_HDR"));
		scene.GetElementByName ("txt_take").SetText (GJL.L ("TAKE"));
		StartAppearAnimation ();
	}

	private void OnTake ()
	{
		if (taken)
			return;
		taken = true;
		DailyBonusData data = MainGame.game_data.daily_bonuses;
		bool week_done = data.day_in_week == DailyBonusData.DAY_IN_ROW;
		GameRes bonus = week_done ? data.GetThisWeekBonus () : data.GetCurDayBonuses ();
		bonus.ProcessDrop ();
		if (week_done)
			MainGame.player.weeks_in_row++;
		MainGame.player.SetDirty ();
		Close ();
	}

	/// <summary>Per frame from MainGame.Update while visible: closing "close" also takes the bonus.</summary>
	public static void Update ()
	{
		if (me != null && me.closing_window && !me.taken)
			me.OnTake ();
	}

	protected override void CloseDone ()
	{
		base.CloseDone ();
		me = null;
		visible = false;
	}
}
