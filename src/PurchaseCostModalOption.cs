/*
 * Shows an item's localized name and its price in a chosen currency inside a modal drawer.
 */
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Localization;
using UnityEngine;

public class PurchaseCostModalOption : ModalDrawerOption
{
    public class PurchaseCostSetupData : ModalOptionSetupData
    {
        public string   ItemNameLocID;
        public int      ItemCost;
        internal CurrencyType currency;

        public PurchaseCostSetupData(string itemNameLocID, int itemCost, CurrencyType type)
        {
            this.ItemNameLocID = itemNameLocID;
            this.ItemCost = itemCost;
            currency = type;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.ItemCost;
        }
    }

    [SerializeField] private LocText costDisplay;
    [SerializeField] private LocText itemNameDisplay;

    /// <summary>
    /// Setup data of any other type leaves both texts unchanged. The currency picks a format loc ID
    /// that is then filled with ItemCost, so the icon and the number come from one localized
    /// string.
    /// </summary>
    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        if(setupData is PurchaseCostSetupData details)
        {
            string costIconAndLoc = RainierUIUtility.GetIconAndNumberLocForCurrency(details.currency);
            costDisplay.SetTextByIDFormat(costIconAndLoc, details.ItemCost);
            itemNameDisplay.SetTextByID(details.ItemNameLocID);
        }
    }
}
