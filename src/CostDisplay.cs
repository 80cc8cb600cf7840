/*
 * Shows a cost by looking up the currency's icon-and-number text ID and formatting the amount into
 * the LocText.
 */
using LANNOLIX.Localization;
using UnityEngine;

public class CostDisplay : MonoBehaviour {
    [Header("Internal Component Refs")]
    [SerializeField]
    LocText costAmountDisplay;

    public void SetCost(SharedLogicUtils.source.DataTypes.CurrencyType currencyType, int cost) {
        // The text ID depends only on the currency type; cost fills in its format.
        var costAmountLocText = RainierUIUtility.GetIconAndNumberLocForCurrency(currencyType);
        costAmountDisplay.SetTextByIDFormat(costAmountLocText, cost);
    }
}
