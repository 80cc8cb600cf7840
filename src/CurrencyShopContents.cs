/*
 * JSON shape of the shop; both lists start empty, so absent keys yield no offers.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CurrencyShopContents
{
    public List<CurrencyShopEntry> CoinPurchaseOptions = new List<CurrencyShopEntry>();
    public List<CurrencyShopEntry> GemPurchaseOptions = new List<CurrencyShopEntry>();
}
