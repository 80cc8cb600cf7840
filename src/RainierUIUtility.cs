/*
 * Maps a currency type to its icon-and-number localization key; any type other than GOLD, SPHERES
 * or TICKET yields null, so callers must handle that case.
 */
using RainierClientSDK;
using SharedLogicUtils.source.DataTypes;
using UnityEngine;
using UnityEngine.UI;


public static class RainierUIUtility {
    public static string GetIconAndNumberLocForCurrency(CurrencyType currencyType) {
        switch (currencyType) {
            case CurrencyType.GOLD:
                return "global_hc_num";
            case CurrencyType.SPHERES:
                return "global_sc_num";
            case CurrencyType.TICKET:
                return "global_tc_num";
            default:
                return null;
        }
    }
}
