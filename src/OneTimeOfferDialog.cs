/*
 * Shows a one-time offer tied to a quest, priced by its first objective. An ACT_OO_CRI objective
 * is a cri price, where zero means free; any other type is a billing product looked up by the
 * objective's icon_tid. Closing without buying queues a confirmation prompt (OneTimeOfferDell),
 * while completing the offer sets close_anyway so Close removes the quest and clears me directly.
 * The static me allows one dialog at a time and lets the prompt reopen or finish it.
 */
using UnityEngine;
using System;

public class OneTimeOfferDialog : BigDialog
{
    public static bool visible = false;
	
	public Quest offer_quest = null;
	
	public static bool do_not_remove = false; //true - Close without removing. False - close with removal
	public static bool close_anyway = false;  //true - Close without asserting
	
	public static OneTimeOfferDialog me = null;

    public OneTimeOfferDialog(Quest quest)
        : base()
	{
        // A second dialog while one is open, or a null quest, returns before anything is drawn.
        if (me != null || quest == null)
        {
            Debug.LogError("OneTimeOfferDialog quest is null");
            return;
        }
		me = this;
		
        DrawScene( "special_offer_item" );
		offer_quest = quest;
		
		// Заполняем данные 
		scene.GetElementByName("txt_header").SetText (GJL.L("Q_"+quest.description.id+"_NAME"));
		scene.GetElementByName("txt_main").SetText (GJL.L("Q_"+quest.description.id+"_TXT"));
		scene.GetElementByName("icon2").visible = false;

		// Определяем иконку. У кредитов названия странные, поэтому это костыль 
		
		string icon = quest.description.icon_tid;
		
		// Icon ids starting with "coi_" carry a number after those four characters (for example
		// "coi_12" gives 12), which picks the shop icon through GetCOD. Other ids are plain sprite
		// names. int.Parse throws if the remainder is not numeric.
		if (icon.IndexOf("coi_")==-1)
		{
			// Обычный спрайт
			scene.GetElementByName("icon").SetSprite(quest.description.icon_tid);
		}
		else
		{
			GJGUIElement icon_el = scene.GetElementByName("icon");
			
			GJSprite sp = icon_el.spr.GetComponentInChildren(typeof(GJSprite)) as GJSprite;
			
			icon = icon.Substring(4,icon.Length-4);
			sp.SetShopIcon(icon_el,MainGame.game_data.GetCOD( int.Parse(icon) ),0.85f);
		}
		
		var icon_element = scene.GetElementByName("icon");
		icon_element.user_dy = 30;
		icon_element.user_dx = -20;
		
		scene.GetElementByName("el_13").visible = scene.GetElementByName("el_14").visible = false;

		if ( quest.description.objectives[ 0 ] == null )
		{
			Debug.LogError("quest.description.objectives[0] is null");
			return;
		}
		
		if (quest.description.objectives[0].type == QuestObjective.ACT_OO_CRI)
		{
			// Это кредиты
			if (quest.description.objectives[0].count == 0)
			{
				// A zero count makes the offer free: the cri icon hides, the button reads as
				// collecting, and the close button is hidden.
				scene.GetElementByName("i_cri").visible = false;
				scene.GetElementByName("price").SetText(GJL.L("GET_REW")); 
				scene.GetElementByName("close").visible = false;
			
				scene.AddListener("button", OnBuyCri );
			}
			else
			{
				scene.GetElementByName("i_cri").visible = true;
				scene.GetElementByName("price").SetText(""+quest.description.objectives[0].count);
				scene.AddListener("button", OnBuyCri );
			}
		}
		else
		{
			//скрыть крис-кристал, установить цену из биллинга, оно в центрах
			scene.GetElementByName("i_cri").visible = false;
			AtomDonatePrice prod = MainGame.prices.GetProd(offer_quest.description.objectives[0].icon_tid);
			// Without a billing price the button shows "????" and gets no listener, so it cannot
			// buy.
			if (prod!=null)
			{
				scene.GetElementByName("price").SetText(BankWindowNew.FixPriceString(prod.price_str));
				scene.AddListener("button", OnBuyProduct);
			}
			else
			{
				scene.GetElementByName("price").SetText("????");
			}
		}
		
		scene.UpdatePosition();
	}
	
	
	public static void OpenWindow(Quest quest)
	{
		new OneTimeOfferDialog(quest);
	}
	
	/// <summary>
	/// Clears me first so the constructor's single-instance check passes, resets do_not_remove,
	/// then rebuilds the dialog for the same quest.
	/// </summary>
	public static void ReOpenWindow()
	{
		Debug.Log ("ReOpenWindow me = "+me);
		if (me == null) return;
		Quest quest = me.offer_quest;
		me = null;
        do_not_remove = false;
		OpenWindow(quest);
	}
	
	public void OnBuyCri()
	{
		if (offer_quest.description.objectives[0].count == 0)
		{
			CompleteQuest();
		}
		else
		{
			GameRes res = new GameRes(0, 0, 0, 0, 0, offer_quest.description.objectives[0].count);
            // Set before spending so the close that follows keeps the quest; CompleteQuest runs
            // only from SpendRes's success callback.
            do_not_remove = true;
			MainGame.player.SpendRes(new StatCriSpend("onetimeoffer_" + offer_quest.description.id, 1), res, CompleteQuest, null);
		}
	}

    public void OnBuyProduct()
    {
        if (offer_quest != null)
        {
            do_not_remove = true;
            
            MainGame.billing.PurchaseProduct(offer_quest.description.objectives[0].icon_tid, offer_quest);
        }
    }

	public void CompleteQuest()
	{
		Debug.Log ("CompleteQuest");
		if (offer_quest != null)
		{
			// Logs the quest's own stat name when one is set, otherwise a default event built from
			// the quest id.
			if (offer_quest.description.oo_stat_name==string.Empty)
			{
				GJStats.LogCustomEvent("OneTimeOffer Purchase:"+offer_quest.description.id);
			}
			else
			{
				GJStats.LogCustomEvent(offer_quest.description.oo_stat_name);
			}
		}
		if (offer_quest!=null) 
		{
			MainGame.player.quests.ProcessRemoveQuestAndComplete(offer_quest);
		}
		// offer_quest is nulled before Close, so the UberClose that close_anyway leads to has no
		// quest left to remove as expired.
		offer_quest = null;
		close_anyway = true;
		Close();
	}
	
	private void RemoveQuest()
	{
		if (offer_quest!=null) 
		{
			MainGame.player.quests.ProcessRemoveQuestExpired(offer_quest);
		}
	}
	
	public override void Close ()
	{
        // Every Close leaves do_not_remove true, so CloseDone does not remove the quest itself;
        // removal goes through UberClose, either here or from the cancel prompt.
        if (!do_not_remove)
        {
            do_not_remove = true;
        }
        
		if (!close_anyway)
        {
            // Without close_anyway the cancel prompt is queued on the WindowStacker, and me stays
            // set so the prompt can reopen or finish this offer.
            WindowStacker.OpenWindow(OneTimeOfferDell.Show);
        }
        else
        {
            UberClose();
        }

		base.Close ();
	}

    public void UberClose()
    {
        // Removes the quest as expired if one is still held, then clears the static state for the
        // next offer.
        RemoveQuest();
        me = null;
        close_anyway = false;
    }
		
	protected override void CloseDone ()
	{
        if (!do_not_remove)
        {
            RemoveQuest();
            me = null;
        }

		base.CloseDone ();
	}
}
