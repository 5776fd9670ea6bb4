/*
 * Shows a full-screen background picture with a text strip and skip and next buttons, kept as the
 * single BackgroundPictureCS.me instance. The constructor destroys any previous instance and turns
 * off map clicks and interaction with other on-screen scenes. It then sizes the picture and mascot
 * dialog from the GUI camera, fades in and sends the "back" script event. The static SetText,
 * Update and OnMouseClick methods handle the text animations, the next button's idle blinking and
 * a manual hit test for skip. DoDestroy removes the text scene and restores the saved click and
 * interaction state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class BackgroundPicture : BackgroundPictureCS {
    private UnityEngine.GameObject go;
    private exAtlas atlas;
    private exSprite spr;

    private static GJGUIScene scene;
    private static GJGUIElement text;

    /// <summary>
    /// Set by ShowSkipButton and called by OnMouseClick; cleared each time a new picture is built.
    /// </summary>
    protected static System.Action skip_listener;
    private static System.Action oy;
    private static System.Action oz;

    public BackgroundPicture(string picture_name) {
        if (BackgroundPictureCS.me != null) {
            (BackgroundPictureCS.me as BackgroundPicture).DoDestroy();
        }

        BackgroundPictureCS.visible = true;

        ResetTime();
        BackgroundPictureCS.two_maskot_mode = false;
        BackgroundPictureCS.all_maskots = new Dictionary<string, DynamicPicture>();

        //Trick, to avoid pressing buttons when picture has appeared-------
        GJIsoMouseInput.ResetPresses();
        // Saved so DoDestroy can restore the map click setting turned off here.
        BackgroundPictureCS.map_enabled_before = GJIsoMouseInput.map_clicks_enabled;
        GJIsoMouseInput.map_clicks_enabled = false;
        //------------------------------------------------------------------
        skip_listener = null;

        BackgroundPictureCS.txtr_size = new Vector2(1024, 1024);
        bool need_destroy_atlas_textures = true;

        // The name "1" means no picture: only the text scene is drawn, and OnFadeInDone runs after
        // a 0.05 s timer instead of a fade.
        if (picture_name != "1") {
            pic = new DynamicPicture("Backgrounds/" + picture_name, string.Empty, need_destroy_atlas_textures, BackgroundPictureCS.txtr_size);
            // Half the visible width in world units. With orthographic size 384 on a 1024x768
            // screen this gives 512, picture scale 102.4, mascot scales 80 and 60, sw 819.2, sh
            // 460.8, MASKOT_X_POS 120 and maskot_dialog_dy -85.8.
            float ww = MainGame.instance.gui_camera.orthographicSize * Screen.width / Screen.height;

            GlobalPrefs.picture_1024_scale = ww / 1000f * 200;
            GlobalPrefs.maskot_dialog_scale_y = MainGame.instance.gui_camera.orthographicSize * 120f / 768f;
            GlobalPrefs.maskot_dialog_scale_x = GlobalPrefs.maskot_dialog_scale_y * 4f / 3f;

            float sw = 1024f * GlobalPrefs.maskot_dialog_scale_x / 100f;
            float sh = 768f * GlobalPrefs.maskot_dialog_scale_y / 100f;

            BackgroundPictureCS.MASKOT_X_POS = (int)(ww - sw / 2f + 18);
            GlobalPrefs.maskot_dialog_dy = -(MainGame.instance.gui_camera.orthographicSize - sh / 2f + 18) / 2f;


            Debug.Log("GlobalPrefs.picture_1024_scale = " + GlobalPrefs.picture_1024_scale + ", div = " + MainGame.prefs.cam_size_divider + ", GlobalPrefs.maskot_dialog_scale = " + GlobalPrefs.maskot_dialog_scale);

            pic.SetScale(GlobalPrefs.picture_1024_scale);

            if (GlobalPrefs.retina_phone) {
                pic.SetY(-(Screen.height / MainGame.instance.gui_camera.orthographicSize) * 60f);
            }
            else {
                // Off retina phones, the dialog offset is recomputed from the scaled picture
                // height times 0.45 instead of from the camera size.
                float ph1024 = 1024f * GlobalPrefs.picture_1024_scale / 100f;
                float tmpK = 0.45f;
                float phc = ph1024 * tmpK / 2f;
                Debug.Log("ph = " + phc);
                GlobalPrefs.maskot_dialog_dy = -(phc - sh / 2f + 18) / 2f;
            }

            // Applied after the retina branch, so it overrides that vertical position.
            if (MainGame.prefs.is_480) {
                pic.SetY(-150);
            }
        }
        else {
            pic = null;
        }

        scene = GJGUIEngine.DrawScene("back_maskot_text", 0, 0,  -12);
        text = scene.GetElementByName("text");
        text.SetText(string.Empty);
        scene.UpdatePosition();
        scene.GetElementByName("skip_btn").visible = scene.GetElementByName("skip_txt").visible = false;
        scene.GetElementByName("skip_txt").SetText(GJL.L("SKIP_TXT"));
        scene.GetElementByName("next_txt").SetText(GJL.L("NEXT_TXT"));

        me = this;
        // For counting a showing period of time
        GJCommon.UpdateTicks();

        if (pic != null) {
            // The picture starts transparent and fades in over 0.3 s; both paths end in
            // OnFadeInDone.
            GJTimer.AddTimerEveryFrame(0.3f, pic.OnFadeIn, OnFadeInDone);
            pic.SetAlpha(0);
        }
        else {
            GJTimer.AddTimer(0.05f, OnFadeInDone);
        }

        // Turned back on in DoDestroy.
        GJGUIEngine.SetAllOnscreenScenesInteraction(false);
    }

    private static void OnFadeInDone() {
		Debug.Log("OnFadeInDone");
        GameScriptEngine.TextIDEvent("back");
    }

    public static void SetText(string t) {
        if (me == null || !visible || scene == null) return;

        me.ResetTime();

        // The first text appears at once; later texts wait for the "hide" animation, so the old
        // text is replaced only after it has gone.
        if (cur_text == string.Empty)
            DoSetText(t);
        else
            scene.PlayAnimationByName("hide", ()=> { DoSetText(t); });
    }

    private static void DoSetText(string t) {
        if (me == null || !visible) return;
        cur_text = t;
        // Restarting the idle timer keeps the next button from blinking for another 3 seconds.
        me.ResetTime();
        text.SetText(t);
        scene.PlayAnimationByName("show");
    }

    public static void Hide() {
		Debug.Log("Hide");
        if (me != null)
            me.DoHide();
    }

    public static void BackgroundFinalHide() {
        Debug.Log("BackgroundFinalHide, me = " + me);
        if (me != null) {
            // With an instance, the mascot disappears first and OnMaskotDisappearedFinal runs
            // afterwards.
            DissappearMaskot(me.OnMaskotDisappearedFinal);
        }
        else {
            Hide();
        }
    }

    public static void HideSkipButton() {
        if ((me == null) || (scene == null)) return;
        scene.GetElementByName("skip_btn").visible = scene.GetElementByName("skip_txt").visible = false;
    }

    public static void ShowSkipButton(System.Action _skip_listener)
    {
        if ((me == null) || (scene == null)) return;

        Debug.Log("Showing skip button");
        scene.GetElementByName("skip_btn").visible = scene.GetElementByName("skip_txt").visible = true;
        skip_listener = _skip_listener;
        scene.AddListener("skip_btn", _skip_listener);
    }

    public static void OnMouseClick(float x, float y) {
        if ((me == null) || (scene == null)) return;
        if (scene.GetElementByName("skip_btn").visible == false) return;
        if (skip_listener == null) return;

        var skip_btn = scene.GetElementByName("skip_btn");
        var next_btn = scene.GetElementByName("next_btn");
        Debug.LogWarning("Click: " + x + ", " + y + "; e.spr.pos = " + skip_btn.spr.transform.position + " ;;;;; e.size: " + skip_btn.width + "x" + skip_btn.height + " ;;;; e.x = " + skip_btn.x + "; h-e.y = " + (Screen.height - skip_btn.y) + ", e2.x = " + next_btn.x);

        
        // Click coordinates are divided by cam_size_divider, unless it is zero, before being
        // compared with the button coordinates.
        if (MainGame.prefs.cam_size_divider != 0) {
            x = x / MainGame.prefs.cam_size_divider;
            y = y / MainGame.prefs.cam_size_divider;
        }

        // A click counts when x lies between the skip button's x and the next button's x, and y is
        // below Screen.height minus the skip button's y.
        if ((x > skip_btn.x) && (x < next_btn.x)) {
            if (y < Screen.height - skip_btn.y)
                skip_listener();
        }
    }


    public override void Destroy() {
        DoDestroy();
        // Destroy also notifies WindowStacker, while replacing an old picture in the constructor
        // calls only DoDestroy.
        WindowStacker.OnClosedBackground();
        Debug.Log("Destroy, false");
        doing_animation = false;
    }

    public static void Update() {
        if ((me == null) || (scene == null)) return;

        float t = GJCommon.GetTicksInSeconds();
        BackgroundPicture me_pic = me as BackgroundPicture;
        // The next button blinks once more than 3 seconds have passed since the last ResetTime,
        // which SetText and DoSetText call.
        bool need_blink = (t - me_pic.last_time > 3f);
        GJGUIElement next_btn = scene.GetElementByName("next_btn");
        if (need_blink) {
            next_btn.blinking = true;
        }
        else {
            next_btn.SetBlinkingOff();
        }
    }

    public override void ResetTime() {
        base.ResetTime();
        last_time = GJCommon.GetTicksInSeconds();
        if (scene == null) return;
        scene.GetElementByName("next_btn").blinking = false;
    }

    private static string cur_text = string.Empty;

    public override void DoDestroy() {
        base.DoDestroy();
        if (scene != null) {
            GJGUIEngine.RemoveScene(scene);
        }
        // Restores the values saved in the constructor, so the map and other scenes respond again.
        GJIsoMouseInput.map_clicks_enabled = BackgroundPictureCS.map_enabled_before;
        Debug.Log("DoDestroy, false");
        doing_animation = false;
        GJGUIEngine.SetAllOnscreenScenesInteraction(true);
    }
}
