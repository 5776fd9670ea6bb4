/*
 * Shows one side bubble with text, an optional icon, an optional button and a hidden block of
 * buy-resource elements that subclasses can reveal. A new bubble destroys the current one at once
 * and then registers itself in the static me. HideWindow plays the hide animation, after which
 * DestroyImmidiate removes the scene and clears me. CloseAny and OnWaitingForTap act on whichever
 * bubble me holds.
 */
using System;
using UnityEngine;

public class SideFairyBubble
{
    private Action listener;
    protected bool added_tap_text = false;
    protected string txt_field = string.Empty;
    protected string main_txt;
    protected GJGUIScene scene;

    public SideFairyBubble(string txt, string icon, string button_text, Action button_listener, bool is_down_fairy = false)
    {
        if (me != null)
        {
            me.DestroyImmidiate();
        }

        Debug.Log("icon = " + icon);
        string scene_name = "sp_bubble_1";

        // The _d scene variant is used only for a down fairy on a retina phone.
        if (is_down_fairy && GlobalPrefs.retina_phone)
        {
            scene_name += "_d";
        }
        Debug.Log("scene_name = "+scene_name);
        scene = GJGUIEngine.DrawScene(scene_name, 0, 0, 1.0f);

        if (MainGame.prefs.is_480 && GameGUI.IsCinematicOn())
        {
            GameGUI.StartCinematicAnimation(false);
        }
        // Hiding the buy-resource block first also hides b_head_txt, which the icon check below
        // may show again.
        SetAllBuyResElement(false);
        bool show = button_text != string.Empty;
        this.scene.GetElementByName("button").visible = show;

        this.scene.GetElementByName("txt_button").visible = show;
        this.scene.GetElementByName("txt_button").SetText(GJL.L(button_text));

        show = icon != string.Empty;

        this.scene.GetElementByName("icon").visible = show;
        this.scene.GetElementByName("txt").visible = show;
        this.scene.GetElementByName("b_head_txt").visible = show;

        // With an icon, the text goes to b_head_txt and both txt and txt_c are hidden; without
        // one, it goes to txt_c.
        txt_field = icon == string.Empty ? "txt_c" : "b_head_txt";

        if (icon != string.Empty)
        {
            this.scene.GetElementByName("icon").SetSprite(icon);
            this.scene.GetElementByName("txt_c").visible = false;
            this.scene.GetElementByName("txt").visible = false;
        }

        main_txt = GJL.L(txt);
        this.scene.GetElementByName(txt_field).SetText(main_txt);
        this.added_tap_text = false;
        this.listener = button_listener;
        // Without a listener, the button simply closes the bubble.
        this.scene.AddListener("button", button_listener == null ? OnClosePressed : button_listener);

        this.scene.PlayAnimationByName("show", null);

        me = this;
        Sound.Play(Sound.SND_OPEN_PAPER_DIALOG);
    }

    public static void CloseAny()
    {
        if (me != null) me.HideWindow();
    }

    protected void HideWindow()
    {
        this.scene.PlayAnimationByName("hide", DestroyImmidiate);
        Debug.Log("hide side fairy");
    }

    protected void OnClosePressed()
    {
        this.HideWindow();
        // Closing also reports a tap to GameScriptEngine.
        GameScriptEngine.Tap();
        Sound.Play(Sound.SND_CLOSE_PAPER_DIALOG);
    }

    protected void DestroyImmidiate()
    {
        if (this.scene != null)
        {
            GJGUIEngine.RemoveScene(this.scene);
        }
        // me is cleared whether or not a scene existed.
        me = null;
        Debug.Log("kill side fairy");
    }

    protected void ShowBuyResContents(bool show)
    {
        // The crystal text and icon, the buy button, its label and b_head_txt all take the same
        // flag.
        GJGUIElement exp = this.scene.GetElementByName("b_head_txt");
        bool show2 = show;
        this.scene.GetElementByName("b_res_cri_txt").visible = show2;

        show2 = show;
        this.scene.GetElementByName("b_res_cri").visible = show2;

        show2 = show;
        this.scene.GetElementByName("b_res_btn_txt").visible = show2;

        show2 = show;
        this.scene.GetElementByName("b_res_btn").visible = show2;

        exp.visible = show2;
    }

    public static void OnWaitingForTap()
    {
        if (me == null) { return; }
        // The tap hint is appended once per bubble, and added_tap_text blocks repeats.
        if (!me.added_tap_text)
        {
            me.added_tap_text = true;
            me.scene.GetElementByName(me.txt_field).SetText(me.main_txt + "\n\n" + GJL.L("FAIRY_TAP_TO_CONTINUE"));
        }
    }

    public void SetAllBuyResElement(bool show)
    {
        if (this.scene == null)
        {
            Debug.LogError("SideFairyBubble.scene SetAllBuyResElement is null!");
        }

        // Covers the four icon slots with their texts and the four info buttons, then the buy
        // block.
        for (int i = 1; i <= 4; i++)
        {
            this.scene.GetElementByName("b_res_i_" + i).visible = this.scene.GetElementByName("b_res_txt_" + i).visible = show;
        }
        
        for (int j = 1; j <= 4; j++)
        {
            this.scene.GetElementByName("info_" + j).visible = show;
        }
        this.ShowBuyResContents(show);
    }

    public static SideFairyBubble me = null;
}
