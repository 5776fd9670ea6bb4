/*
 * Runs the in-game bank dialog, which sells crystal and coin packs, shows a featured special offer
 * and has a rewarded-video free crystals button. ShowBank (or the tab helpers) requests price data
 * when needed and builds the window. The constructor then either waits in a loading state for
 * InternetChecked or draws at once, and DrawBank fills five product slots for the chosen tab, plus
 * the offer slot through DrawOffer. The static me points to the open window and is cleared in
 * Close, and static methods such as UpdateBank, InternetChecked and TryGetNewOffer use it to
 * decide whether to redraw a live window or only update static state. A self-rescheduling check in
 * UpdateOverTime closes the window when the network goes down, and closing without a payment fires
 * bank-close quests and triggers unless an offer dialog was opened from the bank.
 */
using System;
using UnityEngine;
using System.Collections.Generic;



/// <summary>
/// The open window is tracked through the static me; most static fields outlive the window and
/// carry state between openings.
/// </summary>
public class BankWindowNew : BigDialog
{
    /// <summary>
    /// Action preset with the least time left among the five shown products, or null; UpdateBank
    /// counts it down and redraws the tab when it reaches zero, and SetProdVisible clears it while
    /// products are hidden.
    /// </summary>
    public GamePreset timer_preset;
    public const int TAB_CRI = 1;
    public const int TAB_COINS = 2;
    /// <summary>
    /// Tab drawn when the window opens or redraws: 1 for crystals, 2 for coins, matching the TAB_
    /// constants.
    /// </summary>
    public static int open_on_tab = 1;
    /// <summary>
    /// Mirrors whether the video-offer button is shown; set by DrawBank and by
    /// UpdateSpecialOfferVisibility.
    /// </summary>
    public static bool special_offer_is_on = true;
    /// <summary>
    /// Static, so once the free crystals button is clicked it stays false for later windows;
    /// DrawBank reads it to decide whether the button blinks.
    /// </summary>
    private static bool blink_free_crystals = true;
    public bool wait_purchase = true;

    /// <summary>
    /// Fixed reward granted by GiveReward after a watched ad; created once per window.
    /// </summary>
    private GameRes reward = new GameRes(0, 0, 0, 0, 0, 1);
    /// <summary>
    /// Lifetime in seconds of the starter offer countdown in UpdateBank, counted from
    /// first_bank_open; 172800 seconds is 48 hours.
    /// </summary>
    public const int STARTER_LIFE_TIME = 172800;
    /// <summary>
    /// Cooldown in seconds between rewarded videos; ShowAdReward sets the player's vo_timer to now
    /// plus this value.
    /// </summary>
    public const int VO_TIMEOUT = 300;

    public int script_started;

    /// <summary>
    /// Price entries for the active tab; DrawBank reads indexes 0 to 4, so the list must hold at
    /// least five items.
    /// </summary>
    public List<AtomDonatePrice> prod_list = new List<AtomDonatePrice>();
    /// <summary>
    /// Product looked up from the special offer's first item; UpdateBank does nothing while it is
    /// null.
    /// </summary>
    public AtomDonatePrice offer;
    /// <summary>
    /// Timestamp of the very first bank opening, stored in PlayerPrefs under "bank_open" as a
    /// string and reread by UpdateBank.
    /// </summary>
    public static int first_bank_open;
    /// <summary>
    /// Time of the last offer lookup made while no window or offer exists; limits UpdateBank to one
    /// such lookup per two seconds.
    /// </summary>
    public static int last_offer_update;
    /// <summary>
    /// Id of the previous special offer, compared by TryGetNewOffer to detect a change.
    /// </summary>
    public static int old_special_offer_id;

    /// <summary>
    /// Cleared whenever a window opens; when true at CloseDone, the bank-close quests and triggers
    /// are skipped.
    /// </summary>
    public static bool payment_done;
    /// <summary>
    /// Chooses the countdown mode in UpdateBank: when true, a starter offer timed from
    /// first_bank_open; when false, a trigger-based timer.
    /// </summary>
    public static bool old_bank_offer;
    public static bool visible;

    /// <summary>
    /// InternetChecked consumes this when no window is open and opens a bank; the constructor
    /// clears it.
    /// </summary>
    public static bool need_show_bank;
    /// <summary>
    /// True only while the quest and trigger checks in CloseDone run.
    /// </summary>
    public static bool bank_was_just_closed;
    /// <summary>
    /// Set by BuyOffer so that closing the bank for an offer dialog does not count as a bank close;
    /// CloseDone resets it when no payment was made.
    /// </summary>
    public static bool no_trigger_on_close;
    /// <summary>
    /// The open window, or null; set after DrawScene in the constructor and cleared in Close.
    /// </summary>
    public static BankWindowNew me;
    /// <summary>
    /// Special offer chosen for the bank, shared by all windows and refreshed by TryGetNewOffer.
    /// </summary>
    public static SpecialOffer special_offer;

