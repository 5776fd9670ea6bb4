using UnityEngine;
using System;

public enum TwToken {Request, Access};

public class SocialWindow : BigDialog
{
    public const string FRIEND_WINDOW = "friends_window";
    public const string MWORD_WINDOW = "mword_window";

    protected string           input_code = "";
    public  bool               waiting_code;
    protected TouchScreenKeyboard keyboard;

    public SocialWindow()
    {
        if (PlayerPrefs.HasKey("fb_enabled"))
            GJSocial.fb_enabled = PlayerPrefs.GetString("fb_enabled") == "1";
        
        GJSocial.Init();

        DrawScene("social_dialog");
        me = this;

        if (!IsInternetAvailable())
            return;
        
        DrawSocialWindow();
        
        GameGUI.scene_main.GetElementByName("main_2").SetBlinkingOff();

        UpdateOverTime();
    }

    public static void ShowSocialWindow()
    {
        MainGame.social_try_to_open = false;
        new SocialWindow();
        var platform = GGSupportNS.Platform.Android;
        #if UNITY_IPHONE
        platform = GGSupportNS.Platform.IOS;
        #endif
        GGSupportNS.GGSupport.Init(GGSupportNS.GameIdentificator.FableKingdom, "gg_support", platform, MainGame.player != null ? MainGame.player.unique_id : string.Empty, GJBundleVersion.GetBundleVersion() + " : " + AssetsVer.GAME_DATA_BUILD_VERSION, GJL.GetLocaleCode(), string.Empty, null, ggSupportOnLoaded);
    }

    private static void ggSupportOnLoaded(string loadingUrl, bool success, string errorMessage)
    {
        if(success)
        {
            GGSupportNS.GGSupport.Show();
        }
        else
        {
            GGSupportNS.GGSupport.Hide();

            if (me != null)
                me.Close();

            new SimpleWindow(GJL.L("INTERNET_PROBLEM_HDR"), GJL.L("INTERNET_PROBLEM_BANK_TXT"), "", null, false, true, OnInternetProblemWindowsClosed);
        }
    }

