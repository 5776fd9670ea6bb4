using UnityEngine;

/// <summary>
/// Asked on Android's back key (scene "exit_app"): "yes" quits, "no" and "close" go back to the game.
/// </summary>
public class ExitApplicationDialog : BigDialog
{
	public static ExitApplicationDialog me = null;

	public static void Show ()
	{
		if (me == null)
			new ExitApplicationDialog ();
	}

	public ExitApplicationDialog ()
	{
		me = this;
		DrawScene ("exit_app");
		if (scene == null)
		{
			me = null;
			return;
		}
		scene.AddListener ("yes", OnYes);
		scene.AddListener ("no", Close);
		scene.GetElementByName ("txt_header").SetText (GJL.L ("EXIT_HDR"));
		scene.GetElementByName ("txt").SetText (GJL.L ("EXIT_TXT"));
		scene.GetElementByName ("txt_yes").SetText (GJL.L ("YES"));
		scene.GetElementByName ("txt_no").SetText (GJL.L ("NO"));
	}

	private void OnYes ()
	{
		Application.Quit ();
	}

	protected override void CloseDone ()
	{
		base.CloseDone ();
		me = null;
	}
}
