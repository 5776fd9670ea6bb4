/*
 * Runs a prize-wheel dialog with eight slots on a ring that spins under an inertia value. Spins
 * are paid from free spins or crystals, and extra free spins come from video ads or a permanent
 * purchase. The constructor picks the wheel variant and fills the sprites. Each frame the static
 * Update forwards to the open instance's DoUpdate, which moves the ring and calls OnSpinStopped
 * once it comes to rest. Landing on a crown starts a crown flight, and when that flight ends the
 * next item on the five-step prize line is granted and player.fortune_wheel_in_row advances.
 * Free-spin counts are kept in unistorage under "free_spins" and "total_freespins".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JsonFx.Json;
using SimpleJSON;
using UnityEngine;

public class FortuneWheel : BigDialog
{
    /// <summary>
    /// Each slot is offset from the wheel centre by cos and sin of its angle times this value in
    /// RedrawWheel.
    /// </summary>
    public const int RADIUS = 120;
    /// <summary>
    /// There are 45 degrees per slot; it is also passed to ring_pos.SetQuant and used to turn an
    /// angle into a slot index.
    /// </summary>
    const int RING_POS_STEP = 360 / 8;
    /// <summary>
    /// This is added to the current timestamp to start the ad cooldown once the counter reaches
    /// MAX_VO_COUNTER.
    /// </summary>
    public const int VO_TIMEOUT = 60 * 60;
    /// <summary>
    /// This is the number of rewarded ads allowed before the cooldown set in VOFreeSpinCallback
    /// begins.
    /// </summary>
    const int MAX_VO_COUNTER = 10;

    /// <summary>
    /// This points to the open instance so the static Update can reach it; Close sets it back to
    /// null.
    /// </summary>
    new public static FortuneWheel me = null;
    public static bool visible = false;

	/// <summary>
	/// While a crown flight runs, flying_s goes from 0 toward 1 in steps of 0.04, so the flight
	/// lasts 25 DoUpdate calls, moving between flying_src and flying_dest.
	/// </summary>
	bool flying = false;
	bool spin_started = false;
	float flying_s = 0;
	Vector2 flying_src = Vector2.zero;
	Vector2 flying_dest = Vector2.zero;

    /// <summary>
    /// This is the slot last seen under the pointer, so a click sound plays only when the slot
    /// changes.
    /// </summary>
    int cur_item = -1;
	GJGUIElement circle;
	GJGUIElement crown;
	/// <summary>
	/// The ring angle in degrees; EstimateWheel and RedrawWheel both read it.
	/// </summary>
	GJInertia ring_pos = new GJInertia(0.35f);
	
	/// <summary>
	/// Entry i holds the scene elements "ic_{i+1}" and "i_{i+1}". The back elements are moved
	/// around the ring, and the icons are used for prize effects.
	/// </summary>
	List<GJGUIElement> ics_back = new List<GJGUIElement>();
	List<GJGUIElement> ics_icon = new List<GJGUIElement>();

    private FortuneWheelVariantData wheel;
    /// <summary>
    /// This is true while an ad is showing, so UpdateVOFreeSpinTimer does not bring the ad button
    /// back mid-ad.
    /// </summary>
    private bool is_vo_active;
    static System.Action rw;

    public FortuneWheel() : base()
    {
        // Returning here happens before me and visible are set, so the static Update treats the
        // dialog as closed.
        if (MainGame.game_data.fortune_wheels == null || MainGame.game_data.fortune_wheels.Count == 0)
        {
            Debug.LogError("[FortuneWheelLog]: fortune_wheel_variant:" + MainGame.player.fortune_wheel_variant + " |fort_wheelsCount: " + (MainGame.game_data.fortune_wheels == null ? 0 : MainGame.game_data.fortune_wheels.Count) + " |PlayerLevel: " + MainGame.player.cur_level);
            return;
        }
        if (BankWindowNew.visible)
        {
            CloseImmidiate();
        }
        visible = true;
        me = this;

        DrawScene("fortune_wheel");
        ics_back.Clear();
        ics_icon.Clear();
        Debug.Log("variant: " + MainGame.player.fortune_wheel_variant);
        // A variant index past the end of the list is logged and falls back to the first wheel.
        if (MainGame.player.fortune_wheel_variant < MainGame.game_data.fortune_wheels.Count)
            wheel = MainGame.game_data.fortune_wheels[MainGame.player.fortune_wheel_variant];
        else
        {
            Debug.LogError("[FortuneWheelLog]: fortune_wheel_variant:" + MainGame.player.fortune_wheel_variant + " |fort_wheelsCount: " + MainGame.game_data.fortune_wheels.Count + " |PlayerLevel: " + MainGame.player.cur_level);
            wheel = MainGame.game_data.fortune_wheels[0];
        }
        for (int i = 1; i <= 8; i++)
        {
            ics_back.Add(scene.GetElementByName("ic_" + i));
            ics_icon.Add(scene.GetElementByName("i_" + i));
            
            // An item id of 0 marks a crown slot; any other id is drawn with that resource's icon.
            if (wheel.items[i-1] == 0)
                scene.GetElementByName("i_" + i).SetSprite("fortune_crown");
            else
			{
				GameRes icon_res = new GameRes(wheel.items[i-1], 1);
	            scene.GetElementByName("i_" + i).SetSprite(icon_res.GetResourcesDescription()[0].icon);
			}
        }		

		ring_pos.SetQuant(RING_POS_STEP);
		// The wheel starts at a random angle between 0 and 359.
		ring_pos.SetPosImmidiate(UnityEngine.Random.Range(0,360));
		ring_pos.decay = 0.98f;
		
		scene.AddListener("icon", OnSpinPressed);
        scene.AddListener("btn_left", BuyTotalFreeSpin);

        // The ad button and its clock are hidden when there is no ad or no live video-offer
        // preset.
        if (VideoOffers.GetAvailableAd() == null || MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_VIDEO_OFFER_FORTUNE) == null)
        {
            scene.GetElementByName("btn_left").visible = false;
            scene.GetElementByName("txt_clock").SetText(string.Empty);
            scene.GetElementByName("clock").visible = false;
        }
		
		scene.GetElementByName("txt_spin").SetText( GJL.L("FW_SPIN"));

        UpdateSpinPriceText();
		
		circle = scene.GetElementByName("circle");	
		crown = scene.GetElementByName("crown");

        scene.GetElementByName("txt_left").SetText(GJL.L("FW_BUY_TOTAL_SPIN"));
        
        RedrawBottomPrizeLine();
		crown.visible = false;
    }

    /// <summary>
    /// Fills the five prize-line slots from fortune_prize_line. Slots below fortune_wheel_in_row
    /// count as earned and get a full crown and full opacity; for example, with in_row 2, slots 1
    /// and 2 are lit and slots 3 to 5 stay at half opacity.
    /// </summary>
    void RedrawBottomPrizeLine()
    {
        for (int i = 1; i <= 5; i++)
        {
            GameRes gr = new GameRes(MainGame.game_data.fortune_prize_line[i-1], 1);
            scene.GetElementByName("i_price_" + i).SetSprite(gr.GetResourcesDescription()[0].icon);
            scene.GetElementByName("txt_price_" + i).SetText(GJL.L(gr.GetResourcesDescription()[0].name));
            bool done = i-1 < MainGame.player.fortune_wheel_in_row;
            scene.GetElementByName("crown_" + i).SetSprite( (done ? "fortune_crown" : "fortune_crown_01"));
            scene.GetElementByName("i_price_" + i).spr.color = new Color(1, 1, 1, done ? 1 : 0.5f);
        }
    }

    static int GetTotalFreeSpinPrice()
    {
        // A missing "total_freespins" key reads as 1, which gives the first price.
        int t = MainGame.player.unistorage.GetIntValueOrDefault("total_freespins", 1);
        int prices_ind = t - 1;
        // The index is clamped to the last price. With three prices and a total of 7, index 6
        // becomes 2.
        if (prices_ind >= MainGame.game_data.fortune_spin_prices.Count)
            prices_ind = MainGame.game_data.fortune_spin_prices.Count - 1;
        return MainGame.game_data.fortune_spin_prices[prices_ind];
    }

    void BuyTotalFreeSpin()
    {
        if (spin_started == true) return;
        // The button is hidden either way, so it stays hidden until UpdateVOFreeSpinTimer or
        // OnSpinStopped shows it again.
        if (VideoOffers.GetAvailableAd() != null)
        {
            scene.GetElementByName("btn_left").visible = false; 
            is_vo_active = true;
            VideoOffers.ShowAd(false, VOFreeSpinCallback);
        }
        else scene.GetElementByName("btn_left").visible = false; 
    }

    static void DoBuyTotalFreeSpinSpendRes(SimpleWindow win)
    {
        // The price is put in the sixth GameRes field, the same field OnSpinPressed uses for the
        // spin cost. DoBuyTotalFreeSpin is passed to SpendRes as the follow-up.
        MainGame.player.SpendRes(new StatCriSpend("Spin_Wheel_Forever CrystalsSpent", 
            "buytotalfreespin_" + (MainGame.player.unistorage.GetIntValueOrDefault("total_freespins", 1) + 1), 
            1), new GameRes(0,0,0,0,0,GetTotalFreeSpinPrice()), DoBuyTotalFreeSpin, win);
    }

    static void DoBuyTotalFreeSpin()
    {
        // Raises both the total that sets the next purchase price and the current free spins, then
        // shows the wheel again through GameGUI. A missing "free_spins" key reads as 1 here.
        int t = MainGame.player.unistorage.GetIntValueOrDefault("total_freespins", 1);
        MainGame.player.unistorage.SetValue("total_freespins", (t + 1) + "");
        MainGame.player.unistorage.SetValue("free_spins", (MainGame.player.unistorage.GetIntValueOrDefault("free_spins", 1) + 1) + "");
        GameGUI.ShowFortuneWheel();
    }

	void UpdateSpinPriceText()
	{
		int free_spins = MainGame.player.unistorage.GetIntValueOrDefault("free_spins", 0);
		if (free_spins > 0) {
			// With free spins left, the tape shows the remaining count and the total. Otherwise it
			// shows the crystal price, with one extra line break when the minimalistic HUD is on.
			scene.GetElementByName("txt_tape").SetText(GJL.L("FW_FREE_SPINS", free_spins, MainGame.player.unistorage.GetIntValueOrDefault("total_freespins", 1)));
		}
		else {
			String overlap = "\n";
			if (MainGame.prefs.minimalistic_hud) {
				overlap += overlap;
			}
			scene.GetElementByName("txt_tape").SetText(GJL.L("FW_SPIN_PRICE") + overlap + MainGame.game_data.fortune_price);
		}
        scene.GetElementByName("tape_cri").visible = (free_spins == 0);

        UpdateFreeSpinTimer();
    }
	
	void OnSpinPressed() {
		// No new spin starts while the wheel turns or a crown is flying.
		if (spin_started == true || flying == true) return;
		
		int free_spins = MainGame.player.unistorage.GetIntValueOrDefault("free_spins", 0);
		if (free_spins > 0) {
			// A free spin is used up before DoSpin. A paid spin passes DoSpin to SpendRes instead.
			MainGame.player.unistorage.SetValue("free_spins", (free_spins - 1) + "");
            UpdateSpinPriceText();
            DoSpin();
            GJStats.LogCustomEvent("Free_Wheel_Spin");
        }
        else {
			GameRes spend = new GameRes(0, 0, 0, 0, 0, MainGame.game_data.fortune_price);
			MainGame.player.SpendRes(new StatCriSpend("Spin_Wheel CrystalsSpent", "fortunespin", 1), spend, DoSpin);
		}
	}

	/// <summary>
	/// Predicts where a kick of the given force stops by running the inertia to rest, reading the
	/// slot, and then putting the angle back.
	/// </summary>
	int EstimateWheel(float force) {
		float rpos_bck = ring_pos.pos;
		ring_pos.Kick(force);
		while(ring_pos.Update());
        int ind = GetCurrentItem();
		spin_started = false;		
		ring_pos.SetPosImmidiate(rpos_bck);
        return ind;
	}

	void DoSpin() {
        // The integer Range overload gives a force from 8 to 19.
        float r = (float)UnityEngine.Random.Range(8, 20);
		int ind = EstimateWheel(r);

        if (wheel.items[ind] == 0)
        {
            // r2 is an integer from 1 to 99. With chance 0.3 for the current row step, only r2
            // from 1 to 30 keeps the crown; otherwise the start angle moves one slot (45 degrees),
            // so the same kick lands next to the crown.
            float r2 = (float)UnityEngine.Random.Range(1, 100);
            Debug.LogWarning("Estimated CROWN! c = " + r2 + ", chance = " + wheel.chance[MainGame.player.fortune_wheel_in_row]);
            if (r2 > wheel.chance[MainGame.player.fortune_wheel_in_row] * 100)
            {
                ring_pos.SetPosImmidiate(ring_pos.pos + 45.0f);
                Debug.Log("Do magic");
            }
        }
        else
        {
            GameRes icon_res = new GameRes(wheel.items[ind], 1);
            Debug.LogWarning("Estimated: " + icon_res.GetResourcesDescription()[0].name);
        }
			
		// This kick uses the same force as the estimate, so the wheel plays out the predicted or
		// shifted result.
		ring_pos.Kick(r);
		spin_started = true;
        scene.GetElementByName("btn_left").visible = false;
    }
	
	public void CloseImmidiate()
	{
		Close();
		CloseDone();
	}
	
	/// <summary>
	/// Closing is ignored while the wheel turns, so a spin always finishes before its prize is
	/// granted.
	/// </summary>
	public override void Close()
	{
		if (spin_started == true) return;
		OnSpinStopped();
        visible = false;
		base.Close();
		me = null;
        GameScriptEngine.TextIDEvent("fortuneclose");
	}
	
	void RedrawWheel() {
		if (scene == null)
		{
			Close();
			return;
		}
		for (int i = 0; i < 8; i++) {
			// Slot i sits at pos plus 45 times i degrees, converted to radians. With pos 90 and i
			// 1 the angle is 135 degrees, giving offsets of about -84.9 and 84.9 at RADIUS 120.
			float a = ((ring_pos.pos + RING_POS_STEP * i) / 180.0f) * Mathf.PI;
			ics_back[i].spacing_hor = Mathf.Cos( a ) * RADIUS;
			ics_back[i].spacing_vert = Mathf.Sin( a ) * RADIUS;
		}
		scene.UpdatePosition();
	}

	int GetCurrentItem() {
        // Maps the angle to a slot index, with 0.4 shifting where one slot gives way to the next.
        // For pos 0: 0 + 0.4 = 0.4, 7 - 0.4 + 1 = 7.6, truncated to 7, then decremented to 6. For
        // pos 359: 7.98 + 0.4 = 8.38, 7 - 8.38 + 1 = -0.38, truncated to 0, decremented to -1, and
        // wrapped to 7.
        int pe = (int)(7 - ((ring_pos.pos % 360) / RING_POS_STEP + 0.4f) + 1);
        // pos % 360 can be negative, so the result needs wrapping at both ends. For pos -350: 7 +
        // 7.38 + 1 = 15.38, truncated to 15, decremented to 14, and wrapped to 6.
        if (--pe < 0) pe += 8;
        if (pe >= 8) pe -= 8;
		return pe;
	}
	
	void OnSpinStopped() {
        // DoUpdate and Close can both reach this; the guard keeps the prize from being granted
        // twice.
        if (!spin_started) return;

        Sound.StopWheelSound();

        Debug.Log("OnSpinStopped");

		spin_started = false;

        // The ad button comes back only after the cooldown has passed and an ad and preset exist.
        if (GetVOTimer() < 0 && VideoOffers.GetAvailableAd() != null && MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_VIDEO_OFFER_FORTUNE) != null)
        {
            scene.GetElementByName("btn_left").visible = true;
        }

        int pr_pos = GetCurrentItem();
		GJGUIElement pr = ics_icon[pr_pos];
		Particles.NewQuestIconPuff(((pr.spr.transform.position.x + pr.width/2) / GlobalPrefs.retina_factor), ((pr.spr.transform.position.y - pr.height/2) / GlobalPrefs.retina_factor));
        // A crown flies from the slot icon to the prize-line crown at position in_row + 1. The
        // prize itself is granted when the flight ends in DoUpdate.
        if (wheel.items[pr_pos] == 0)
        {
            // crown
            flying = true;
            flying_s = 0f;
            flying_src = pr.spr.transform.position;
            flying_dest = scene.GetElementByName("crown_" + (MainGame.player.fortune_wheel_in_row + 1)).spr.transform.position;
            crown.visible = true;
            crown.spr.transform.position = flying_src;
            MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_CROWN);
        }
        else {
            // Any other item is granted at once with a pop-up next to the slot.
            GameRes add = new GameRes(wheel.items[pr_pos], 1);
            add.ProcessDropInvisible();	
            add.ShowPopUpText(pr.spr.transform.position + new Vector3((float)pr.spr.width / 2, 0, 0), true, add.IsAutoUseItem());
        }
		
		Sound.Play(51);

        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_SPIN);
    }

    void UpdateFreeSpinTimer()
    {
        if (scene == null) return;
        if (MainGame.player.unistorage.GetIntValueOrDefault("free_spins", 0) > 0)
        {
            scene.GetElementByName("txt_timer").SetText("");
        }
        else
        {
            // Counts down to local midnight; for example, 22:45:10 shows as 1:14:49.
            int hours = 23 - System.DateTime.Now.Hour;
            int mins = 59 - System.DateTime.Now.Minute;
            int secs = 59 - System.DateTime.Now.Second;
            scene.GetElementByName("txt_timer").SetText(hours + ":" + (mins < 10 ? "0" : "" ) + mins + ":" + (secs < 10 ? "0" : "" ) + secs);
        }
    }

    void UpdateVOFreeSpinTimer()
    {
        if (spin_started || scene == null || MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_VIDEO_OFFER_FORTUNE) == null)
            return;

        if (GetVOTimer() < 0)
        {
            // When the cooldown is over, the ad counter resets once it has reached the limit, so
            // ads can grant spins again.
            if (MainGame.player.vo_fw_counter == MAX_VO_COUNTER)
                MainGame.player.vo_fw_counter = 0;
            scene.GetElementByName("txt_clock").SetText("");
            scene.GetElementByName("clock").visible = false;
            scene.GetElementByName("txt_left").visible = true;
            if (VideoOffers.GetAvailableAd() != null && !is_vo_active)
                scene.GetElementByName("btn_left").visible = true;
        }
        else
        {
            scene.GetElementByName("txt_clock").SetText(GameGUI.FormatTime(GetVOTimer()));
            scene.GetElementByName("clock").visible = true;
            scene.GetElementByName("txt_left").visible = false;
            scene.GetElementByName("btn_left").visible = false;
        }
    }

    void VOFreeSpinCallback()
    {
        // The tenth ad starts a cooldown of VO_TIMEOUT from now. The free spin is still granted
        // for that ad.
        MainGame.player.vo_fw_counter++;
        if (MainGame.player.vo_fw_counter == MAX_VO_COUNTER)
        {
            MainGame.player.vo_fw_timer = GJCommon.GetNowTimestamp();
            MainGame.player.vo_fw_timer += VO_TIMEOUT;
        }

        MainGame.player.unistorage.SetValue("free_spins", (MainGame.player.unistorage.GetIntValueOrDefault("free_spins", 1) + 1) + "");
        UpdateSpinPriceText();
        is_vo_active = false;
    }

    /// <summary>
    /// Returns the time left on the ad cooldown in timestamp units; a negative value means it has
    /// run out.
    /// </summary>
    private int GetVOTimer()
    {
        return (MainGame.player.vo_fw_timer - GJCommon.GetNowTimestamp());
    }
	
	void DoUpdate() {
        // If the scene is gone, the static state is cleared so the wheel counts as closed.
        if (scene == null)
        {
            me = null;
            visible = false;
            return;
        }
        UpdateFreeSpinTimer();
        UpdateVOFreeSpinTimer();
        if (flying) {
            flying_s += 0.04f;
            crown.spr.transform.position = new Vector2(GJTween.GetEasedParameter(2, 1.11f, flying_src.x, flying_dest.x, flying_s),
                GJTween.GetEasedParameter(2, 1.11f, flying_src.y, flying_dest.y, flying_s));
            if (flying_s >= 1) {
                scene.GetElementByName("crown_" + (MainGame.player.fortune_wheel_in_row + 1)).SetSprite("fortune_crown");
                var ic = scene.GetElementByName("i_price_" + (MainGame.player.fortune_wheel_in_row + 1));
                ic.spr.color = new Color(1, 1, 1, 1);
                Particles.NewQuestIconPuff(((ic.spr.transform.position.x + ic.width/2) / GlobalPrefs.retina_factor), ((ic.spr.transform.position.y - ic.height/2) / GlobalPrefs.retina_factor));
                Sound.Play(51);
                GameRes icon_res = new GameRes(MainGame.game_data.fortune_prize_line[MainGame.player.fortune_wheel_in_row], 1);
                icon_res.ProcessDropInvisible();	
                icon_res.ShowPopUpText(ic.spr.transform.position + new Vector3((float)ic.spr.width / 2, 0, 0), true, icon_res.IsAutoUseItem());
                // After the fifth crown the row goes back to 0 and the whole prize line is
                // redrawn. Before that, only the slot just earned changes.
                if (++MainGame.player.fortune_wheel_in_row >= 5)
                {
                    MainGame.player.fortune_wheel_in_row = 0;
                    RedrawBottomPrizeLine();
                }
                crown.visible = false;
                flying = false;
            }
        }
		else {
	        // ring_pos.Update stays true while the ring moves. The first frame it returns false
	        // with a spin running is when the prize is settled.
	        if (ring_pos.Update()) {
	            RedrawWheel();
                if (cur_item != GetCurrentItem())
                {
                    cur_item = GetCurrentItem();
                    Sound.PlayWheelClick();
                }
			} else if (spin_started) {
		        OnSpinStopped();
			}
		}
	}
	
	/// <summary>
	/// This is called every frame; it does nothing while no wheel is open.
	/// </summary>
	new public static void Update() {
		if (me == null) {
            visible = false;
            return;
		}
        me.DoUpdate();
	}
	
	new public static void BlinkUpdate() {
	}

    protected override void ShowDone()
    {
        base.ShowDone();
        // The script engine gets a "fortunewindow" event once the show animation ends, and a
        // matching "fortuneclose" event on close.
        GameScriptEngine.TextIDEvent("fortunewindow");
    }
}