    void SwitchToWindow(string window_to_set_window)
    {
        if (window_to_set_window == cur_window)
            return;

        cur_window = window_to_set_window;
        
        if (wait_internet_check)
        {
            SetSwitchButton();
            DrawConnectionPart();
            HideFriendConnectionBtn();
            
            HideGpgsSection();
        }
        else
        if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up)
        {
            SetSwitchButton();
            DrawConnectionPart();
            if (!Facebook.Unity.FB.IsInitialized && fb_have_conected)
            {
                ConnectToFb();
            }
        }
        else
        {
            SetSwitchButton();
            DrawConnectionPart();
            HideFriendConnectionBtn();
            OnInternetChecked();
            
            HideGpgsSection();
        }
    }

    public static string show_tutorial_arrow_after_open = "";    
    
    void InitStartFlags()
    {
        friends_count = MainGame.player.unistorage.GetIntValueOrDefault("friends_count", 0);
        
        int new_inst = MainGame.player.CalculateNewInstalledFriends();
        friends_count += new_inst;
        MainGame.player.unistorage.SetValue("friends_count", friends_count + "");
        friends_rew_stage = MainGame.player.unistorage.GetIntValueOrDefault("friends_rew_stage", 0);

        fb_have_conected = MainGame.player.unistorage.GetIntValueOrDefault("fb_have_conected", 0) == 1;
        tw_have_conected = MainGame.player.unistorage.GetIntValueOrDefault("tw_have_conected", 0) == 1;
    }
    
    static string cur_window = MWORD_WINDOW;
    
    public void DrawSocialWindow()
    {
        if (me == null || scene == null)
            return;
        
        if (GameGUI.tutorial_arrow_tid == "social_window_fb_login")
        {
            cur_window = FRIEND_WINDOW;
        }

        if (GameGUI.tutorial_arrow_tid == "social_window_ref_use")
        {
            cur_window = MWORD_WINDOW;
        }

        scene.GetElementByName("txt_header").SetText(GJL.L("SOCIAL_WINDOW_HDR"));
        
        scene.SetGroupVisible("gpgs_group", false);
        
        InitStartFlags();
        
        SetSwitchButton();
        DrawConnectionPart();

        show_tutorial_arrow_after_open = "";
        if (GameGUI.tutorial_arrow_tid == "social_window_fb_login")
        {
            GameGUI.HideTutorialArrowGUI("social_window_fb_login");
            show_tutorial_arrow_after_open = "facebook_login";
        }
        if (GameGUI.tutorial_arrow_tid == "social_window_ref_use")
        {
            GameGUI.HideTutorialArrowGUI("social_window_ref_use");
            show_tutorial_arrow_after_open = "ref_use";
        }

        MainGame.RefFactory.pingAppServer();
    }
    
    
    void DrawConnectionPart()
    {
        switch (cur_window)
        {
            case FRIEND_WINDOW:
                ShowWaitingCircle(false);
                ShowAllFriendElement(true);
                ShowAllWordElement(false);
                DrawFriendsWindow();
                break;
            
            case MWORD_WINDOW:
                ShowAllFriendElement(false);
                ShowAllWordElement(true);
                DrawWordWindow();
                break;
        }

        scene.SetGroupVisible("twitter", false);
    }
    
    void DrawFriendsWindow()
	{
        int goto_rew_n =  GetCurFriendRewN();
        
        Func<int,Action> action = (ss) => {
                return ()=> {
                    GiveFriendReward(ss);
                };
        };
        
        for (int i = 1; i <= 5; i++)
        {
            scene.GetElementByName("count_d_" + i).SetText(MainGame.game_data.friends_rew[i - 1].reward.cri + "");
            scene.GetElementByName("fcount_" + i).SetText(MainGame.game_data.friends_rew[i - 1].friends_count + "");
           
            scene.GetElementByName("done_" + i).visible = i <= friends_rew_stage;
            if (i == goto_rew_n)
            {
                scene.AddListener("get_" + i, action(i - 1));
            }
            else
            {
                scene.GetElementByName("get_" + i).visible =
                    scene.GetElementByName("get_txt_" + i).visible = false;
            }
        }
        
        scene.GetElementByName("fb").visible = true; 
        scene.GetElementByName("fb_con").visible = true;
        scene.GetElementByName("fb_cri").visible = true;
        scene.GetElementByName("fr_btn_fb").visible = true;
        scene.GetElementByName("fb_plus_txt").visible = true;
        scene.GetElementByName("fb_btn_txt").visible = true;
        
        scene.GetElementByName("fb_2").visible = false; 
        scene.GetElementByName("fb_con_2").visible = false;
        scene.GetElementByName("fb_cri_2").visible = false;
        scene.GetElementByName("fr_btn_fb_2").visible = false;
        scene.GetElementByName("fb_plus_txt_2").visible = false;
        scene.GetElementByName("fb_btn_txt_2").visible = false;
        
        scene.SetGroupVisible("gpgs_group", false);
        
        scene.AddListener("send_btn", SendGift);
        
        scene.GetElementByName("txt_main").visible = true;
        scene.GetElementByName("txt_btn").SetText(GJL.L("SEND_GIFT"));

        SetFriendConnectionBtn();

        scene.GetElementByName("txt_subheader").SetText(GJL.L("SW_SEND_GIFT_HDR"));
        scene.GetElementByName("txt_subheader").visible = true;

        scene.GetElementByName("inet_txt").visible = false;

    }

    void ConnectToFb()
    {
        OnSocialAction();
        GJSocial.fb_login_was_ever_tried = false;
        GJSocial.InitializeFBSDK();
    }

    void MailSupport()
    {
        GGSupportNS.GGSupport.Load();
    }

    void HideFriendConnectionBtn()
    {
        scene.SetGroupVisible("connecting", false);
        scene.SetGroupVisible("gpgs_group", false);
        scene.GetElementByName("inet_txt").visible = true;
        scene.GetElementByName("inet_txt").SetText(GJL.L("INTERNET_CHECKING_TXT"));
        ShowWaitingCircle(true);
    }

    void HideGpgsSection()
    {
        scene.SetGroupVisible("gpgs_group", false);
    }

    public void OnSocialAction()
    {
        scene.SetGroupVisible("connecting", false);
        scene.GetElementByName("inet_txt").visible = true;
        scene.GetElementByName("inet_txt").SetText(GJL.L("SOCIAL_WAITING"));
        ShowWaitingCircle(true);
    }

    public static void InternetChecked()
    {
        if (me != null && me.wait_internet_check)
        {
            me.wait_internet_check = false;
            me.OnInternetChecked();
        }
    }

    public static void SocialActionDone()
    {
        if (me != null)
        {
            me.OnInternetChecked();
        }
    }

    public void OnInternetChecked()
    {
        ShowWaitingCircle(false);
        if (scene != null)
        {
            GJGUIElement inet_txt = scene.GetElementByName("inet_txt");
            if (inet_txt != null)
            {
                if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up)
                {
                    inet_txt.visible = false;
                    DrawConnectionPart();
                    
                    GJTimer.AddTimer(1.2f, ShowTutorialAfterOpen);
                }
                else
                {
                    show_tutorial_arrow_after_open = "";
                    inet_txt.SetText(GJL.L("INTERNET_PROBLEM_SOCIAL_TXT"));
                }
            }
        }
    }

    public bool IsInternetAvailable()
    {
        if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Down)
        {
            ShowWaitingCircle(false);
            Debug.LogWarning("internet_connevtion_ok = " + RefFactory.CurrentNetworkStatus + ", prices = " + MainGame.prices.has_data);
            Close();
            new SimpleWindow(GJL.L("INTERNET_PROBLEM_HDR"), GJL.L("INTERNET_PROBLEM_SOCIAL_TXT"), "", null, false, true, OnInternetProblemWindowsClosed);
            
			return false;
        }

		return true;
    }

    public void UpdateOverTime()
    {
        if (me != null && IsInternetAvailable())
        {
            GJTimer.AddTimer(3.0f, UpdateOverTime);
        }
        else
        {
            Debug.Log("[SocialWindow:] IsInternetAvailable() | me = " + me);
        }
    }

    static void OnInternetProblemWindowsClosed()
    {
        if (me != null)
            me.Close();
        
        MainGame.instance.waiting_circle_2.SetActive(false);
        GameGUI.ShowHUD();
    }

    void ShowTutorialAfterOpen()
    {
        if (show_tutorial_arrow_after_open != "")
        {
            GameGUI.ShowTutorialArrowGUI(show_tutorial_arrow_after_open);
            show_tutorial_arrow_after_open = "";

        }
    }

    static int friends_count;
    static int friends_rew_stage;
    static bool fb_have_conected;
    static bool tw_have_conected;

    ///
    /// Invite friends part
    ///
    
    void InviteFriends()
    {
        OnSocialAction();
        GJSocial.InviteFriends();
    }

    ///
    /// Connect part
    ///

    void SetFriendConnectionBtn()
    {
        scene.GetElementByName("fb_con").SetText("Facebook");
        if (fb_have_conected && GJSocial.fb_enabled)
        {
            scene.GetElementByName("fb_cri").visible = false;
            scene.GetElementByName("fb_plus_txt").visible = false;
            scene.GetElementByName("fb_btn_txt").SetText(GJL.L("SW_INVITE"));
            scene.AddListener("fr_btn_fb", InviteFriends);
            
            scene.GetElementByName("txt_main").SetText(GJL.L("SEND_GIFT_TO_FRIEND"));
            scene.GetElementByName("txt_btn").visible = true;
            scene.GetElementByName("send_btn").visible = true;
        }
        else
        {
            scene.GetElementByName("fb_plus_txt").SetText("+" + MainGame.game_data.fb_con_rew.cri);
            scene.GetElementByName("fb_btn_txt").SetText(GJL.L("SW_CONNECT"));
            scene.AddListener("fr_btn_fb", ConnectToFb);

            scene.GetElementByName("txt_main").SetText(GJL.L("NEED_FB_CONNECT_TO_SEND_GIFT"));
            scene.GetElementByName("txt_btn").visible = false;
            scene.GetElementByName("send_btn").visible = false;
        }
    }
    
    ///
    /// Invite word part
    ///
    
    void DrawWordWindow()
    {
        scene.GetElementByName("txt_subheader").SetText(GJL.L("REFCODE_HDR"));
        
        string word = "";
        
        ShowConfirmButtons(true);
        scene.AddListener("btn_ok", OnBarClicked);

        scene.GetElementByName("txt_btn").SetText(GJL.L("REFCODE_ENTER_BTN"));
        
        GJGUIElement mail_con = scene.GetElementByName("mail_con");
        
        bool mail_visible = true;
        
        scene.GetElementByName("btn_mail").visible = mail_visible;
        scene.GetElementByName("txt_mail").visible = mail_visible;
        mail_con.visible = mail_visible;
        scene.GetElementByName("mail_con").SetText(GJL.L("MAIL_SUPPORT_TXT"));
        scene.GetElementByName("txt_mail").SetText(GJL.L("MAIL_SUPPORT_BTN"));

        scene.AddListener("btn_mail", MailSupport);

        if (MainGame.player.ref_code == "")
        {
            ShowWaitingCircle(true);
            word = GJL.L("REFCODE_GET_WAITING");
            ShowConfirmButtons(false);
            scene.GetElementByName("fb_con").SetText("Facebook");
            scene.GetElementByName("fb").visible = false;
            scene.GetElementByName("fb_con").visible = false;
            scene.GetElementByName("txt_main").SetText(GJL.L("REFCODE_DESCR", word)  + GJL.L(GJSocial.fb_enabled ? "REFCODE_DESCR_2" : "FB_DISABLED_DESCR"));
            scene.GetElementByName("fb_plus_txt").visible = scene.GetElementByName("fb_cri").visible = false;
            scene.GetElementByName("inet_txt").visible = false;
            InitSharingButtons(false);
            UpdateInputString();

        }
        else
        {
            word = MainGame.player.ref_code;
            scene.GetElementByName("fb_con").SetText("Facebook");
            scene.GetElementByName("fb").visible = true;
            scene.GetElementByName("fb_con").visible = true;
            scene.GetElementByName("txt_main").SetText(GJL.L("REFCODE_DESCR", word) + GJL.L(GJSocial.fb_enabled ? "REFCODE_DESCR_2" : "FB_DISABLED_DESCR"));
            scene.GetElementByName("fb_plus_txt").visible = scene.GetElementByName("fb_cri").visible = !fb_have_conected;
            scene.GetElementByName("inet_txt").visible = false;
            
            if (fb_have_conected && GJSocial.fb_enabled)
            {
                InitSharingButtons(true);
                ShowWaitingCircle(false);
            }
            else
            {
                scene.GetElementByName("fb_plus_txt").SetText("+" + MainGame.game_data.fb_con_rew.cri);
                
                scene.GetElementByName("txt_share").SetText(GJL.L("SW_CONNECT"));
                scene.AddListener("btn_share", ConnectToFb);

                scene.GetElementByName("send_btn").visible = false;
            }
            
            UpdateInputString();
        }
    }
    
    protected void OnButtonOK()
    {
        
        MainGame.RefFactory.UseRefcode(input_code);
        waiting_code = true;
        DrawWaiting();
    }
    
    
    protected void OnBarClicked()
    {
        Debug.Log("Bar clicked");
        
        if (keyboard == null)
        {
            keyboard = TouchScreenKeyboard.Open(input_code, TouchScreenKeyboardType.Default, false, false, false, false);
            
            Debug.Log("Showing keyboard = " + keyboard);
        }
    }
    
    public static void Update()
    {
        if (me == null || cur_window != MWORD_WINDOW)
            return;
        
        me.UpdateInputString();
    }
    
    protected void UpdateInputString()
    {
        if (keyboard != null)
        {
            input_code = keyboard.text;
            
            if (keyboard.done)
            {
                keyboard = null;
                OnButtonOK();
            }
        }
    }

    protected override void OnShare()
    {
        if (!GJSocial.fb_enabled)
        {
            OnEnableFB();
            return;
        }

        Debug.Log("OnShare");
        GJSocial.PostRefcode(MainGame.instance.game_options.share_fb, false, MainGame.player.ref_code);
    }

    void OnEnableFB()
    {
        ShowConfirmButtons(false);
        scene.GetElementByName("txt_main").SetText(GJL.L("FB_ENABLE_WAITING"));
        scene.GetElementByName("btn_share").visible = scene.GetElementByName("txt_share").visible = false;
        GJSocial.fb_login_was_ever_tried = false;
        GJSocial.InitializeFBSDK();

    }

    protected void ShowConfirmButtons(bool show)
    {
        scene.GetElementByName("txt_btn").visible = show;
        scene.GetElementByName("btn_ok").visible = show;
    }
    
    ///
    /// Friends rew
    ///    
    
    void GiveFriendReward(int stage)
    {
        MainGame.player.unistorage.SetValue("friends_rew_stage", (stage + 1) + "");
        DrawSocialWindow();

        GameRes res = MainGame.game_data.friends_rew[stage].reward;
        res.ProcessDrop(0, 0);
    }
    
    int GetCurFriendRewN()
    {
        for (int i = 0; i < 5; i++)
        {
            if (MainGame.game_data.friends_rew[i].friends_count <= friends_count && i + 1 > friends_rew_stage)
                return i + 1;
        }

        return 0;
    }
    
    void ShowAllFriendElement(bool show)
    {
        scene.GetElementByName("send_btn").visible = show;
        
        scene.GetElementByName("fb").visible = true;
        scene.GetElementByName("fb_con").visible = true;
        scene.GetElementByName("fb_cri").visible = show;
        scene.GetElementByName("fb_plus_txt").visible = show;
        scene.GetElementByName("fr_btn_fb").visible = show;
        scene.GetElementByName("fb_btn_txt").visible = show;
        
        show = false;
        
        for (int i = 1; i < 6; i++)
        {
            scene.GetElementByName("day_" + i).visible =
                scene.GetElementByName("count_d_" + i).visible =
                    scene.GetElementByName("ic_day_" + i).visible = show;
            
            scene.GetElementByName("done_" + i).visible =
                scene.GetElementByName("fcount_" + i).visible =
                    scene.GetElementByName("fi_" + i).visible = show;
            
            scene.GetElementByName("get_txt_" + i).visible =
                scene.GetElementByName("get_" + i).visible = show;
            
            scene.GetElementByName("get_txt_" + i).SetText(GJL.L("SW_GET"));

            if (i < 5)
                scene.GetElementByName("arr_" + i).visible = show;
        }
    }

    void ShowAllWordElement(bool show)
    {
        scene.GetElementByName("txt_subheader").visible = show;
        scene.GetElementByName("txt_btn").visible =
            scene.GetElementByName("btn_ok").visible = show;
        
        scene.GetElementByName("txt_main").visible = show;

        scene.GetElementByName("fb_con").visible =
            scene.GetElementByName("fb").visible = true;

        scene.GetElementByName("txt_share").visible =
            scene.GetElementByName("btn_share").visible = show;
    }

    void SendGift()
    {
        Close();
        WindowStacker.OpenWindow(GiftItemsDialog.ShowGiftItemsDialog);
    }
    
    // The tab buttons: friends and code; the current tab's button is shown pressed, as the leaderboard's tabs.
    void SetSwitchButton()
    {
        string up_btn_img = "hint_button";
        string down_btn_img = "hint_button_down";

        if (GlobalPrefs.retina_phone)
        {
            up_btn_img = "i_button_yellow_s_02";
            down_btn_img = "i_button_pink_s_02";
        }

        scene.GetElementByName("tab_friends").SetSprite(cur_window == FRIEND_WINDOW ? down_btn_img : up_btn_img);
        scene.GetElementByName("tab_code").SetSprite(cur_window == MWORD_WINDOW ? down_btn_img : up_btn_img);
        scene.AddListener("tab_friends", () => SwitchToWindow(FRIEND_WINDOW));
        scene.AddListener("tab_code", () => SwitchToWindow(MWORD_WINDOW));
    }
    
    protected override void ShowDone()
    {
        GameScriptEngine.TextIDEvent("socialwindow");
        base.ShowDone();
        
        if (!scene.GetElementByName("fr_btn_fb").visible && !scene.GetElementByName("btn_ok").visible)
        {
            ShowWaitingCircle(true);
        }
    }

    public static void OnLoginFBDone()
    {
        if (MainGame.player.unistorage.GetIntValueOrDefault("fb_have_conected", 0) == 0)
        {
            MainGame.game_data.fb_con_rew.ProcessDrop(0, 0);
        }
        MainGame.player.unistorage.SetValue("fb_have_conected", 1 + "");
        MainGame.player.triggers.CheckGameTrigger(GameTrigger.TR_LOGINE_FB);
        if (me != null)
        {
            me.DrawSocialWindow();
            if (cur_window == MWORD_WINDOW)
                me.DrawWordWindow();
        }
    }

    public static void OnLoginTwitterDone()
    {
        if (MainGame.player.unistorage.GetIntValueOrDefault("tw_have_conected", 0) == 0)
        {
            MainGame.game_data.tw_con_rew.ProcessDrop(0, 0);
        }
        MainGame.player.unistorage.SetValue("tw_have_conected", 1 + "");
        
        if (me != null)
        {
            me.DrawSocialWindow();
        }
    }

    protected void DrawWaiting()
    {
        ShowConfirmButtons(false);
        scene.GetElementByName("txt_main").SetText(GJL.L("REFCODE_WAITING"));
    }

    public override void Close()
    {
        ShowWaitingCircle(false);
        me = null;
        base.Close();
        
        GameGUI.HideTutorialArrowGUI("facebook_login");
        GameGUI.HideTutorialArrowGUI("ref_use");

        GameScriptEngine.TextIDEvent("socialclose");
    }

    private void ShowWaitingCircle(bool b)
    {
        Debug.Log("Waiting = " + b);
        
		MainGame.instance.waiting_circle_2.SetActive(b);
        
        if (scene != null)
        {
            GJGUIElement tr = scene.GetElementByName("scroll");
            MainGame.instance.waiting_circle_2.transform.position = tr.go.transform.position + new Vector3(tr.width/2, -tr.height/2 + 10, -10);
        }
    }

    public static SocialWindow me;
    public bool wait_internet_check;


}
