/*
 * One shop offer: the int type fields hold CurrencyType values and a CASH cost is in cents. JSON
 * deserialization uses the empty constructor.
 */
using System;

[Serializable]
public class CurrencyShopEntry
{
    public int currencyType;
    public int currencyAmount;
    public string purchaseName;
    public int costType;
    public int costAmount;

    public CurrencyShopEntry() { }

    public CurrencyShopEntry(string displayName, int rewardType, int rewardAmount, int costType, int costAmount)
    {
        purchaseName = displayName;
        currencyType = rewardType;
        currencyAmount = rewardAmount;
        this.costType = costType;
        this.costAmount = costAmount;
    }
}
