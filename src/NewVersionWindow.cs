/*
 * Opens a simple window announcing a new version with a download button, hides the HUD, and saves
 * the player if one exists. With disableClose set, the window cannot be closed, no new windows may
 * open, and cloud storage is marked unfinished.
 */
using UnityEngine;

public class NewVersionWindow
{
    public NewVersionWindow(bool disableClose = false)
    {
        SimpleWindow.disable_close = disableClose;
		new SimpleWindow( GJL.L( "NEW_VERSION" ), GJL.L( "NEW_VERSION_AVAILABLE" ), GJL.L("NEW_VERSION_DOWNLOAD"), AssetsVer.DownloadNewVersion, false, true);		
		GameGUI.HideHUD ();
        if (disableClose)
        {
            CloudStorage.finished = false;
            SimpleWindow.disable_opening_new_windows = true;
        }

        if (MainGame.player != null)
        {
            MainGame.player.SerializeAndSave(SaveType.New_Version);
        }
    }
}
