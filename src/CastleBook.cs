using UnityEngine;

/// <summary>
/// Castle treasury (scene "castle_book"): collects the taxes of the castle chest ("take_away"),
/// opens the castle upgrade quest ("improve") and the storage upgrade ("expansion").
/// </summary>
public class CastleBook : BigDialog
{
	public static CastleBook me = null;
	/// <summary>Tutorial arrow (GameGUI.ShowTutorialArrowGUI name) shown once the book has opened.</summary>
	public static string show_tutorial_arrow_after_open = null;
	private static bool castle_upgrade_quest_done = false;
	private static int last_update_time = 0;

	public CastleBook ()
	{
		me = this;
		DrawScene ("castle_book", false);
		if (scene == null)
		{
			me = null;
			return;
		}
		scene.AddListener ("take_away", OnTakeAway);
		scene.AddListener ("improve", OnImprove);
		scene.AddListener ("expansion", OnStorageUp);
		scene.GetElementByName ("txt_header").SetText (GJL.L ("CBOOK_HDR"));
		scene.GetElementByName ("txt_take_away").SetText (GJL.L ("CBOOK_TAKE_AWAY"));
		scene.GetElementByName ("txt_improve").SetText (GJL.L ("CBOOK_IMPROVE"));
		scene.GetElementByName ("txt_expansion").SetText (GJL.L ("CBOOK_STORAGE_UP"));
		Redraw ();
		StartAppearAnimation ();
		Sound.Play (Sound.SND_OPEN_CASTLE_BOOK);
		GameScriptEngine.CastleOpened ();
	}

	private void Redraw ()
	{
		Player p = MainGame.player;
		scene.GetElementByName ("txt_castle_lvl").SetText (GJL.L ("CBOOK_CASTLE_LVL", p.cur_castle_lvl + 1));
		scene.GetElementByName ("txt_chest_lvl").SetText (GJL.L ("CBOOK_CHEST_LVL", p.cur_chest_lvl + 1));
		GameRes cap = p.GetCurStorageCapacity ();
		scene.GetElementByName ("txt_storage").SetText (GJL.L ("CBOOK_STORAGE", cap.wood, cap.food, cap.ore, cap.amber));
		scene.SetItemsVisible (new[] { "expansion", "txt_expansion" }, p.GentNextStorageLvl () != null);
		// The improve button blinks once the castle upgrade quest can be completed.
		scene.GetElementByName ("improve").blinking = castle_upgrade_quest_done;
		RedrawTax ();
	}

	private void RedrawTax ()
	{
		Player p = MainGame.player;
		int tax = p.tax_value;
		scene.GetElementByName ("txt_tax").SetText (tax + " / " + p.castle_chest.income.coins);
		scene.GetElementByName ("txt_tax_time").SetText (p.AutoUpdateTaxCollectTime ());
		scene.SetItemsVisible (new[] { "take_away", "txt_take_away" }, tax > 0);
	}

	private void OnTakeAway ()
	{
		if (MainGame.player.tax_value <= 0)
			return;
		Sound.Play (Sound.SND_COLLECT_TAXES);
		MainGame.player.CollectTax ();
		GameScriptEngine.TaxCollected ();
		GameGUI.HideTutorialArrowGUI ("tax_button");
		Redraw ();
	}

	private void OnImprove ()
	{
		// Like StorageUp.BackToCastle: the book goes at once and the next dialog takes its place.
		CloseDone ();
		OpenCastleUpgradeQuest ();
	}

	private void OnStorageUp ()
	{
		if (MainGame.player.GentNextStorageLvl () == null)
			return;
		CloseDone ();
		new StorageUp ();
	}

	protected override void ShowDone ()
	{
		base.ShowDone ();
		if (!string.IsNullOrEmpty (show_tutorial_arrow_after_open))
		{
			GameGUI.ShowTutorialArrowGUI (show_tutorial_arrow_after_open);
			show_tutorial_arrow_after_open = null;
		}
	}

	protected override void CloseDone ()
	{
		if (scene == null)
			return;
		GameGUI.HideTutorialArrowGUI ("tax_button");
		GameGUI.HideTutorialArrowGUI ("castle_up_button");
		GameGUI.HideTutorialArrowGUI ("storage_up_button");
		base.CloseDone ();
		me = null;
		GameScriptEngine.CastleClosed ();
	}

	/// <summary>Per frame from MainGame.Update: the tax and its timer, once a second.</summary>
	public static void Update ()
	{
		if (me == null || me.scene == null || GJCommon.current_timestamp == last_update_time)
			return;
		last_update_time = GJCommon.current_timestamp;
		me.RedrawTax ();
	}

	/// <summary>The player's quest that upgrades the castle, or null.</summary>
	public static Quest GetCastleUpgradeQuest ()
	{
		if (MainGame.player == null || MainGame.player.quests == null)
			return null;
		foreach (Quest q in MainGame.player.quests.quests)
		{
			if (q.description != null && q.description.upgrade_castle_lvl != -1)
				return q;
		}
		return null;
	}

	public static void SetCastleUpgradeQuestDone (bool done)
	{
		castle_upgrade_quest_done = done;
		if (me != null && me.scene != null)
			me.Redraw ();
	}

	public static void OpenCastleUpgradeQuest ()
	{
		Quest q = GetCastleUpgradeQuest ();
		if (q == null)
			new SimpleWindow (GJL.L ("HDR_CASTLE_UP_NOT_AVAIL"), GJL.L ("TXT_CASTLE_UP_NOT_AVAIL"), string.Empty, null, false, true);
		else
			new UpgradeCastleDialog (q);
	}
}
