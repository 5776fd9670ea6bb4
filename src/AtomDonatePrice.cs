/*
 * Describes one purchasable bank product (coins, crystals or a special offer), serializes it as
 * colon-separated text, and grants it after payment. GiveItToPlayer follows one of two paths.
 * Without a pre-saved record, it derives the multiplier from presets and finds the offer through
 * purchased_special_offer, PlayerPrefs or the product id. With a record, it takes the multiplier,
 * quest, bonus item and offer id from that record. Each path credits resources or completes a
 * one-time-offer quest, logs stats off test servers, queues a success window and confirms the
 * payment. Special-offer rewards are given in GiveItToPlayerOnDialogClose when their success
 * window closes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class AtomDonatePrice  {
	
	/// <summary>
	/// Values of type. SPECIAL_OFFERS products serialize as just prod_id.
	/// </summary>
	public const int GOLD = 0;
	public const int CRISTAL = 1;
	public const int SPECIAL_OFFERS = 2;

    /// <summary>
    /// When non-null, it is used instead of looking up the offer on the path without a pre-saved
    /// record. GiveItToPlayerOnDialogClose resets it to null after giving the reward.
    /// </summary>
    public static SpecialOfferItem purchased_special_offer = null;

	/// <summary>
	/// -1 means unset; GiveItToPlayer logs an error for any value other than the three codes.
	/// </summary>
	public int type = -1;
	public string price_str = "";
    
	public int count = 0;
    public int bonus = 0;
	public string prod_id = "";
	public string prod_name = "";

    /// <summary>
    /// Stored as the fifth colon field, as 1 or 0.
    /// </summary>
    public bool modifing = false;

	/// <summary>
	/// Passed only to purchase logging; not part of the text form.
	/// </summary>
	public string currency_code = "";
	public string simple_price_count = "";
	
	
	/// <summary>
	/// For example, type 0, count 100, bonus 10 and id coins_1 with an empty name give
	/// "0:100:10:coins_1:0:".
	/// </summary>
	public string ToGJCode() {
		switch( type ) {
			case SPECIAL_OFFERS:
				return prod_id;
		}
		return type + ":" + count + ":" + bonus + ":" + prod_id + ":" + ( modifing ? "1" : "0") + ":" + prod_name;
	}
	
	/// <summary>
	/// One field means a special offer holding only the id. Four or more fields fill type, count,
	/// bonus and id, and int.Parse throws on non-numbers. Two or three fields change nothing. The
	/// name is read from index 6 only when there are at least seven fields.
	/// </summary>
	public void FromGJCode( string s ) {
		string[] sp = s.Split(":"[0]);
		if( sp.Length == 1 ) {
			type = AtomDonatePrice.SPECIAL_OFFERS;
			prod_id = sp[0];
		} else if( sp.Length >= 4 ) {
			type = int.Parse( sp[0] );
			count = int.Parse( sp[1] );
            bonus = int.Parse( sp[2] );
			prod_id = sp[3];
			if( sp.Length >= 5 ) {
				modifing = sp[4] == "1";
			}
            if (sp.Length > 6)
            {
                prod_name = sp[6];
            }
		}
	}
	

    /// <summary>
    /// Its close callback, ReOpenOffer, reopens the one-time offer dialog when that dialog is
    /// marked do_not_remove.
    /// </summary>
    private static void ShowBuySuccessWindow(string str)
    {
        new SimpleWindow( GJL.L("BUY_SUCCESS"), str, "OK", null, false, true, ReOpenOffer);
    }

    /// <summary>
    /// The close callback grants the offer and confirms the payment, so both wait until the player
    /// dismisses the window.
    /// </summary>
    private void ShowBuySuccessWindowAndDropOnClose(string str, string paymentId, SpecialOfferItem offerItem)
    {
        Debug.Log("ShowBuySuccessWindowAndDropOnClose");
        new SimpleWindow(GJL.L("BUY_SUCCESS"), str, "OK", null, false, true, delegate() {
            GiveItToPlayerOnDialogClose(paymentId, offerItem);
        });
    }

	/// <summary>
	/// Both paths first mark the bank payment done, stamp the last payment time and fire the
	/// payment trigger, then branch on type. Whether saved or saved.PreSaved is null decides which
	/// path runs.
	/// </summary>
	public void GiveItToPlayer( string paymentId, SavedPurchaseItem saved ) {
		Debug.Log("Product GiveItToPlayer. type = " + type + ", prod_id = " + prod_id);
		
		if( saved == null || saved.PreSaved == null ) {
            ValneLinLogger.LogWarning(this, "Saved is null or presaved is null");
			int modifier = 1;
            BankWindowNew.payment_done = true;

			// The multiplier scales count; for example, count 100 with modifier 2 credits 200
			// coins.
			modifier = GamePreset.GetBestBankModifier(prod_id);

			MainGame.player.last_payment = GJCommon.current_timestamp;
			
        	MainGame.player.triggers.CheckGameTrigger( GameTrigger.TR_PAYMENT_FLAG );
			

			switch( type ) {
				case GOLD:
                    MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_PURCHASE, -1);
					if(!MainGame.cfg.test_server)
						GJStats.LogPurchase( simple_price_count, currency_code, "coins", prod_id );
					
                    
                    // An open one-time offer dialog has its quest completed instead of the coin
                    // grant, preset bonus and success window. The payment is confirmed in both
                    // cases.
                    if (OneTimeOfferDialog.me != null)
                    {
                        OneTimeOfferDialog.me.CompleteQuest();
                    }
                    else
                    {
                        MainGame.player.AddRes(new GameRes(count * modifier, 0, 0, 0, 0, 0));
						
                        MainGame.player.purch_count_coin++;
                        // Purchase counts above five are logged as More, so the sixth purchase
                        // logs Purchase_Number:More.
                        GJStats.LogCustomEvent("Purchase_Number:" + (MainGame.player.purch_count_coin > 5 ? "More" : MainGame.player.purch_count_coin.ToString()));

						GivePresetBonus();
                        WindowStacker.OpenWindow(delegate
							{ 
							ShowBuySuccessWindow( GJL.L("BUY_TXT_COINS", count * modifier) ); 
						});
                    }
					
					MainGame.billing.ConfirmPayment( prod_id, paymentId );
					break;
                case CRISTAL:
                    MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_PURCHASE, -1);
					if(!MainGame.cfg.test_server)
                    	GJStats.LogPurchase(simple_price_count, currency_code, "cristal", prod_id);
                    
                    if (OneTimeOfferDialog.me != null)
                    {
                        OneTimeOfferDialog.me.CompleteQuest();
                    }
                    else
                    {
                        MainGame.player.AddRes(new GameRes(0, 0, 0, 0, 0, count * modifier));
                        MainGame.player.purch_count_cri++;
                        GJStats.LogCustomEvent("Purchase_Crystals_Number:" + (MainGame.player.purch_count_coin > 5 ? "More" : MainGame.player.purch_count_cri.ToString()));

						GivePresetBonus();
                        WindowStacker.OpenWindow(delegate
							{ 
							ShowBuySuccessWindow( GJL.L("BUY_TXT_CRI", count * modifier) ); 
						});
					}
					
					MainGame.billing.ConfirmPayment( prod_id, paymentId );
                    break;
                case SPECIAL_OFFERS:

					// Resolution order: purchased_special_offer if set, else the item saved under
					// last_offer, else an item from the list for prod_id.
					SpecialOfferItem offer_item = null;

                    string last_offer_id = string.Empty;

                    if (purchased_special_offer == null)
                    {
                        //Offer assigned
                        if (PlayerPrefs.HasKey("last_offer"))
                        {
                            last_offer_id = PlayerPrefs.GetString("last_offer");
                            Debug.Log("last_offer id = " + last_offer_id);
                            offer_item = MainGame.game_data.GetSpecialOfferItemByOfferID(last_offer_id);
                        }
                        else
                        {
                            Debug.Log("no last_offer ");
                        }

                        if (offer_item == null)
                        {
                            List<SpecialOfferItem> items = MainGame.game_data.GetAllSpecialOfferItemsByOfferID(this.prod_id);
                            // The loop does not break, so the last item with a non-empty id wins.
                            foreach (SpecialOfferItem item in items)
                            {
                                Debug.Log("AtomDonatePrice: id " + item.id + "; offer_id " + item.offer_id + "; type " + item.type);
                                if (!String.IsNullOrEmpty(item.id))
                                {
                                    offer_item = item;
                                }
                            }
                        }
                    }
                    else
                    {
                        offer_item = purchased_special_offer;
                    }
					

					
					if(!MainGame.cfg.test_server && offer_item != null) {
	                    switch(offer_item.id){
							case "333": GJStats.LogCustomEvent("Purchase:Special pack:novice_pack:limited"); break;
							case "334": GJStats.LogCustomEvent("Purchase:Special pack:novice_pack:regular"); break;
							case "335": GJStats.LogCustomEvent("Purchase:Special pack:Elders_pack"); break;
						}

                        // When the offer id was not taken from PlayerPrefs, the parent offer's id
                        // is looked up here. This lookup runs only off test servers, and it also
                        // decides whether the payment is confirmed below.
                        if (last_offer_id == string.Empty && offer_item != null)
                        {
                            SpecialOffer so = MainGame.game_data.GetSpecialOfferByOfferItemID(offer_item.id);
                            if (so != null)
                            {
                                last_offer_id = so.id + string.Empty;
                            }
                        }

                        if (OneTimeOfferDialog.me == null)
                        {
                            GJStats.LogCustomEvent(offer_item.ga_event_id);
                            GJStats.LogPurchase(simple_price_count, currency_code, "ExclusiveOffer", prod_id, last_offer_id);
                        }
					}

                    if (OneTimeOfferDialog.me != null)
                    {
                        GJStats.LogPurchase(simple_price_count, currency_code, "OneTimeOffer", prod_id, OneTimeOfferDialog.me.offer_quest.id +string.Empty );
                        OneTimeOfferDialog.me.CompleteQuest();
                    }
                    else
                    {
                        if (SpecialOfferDialog.me != null)
                        {
                            SpecialOfferDialog.me.Close();
                        }
                        if (offer_item != null)
                        {
                            // BuyOffer receives SpecialOfferItem.OnBuyOffer as its callback. The
                            // reward itself is given when the queued success window closes.
                            MainGame.RefFactory.BuyOffer(offer_item, SpecialOfferItem.OnBuyOffer);
							WindowStacker.OpenWindow(
                                delegate
                                { 
                                    ShowBuySuccessWindowAndDropOnClose(GJL.L("BUY_TXT_SOFFER", GJL.L(offer_item.name)), paymentId, offer_item);
                                });
                        }
                        
                    }

                    
                    //wait for close

                    if (String.IsNullOrEmpty(last_offer_id))
                    {
                        MainGame.billing.ConfirmPayment(prod_id, paymentId);
                    }
                    break;
                default:
					Debug.LogError("Product GiveItToPlayer. Unknown type = " + type + ", prod_id = " + prod_id);
					break;
			}
		} else {
			
            ValneLinLogger.LogWarning(this, "type is", type.ToString());

			
			// The multiplier comes from the pre-saved record rather than from current presets, as
			// do the quest, bonus item and offer id used below.
			int modifier = saved.PreSaved.Modifier;
			
			BankWindowNew.payment_done = true;
			
			MainGame.player.last_payment = GJCommon.current_timestamp;
        	MainGame.player.triggers.CheckGameTrigger( GameTrigger.TR_PAYMENT_FLAG );

			switch( type ) {
				case GOLD:
                    MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_PURCHASE, -1);
					if(!MainGame.cfg.test_server)
					GJStats.LogPurchase( simple_price_count, currency_code, "coins", prod_id );
                    
                    // A nonzero QuestId routes the grant to that quest, opening its one-time offer
                    // dialog first if none is open.
                    if (saved.PreSaved.QuestId != 0)
                    {
						if( OneTimeOfferDialog.me == null ) {
							OneTimeOfferDialog.OpenWindow( MainGame.player.quests.GetQuest(saved.PreSaved.QuestId) );
						}

                        OneTimeOfferDialog.me.CompleteQuest();
                    }
                    else
                    {
                        MainGame.player.AddRes( new GameRes(count * modifier, 0, 0, 0, 0, 0) );

                        MainGame.player.purch_count_coin++;
                        GJStats.LogCustomEvent("Purchase_Number:" + (MainGame.player.purch_count_coin > 5 ? "More" : MainGame.player.purch_count_coin.ToString()));

						// The bonus item stored in the record is granted once; zero or less means
						// there is none.
						if( saved.PreSaved.BonusItemId > 0 ) {
							MainGame.player.AddRes( new GameRes(saved.PreSaved.BonusItemId, 1 ), false );
						}

						WindowStacker.OpenWindow(delegate
							{ 
							ShowBuySuccessWindow( GJL.L("BUY_TXT_COINS", count * modifier) ); 
						});
                    }
					
					MainGame.billing.ConfirmPayment( prod_id, paymentId );
					break;
                case CRISTAL:
                    MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_PURCHASE, -1);
					if(!MainGame.cfg.test_server)
                    GJStats.LogPurchase(simple_price_count, currency_code, "cristal", prod_id);
                    
                    if (saved.PreSaved.QuestId != 0)
                    {
						if( OneTimeOfferDialog.me == null ) {
							OneTimeOfferDialog.OpenWindow( MainGame.player.quests.GetQuest(saved.PreSaved.QuestId) );
						}

                        OneTimeOfferDialog.me.CompleteQuest();
                    }
                    else
                    {
                        MainGame.player.AddRes(new GameRes(0, 0, 0, 0, 0, count * modifier));
                        MainGame.player.purch_count_cri++;
                        GJStats.LogCustomEvent("Purchase_Crystals_Number:" + (MainGame.player.purch_count_coin > 5 ? "More" : MainGame.player.purch_count_cri.ToString()));

						if( saved.PreSaved.BonusItemId > 0 ) {
							MainGame.player.AddRes( new GameRes(saved.PreSaved.BonusItemId, 1 ), false );
						}
						WindowStacker.OpenWindow(delegate
							{ 
							ShowBuySuccessWindow( GJL.L("BUY_TXT_CRI", count * modifier) ); 
						});
					}
					
					MainGame.billing.ConfirmPayment( prod_id, paymentId );
                    break;
                case SPECIAL_OFFERS:

                    // The offer is found directly by the saved offer id, with no PlayerPrefs or
                    // product-list fallback.
                    SpecialOfferItem offer_item = MainGame.game_data.GetSpecialOfferItemByOfferID(saved.PreSaved.SpecialOfferId);
					
					if(!MainGame.cfg.test_server &&offer_item != null) {
	                    switch(offer_item.id){
							case "333": GJStats.LogCustomEvent("Purchase:Special pack:novice_pack:limited"); break;
							case "334": GJStats.LogCustomEvent("Purchase:Special pack:novice_pack:regular"); break;
							case "335": GJStats.LogCustomEvent("Purchase:Special pack:Elders_pack"); break;
						}

                        if (OneTimeOfferDialog.me == null)
                        {
	                        GJStats.LogCustomEvent(offer_item.ga_event_id);
	                        GJStats.LogPurchase(simple_price_count, currency_code, "ExclusiveOffer", prod_id, saved.PreSaved.SpecialOfferId);
                        }
					}

                    if (SpecialOfferDialog.me != null)
                    {
                        SpecialOfferDialog.me.Close();
                    }
                    if (offer_item != null)
                    {
                        MainGame.RefFactory.BuyOffer(offer_item, SpecialOfferItem.OnBuyOffer);
				        WindowStacker.OpenWindow(
                            delegate
                            {
                                ShowBuySuccessWindowAndDropOnClose(GJL.L("BUY_TXT_SOFFER", GJL.L(offer_item.name)), paymentId, offer_item);
                            });
                    }
                    
                    break;
                default:
					Debug.LogError("Product GiveItToPlayer. Unknown type = " + type + ", prod_id = " + prod_id);
					break;
			
			}
		}
	}

    /// <summary>
    /// Runs as the success window's close handler. It gives the offer reward, records and triggers
    /// the parent offer, confirms the payment, raises the item's use count, checks the purchase
    /// quest objective and clears purchased_special_offer.
    /// </summary>
    public void GiveItToPlayerOnDialogClose(string paymentId, SpecialOfferItem offer_item)
    {
        Debug.Log("GiveItToPlayerOnDialogClose");
        if (offer_item == null)
        {
            Debug.LogWarning("Offer ERROR, no offer");
        }
        offer_item.GiveReward(MainGame.player);

        var so = MainGame.game_data.GetSpecialOfferByOfferItemID(offer_item.id);
        Debug.Log("Special offer to trigger " + so + " by offer item id = " + offer_item.id);
        if (so != null)
        {
            Debug.LogWarning("CheckTrigger " + so.id);
            // The parent offer id is stored as a string, and the player is marked dirty so the
            // change is kept.
            MainGame.player.offers_bougt_list.Add(so.id + string.Empty);
            MainGame.player.triggers.CheckGameTrigger(GameTrigger.TR_OFFER_BOUGHT, so.id );
            MainGame.player.SetDirty();
        }

        MainGame.billing.ConfirmPayment(prod_id, paymentId);

        offer_item.use_count++;

        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_PURCHASE, -1);

        purchased_special_offer = null;
        Debug.Log("OneTimeOfferDialog : " + OneTimeOfferDialog.me + ", " + OneTimeOfferDialog.do_not_remove);
    }

	/// <summary>
	/// Adds one bonus item from a live bank-bonus preset matching prod_id, if there is one.
	/// </summary>
	public void GivePresetBonus() {
		GamePreset p = GamePreset.GetBankBonusItem( MainGame.game_data.GetAllLivePresetOfType(GamePreset.PRESET_TYPE_BBONUS), prod_id );
		if( p != null ) {
			MainGame.player.AddRes( new GameRes( p.bbonus_item, 1 ), false );
		}
	}

    /// <summary>
    /// Reopens the one-time offer dialog only when it exists and is flagged do_not_remove.
    /// </summary>
    private static void ReOpenOffer()
    {
        if (OneTimeOfferDialog.me != null && OneTimeOfferDialog.do_not_remove)
        {
            OneTimeOfferDialog.ReOpenWindow();
        }
    }
	
	public static string last_trans_id = "";
}