    /// <summary>
    /// Order matters: DrawScene must run before any scene access, and me must be set before
    /// InternetChecked so the check reaches this instance.
    /// </summary>
    public BankWindowNew()
    {
        if (FortuneWheel.visible)
            FortuneWheel.me.CloseImmidiate();

        Debug.Log("BankWindowNew");

        BankWindowNew.visible = true;

        SideFairyBubble.CloseAny();

        // The first-open timestamp is written only once, so the starter countdown keeps its start
        // across sessions.
        if (!PlayerPrefs.HasKey("bank_open"))
        {
            first_bank_open = GJCommon.current_timestamp;
            PlayerPrefs.SetString("bank_open", first_bank_open + String.Empty);
        }

        DrawScene("bank_new");
        BankWindowNew.me = this;
        payment_done = false;
        need_show_bank = false;

        scene.GetElementByName("header").SetText(GJL.L("HDR_BANK"));
        scene.GetElementByName("txt_veryfied").SetText(GJL.L("BANK_VERIFIED"));
        scene.GetElementByName("ic_veryfied").SetSprite("shield");
        scene.AddListener("btn_cri", delegate ()
        {
            DrawBank(1);
        });
        scene.AddListener("btn_coin", delegate ()
        {
            DrawBank(2);
        });


        if (this.scene.IsElementPresent("sp_offer"))
        {
            this.scene.GetElementByName("txt_sp_offer").SetText(String.Empty);
        }

        // Action banner and multiplier badges stay hidden until DrawBank decides from the presets
        // whether to show them.
        scene.SetItemsVisible(new string[]{"act", "act_x", "act_txt", "act_timer", "x_0", "x_1", "x_2", "x_3", "x_4"}, false);

        GameGUI.HideAllTutorialArrows();

        // With the network down, the window shows its loading state and pings the server, and
        // InternetChecked later draws it or reports the problem; otherwise it draws or reports
        // right away.
        if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Down)
        {
            SetBankWaiting();

            MainGame.RefFactory.pingAppServer();
        }
        else
        {
            InternetChecked();
        }

        GJStats.LogCustomEvent("Bank_Open Monetization");

        // If the status is Down, this closes the window again and shows the connection problem
        // dialog.
        IsInternetAvailable();

