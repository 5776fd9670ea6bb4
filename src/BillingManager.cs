/*
 * Drives Google Play in-app billing through the Prime31 plugin. It subscribes to the plugin's
 * events, queries prices for the product ids gathered from the game's price table, starts
 * purchases, and sends each completed purchase to the game server for verification before the item
 * is consumed. A purchase flows from PurchaseProduct to the store, comes back through
 * OnPurchaseSuccessful into Verify, and stays in MainGame.cache_purchases until the server answers
 * or consumption succeeds. Context for a purchase is stored with SavedPrePurchase before the store
 * call and is taken back out by product id. GetProductData calls Init on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Commons;
using Prime31;
using MRGS;
using NorteNia.Utilities;

[System.Serializable]
public class BillingManager
{
		/// <summary>
		/// Joins the product id, receipt JSON and signature into the single string that Verify
		/// sends to the server.
		/// </summary>
		public const string SEPARATOR = "$:=$";
		public const string PAYMENT_SERVER_URL = "http://payment.android.example/";


		private const int CODE_INVALID_PAYEMENT = 80;
		private const int CODE_PAYEMENT_ALREADY_VERIFIED = 81;


		/// <summary>
		/// Passed as the developer payload with every purchase request.
		/// </summary>
		private const string DEVELOPER_PLAYLOAD = "GameJamIsAwesome";

		/// <summary>
		/// Holds the duplicate-free ids set by GetProductData, which RequestProductData sends to
		/// the store.
		/// </summary>
		private string[] productIds;
		/// <summary>
		/// Set by Verify for the purchase most recently sent to the server.
		/// </summary>
		private string currentOrderId;
		private string currentProductId;

		private string urlPrefix;

		public System.Action updateFunction;

        /// <summary>
        /// Holds product ids whose verification is in flight. Verify ignores a second call for the
        /// same product until a server callback removes the id, so two store events for one product
        /// don't send two requests.
        /// </summary>
        private HashSet<string> processing = new HashSet<string>();

        public BillingManager()
        {
            // Saved pre-purchase context is loaded at construction so that Verify and
            // OnRecieveProdList can look it up by product id.
            SavedPrePurchase.Load();
        }

		/// <summary>
		/// Set by OnBillingSupportedEvent. Until it is set, GetProductData calls Init instead of
		/// querying the store directly.
		/// </summary>
		private bool inited;

		public bool IsInited 
		{
			get 
			{
				return inited;
			}
		}
		
		/// <summary>
		/// Subscribes the handlers to the plugin events and then starts billing setup. Product data
		/// is requested later, from OnBillingSupportedEvent, not here.
		/// </summary>
		public void Init()
		{
			urlPrefix = "/android-payment/";

			Prime31.GoogleIABManager.billingSupportedEvent                 += OnBillingSupportedEvent;
			Prime31.GoogleIABManager.billingNotSupportedEvent              += OnBillingNotSupportedEvent;
			Prime31.GoogleIABManager.queryInventorySucceededEvent += OnRecieveProdList;
			Prime31.GoogleIABManager.queryInventoryFailedEvent    += OnFailedRecieveProdList;
			Prime31.GoogleIABManager.purchaseFailedEvent          += OnPurchaseFailed;
			Prime31.GoogleIABManager.purchaseSucceededEvent       += OnPurchaseSuccessful;
			Prime31.GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
			Prime31.GoogleIABManager.consumePurchaseFailedEvent    += OnConsumePurchaseFailed;

			// An exception from the plugin's init is caught and dropped, and inited stays false.
			try
			{
				GoogleIAB.init( string.Empty );
			}
			catch 
			{ 
			}	
		}
		
		private void RequestProductData()
		{
			// With no ids there is nothing to query, so the method returns and pdata_in_progress
			// keeps its value.
			if (productIds == null || productIds.Length == 0)
			{
				Debug.Log("[BillingManager] productIds in empty");
				return;
			}

			Prime31.GoogleIAB.queryInventory( productIds );
		}
			
			// Receieve product data
		protected void OnRecieveProdListDone()
		{
			Debug.Log("[BillingManager] OnRecieveProdListDone");
			
			// Marks prices as loaded and releases the in-progress flag, so later purchases go
			// straight to the store.
			MainGame.prices.has_data = true;
			pdata_in_progress = false;

			// Queued purchases are processed now only when game init and exclusives are both done.
			// Otherwise a flag defers the processing until after init.
			if(MainGame.game_init_done && RefFactory.exclusives_loaded)
				MainGame.cache_purchases.ProcessQueue();
			else
				MainGame.need_process_purchases_queue_after_init = true;


			// The bank is redrawn only while it is visible, so that new prices and names appear in
			// it.
			if (!BankWindowNew.visible) {
				Debug.Log("[BillingManager] OnRecieveProdList Bank is hidden");
				return;
			}				
			if (BankWindowNew.me != null)
			{
				BankWindowNew.me.DrawBank(BankWindowNew.open_on_tab);
			}
			else
			{
				Debug.Log("[BillingManager] OnRecieveProdList Bank is null");
			}
		}

		private void DoPurchaseProductFromStore(string product_id)
		{
			Prime31.GoogleIAB.purchaseProduct( product_id, DEVELOPER_PLAYLOAD );
		}				


		/// <summary>
		/// True from GetProductData until the product list arrives or fails. This class clears it
		/// only in OnRecieveProdListDone and OnFailedRecieveProdList, and while it is set,
		/// GetProductData returns at once.
		/// </summary>
		public bool pdata_in_progress = false;

		public void GetProductData( DonatePrices id_data )
		{
			if (pdata_in_progress)
			{
				return;
			}

			Debug.Log("[BillingManager] GetProductData");

			pdata_in_progress = true;
			List<string> ids = new List<string>(); 
			// Ids from cri_price, coin_price and offers_price are merged in that order without
			// duplicates. For example, cri [a, b], coin [b, c] and offers [] give [a, b, c].
			foreach( AtomDonatePrice u in id_data.cri_price )
				if (!ids.Contains(u.prod_id))
					ids.Add(u.prod_id);

			foreach( AtomDonatePrice u in id_data.coin_price )
				if (!ids.Contains(u.prod_id))
					ids.Add(u.prod_id);

			foreach( AtomDonatePrice u in id_data.offers_price )
				if (!ids.Contains(u.prod_id))
					ids.Add(u.prod_id);

			Debug.Log( "[BillingManager] GetProductData request with list count = " + ids.Count );
			productIds = ids.ToArray();

			// On the first call this initializes billing, and the query then runs from
			// OnBillingSupportedEvent. Later calls query right away.
			if(!inited)
				Init();
			else
				RequestProductData();
		}

		/// <summary>
		/// Asks the server to confirm the payment and consumes the product only in the success
		/// callback, so an unconfirmed purchase stays unconsumed in the store.
		/// </summary>
		public void ConfirmPayment(string prod_id, string paymentId)
		{
            MainGame.RefFactory.ConfirmPayment(
                paymentId,
                () =>
                {
                    ConsumeProduct(prod_id);
                }
            );
		}

		//	Handle stuff from the Products Service to consume the item!!!!
		public void ConsumeProduct( string prod_id ) 
		{
			GoogleIAB.consumeProduct( prod_id );
		}
		/// <summary>
		/// Each overload records the purchase context with SavedPrePurchase before starting the
		/// store flow, so that Verify or OnRecieveProdList can attach it when the purchase comes
		/// back.
		/// </summary>
		internal void PurchaseProduct(string product_id, Quest quest)
		{
			SavedPrePurchase.Create(product_id, quest);
			PurchaseProduct(product_id);
		}

		internal void PurchaseProduct(string product_id, SpecialOfferItem soi)
		{
            SavedPrePurchase.Create(product_id, soi);
            PurchaseProduct(product_id);
		}

		internal void PurchaseProduct(string product_id, int modifier, int bonusItemId)
		{
			SavedPrePurchase.Create(product_id, modifier, bonusItemId);
			PurchaseProduct(product_id);
		}
		
		
		/// <summary>
		/// Starts a store purchase only when prices are loaded. Otherwise it fetches product data
		/// if ids are known and no fetch is running, or connects to the server if ids are missing
		/// and no product update is pending. In those cases this call does not start the purchase.
		/// </summary>
		private void PurchaseProduct(string product_id)
		{            
			Debug.Log("[BillingManager] PurchaseProduct " + product_id);
			Debug.Log("[BillingManager] MainGame.prices.has_data " + MainGame.prices.has_data + " , MainGame.prices.has_prod_id = " + MainGame.prices.has_prod_id + " , MainGame.need_prod_update = " + MainGame.need_prod_update);

			if (MainGame.prices.has_data)
			{
				DoPurchaseProductFromStore(product_id);
			}
			else
			{
				if (MainGame.prices.has_prod_id)
				{
					if (!pdata_in_progress)
						GetProductData(MainGame.prices);
				}
				else
				{
					if (!MainGame.prices.has_prod_id && !MainGame.need_prod_update)
					{
						MainGame.ConectToServer();
					}
				}
			}
		}
        
        /// <summary>
        /// Sends one store purchase to the game server. As passed by OnPurchaseSuccessful, str2 is
        /// the receipt JSON and str3 is its signature.
        /// </summary>
        public void Verify(string orderId, string productId, string str2, string str3, Dictionary<string, object> transactionOrigin = null)
        {
            // Orders marked as ignored after a payment error from the server are never sent again.
            if (SavedPrePurchase.IgnoredOrderIds.Contains(orderId))
            {
                ValneLinLogger.LogWarning(this, "Order " + orderId + " is ignored");
                return;
            }

            if (processing.Contains(productId))
            {
                return;
            }


            processing.Add(productId);
             
            // The saved context is removed here, so it is attached to this purchase only. It is
            // null when none was saved.
            var preSaved = SavedPrePurchase.GetAndRemove(productId);

			if (preSaved == null) 
			{	
				ValneLinLogger.LogWarning(this, "PreSaved is null");
           	}
			else
			{
				ValneLinLogger.LogWarning(this, "PreSaved is ", (Dictionary<string, object>)preSaved);
			}

            // The purchase is cached before the request so it is kept until the server replies.
            // The callbacks then remove it or process the queue.
            MainGame.cache_purchases.Add(orderId, str2, str3, productId, preSaved);
            
            currentOrderId = orderId;
            currentProductId = productId;
            // When the store supplies no product id, it is read from the productId field of the
            // receipt JSON.
            if(string.IsNullOrEmpty(currentProductId))
            {
                currentProductId = (new StreamingJsonDecoder().Decode(str2) as Dictionary<string, object>).GetString("productId");
            }
			// For product p, receipt r and signature s, this gives p$:=$r$:=$s.
			string data = currentProductId + SEPARATOR + str2 + SEPARATOR + str3;
            
			MainGame.RefFactory.VerifyPayment(
				MainGame.player.level, 
				data, 
				preSaved != null ? preSaved.SpecialOfferId : null,
				(paymentId, alreadyConfirmed) =>					
					{
                        // On success, the cached entry is removed and handed to ProcessProduct
                        // together with the payment id, and the bank state is saved.
                        processing.Remove(productId);
                        MainGame.prices.ProcessProduct(productId, paymentId, MainGame.cache_purchases.Remove(orderId), alreadyConfirmed);
						MainGame.player.SerializeAndSave(SaveType.Bank);
                        MainGame.cache_purchases.ProcessQueue();
                        // A payment the server had already confirmed is consumed at once through
                        // the price table's prod_id. A new payment is reported to MRGS instead.
                        if (alreadyConfirmed)
                        {
                            var atom = MainGame.prices.GetProd(productId);
                            if (atom != null)
                                ConsumeProduct(atom.prod_id);
                            else
                                Debug.Log("No atom for prod id = " + productId);
                        }
                        else
                        {
                            MRGSBank.getInstance().sendPaymentInfo(str2, str3);
                        }
					},
					(error, paymentHasErrors) =>
					{ 
						// On error, the product is released from processing. If the payment itself
						// was bad, the order is ignored from now on and the product is consumed so
						// it no longer shows as owned.
						processing.Remove(productId);
                        if (paymentHasErrors)
                        {
                            SavedPrePurchase.IgnoredOrderIds.Add(orderId);
                            ConsumeProduct(productId);
                        }
                        new SimpleWindow("Error", "Bad server reply: " + error, "OK", null);
                        MainGame.player.SerializeAndSave(SaveType.Bank);
                        MainGame.cache_purchases.ProcessQueue();
					}
				);
		}

	    #region GooglePlay

        /// <summary> Called when the billing system is available and functional. </summary>
        private void OnBillingSupportedEvent()
        {
            Debug.Log("[BillingManager] OnBillingSupportedEvent");
            inited = true;
            // Signatures are not checked on the device; Verify sends the signature to the server
            // instead.
            GoogleIAB.setAutoVerifySignatures( false );
            RequestProductData();
        }


		//	"Called when the billing system is not available or unfunctional.
		//	This is when the supporting apk does not exist or it cannot talk to Market.

        private void OnBillingNotSupportedEvent(string error)
        {
            Debug.Log("[BillingManager] OnBillingNotSupportedEvent " + error);
        }
		
		
		//	Queried product info is available. Do stuff with it.

        private void OnRecieveProdList(List<GooglePurchase> prod_pur, List<GoogleSkuInfo> prod_list)
        {   
            Debug.Log("[BillingManager] OnRecieveProdList with list prod_list.count = " + prod_list.Count + ", prod_pur.count = " + prod_pur.Count);
            
            // Store prices and titles overwrite the price-table entries with a matching product
            // id. Ids the table does not know are skipped.
            foreach (var g in prod_list)
            {  
                var at = MainGame.prices.GetProd(g.productId);
                if (at != null)
                {
                    at.price_str = g.price;
                    at.prod_name = g.title;
                }
            }
            
			// Purchases the store still reports as owned are queued like new ones, keyed by order
			// id or, when that is empty, by purchase token.
			foreach( GooglePurchase u in prod_pur )
			{     
				Debug.Log("[BillingManager] Purchased: " + u.ToString());
				MainGame.cache_purchases.Add(
                    string.IsNullOrEmpty(u.orderId) ? u.purchaseToken : u.orderId, 
                    u.originalJson, 
                    u.signature, 
                    u.productId,
                    SavedPrePurchase.GetAndRemove(u.productId) );
			}

            OnRecieveProdListDone();
        }
		
		
        //	Failed to receieve the product data.

        private void OnFailedRecieveProdList(string str)
        {
            Debug.Log("[BillingManager] OnFailedRecieveProdList : " + str);
            // A reply containing "6:Error" gets a localized connection message, and any other text
            // is shown as it is. In both cases the fetch flag is cleared so the request can be
            // made again.
            if (str.IndexOf("6:Error") != -1)
            {
                new SimpleWindow(GJL.L("ERROR"), GJL.L("ERROR_CONNECTING_TO_GOOGLE_PLAY"), "OK");
            }
            else
            {
                new SimpleWindow("Error", str, "OK");
            }
			pdata_in_progress = false;
        }


        /// <summary>
        /// Clears the waiting indicators in the bank and the special offer dialog and redraws the
        /// bank, so the player can try again.
        /// </summary>
        private void OnPurchaseFailed(string purchaseId, int code)
        {
            Debug.LogWarning("[BillingManager] OnPurchaseFailed error string = " + code);
            if (BankWindowNew.me != null)
            {
                BankWindowNew.me.ShowWaitingCircle(false);
                BankWindowNew.me.DrawBank(BankWindowNew.open_on_tab);
            }
            if (SpecialOfferDialog.me != null)
            {
                SpecialOfferDialog.SetWaitingState(false, null);
            }
        }
        
		private void OnPurchaseSuccessful(GooglePurchase purchase)
		{
			Debug.Log("[BillingManager] OnPurchaseSuccessful()");
            Verify(purchase.orderId, purchase.productId, purchase.originalJson, purchase.signature);
		}
		#endregion

        /// <summary>
        /// Once the store has consumed a purchase, its cached entry is dropped by order id.
        /// </summary>
        private void OnConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			MainGame.cache_purchases.Remove(purchase.orderId);
		}

		private void OnConsumePurchaseFailed( string error )
		{ 
		}
}
