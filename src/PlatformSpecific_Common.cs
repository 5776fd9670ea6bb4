/*
 * Holds store-independent purchase helpers. They merge product ids from the price table, decide
 * whether a purchase can go to the store or first needs product data, and poll a WWW request for
 * the server's answer. GetProductData, DoPurchaseProductFromStore and ParseResult, which these
 * helpers call, have empty bodies in this class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlatformSpecific_Common
{
		public const int MAX_IDS_SIZE = 14;

		public const int MARKET_IOS 	= 1;
		public const int MARKET_ANDROID = 2;
		public const int MARKET_AMAZON	= 3;
		public const int MARKET_WP8		= 4;
		
		public static int market;

		public bool pdata_in_progress = false;
		/// <summary>
		/// Cleared by CheckResult once the server request has finished.
		/// </summary>
		public bool need_update = false;
	
		public static List<string> prod_ids_for_request = new List<string>();

		public bool inited = false;

		/// <summary>
		/// The server request that CheckResult polls. It must be assigned before CheckResult is
		/// called.
		/// </summary>
		protected WWW www;

		public PlatformSpecific_Common ()
		{
		}

	
		protected void OnRecieveProdListDone()
		{
			Debug.Log("OnRecieveProdListDone");
			
			MainGame.prices.has_data = true;
			pdata_in_progress = false;

            // This waits only for game init before processing queued purchases; exclusives are not
            // checked here.
            if (MainGame.game_init_done)
                MainGame.cache_purchases.ProcessQueue();
            else
                MainGame.need_process_purchases_queue_after_init = true;


			// The bank is redrawn only while it is visible, so that freshly loaded prices appear
			// in it.
			if (!BankWindowNew.visible) {
				Debug.Log("OnRecieveProdList Bank is hidden");
				return;
			}				
			if (BankWindowNew.me != null)
			{
				BankWindowNew.me.DrawBank(BankWindowNew.open_on_tab);
			}
			else
			{
				Debug.Log("OnRecieveProdList Bank is null");
			}
		}
		
		public void CheckResult()
		{
			Debug.Log("CheckResult");
			// Polls instead of waiting. An unfinished request leaves need_update as it is, so the
			// caller has to call again later.
			if (www.isDone)
			{
				string response = www.text;
				Debug.Log("CheckResult www.isDone, Server response : " + response);
				
				need_update = false;
			
				
				ParseResult(response);			
			}
		}

        /// <summary>
        /// Returns the same merged, duplicate-free ids as ParseProductData, but as an array.
        /// </summary>
        protected string[] ParseProductData_Old(DonatePrices id_data)
        {
            List<string> ids = new List<string>();
            foreach (AtomDonatePrice u in id_data.cri_price)
                if (!ids.Contains(u.prod_id))
                    ids.Add(u.prod_id);

            foreach (AtomDonatePrice u in id_data.coin_price)
                if (!ids.Contains(u.prod_id))
                    ids.Add(u.prod_id);

            foreach (AtomDonatePrice u in id_data.offers_price)
                if (!ids.Contains(u.prod_id))
                    ids.Add(u.prod_id);

            Debug.Log("GetProductData request with list count = " + ids.Count);
            return ids.ToArray();
        }

        /// <summary>
        /// Ids are merged in the order cri_price, coin_price, offers_price, and the first
        /// occurrence of an id fixes its position. For example, cri [x], coin [y, x] and offers [z]
        /// give [x, y, z].
        /// </summary>
        protected List<string> ParseProductData(DonatePrices id_data)
        {
            List<string> ids = new List<string>();
            foreach (AtomDonatePrice u in id_data.cri_price)
                if (!ids.Contains(u.prod_id))
                    ids.Add(u.prod_id);

            foreach (AtomDonatePrice u in id_data.coin_price)
                if (!ids.Contains(u.prod_id))
                    ids.Add(u.prod_id);

            foreach (AtomDonatePrice u in id_data.offers_price)
                if (!ids.Contains(u.prod_id))
                    ids.Add(u.prod_id);

            Debug.Log("GetProductData request with list count = " + ids.Count);
            return ids;
        }

		/// <summary>
		/// Goes to the store only when prices are loaded. Otherwise it requests product data when
		/// ids are known and no fetch is running, or reconnects to the server when ids are missing
		/// and no product update is pending.
		/// </summary>
		protected void MakePurchaseProduct(string product_id)
		{
			Debug.Log("MakePurchaseProduct " + product_id);
			Debug.Log("MainGame.prices.has_data " + MainGame.prices.has_data + " , MainGame.prices.has_prod_id = " + MainGame.prices.has_prod_id + " , MainGame.need_prod_update = " + MainGame.need_prod_update);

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
		
		public void PurchaseFromQueue( string body, string sig )
		{}
		

		public void GetProductData( DonatePrices id_data )
		{ }
		
		
		public void GetProductDataPart()
		{  }
		
		protected void ParseResult(string response)	
		{	}
		
		
		public void ConsumeProduct( AtomDonatePrice atom )
		{		}
		
		
		protected void DoPurchaseProductFromStore(string product_id)
		{ }				
		
		
		public void Update()
		{ }

		
		public void OnPlayerSaved(string data, int xp)
		{ }
}