        // Starts the periodic connectivity check that runs for the window's lifetime.
        UpdateOverTime();
    }

    public void SetBankWaiting()
    {
        Debug.Log("SetBankWaiting");

        SetLoadingState(true);
        ShowWaitingCircle(true);
    }

    /// <summary>
    /// The entry points set the tab before building a new window, since drawing reads open_on_tab.
    /// </summary>
    public static void ShowCriBank()
    {
        BankWindowNew.open_on_tab = 1;
        ShowBank();
    }

    public static void ShowCoinBank()
    {
        BankWindowNew.open_on_tab = 2;
        ShowBank();
    }

    /// <summary>
    /// Requests product data only when product ids are known, no data has arrived yet and no
    /// request is running; without ids it connects to the server instead. The window is built in
    /// every case.
    /// </summary>
    public static void ShowBank()
    {
        if (MainGame.prices.has_prod_id)
        {
            Debug.Log("ShowBank has_prod_id = " + MainGame.prices.has_prod_id);

            if (!MainGame.prices.has_data && !MainGame.billing.pdata_in_progress)
            {
                MainGame.billing.GetProductData(MainGame.prices);
            }
        }
        else
        {
            MainGame.ConectToServer();
        }

        new BankWindowNew();
    }

    /// <summary>
    /// Fills the product and offer slots for tab 1 (crystals) or 2 (coins). Any other value keeps
    /// the previous prod_list and leaves the icon prefix and bonus template empty. Returns early
    /// when the scene is gone, marking the bank as not visible.
    /// </summary>
    public void DrawBank(int tab)
    {
        if (scene == null)
        {
            visible = false;
            return;
        }

        Debug.Log("DrawBank init");
        open_on_tab = tab;

        SetLoadingState(false);

        // UpdateBank skips its refresh while this text is visible, so hiding it turns countdown
        // updates back on.
        scene.GetElementByName("center_text").visible = false;

        scene.GetElementByName("btn_cri_txt").SetText(GJL.L("BANK_CRI_NEW"));
        scene.GetElementByName("btn_coin_txt").SetText(GJL.L("BANK_COINS_NEW"));
        scene.GetElementByName("marker_txt_of").SetText(GJL.L("BANK_LIMITED"));
        scene.GetElementByName("marker_txt_2").SetText(GJL.L("BANK_POPULAR"));
        scene.GetElementByName("marker_txt_4").SetText(GJL.L("BEST_BUY"));

        scene.SetItemsVisible(new string[] {"marker_txt_3", "marker_txt_5", "marker_3", "marker_5", "price_strike" }, false);

        String prefix = String.Empty;
        String tmpl = String.Empty;
        // Retina phones use the "i_" sprite variants for the tab buttons.
        String imgPack = GlobalPrefs.retina_phone ? "i_" : String.Empty;

        switch (tab)
        {
            case 1:
                {
                    prod_list = MainGame.prices.cri_price;
                    prefix = "cri_";
                    tmpl = "BANK_BONUS_CRI";
                    scene.GetElementByName("btn_cri").SetSprite(imgPack + "hint_button_down");
                    scene.GetElementByName("btn_coin").SetSprite(imgPack + "hint_button");
                    break;
                }
            case 2:
                {
                    prod_list = MainGame.prices.coin_price;
                    prefix = "coin_";
                    tmpl = "BANK_BONUS_COIN";
                    scene.GetElementByName("btn_cri").SetSprite(imgPack + "hint_button");
                    scene.GetElementByName("btn_coin").SetSprite(imgPack + "hint_button_down");
                    break;
                }
        }

        // The offer is drawn before the product loop; DrawOffer may itself pick a new special
        // offer.
        DrawOffer();

        List<String> idsBuff = new List<String>();
        // Builds a separate closure per product id, so each button buys its own product rather
        // than whatever the shared loop counter holds at click time.
        Func<String, Action> genPurchase = delegate (String ss) { return delegate() { PurchaseProduct(ss); }; };  

        // Runs from slot 4 down to 0, so idsBuff collects the ids in reverse slot order.
        for (int u = 4; u >= 0; u--)
        {
            var vPrName = prod_list[u].prod_name;
            var vCount = prod_list[u].count;
            var ss = prod_list[u].price_str;
            idsBuff.Add(prod_list[u].prod_id);

            // The localization key comes from the product id, not the stored name; everything from
            // the first "(" on and any trailing spaces are cut. For example, id "gems (sale)"
            // gives "PROD_gems (sale)", then "PROD_gems ", then "PROD_gems".
            vPrName = "PROD_" + prod_list[u].prod_id;
            int vIndx = vPrName.IndexOf("(");

            if (vIndx != -1)
            {
                vPrName = vPrName.Substring(0, vIndx);
                while (vPrName.Length > 0 && vPrName[vPrName.Length - 1] == ' ')
                { vPrName = vPrName.Substring(0, vPrName.Length - 1); }
            }

            String str = "???";
            scene.GetElementByName("prod_name_" + u).SetText(GJL.L(vPrName));
            str = ss;
            scene.GetElementByName("prod_price_" + u).SetText(FixPriceString(str));
            scene.GetElementByName("btn_txt_" + u).SetText(GJL.L("BUY"));
            scene.GetElementByName("prod_ic_" + u).SetSprite(prefix + "prot_" + u);

            scene.AddListener("btn_" + u, genPurchase(prod_list[u].prod_id));
            scene.AddListener("btn_" + u+"b", genPurchase(prod_list[u].prod_id));

            // Best multiplier among presets for this product: 2 shows the x2 badge, 3 the plain
            // action badge, and anything else hides the badge.
            var vMult = GamePreset.GetBestBankModifier(prod_list[u].prod_id);

            var vIcoObj = scene.GetElementByName("x_" + u);
            switch (vMult)
            {
                case 2:
                    vIcoObj.visible = true;
                    if (MainGame.prefs.minimalistic_hud)
                    {
                        vIcoObj.SetSprite("i_billing_action_button_icon_x2");
                    }
                    else
                    {
                        vIcoObj.SetSprite("billing_action_button_icon_x2");
                    }
                    break;
                case 3:
                    vIcoObj.visible = true;
                    if (MainGame.prefs.minimalistic_hud)
                    {
                        vIcoObj.SetSprite("i_billing_action_button_icon");
                    }
                    else
                    {
                        vIcoObj.SetSprite("billing_action_button_icon");
                    }
                    break;
                default:
                    vIcoObj.visible = false;
                    break;
            }

            if (u >= 0)
            {
                var bonus_str = GJL.L(tmpl, GJCommon.FormatInt(vCount));
                scene.GetElementByName("prod_bonus_" + u).SetText(bonus_str);
            }
        }

        // Picks the action preset with the least time left among the five shown ids; null hides
        // the action banner.
        timer_preset = GamePreset.GetBestLowestTimeLeftPreset(idsBuff);

        if (timer_preset != null)
        {
            switch (timer_preset.bank_multiplyer)
            {
                case 3:
                    scene.GetElementByName("act_txt").SetText(GJL.L("BANK_X3_TEXT"));
                    break;
                case 2:
                    scene.GetElementByName("act_txt").SetText(GJL.L("BANK_X2_TEXT"));
                    break;
            }
            // Adds one second before formatting, so 59 seconds left is shown as 60.
            scene.GetElementByName("act_timer").SetText(GJL.L(GameGUI.FormatTime(timer_preset.time_left_for_bank + 1)));
            scene.SetItemsVisible(new string[] {"act", "act_x", "act_txt", "act_timer"}, true);

            var vIcoObj = scene.GetElementByName("act_x");
            // Only multipliers 2 and 3 set the icon; with other values the banner keeps whatever
            // sprite it had before.
            switch (timer_preset.bank_multiplyer)
            {
                case 2:
                    if (MainGame.prefs.minimalistic_hud)
                    {
                        vIcoObj.SetSprite("i_billing_action_icon_x2");
                    }
                    else
                    {
                        vIcoObj.SetSprite("billing_action_icon_x2");
                    }
                    break;
                case 3:
                    if (MainGame.prefs.minimalistic_hud)
                    {
                        vIcoObj.SetSprite("i_billing_action_icon_x3");
                    }
                    else
                    {
                        vIcoObj.SetSprite("billing_action_icon_x3");
                    }
                    break;
            }
        }
        else
        {
            scene.SetItemsVisible(new string[] { "act", "act_x", "act_txt", "act_timer" }, false);
        }

        // The free crystals button needs both the element in this layout and a live video-offer
        // preset.
        if (scene.IsElementPresent("sp_offer") && MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_VIDEO_OFFER_BANK) != null)
        {
            scene.GetElementByName("sp_offer").visible = scene.GetElementByName("txt_sp_offer").visible = true;
            scene.GetElementByName("clock_vo_txt").visible = scene.GetElementByName("clock_vo").visible = false;
            scene.GetElementByName("txt_sp_offer").SetText(GJL.L("FREE_CRYSTALS_BTN"));
            scene.AddListener("sp_offer", OnFreeCrystalsClicked);

            // Blinks only when the cooldown has ended, an ad is ready and the button has not been
            // clicked this session.
            if (GetVOTimer() <= 0 && VideoOffers.GetAvailableAd() != null)
            {
                scene.GetElementByName("sp_offer").blinking = blink_free_crystals;
            }

            special_offer_is_on = true;
        }
        else
        {
            special_offer_is_on = false;

            scene.GetElementByName("sp_offer").visible = scene.GetElementByName("clock_vo_txt").visible = scene.GetElementByName("clock_vo").visible = scene.GetElementByName("txt_sp_offer").visible = false;
        }

        Debug.LogWarning("bank_tutorial = " + MainGame.player.bank_tutorial);
        // Runs the bank tutorial script once, and only if the dialog has finished appearing;
        // otherwise ShowDone runs it.
        if (MainGame.player.bank_tutorial == 0 && dialog_shown)
        {
            MainGame.player.bank_tutorial = 1;
            GameScriptEngine.ExecuteScriptByID(500481);
        }
        // Recomputes visibility, blinking and the cooldown clock from the preset, price data and
        // cooldown, overriding the settings made above.
        if (scene.IsElementPresent("sp_offer"))
        {
            this.UpdateSpecialOfferVisibility();
        }
    }

    /// <summary>
    /// Fills the featured offer slot from the first product of the current special offer, or shows
    /// a waiting text when no loaded offer or matching price exists.
    /// </summary>
    public void DrawOffer()
    {
        string offer_price = String.Empty;

        // Can call DrawOffer again on this window when the offer id changed; the nested call stops
        // once its own lookup returns the same id again.
        TryGetNewOffer();

        SpecialOfferItem item = null;

        // Only offers whose assets have finished loading are used; when none applies, offer keeps
        // its previous value.
        if (special_offer != null && special_offer.all_loaded)
        {
            item = special_offer.products[0];

            if (item == null) {
                Debug.LogError("item is null! NEED TO CHECK!");
            } else {
                offer = MainGame.prices.GetProd(item.offer_id);
            }
        }

        if (offer != null && item != null)
        {
            // Type 0 uses the store price string, and types 2 and 3 show the item price with the
            // crystal or coin sign; any other type leaves the price empty.
            switch (item.type)
            {
                //цена за рубли
                case 0:
                    offer_price = FixPriceString(offer.price_str);
                    break;
                // цена за кристаллы
                case 2:
                    offer_price = GJL.CHAR_CRI + " " + item.price;
                    break;
                // цена за монеты
                case 3:
                    offer_price = GJL.CHAR_COINS + " " + item.price;
                    break;
            }

            Debug.LogWarning(item);

            scene.GetElementByName("prod_name_of").SetText(GJL.L(item.name));
            scene.GetElementByName("prod_price_of").SetText(offer_price);
            scene.GetElementByName("btn_txt_of").SetText(GJL.L("BOFF_MORE"));
            scene.GetElementByName("prod_bonus_of").SetText(String.Empty);

            GJGUIElement icNew = scene.GetElementByName("prod_ic_of");
            // Balance offers use a named sprite; the others use an atlas image loaded with the
            // offer.
            if (!special_offer.balance_offer)
            {
                icNew.SetSpriteFromAtlas(special_offer.icon_img);
            }
            else
            {
                icNew.SetSprite(special_offer.icon);
            }
            // Both the button and its second hit area open the offer details rather than buying
            // directly.
            scene.AddListener("btn_of", new Action(this.BuyOffer));
            scene.AddListener("btn_ofb", new Action(this.BuyOffer));
        }
        else
        {
            // Only the price label stays visible, and it carries the waiting text.
            scene.SetItemsVisible(new string[] {"prod_name_of", "btn_txt_of", "prod_bonus_of", "btn_ofb", "clock", "prod_ic_of"}, false);

            scene.GetElementByName("prod_price_of").SetText(GJL.L("OFFER_WAITING"));
        }
    }

    /// <summary>
    /// Normalizes store price strings: non-breaking spaces become spaces, a ",00" rouble suffix
    /// becomes " руб", and every rouble form ends as "p.". For example, "99,00 RUB" with a
    /// non-breaking space becomes "99,00 RUB", then "99 руб", then "99 p."; "149 ₽" becomes
    /// "149p.".
    /// </summary>
    public static String FixPriceString(String prs)
    {
        String res = prs.Replace("\u00A0", " ");

        res = res.Replace(",00RUB", " руб");
        res = res.Replace(",00\u00A0₽", " руб");
        res = res.Replace(",00 RUB", " руб");
        res = res.Replace(",00\u00A0RUB", " руб");

        res = res.Replace(" ₽", "p.");
        res = res.Replace("₽", "p.");
        res = res.Replace("руб", "p.");

        return res;
    }

    /// <summary>
    /// Ignored while the cooldown runs; the first real click stops the blinking for the rest of the
    /// session.
    /// </summary>
    void OnFreeCrystalsClicked()
    {
        if (scene == null)
        {
            visible = false;
            return;
        }

        if (GetVOTimer() > 0)
        {
            // nothing to do!
            return;
        }

        Debug.Log("OnFreeCrystalsClicked");

        blink_free_crystals = false;
        scene.GetElementByName("sp_offer").blinking = blink_free_crystals;

        if (VideoOffers.GetAvailableAd() != null)
        {
            // ShowAdReward runs as the ad callback, and the cooldown starts only there.
            VideoOffers.ShowAd(false, ShowAdReward);
        }
        else
        {                        
            new SimpleWindow(GJL.L("AD_NOT_AVAILABLE"), GJL.L("AD_NOT_AVAILABLE_DESC"), "OK", null, false, true);
        }
    }

    /// <summary>
    /// vo_timer holds the timestamp when the cooldown ends, so the result is the seconds remaining.
    /// For example, vo_timer 1300 and now 1000 give 300; zero or less means a video may be shown.
    /// </summary>
    private int GetVOTimer()
    { 
        return MainGame.player.vo_timer - GJCommon.GetNowTimestamp();
    }

    private void ShowAdReward()
    {
        // The cooldown ends VO_TIMEOUT seconds from now; for example, now 1000 gives vo_timer
        // 1300.
        MainGame.player.vo_timer = GJCommon.GetNowTimestamp();
        MainGame.player.vo_timer += VO_TIMEOUT;

        String t1 = GJL.L("VOFFERS_CRY_HDR");
        String t2 = GJL.L("DEEP_LINK_REW");
        // The reward is granted by GiveReward when this window's callback runs, not here.
        var vWnd = new SimpleWindow(t1, t2, GJL.L("OK"), null, true, true, GiveReward);
        vWnd.SetGameRes(reward, t2);
    }

    private void GiveReward()
    {
        // RH-3337: В этой версии предмет может быть только один, и он USEABLE,
        // поэтому не используем ProcessDropStatic, который работает только для
        // трат или только для покупок.
        this.reward.ProcessDrop();
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_GET_SPONSORPAY_CRY, 0, 1);
    }

    /// <summary>
    /// Auto-update callback for the cooldown clock that returns the formatted remaining time. Once
    /// the time reaches zero, it unregisters itself, swaps the clock for the button label and
    /// starts blinking if an ad is ready.
    /// </summary>
    private string AutoUpdateVOTimer()
    {
        if (GetVOTimer() > 0)
        {
            return GJL.L(GameGUI.FormatTime(GetVOTimer()));
        }
        else
        {
            GJGUIEngine.RemoveAutoupdate(scene.GetElementByName("clock_vo_txt"));
            scene.GetElementByName("clock_vo").visible = scene.GetElementByName("clock_vo_txt").visible = false;
            scene.GetElementByName("txt_sp_offer").visible = true;
            if (VideoOffers.GetAvailableAd() != null)
            {
                scene.GetElementByName("sp_offer").blinking = true;
            }
            return String.Empty;
        }
    }

    /// <summary>
    /// Sets no_trigger_on_close first, so a bank closed to make way for the offer dialog fires no
    /// close quests or triggers; called_from_bank is set after the dialog is built.
    /// </summary>
    void BuyOffer()
    {
        BankWindowNew.no_trigger_on_close = true;        
        var vOffr = new SpecialOffer();
        vOffr = special_offer;        
        new SpecialOfferDialog(vOffr, -1);
        SpecialOfferDialog.called_from_bank = true;
    }

    /// <summary>
    /// Picks the offer with the best priority from GameData's available offers for argument 2; may
    /// return null.
    /// </summary>
    public static SpecialOffer FindeOfferForBank()
    {
        SpecialOffer res;

        List<SpecialOffer> live_offers = GameData.GetAvailableSpecialOffers(2);
        res = SpecialOffer.GetSpecialOfferWithBestPriority(live_offers);

        return res;
    }

    public static void BlinkBankOffer()
    {
    }

    /// <summary>
    /// Periodic static refresh. With no window or no offer, it makes at most one offer lookup every
    /// two seconds and rereads first_bank_open. With an open, fully drawn window, it updates the
    /// action timer and the offer countdown.
    /// </summary>
    public static void UpdateBank()
    {
        if (me == null || special_offer == null)
        {
            // For example, a last update at 500 and now 501 give 1, so the lookup is skipped.
            if (GJCommon.current_timestamp - last_offer_update < 2)
                return;

            if (PlayerPrefs.HasKey("bank_open"))
            {
                first_bank_open = int.Parse(PlayerPrefs.GetString("bank_open"));
            }
            else
            {
                first_bank_open = 0;
            }

            last_offer_update = GJCommon.current_timestamp;
            TryGetNewOffer();
        }

        // Nothing is refreshed while loading or purchasing, since center_text is visible then.
        if (me == null || me.offer == null || me.scene == null || me.scene.GetElementByName("center_text").visible)
            return;

        if (me.timer_preset != null)
        {
            if (me.timer_preset.time_left_for_bank > 0)
            {
                me.scene.GetElementByName("act_timer").SetText(GJL.L(GameGUI.FormatTime(me.timer_preset.time_left_for_bank + 1)));
            }
            else
            {
                me.scene.SetItemsVisible(new string[] {"act", "act_x", "act_txt", "act_timer"}, false);
                // When the action expires, redrawing the tab picks the next action preset and
                // resets the badges.
                me.DrawBank(BankWindowNew.open_on_tab);
            }
        }
        else
        {
            if (me.scene.GetElementByName("act").visible)
            {
                me.scene.SetItemsVisible(new string[] {"act", "act_x", "act_txt", "act_timer"}, false);
            }
        }

        // Starter mode: the two novice packs get no countdown; for other offers the time left is
        // STARTER_LIFE_TIME minus the time since the first bank opening.
        if (old_bank_offer)
        {
            if (me.offer.prod_id == "novice_pack_2")
            {
                me.scene.GetElementByName("clock").visible = me.scene.GetElementByName("prod_bonus_of").visible = false;
                return;
            }

            if (me.offer.prod_id == "novice_pack_3")
            {
                me.scene.GetElementByName("clock").visible = me.scene.GetElementByName("prod_bonus_of").visible = false;
                return;
            }

            // For example, a first open at 1000 and now 101000 give 172800 - 100000 = 72800
            // seconds, displayed as 72801.
            var vSecs = STARTER_LIFE_TIME - (GJCommon.current_timestamp - first_bank_open);

            if (vSecs <= 0)
            {
                me.scene.GetElementByName("prod_bonus_of").SetText(GJL.L(GameGUI.FormatTimeNoDays(0)));
                // At zero the offer slot is redrawn, which may pick a different offer.
                me.DrawOffer();
            }
            else
            { me.scene.GetElementByName("prod_bonus_of").SetText(GJL.L(GameGUI.FormatTimeNoDays(vSecs + 1))); }
        }
        else
        {
            bool clock_needed = false;

            if (special_offer != null)
            {
                // Only a first-bank-opening start trigger yields a countdown; in any other case
                // the clock and bonus text are hidden.
                if (special_offer.start_triggers.Count > 0)
                {
                    var trg = special_offer.start_triggers[0];

                    if (trg.type == GameTrigger.TR_BANK_FIRST_OPENING)
                    {
                        int vSecs = trg.LeftToMax();

                        if (vSecs <= 0)
                        {
                            me.scene.GetElementByName("prod_bonus_of").SetText(GJL.L(GameGUI.FormatTimeNoDays(0)));
                            me.DrawOffer();
                        }
                        else
                        { me.scene.GetElementByName("prod_bonus_of").SetText(GJL.L(GameGUI.FormatTimeNoDays(vSecs + 1))); }

                        clock_needed = true;
                    }
                }
            }

            if (!clock_needed)
            {
                me.scene.GetElementByName("clock").visible = me.scene.GetElementByName("prod_bonus_of").visible = false;
            }
        }
    }

    /// <summary>
    /// Static callback for the connectivity result. With no window open, it opens a requested bank
    /// through WindowStacker; otherwise it lets the open window draw or report the failure.
    /// </summary>
    public static void InternetChecked()
    {
        if (me == null)
        {
            if (need_show_bank)
            {
                need_show_bank = false;
                WindowStacker.OpenWindow(ShowBankImid);
            }
        }
        else
        {
            me.OnInternetChecked();
        }
    }

    /// <summary>
    /// Draws only when the network is Up and prices have arrived. In any other case the window
    /// closes and a connection problem dialog appears, whose close callback also cleans up.
    /// </summary>
    public void OnInternetChecked()
    {
        ShowWaitingCircle(false);

        if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up &&
            MainGame.prices.has_data)
        {
            Debug.Log("BankWindow has_data = true");
            DrawBank(BankWindowNew.open_on_tab);
        }
        else
        {
            Debug.LogWarning("internet_connevtion_ok = " + RefFactory.CurrentNetworkStatus + ", prices = " + MainGame.prices.has_data);
            Close();
            new SimpleWindow(GJL.L("INTERNET_PROBLEM_HDR"), GJL.L("INTERNET_PROBLEM_BANK_TXT"), String.Empty, null, false, true, OnInternetProblemWindowsClosed);
        }
    }

    /// <summary>
    /// Only the Down status counts as unavailable. It also closes the window and shows the problem
    /// dialog, so callers must not use the window after a false result.
    /// </summary>
    public bool IsInternetAvailable()
    {
        if (RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Down)
        {
            ShowWaitingCircle(false);
            Debug.LogWarning("internet_connevtion_ok = " + RefFactory.CurrentNetworkStatus + ", prices = " + MainGame.prices.has_data);
            Close();
            new SimpleWindow(GJL.L("INTERNET_PROBLEM_HDR"), GJL.L("INTERNET_PROBLEM_BANK_TXT"), String.Empty, null, false, true, OnInternetProblemWindowsClosed);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reschedules itself through GJTimer with 3 for as long as a window is open and the network is
    /// not Down; the chain ends once either fails.
    /// </summary>
    public void UpdateOverTime()
    {
        if (me != null && IsInternetAvailable())
        {
            GJTimer.AddTimer(3, UpdateOverTime);
            return;
        }

        Debug.Log("[BankWindowNew:] IsInternetAvailable() | me = " + me);
    }

    /// <summary>
    /// Remembers the previous offer id, looks up again, and redraws the offer slot of an open
    /// window when a different offer is found.
    /// </summary>
    private static void TryGetNewOffer()
    {
        if (special_offer != null)
        {
            old_special_offer_id = special_offer.id;
        }

        special_offer = BankWindowNew.FindeOfferForBank();

        if (special_offer != null && special_offer.id != old_special_offer_id)
        {
            if (me == null)
            {
                BankWindowNew.BlinkBankOffer();
            }
            else
            {
                me.DrawOffer();
            }
        }
    }

    /// <summary>
    /// Closes the bank if it is still open, then hides the shared waiting circle and shows the HUD.
    /// </summary>
    static void OnInternetProblemWindowsClosed()
    {
        if (me != null)
        {
            me.Close();
        }
        MainGame.instance.waiting_circle_2.SetActive(false);
        GameGUI.ShowHUD();
    }

    /// <summary>
    /// Shows the loading state with a processing message, then asks billing to buy the product. The
    /// request carries the product's best multiplier and the bonus item from a live bank-bonus
    /// preset, or -1 when none applies.
    /// </summary>
    public void PurchaseProduct(String product_id)
    {
        SetBankWaiting();
        Debug.Log("PurchaseProduct " + product_id);

        // A visible center_text also makes UpdateBank skip refreshes and ShowDone show the waiting
        // circle, until DrawBank hides it.
        scene.GetElementByName("center_text").visible = true;
        scene.GetElementByName("center_text").SetText(GJL.L("PROCES_PURCHASE"));

        var vPrClass = GamePreset.GetBankBonusItem(MainGame.game_data.GetAllLivePresetOfType(GamePreset.PRESET_TYPE_BBONUS), product_id);

        MainGame.billing.PurchaseProduct(product_id, GamePreset.GetBestBankModifier(product_id), vPrClass == null ? -1 : vPrClass.bbonus_item);
    }

    void ClosePressed()
    {
        if (scene == null)
        {
            visible = false;
            return;
        }

        Debug.Log("ClosePressed Bank");
        visible = false;
        // Close runs after the hide animation finishes.
        scene.PlayAnimationByName("hide", Close);

        GameGUI.HideTutorialArrowGUI("bank_special_offer");
    }

    void SetLoadingState(bool loading)
    {
        if (scene == null)
        {
            visible = false;
            return;
        }

        Debug.Log("SetLoadingState = " + loading);

        SetProdVisible(!loading);

        if (loading)
        {
            scene.GetElementByName("center_text").SetText(GJL.L("BANK_LOADING"));
        }
    }

    /// <summary>
    /// Hiding the products also drops timer_preset and hides the action and multiplier items, so
    /// UpdateBank leaves them alone until DrawBank chooses again.
    /// </summary>
    void SetProdVisible(bool vis)
    {
        if (scene == null)
        {
            visible = false;
            return;
        }

        scene.SetGroupVisible("prod_desc", vis);

        if (!vis)
        {
            this.timer_preset = null;
            scene.SetItemsVisible(new string[] {"act", "act_x", "act_txt", "act_timer", "x_0", "x_1", "x_2", "x_3", "x_4"}, false);            
        }
    }

    /// <summary>
    /// If data is still loading when the appear animation ends, the waiting circle is shown;
    /// otherwise the one-time tutorial runs here when DrawBank could not run it yet.
    /// </summary>
    protected override void ShowDone()
    {
        GameScriptEngine.TextIDEvent("newbank");

        base.ShowDone();

        if (scene.GetElementByName("center_text").visible)
        {
            ShowWaitingCircle(true);
        }
        else if (MainGame.player.bank_tutorial == 0)
        {
            MainGame.player.bank_tutorial = 1;
            GameScriptEngine.ExecuteScriptByID(500481);
        }
    }

    public void DoClose()
    {
        Close();
    }

    /// <summary>
    /// Hides the waiting circle while me is still set, then clears me so static callbacks stop
    /// addressing this window.
    /// </summary>
    public override void Close()
    {
        ShowWaitingCircle(false);
        BankWindowNew.me = null;

        base.Close();

        // Reopens a one-time offer dialog that is kept across the bank.
        if (OneTimeOfferDialog.do_not_remove)
        {
            OneTimeOfferDialog.ReOpenWindow();
        }

        GameGUI.HideTutorialArrowGUI("bank_special_offer");
    }

    /// <summary>
    /// Close quests and triggers fire only when no payment was made. The first-close pair fires
    /// once per player through bank_first_exit, and both are skipped when the close came from
    /// BuyOffer.
    /// </summary>
    protected override void CloseDone()
    {
        base.CloseDone();

        bank_was_just_closed = true;

        if (!payment_done)
        {
            if (MainGame.player.bank_first_exit == 0 && !no_trigger_on_close)
            {
                MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_FIRST_BANK_CLOSE, -1);
                MainGame.player.triggers.CheckGameTrigger(GameTrigger.TR_BANK_FIRST_CLOSE);
                MainGame.player.bank_first_exit = 1;
            }

            if (!no_trigger_on_close)
            {
                MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_BANK_CLOSE, -1);
                MainGame.player.triggers.CheckGameTrigger(GameTrigger.TR_BANK_CLOSE);
            }

            no_trigger_on_close = false;
        }

        bank_was_just_closed = false;

        GameGUI.HideTutorialArrowGUI("bank_special_offer");
    }

    /// <summary>
    /// The circle is shared across the game; it is placed half the background's width right and
    /// half its height plus 50 down from the background's transform position.
    /// </summary>
    public void ShowWaitingCircle(bool b)
    {
        MainGame.instance.waiting_circle_2.SetActive(b);

        if (scene != null)
        {
            GJGUIElement bck = scene.GetElementByName("back");
            MainGame.instance.waiting_circle_2.transform.position = bck.go.transform.position + new Vector3(bck.width / 2, -bck.height / 2 - 50, -0.5f);
        }
    }

    /// <summary>
    /// Builds the window, then runs the connectivity result at once so the window draws or reports
    /// the problem.
    /// </summary>
    static void ShowBankImid()
    {
        BankWindowNew.ShowBank();
        BankWindowNew.InternetChecked();
    }

    /// <summary>
    /// The button requires a live video-offer preset and price data. During the cooldown the clock
    /// replaces the label and gets AutoUpdateVOTimer, and removing before adding keeps a single
    /// registration. Otherwise the button is shown and blinks only when an ad is ready.
    /// </summary>
    void UpdateSpecialOfferVisibility()
    {
        bool vis = (MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_VIDEO_OFFER_BANK) != null);
        vis = vis && (MainGame.prices.has_data);

        if (GetVOTimer() > 0)
        {
            scene.GetElementByName("clock_vo").visible = scene.GetElementByName("clock_vo_txt").visible = vis;
            scene.GetElementByName("txt_sp_offer").visible = false;

            GJGUIEngine.RemoveAutoupdate(scene.GetElementByName("clock_vo_txt"));
            GJGUIEngine.AddAutoupdate(scene.GetElementByName("clock_vo_txt"), AutoUpdateVOTimer);
        }
        else
        {
            scene.GetElementByName("sp_offer").visible = scene.GetElementByName("txt_sp_offer").visible = vis;

            if (VideoOffers.GetAvailableAd() != null && vis)
            {
                scene.GetElementByName("sp_offer").blinking = true;
            }
            else
            {
                scene.GetElementByName("sp_offer").blinking = false;
            }

            GJGUIEngine.RemoveAutoupdate(scene.GetElementByName("clock_vo_txt"));
        }

        special_offer_is_on = vis;
    }
}
