using UnityEngine;

/// <summary>
/// Asked on Android's back key, in the simple window: its button quits, "close" goes back to the game.
/// </summary>
public class ExitApplicationDialog
{
	public static void Show ()
	{
		new SimpleWindow (GJL.L ("EXIT_HDR"), GJL.L ("EXIT_TXT"), GJL.L ("YES"), w => Application.Quit ());
	}
}
