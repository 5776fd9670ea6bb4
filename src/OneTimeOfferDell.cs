/*
 * Asks whether to cancel a one-time offer, showing the "delete_co_dlg" scene as a modal over a
 * hidden HUD. "Yes" sets show_offer false, while "No", close and the modal backdrop set it true;
 * every path animates the scene out and ends in OnCloseDone. OnCloseDone removes the scene and
 * shows the HUD, then either reopens the offer dialog or finishes it and tells the window stacker
 * it is closed. The shown flag blocks a second prompt until then.
 */
using UnityEngine;

public class OneTimeOfferDell
{
    static bool shown;
    static bool hud_was_visible;
    static bool show_offer = true;
    static GJGUIScene scene;

    public static void Show()
    {
        if (shown) return;
        shown = true;

        hud_was_visible = GameGUI.hud_visible;
        GameGUI.HideHUD();        

        scene = GJGUIEngine.DrawScene("delete_co_dlg");

        scene.GetElementByName("saving_text").visible = false;

        scene.AddListener("button", ExitOffer);
        scene.AddListener("button_no", ReturnToOffer);
        scene.AddListener("close", ReturnToOffer);

        scene.GetElementByName("header").SetText(GJL.L("HDR_ONE_TIME_OFFER_CANCLE"));
        scene.GetElementByName("text").SetText(GJL.L("TEXT_ONE_TIME_OFFER_CANCLE"));

        scene.GetElementByName("txt_button").SetText(GJL.L("YES"));
        scene.GetElementByName("txt_button_no").SetText(GJL.L("NO"));

        GJGUIEngine.SetModal(ReturnToOffer);
        scene.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP, 0.4f);
    }

    private static void ReturnToOffer()
    {
        show_offer = true;
        scene.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, 0.4f, OnCloseDone);
    }

    private static void OnCloseDone()
    {
        // Reset first so a later offer close can show the prompt again.
        shown = false;

        if (scene != null)
        {
            GJGUIEngine.RemoveScene(scene);
        }
        scene = null;
        GJGUIEngine.UnsetModal();
        
        GJGameEngine.is_enabled = true;
        GameGUI.ShowHUD();

        if (show_offer)
        {
            // Rebuilds the offer dialog from the quest still held by OneTimeOfferDialog.me;
            // nothing opens if me is null.
            OneTimeOfferDialog.ReOpenWindow();
        }
        else
        {
            if(OneTimeOfferDialog.me != null)
            {
                // UberClose removes the offer's quest and clears the dialog's static state.
                OneTimeOfferDialog.me.UberClose();
            }
            WindowStacker.OnClosed();
        }
    }

    private static void ExitOffer()
    {
        show_offer = false;
        scene.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, 0.4f, OnCloseDone);
    }
}
