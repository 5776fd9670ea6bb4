/*
 * Window for removing a junk object. It lists up to three required resources, offers a buy button
 * for each one the player lacks, and shows a remove button once everything is held. The
 * constructor stores itself in the static me, draws the build_co scene and fills the rows through
 * Redraw. A purchase adds the missing amount and redraws. The remove button spends the build phase
 * price and starts the removal. Each call of the static Update refreshes the countdown or closes
 * the window when the junk is due to vanish. OnClose clears me and animates out, and
 * CloseImmidiate then removes the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RemoveJunkWindow
{
    public RemoveJunkWindow(COJunk co, GameRes gameres)
    {
        this.co = co;
        // The static Update works on me, so only the latest window gets its countdown refreshed.
        me = this;
        this.res = gameres;
        
        this.scene = GJGUIEngine.DrawScene("build_co", 0.0f, 0.0f, 1.0f);

        this.scene.AddListener("close", OnClose, true);
        this.scene.AddListener("build", OnBuildClick);

        this.scene.GetElementByName("sub_txt").visible = false;
        this.scene.GetElementByName("txt_header").SetText(GJL.L(this.co.data.all_name));
        this.scene.GetElementByName("btn_txt").SetText(GJL.L("REMOVE_JUNK"));

        // The BUY labels are used only outside retina phone layouts, and every buy_N access here
        // is guarded the same way.
        if (!GlobalPrefs.retina_phone)
        {
            this.scene.GetElementByName("buy_1").SetText(GJL.L("BUY"));
            this.scene.GetElementByName("buy_2").SetText(GJL.L("BUY"));
            this.scene.GetElementByName("buy_3").SetText(GJL.L("BUY"));
        }
        

        Redraw();

        this.scene.AddListener("dbtn_1", OnDonateButtonClicked_1);
        this.scene.AddListener("dbtn_2", OnDonateButtonClicked_2);
        this.scene.AddListener("dbtn_3", OnDonateButtonClicked_3);
        this.scene.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP, 0.4f);
        Sound.Play(Sound.SND_OPEN_DIALOG);
        
    }

    public void DoClose()
    {
        this.OnClose();
    }

    void Redraw()
    {
        // Redraw rebuilds all rows from the player's current resources, so it runs again after
        // each purchase and registers the info listeners again.
        this.donate_prices = new List<int>();
        
        this.reslist = this.res.GetResourcesDescription();
        int iter = 0;
        // f1 takes the row number as a parameter, so each info delegate keeps its own value
        // instead of sharing the loop counter iter.
        Func<int, Action> f1 = delegate(int ss) { return delegate{ShowInfo(ss);}; };
        foreach (GameResDescription rd in this.reslist)
        {
            iter++;
            if (iter > 3) { break; }
            bool enough = MainGame.player.IsEnoughRes(rd.ToGameRes());
            // A row can be bought only while the player lacks that resource, and an item with a
            // zero buy price never can.
            bool active = !enough;

            if (rd.type != GameResDescription.T_ITEM)
            {
                this.scene.GetElementByName("info_" + iter).visible = false;
            }
            else 
            {
                if (rd.buy_need_price == 0.0f) { active = false; }
                this.scene.AddListener("info_" + iter, f1(iter));
            }

            // The shown price is rounded up, so 12.3 displays as 13.
            this.scene.GetElementByName("pr_" + iter).SetText(Mathf.Ceil(rd.buy_need_price) + string.Empty);

            if (!GlobalPrefs.retina_phone)
            {
                this.scene.GetElementByName("buy_" + iter).visible = active;
            }
            
            this.scene.GetElementByName("pr_" + iter).visible = active;
            this.scene.GetElementByName("ok_dbtn_" + iter).visible = enough;
            this.scene.GetElementByName("dbtn_" + iter).visible = active;



            
        }

        // The row count sets the first background's horizontal spacing (-113 for three rows, -57
        // for two, 0 for one) and hides the info buttons of unused rows.
        switch (iter)
        {
            case 3:
                scene.GetElementByName("iback_1").spacing_hor = -113;
                scene.GetElementByName("iback_2").visible = true;
                scene.GetElementByName("iback_3").visible = true;
                break;
            case 2:
                scene.GetElementByName("iback_1").spacing_hor = -57;
                scene.GetElementByName("iback_2").visible = true;
                scene.GetElementByName("iback_3").visible = false;
                scene.GetElementByName("info_3").visible = false;
                break;
            case 1:
                scene.GetElementByName("iback_1").spacing_hor = 0;
                scene.GetElementByName("iback_2").visible = false;
                scene.GetElementByName("info_2").visible = false;
                scene.GetElementByName("iback_3").visible = false;
                scene.GetElementByName("info_3").visible = false;
                break;
        }
       
        scene.GetElementByName("iback_1").visible = false;
        scene.GetElementByName("iback_2").visible = false;
        scene.GetElementByName("iback_3").visible = false;

        bool active2;
        // Rows past the last resource lose their buy and done buttons.
        for (int iter_off = iter + 1; iter_off <= 3; iter_off++)
        {
            GJGUIElement exp = this.scene.GetElementByName("ok_dbtn_" + iter_off);
            bool show1 = false;
            this.scene.GetElementByName("dbtn_" + iter_off).visible = show1;

            exp.visible = show1;

            if (!GlobalPrefs.retina_phone)
            {
                scene.GetElementByName("buy_" + iter_off).visible = false;
            }
            
        }

        // The crystal icon and price show only where the buy button is visible and the done mark
        // is not.
        for (int ix = 1; ix <= 3; ix++)
        {
            GJGUIElement exp2 = this.scene.GetElementByName("cristal_" + ix);
            active2 = this.scene.GetElementByName("dbtn_" + ix).visible && !this.scene.GetElementByName("ok_dbtn_" + ix).visible;
            this.scene.GetElementByName("pr_" + ix).visible = active2;

            exp2.visible = active2;
        }

        
        // On retina phones, the count returned by DrawOnDialog resets the spacing to -130, -65 or
        // 0.
        int scene_name = this.res.DrawOnDialog(this.scene, true);
        if (GlobalPrefs.retina_phone)
        {
            switch (scene_name)
            {
                case 3:
                    scene.GetElementByName("iback_1").spacing_hor = -130;
                    break;
                case 2:
                    scene.GetElementByName("iback_1").spacing_hor = -65;
                    break;
                case 1:
                    scene.GetElementByName("iback_1").spacing_hor = 0;
                    break;
            }
        }
        

        scene.GetElementByName("iback_1").visible = false;
        scene.GetElementByName("iback_2").visible = false;
        scene.GetElementByName("iback_3").visible = false;

        this.scene.GetElementByName("name_1").user_dy = 17;
        this.scene.GetElementByName("name_2").user_dy = 17;
        this.scene.GetElementByName("name_3").user_dy = 17;


        this.scene.GetElementByName("timer_txt").SetText(GJL.L("J_REM_IN"));
        this.scene.GetElementByName("timer_time").SetText(this.co.AutoUpdateDissapperHintListener());

        GJGUIElement exp3 = this.scene.GetElementByName("btn_txt");
        // The remove button and its label appear only when the player holds every listed resource.
        active2 = MainGame.player.IsEnoughRes(this.reslist);
        this.scene.GetElementByName("build").visible = active2;

        exp3.visible = active2;

        this.scene.UpdatePosition();

    }

    private void ShowInfo(int n)
    {
        // n is 1-based like the element names, and the window closes when the item's ShowHintCO
        // returns true.
        if (MainGame.game_data.GetItem(reslist[n - 1].item_id).ShowHintCO())
        {
            this.OnClose();
        }
    }

    void OnDonateButtonClicked_1()
    {
        OnDonateButtonClicked(1);
    }

    void OnDonateButtonClicked_2()
    {
        OnDonateButtonClicked(2);
    }

    void OnDonateButtonClicked_3()
    {
        OnDonateButtonClicked(3);
    }

    void OnDonateButtonClicked(int n)
    {
        // Buys need_more of row n for a GameRes whose sixth amount is buy_need_price cast to int.
        // The callback passes that amount to OnDonate, which adds it and redraws.
        GameResDescription rd = this.reslist[n - 1];
        GameRes price = new GameRes(0, 0, 0, 0, 0, (int)rd.buy_need_price);
        MainGame.player.SpendRes(new StatCriSpend(rd.ToGameRes(rd.need_more)), price, delegate { OnDonate(rd.ToGameRes(rd.need_more)); }, null);
    }

    void OnDonate(System.Object obj)
    {
        GameRes gres = obj as GameRes;
        MainGame.player.AddRes(gres, true, true);

        Redraw();
    }

    public void CloseImmidiate()
    {
        // Calls after the scene is gone do nothing. The spacing reset and Update run before the
        // scene is removed and the modal state released.
        if (this.scene == null) { return;}
        this.scene.GetElementByName("iback_1").spacing_hor = -113;
        this.scene.Update();
        GJGUIEngine.RemoveScene(this.scene);
        this.scene = null;
        GJGUIEngine.UnsetModal();
    }

    public void OnClose()
    {
        // me is cleared before the animation so the static Update stops touching this window while
        // it closes. CloseImmidiate runs when the animation ends.
        if (this.scene == null) { return;}
        me = null;
        this.scene.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, 0.4f, CloseImmidiate);
        Sound.Play(Sound.SND_CLOSE_DIALOG);
    }

    void OnBuildClick()
    {
        // Spends the current build phase price, recorded under removejunk_ plus the object's
        // all_id, with OnRemove as the callback.
        MainGame.player.SpendRes(new StatCriSpend("removejunk_" + this.co.data.all_id, 1), this.co.GetCurBuildPhase().price, OnRemove, null);
    }

    private void OnRemove()
    {
        this.co.OnStartRemove();
        this.OnClose();
    }

    public static void Update()
    {
        if (me == null || me.scene == null || me.co == null) { return; }

        // Once the junk object reports it is time to disappear, the window closes instead of
        // refreshing the countdown.
        if (me.co.IsTimeToDissappear())
        {
            me.DoClose();
            return;
        }

        me.scene.GetElementByName("timer_time").SetText(me.co.AutoUpdateDissapperHintListener());
    }

    public COJunk co;
    public GJGUIScene scene;
    /// <summary>
    /// res holds the resources the removal needs, and reslist is its description list, which gives
    /// the rows their 1-based order.
    /// </summary>
    private GameRes res;
    private List<int> donate_prices;
    private List<GameResDescription> reslist;

    public static RemoveJunkWindow me = null;
}
