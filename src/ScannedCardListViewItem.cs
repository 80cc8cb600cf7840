using Newtonsoft.Json;
using Platform.Sdk.Models.Commerce;
using System;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a single card code scanned for submittal in the shop.  Will contain valid codes and invalid codes.
/// Will keep track of info about redeeming codes for code cards.
/// </summary>
public class ScannedCardListViewItem : MonoBehaviour
{    
    [SerializeField]
    private ScannedCardItemData _data;
    [SerializeField]
    private LocText _rewardHeaderTextView;
    [SerializeField]
    private LocText _rewardCountTextView;
    [SerializeField]
    private LocText _scannedItemCountTextView;
    [SerializeField]
    private LocText _rewardHeaderSourceTextView;
    [SerializeField]
    private LocText _cardCodeTextView;
    private int _indexNumber;

    public ScannedCardItemData data
    {
        get { return _data; }
    }
    public int indexNumber
    {
        get { return _indexNumber; }
        set { _indexNumber = value;  _scannedItemCountTextView.SetTextDirect(_indexNumber.ToString()); }
    }

    public Action<ScannedCardListViewItem> onItemViewDeleteClicked;

    public void OnClickDeleteIcon()
    {
        onItemViewDeleteClicked?.Invoke(this);
    }

    /** Populates the list view item display.  At a minimum, this function requires the <paramref name="data"/> only
     * to populate the list view item display with the card code.  If the coupon status data is provided for bundles (aka coupon codes),
     * the data will be populated on the list view item display with all the data.
     */
    public void Populate(ScannedCardItemData data)
    {
        if (data != null)
        {
            Clear();
            _data = data;

            _cardCodeTextView.SetTextDirect(data.decodedQRString);

            if (data.couponStatusData != null)
            {
                _rewardHeaderTextView.SetTextDirect(data.couponStatusData.localizedName);
                _rewardHeaderSourceTextView.SetTextDirect(data.couponStatusData.codeGroupName);

                // A positive limit shows "total/limit", and zero or less shows only the total.
                if (data.couponStatusData.redemptionLimit > 0)
                {
                    _rewardCountTextView.SetTextByIDFormat("global_number_stat", data.couponStatusData.totalAfterRedemption, data.couponStatusData.redemptionLimit);
                }
                else
                {
                    _rewardCountTextView.SetTextDirect(data.couponStatusData.totalAfterRedemption.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Only the data reference is reset, and the text views keep their previous content.
    /// </summary>
    public void Clear()
    {
        _data = null;
    }
}
