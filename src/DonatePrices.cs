/*
 * Catalog of in-app products in three lists, crystal, coin and offer packs, each holding
 * AtomDonatePrice entries keyed by prod_id. FromGJCode rebuilds the lists from a server price
 * string and ToGJCode writes the same format; ParseProceList then overwrites display prices from a
 * store payload. ProcessProduct handles a completed purchase: it waits for
 * RefFactory.exclusives_loaded, looks the product up with GetProd and either grants it or settles
 * the payment for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using NorteNia.Utilities;

[Serializable]
public class DonatePrices
{
    public static string PRICE_PREF = string.Empty;
    public static string PRICE_SUFF = string.Empty;

    public bool has_data;
    public bool has_prod_id;
    public bool has_old_data;
    public bool has_bonus;
           
    public List<AtomDonatePrice> cri_price = new List<AtomDonatePrice>();
    public List<AtomDonatePrice> coin_price = new List<AtomDonatePrice>();
    public List<AtomDonatePrice> offers_price = new List<AtomDonatePrice>();

    #region Product
    public bool selling_gold
    {
        get
        {
            return coin_price.Count != 0;
        }
    }

    /// <summary>
    /// Searches crystal, then coin, then offer products; the first match wins, so an id repeated
    /// across lists resolves to the earlier list.
    /// </summary>
    public AtomDonatePrice GetProd(string prod_id)
    {
        AtomDonatePrice prod = FindProduct(cri_price, prod_id);
        if (prod != null)
        {
            return prod;
        }
        prod = FindProduct(coin_price, prod_id);
        if (prod != null)
        {
            return prod;
        }
        prod = FindProduct(offers_price, prod_id);
        if (prod != null)
        {
            return prod;
        }
        Debug.LogWarning("GetProd not found, prod_id: " + prod_id);
        return null;
    }

    public void ProcessProduct(string p_id, string paymentId, SavedPurchaseItem saved, bool alreadyConfirmed)
    {

        Debug.Log("ProcessProduct p_id: " + p_id + " with paymentId " + paymentId);

        // Until exclusives are loaded the call reschedules itself every 2 seconds with the same
        // arguments, with no limit on retries.
        if (!RefFactory.exclusives_loaded)
        {
            GJTimer.AddTimer(2.0f, () =>
            {
                ProcessProduct(p_id, paymentId, saved, alreadyConfirmed);
            });
            return;
        }

        AtomDonatePrice atom = GetProd(p_id);
        if (BankWindowNew.visible && BankWindowNew.me != null)
        {
            BankWindowNew.me.DoClose();
        }
        // An unknown id is still settled with billing, confirmed if not yet confirmed and consumed
        // otherwise, and an error window is shown.
        if (atom == null)
        {
            if (!alreadyConfirmed)
            {
                MainGame.billing.ConfirmPayment(p_id, paymentId);
            }
            else 
            { 
                MainGame.billing.ConsumeProduct(p_id);
            }

            new SimpleWindow("Error", "No product with id " + p_id, "OK", null);
            return;
        }
        // Only unconfirmed purchases are granted; for an already confirmed known product this
        // method only closes the bank window. Ids containing _pack_ also count toward pack
        // purchase stats.
        if (!alreadyConfirmed)
        {
            atom.GiveItToPlayer(paymentId, saved);
            if (p_id.IndexOf("_pack_") != -1) {
                GJStats.LogPackPurchaseCount();
            }
        }

            
    }

    public AtomDonatePrice FindProduct(List<AtomDonatePrice> list, string p_id)
    {
        foreach (AtomDonatePrice atom in list)
        {
            if (atom.prod_id == p_id)
            {
                return atom;
            }
        }
        return null;
    }

    /// <summary>
    /// Each payload value must be a product dictionary. The price is read in cents, e.g. 499
    /// becomes the text 4.99, and the currency is set to USD; entries with an empty id or zero
    /// price, and ids not in the catalog, are skipped.
    /// </summary>
    public void ParseProceList(Dictionary<string, object> payload)
    {
        foreach(Dictionary<string, object> prod in payload.Values)
        {
            string prod_code = prod.GetString("productId");
            int cent_price = prod.GetInt("price");
            if (prod_code != string.Empty && cent_price != 0)
            {
                AtomDonatePrice atom = GetProd(prod_code);
                if (atom != null)
                {
                    atom.simple_price_count = (cent_price / 100f) + string.Empty;
                    atom.currency_code = "USD";
                }
            }
        }
    }
    #endregion

    #region GJCode
    public string ToGJCode()
    {
        StringBuilder sb = new StringBuilder();
        // Because the text starts with '#', sb.Length is never 0 in the loops, so every item, the
        // first included, gets a leading '|', as in #|a|b; FromGJCode skips the resulting empty
        // segment.
        sb.Append("#");
        foreach (AtomDonatePrice atom in cri_price)
        {
            if (sb.Length != 0)
            {
                sb.Append("|");
            }
            sb.Append(atom.ToGJCode());
        }
        foreach (AtomDonatePrice atom in coin_price)
        {                        
            if (sb.Length != 0)
            {
                sb.Append("|");
            }
            sb.Append(atom.ToGJCode());
        }
        foreach (AtomDonatePrice atom in offers_price)
        {
            if (sb.Length != 0)
            {
                sb.Append("|");
            }
            sb.Append(atom.ToGJCode());
        }
        return sb.ToString();
    }

    public void FromGJCode(string s)
    {
        Debug.Log("PRICES from server = " + s);
        // Lists are cleared first, so input without a '#' leaves the catalog empty.
        cri_price.Clear();
        coin_price.Clear();
        offers_price.Clear();

        s = s.Replace("\n", string.Empty).Replace("\r", string.Empty);

        // Only the text between the first and second '#' is parsed; anything before or after it is
        // ignored.
        string[] googleAndroidPartArr = s.Split('#');
        if (googleAndroidPartArr.Length < 2) {
            Debug.LogError("Error at DonatePrices.FromGJCode, no Google android part in string:\n" + s);
            return;
        }

        string[] splittedItems = googleAndroidPartArr[1].Split('|');
        foreach (string str in splittedItems)
        {
            if (str.Length == 0)
            {
                continue;
            }

            AtomDonatePrice atom = new AtomDonatePrice();
            atom.FromGJCode(str);
            // Type 0 goes to coins, 1 to crystals and 2 to offers; -1 and any other type are
            // dropped.
            switch (atom.type)
            {
                case -1:
                    break;

                case 0: // coins
					coin_price.Add (atom);
                    break;

                case 1: // cri
					cri_price.Add (atom);
                    break;

				case 2: //pack
					offers_price.Add (atom);
					break;
            }
        }
    }
    #endregion
}
