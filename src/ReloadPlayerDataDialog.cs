/*
 * Static modal prompt asking whether to reload player data, built on the delete_co_dlg scene with
 * its texts replaced. Show hides the HUD and opens the scene once, until it is closed. Yes saves
 * data_to_reload to file, disposes the thread utility and quits the application. No animates the
 * scene out, and OnCloseDone restores the HUD and re-enables the game engine.
 */
using UnityEngine;

public class ReloadPlayerDataDialog
{
    public ReloadPlayerDataDialog()
    {
    }

    public static string data_to_reload = null;
    static bool shown = false;
    static bool hud_was_visible = false;
    static GJGUIScene scene;

    public static void Show()
    {
        // shown blocks a second prompt until OnCloseDone resets it; the Yes path never resets it.
        if (shown) { return; }
        shown = true;

        hud_was_visible = GameGUI.hud_visible;
        GameGUI.HideHUD();

        scene = GJGUIEngine.DrawScene("delete_co_dlg", 0, 0, 1.0f);

        scene.GetElementByName("saving_text").visible = false;

        scene.AddListener("button", OnYes);
        scene.AddListener("button_no", OnNo);
        scene.AddListener("close", OnNo);

        scene.GetElementByName("header").SetText(GJL.L("HDR_RELOAD_PLAYER_DATA"));
        scene.GetElementByName("text").SetText(GJL.L("TEXT_RELOAD_PLAYER_DATA"));
        scene.GetElementByName("txt_button").SetText(GJL.L("YES"));
        scene.GetElementByName("txt_button_no").SetText(GJL.L("NO"));
        scene.GetElementByName("close").visible = false;

        scene.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP, 0.4f);
    }

    static void OnCloseDone()
    {
        shown = false; 

        if (scene != null)
        GJGUIEngine.RemoveScene(scene);

        scene = null;

        GJGUIEngine.UnsetModal();
        GJGameEngine.is_enabled = true;
        GameGUI.ShowHUD();
    }

    static void OnYes()
    {
        // data_to_reload must be set before Yes is pressed, because it is the content written
        // here.
        MainGame.instance.saveManager.SaveToFile(data_to_reload, true);
        UniSeks.Utilities.ThreadUtility.Dispose();
        Application.Quit();
    }

    static void OnNo()
    {
        scene.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, 0.4f, OnCloseDone);
    }
}
