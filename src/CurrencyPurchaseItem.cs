/*
 * Shop row for one currency offer: it shows the reward and the price, and hands clicks back to the
 * shop that created it.
 */
using SharedLogicUtils.source.DataTypes;
using TMPro;
using UnityEngine;

public class CurrencyPurchaseItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI rewardAmountText;
    [SerializeField] private TextMeshProUGUI  costAmountText;
    
    private CurrencyShop clickListener;
    private CurrencyShopEntry purchaseInfo;
    
    /// <summary>
    /// These read the entry stored by Setup, so they fail until Setup has run; the entry's int type
    /// fields are cast to CurrencyType.
    /// </summary>
    public int CostAmount => purchaseInfo.costAmount;
    public CurrencyType CostType => (CurrencyType)purchaseInfo.costType;
    public int RewardAmount => purchaseInfo.currencyAmount;
    public CurrencyType RewardType => (CurrencyType)purchaseInfo.currencyType;
    
    public void Setup(CurrencyShop creator, CurrencyShopEntry purchaseInfo)
    {   
        this.purchaseInfo = purchaseInfo;
        clickListener = creator;
        rewardAmountText.text = $"x{purchaseInfo.currencyAmount}";
        costAmountText.text = purchaseInfo.costType == (int) CurrencyType.CASH ? GetRealCurrencyCostString() : purchaseInfo.costAmount.ToString();
    }
    public void AttemptPurchase() => clickListener.AttemptPurchase(this);
    
    private string GetRealCurrencyCostString()
    {
        // The cash price is stored in cents: a cost of 499 becomes 4.99 after decimal division and
        // shows as $4.99.
        return $"${System.Convert.ToDecimal(purchaseInfo.costAmount)/100}";
    }
}
