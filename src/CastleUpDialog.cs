/// <summary>
/// Shown when the castle upgrade animation ends (scene "castle_up"): the new castle level, "ok"
/// closes it.
/// </summary>
public class CastleUpDialog : BigDialog
{
	public CastleUpDialog ()
	{
		DrawScene ("castle_up");
		if (scene == null)
			return;
		scene.AddListener ("ok", Close);
		scene.GetElementByName ("txt_header").SetText (GJL.L ("CASTLE_UP_HDR"));
		scene.GetElementByName ("txt").SetText (GJL.L ("CASTLE_UP_TXT", MainGame.player.cur_castle_lvl + 1));
		scene.GetElementByName ("txt_ok").SetText (GJL.L ("OK"));
		Sound.Play (Sound.SND_LEVEL_UP);
	}
}
