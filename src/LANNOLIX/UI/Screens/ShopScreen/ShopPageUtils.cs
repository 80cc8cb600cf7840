/*
 * Static helpers for the shop purchase flow. GetShopPageErrorText turns a purchase response into a
 * localization id, a format argument and action text. The three Send*Insight methods queue a named
 * event carrying product and storefront fields and then ask the NewRelicManager api to send its
 * queue. MsLeftToWait delays until at least a target number of milliseconds has passed since a
 * given timestamp.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CardDatabase.Runtime.Record;
using CardDatabase.Runtime.Utils;
using SharedLogicUtils.DataTypes.Overworld.Shop;
using com.daldedor.studio.contracts.client_commerce;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.DataTypeUtils;
using SharedLogicUtils.source.DataTypes.Shop;
using SharedLogicUtils.source.Services.Query.Responses;
using LANNOLIX.NewRelic;
using PackConfig = SharedLogicUtils.source.DataTypes.Overworld.Shop.PackConfig;
using LANNOLIX.Localization;
using System.Threading.Tasks;
using LANNOLIX.NetworkSystem;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace LANNOLIX.UI.Screens.ShopScreen
{
    public static class ShopPageUtils
    {
        /// <summary>
        /// Used as the currency name for IAP_CURRENCY amounts, placed directly before the number.
        /// </summary>
        private const string FUNDS_PREFIX_IAP_CURRENCY = "$";
        
        public static void GetShopPageErrorText(
            SharedLogicUtils.source.Services.Query.Responses.RainierPurchaseShopOfferingsResponse status, 
            out string formatLocId, 
            out string formatArg,
            out string actionText)
        {
            // The TryParse result is not checked. An unparsable status leaves purchaseStatus at
            // the enum's default value, and the switch then decides on that value.
            Enum.TryParse(status.purchaseStatus, out PurchaseStatus purchaseStatus);
            switch (purchaseStatus)
            {
                case PurchaseStatus.INSUFFICIENT_FUNDS:
                {
                    StringBuilder fundsIssueString = new StringBuilder();
                    StringBuilder actionInfo = new StringBuilder();

                    // Each missing currency adds one line to formatArg and, except for
                    // IAP_CURRENCY, one localized "buy more" line to actionText. For example,
                    // {COINS: 50} produces string.Format of the separator string with the
                    // localized coins name and 50.
                    foreach (KeyValuePair<CurrencyType, long> item in status.missingFunds)
                    {
                        string currency;
                        string formatString;
                        switch (item.Key)
                        {
                            case CurrencyType.COINS:
                                currency = LocalizationManager.Instance.GetString("currency_coins");
                                formatString = LocalizationManager.Instance.GetString("currency_value_separator");
                                actionInfo.AppendLine(LocalizationManager.Instance.GetString("buy_more_coins"));
                                break;
                            case CurrencyType.CRYSTALS:
                                currency = LocalizationManager.Instance.GetString("currency_crystals");
                                formatString = LocalizationManager.Instance.GetString("currency_value_separator");
                                actionInfo.AppendLine(LocalizationManager.Instance.GetString("buy_more_crystals"));
                                break;
                            case CurrencyType.CREDITS:
                                currency = LocalizationManager.Instance.GetString("currency_credits");
                                formatString = LocalizationManager.Instance.GetString("currency_value_separator");
                                actionInfo.AppendLine(LocalizationManager.Instance.GetString("buy_more_credits"));
                                break;
                            case CurrencyType.IAP_CURRENCY:
                                currency = FUNDS_PREFIX_IAP_CURRENCY;
                                // Places the prefix directly before the amount, so 5 becomes "$5".
                                formatString = "{0}{1}";
                                break;
                            default:
                                fundsIssueString.AppendLine($"{item.Key}:{item.Value}");
                                // Any other currency ends the method with
                                // ArgumentOutOfRangeException, so the caller receives no output
                                // values.
                                throw new ArgumentOutOfRangeException();
                        }

                        // The localized separator string receives the currency name as {0} and the
                        // amount as {1}.
                        fundsIssueString.AppendLine(string.Format(formatString, currency, item.Value));
                    }

                    formatLocId = "shop_insufficient_funds";
                    formatArg = fundsIssueString.ToString();
                    actionText = actionInfo.ToString();
                    break;
                }
                // Every status other than INSUFFICIENT_FUNDS maps to the generic "purchase_error"
                // id with empty argument and action text.
                default:
                {
                    formatLocId = "purchase_error";
                    formatArg = string.Empty;
                    actionText = string.Empty;
                    break;
                }
            }
        }

        public static void SendPurchaseErrorInsight(string product, string storefront, string error)
        {
            // The event is built by chaining Add calls onto the named SES event and is queued
            // before the send request.
            ManagerSingleton<NewRelicManager>.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent("PurchaseError")
                .Add("message", error)
                .Add("product", product)
                .Add("storefront", storefront));
            ManagerSingleton<NewRelicManager>.instance.api.SendPostQueueYield();
        }
        
        public static void SendPurchaseSuccessInsight(string product, string storefront)
        {
            ManagerSingleton<NewRelicManager>.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent("PurchaseSuccess")
                .Add("product", product)
                .Add("storefront", storefront));
            ManagerSingleton<NewRelicManager>.instance.api.SendPostQueueYield();
        }

        public static void SendPurchaseStartInsight(string product, string storefront)
        {
            ManagerSingleton<NewRelicManager>.instance.api.AddToPostQueue(InsightsEvent.GetSESEvent("PurchaseStart")
                .Add("product", product)
                .Add("storefront", storefront));
            ManagerSingleton<NewRelicManager>.instance.api.SendPostQueueYield();
        }

        /// <summary>
        /// timestampBeforeAction must be a Time.realtimeSinceStartup reading in seconds. Example:
        /// with targetMs 1000, a timestamp of 2.0 and a current time of 2.3, 300 ms have elapsed,
        /// so the method waits 700 ms. If the target has already passed, it returns without
        /// delaying.
        /// </summary>
        public static async Task MsLeftToWait(int targetMs, float timestampBeforeAction)
        {
            int waitForLeftMs = Mathf.RoundToInt(targetMs - (((Time.realtimeSinceStartup - timestampBeforeAction) * 1000)));
            if (waitForLeftMs > 0)
            {
                await Task.Delay(waitForLeftMs);
            }
        }
    }
}
