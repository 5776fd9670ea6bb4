using UnityEngine;

/// <summary>
/// Asked on Android's back key, in the simple window: its button quits, "close" goes back to the game.
/// </summary>
public class ExitApplicationDialog
{
	static SimpleWindow window;

	public static void Show ()
	{
		// A second back key while the dialog is open leaves it as it is.
		if (window != null && SimpleWindow.me == window)
			return;
		window = new SimpleWindow (GJL.L ("EXIT_HDR"), GJL.L ("EXIT_TXT"), GJL.L ("YES"), w => Application.Quit ());
	}
}
