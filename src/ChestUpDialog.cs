/// <summary>
/// Shown when population raises the castle chest level (scene "chest_up"): the new level and its
/// tax per period; "ok" closes it, "open" closes it and opens the castle book.
/// </summary>
public class ChestUpDialog : BigDialog
{
	public static void ShowDialog ()
	{
		new ChestUpDialog ();
	}

	public ChestUpDialog ()
	{
		DrawScene ("chest_up");
		if (scene == null)
			return;
		TaxInfo chest = MainGame.player.castle_chest;
		scene.AddListener ("ok", Close);
		scene.AddListener ("open", OnOpenCastle);
		scene.GetElementByName ("txt_header").SetText (GJL.L ("CHEST_UP_HDR"));
		scene.GetElementByName ("txt").SetText (GJL.L ("CHEST_UP_TXT", MainGame.player.cur_chest_lvl + 1, chest.income.coins, GameGUI.FormatTime (chest.time)));
		scene.GetElementByName ("txt_ok").SetText (GJL.L ("OK"));
		Sound.Play (Sound.SND_COLLECT_TAXES);
	}

	private void OnOpenCastle ()
	{
		CloseDone ();
		new CastleBook ();
	}
}
