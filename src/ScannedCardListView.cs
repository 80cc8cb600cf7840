/*
 * Keeps an ordered list of scanned card codes and mirrors it onto a fixed set of serialized row
 * views, whose count caps the list. ScannedCardItemData wraps one raw decoded string, a sanitized
 * form used for matching, and optional coupon details. Additions go through CanAddCode, which
 * checks capacity, then validity via CardCodeValidator, then exact duplicates, and only a new code
 * is stored. Each change that alters the list ends in RefreshViewItems, which redraws the rows
 * newest first and raises onListUpdated. Deletion starts from a row's delete callback, wired in
 * Start, and passes through a confirmation modal whose remove button calls RemoveItemData with the
 * stored candidate.
 */
using Newtonsoft.Json;
using Platform.Sdk.Models.Commerce;
using System;
using System.Collections.Generic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Representation of a scanned card item used in the shop.
/// </summary>
public class ScannedCardItemData
{
    private string _decodedQRString;
    private string _sanitizedQRString;
    private string _scannedItemExpansionName;

    /// <summary>
    /// Set only by the two-argument constructor; with the one-argument constructor it stays null
    /// and rows show just the code.
    /// </summary>
    public CouponStatusData couponStatusData { get; }
    public string decodedQRString
    {
        get
        {
            return _decodedQRString;
        }
        private set
        {
            _decodedQRString = value;
        }
    }
    private string sanitizedQRString
    {
        get
        {
            return _sanitizedQRString;
        }
        set
        {
            _sanitizedQRString = value;
        }
    }

    /// <summary>
    /// When the backing field is null or empty, the getter returns a fallback message containing
    /// the raw decoded code, and this is the text the delete confirmation shows.
    /// </summary>
    public string scannedItemExpansionName
    {
        get
        {
            if(string.IsNullOrEmpty(_scannedItemExpansionName))
            {
                return $"No Expansion Name Available.  Code is : {decodedQRString}";
            }
            return _scannedItemExpansionName;
        }
        private set
        {
            _scannedItemExpansionName = value;
        }
    }

    public ScannedCardItemData(string decodedQrString)
    {
        this.decodedQRString = decodedQrString;
        this.sanitizedQRString = Sanitize(decodedQrString);
    }

    public ScannedCardItemData(string decodedQrString, CouponStatusData couponStatusData)
    {
        this.decodedQRString = decodedQrString;
        this.sanitizedQRString = Sanitize(decodedQrString);
        this.scannedItemExpansionName = scannedItemExpansionName;
        this.couponStatusData = couponStatusData;
    }

    /// <summary>
    /// Upper-cases the input and keeps only characters for which char.IsLetterOrDigit is true, so
    /// "ab-12 " becomes "AB12"; null or empty input yields "".
    /// </summary>
    private string Sanitize(string value)
    {
        string sanitizedVal = "";
        if (string.IsNullOrEmpty(value))
        {
            this.sanitizedQRString = "";
            return sanitizedVal;
        }

        value = value.ToUpper();

        foreach (char charInCode in value)
        {
            if (char.IsLetterOrDigit(charInCode))
            {
                sanitizedVal += charInCode.ToString();
            }
        }
        return sanitizedVal;
    }

    /// <summary>
    /// Compares sanitized forms, so "ab-12" and "AB12" match; a null argument returns false.
    /// </summary>
    public bool CompareCode(ScannedCardItemData other)
    {
        if (other == null)
        {
            return false;
        }
        return sanitizedQRString == other.sanitizedQRString;
    }

    public override string ToString()
    {
        return $"[ScannedCardItemData decodedQRString:{decodedQRString}]";
    }
}

/// <summary>
/// Wrapper class containing a list of <see cref="ScannedCardListViewItem"/>.  The amount of card codes allowed
/// at one time is capped by the number of list view items.
/// </summary>
public class ScannedCardListView : MonoBehaviour
{
    [System.Serializable]
    public class OnListUpdated : UnityEvent { }

    [SerializeField]
    private List<ScannedCardListViewItem> _scannedCardListViewItems;

    private ScannedCardItemData _deletionCandidate;

    public OnListUpdated onListUpdated;

    /// <summary>
    /// Returns a new list holding the same item references, so callers can change that list without
    /// affecting this view.
    /// </summary>
    public List<ScannedCardItemData> GetItemDataCopy()
    {
        return new List<ScannedCardItemData>(_itemData);
    }

    public int capacity { get { return _scannedCardListViewItems.Count; } }
    public int count { get { return _itemData.Count; } }
    /// <summary>
    /// Adding is refused once count reaches capacity, which is the number of serialized rows.
    /// </summary>
    public bool isFull { get { return count >= capacity; } }

    private List<ScannedCardItemData> _itemData = new List<ScannedCardItemData>();

    private CardCodeValidator _cardCodeValidator = new CardCodeValidator();

    public void Clear()
    {
        _itemData.Clear();
        RefreshViewItems();
    }

    private void Start()
    {
        foreach (ScannedCardListViewItem item in _scannedCardListViewItems)
        {
            item.onItemViewDeleteClicked = OnItemViewDeleteClicked;
        }
    }

    public enum CanAddCodeResult
    {
        ContainsCode,
        DoesNotContainCode,
        NullOrEmptyInput,
        InvalidCodeInput,
        ListIsFull
    }
    /// <summary>
    /// The checks run in a fixed order and the first failure decides the result, so a full list
    /// reports ListIsFull even for an invalid code.
    /// </summary>
    public void CanAddCode(string decoded, out CanAddCodeResult result)
    {
        if (_itemData.Count >= _scannedCardListViewItems.Count)
        {
            // We've reached our cap.
            result = CanAddCodeResult.ListIsFull;
            return;
        }

        CardCodeValidator.ValidationResult validationResult = CardCodeValidator.ValidationResult.Valid;
        if (!_cardCodeValidator.Validate(decoded, out validationResult))
        {
            result = CanAddCodeResult.InvalidCodeInput;
            return;
        }

        if (!string.IsNullOrEmpty(decoded))
        {
            // Duplicates are matched on the raw decoded string exactly, so codes that differ only
            // in case or hyphens count as distinct here, unlike the sanitized match in
            // RemoveItemData.
            foreach (ScannedCardItemData itemData in _itemData)
            {
                if (itemData.decodedQRString == decoded)
                {
                    result = CanAddCodeResult.ContainsCode;
                    return;
                }
            }
        }
        else
        {
            result = CanAddCodeResult.NullOrEmptyInput;
            return;
        }
        result = CanAddCodeResult.DoesNotContainCode;
    }

    public void AddItemData(ScannedCardItemData scannedCardItemData)
    {
        CanAddCodeResult result = CanAddCodeResult.NullOrEmptyInput;
        // The argument is dereferenced, so it must not be null; any result other than
        // DoesNotContainCode drops the item without a refresh.
        CanAddCode(scannedCardItemData.decodedQRString, out result);
        if (result == CanAddCodeResult.DoesNotContainCode)
        {
            _itemData.Add(scannedCardItemData);
            RefreshViewItems();
        }
    }

    public void RemoveItemData(ScannedCardItemData scannedCardItemData)
    {
        bool hasRemoved = false;
        if (scannedCardItemData != null && !string.IsNullOrEmpty(scannedCardItemData.decodedQRString))
        {
            // Walks from the newest entry backwards and removes only the first sanitized match, so
            // if several entries share a sanitized code, the most recently added one goes.
            for (int itemIndex = _itemData.Count - 1; itemIndex >= 0; itemIndex--)
            {
                bool sameCode = scannedCardItemData.CompareCode(_itemData[itemIndex]);
                if (sameCode)
                {
                    hasRemoved = true;
                    _itemData.RemoveAt(itemIndex);
                    break;
                }
            }
        }
        if (hasRemoved)
        {
            RefreshViewItems();
        }
    }

    public void RefreshViewItems()
    {
        for (int viewItemIndex = 0; viewItemIndex < _scannedCardListViewItems.Count; viewItemIndex++)
        { 
            ScannedCardListViewItem viewItem = _scannedCardListViewItems[viewItemIndex];
            viewItem.Clear();

            // Rows are filled in reverse: with three codes and five rows, row 0 shows the third
            // code numbered 3, row 2 shows the first code numbered 1, and rows 3 and 4 are hidden.
            int dataIndex = _itemData.Count - 1 - viewItemIndex;
            if(dataIndex >= 0 && dataIndex < _itemData.Count)
            {
                ScannedCardItemData itemData = _itemData[dataIndex];

                viewItem.gameObject.SetActive(true);
                viewItem.Populate(itemData);
                viewItem.indexNumber = dataIndex + 1;
            }
            else
            {
                viewItem.gameObject.SetActive(false);
            }
        }

        onListUpdated?.Invoke();
    }

    private void OnItemViewDeleteClicked(ScannedCardListViewItem itemView)
    {
        // The item is kept in a field because the modal button listener takes no arguments, so
        // only one deletion can be pending at a time.
        _deletionCandidate = itemView.data;
        ShowConfirmDeleteItemModal(itemView.data);
    }

    private void ShowConfirmDeleteItemModal(ScannedCardItemData itemData)
    {
        Button.ButtonClickedEvent cancelClicked = new Button.ButtonClickedEvent();
        // This event is attached to the second button, the one using the global_remove key; the
        // cancel button gets no listener here.
        cancelClicked.AddListener(ConfirmDeleteItemModel);

        List<BottomButtonSetup> buttonSetup = new List<BottomButtonSetup>()
                {
                    new BottomButtonSetup(true, "global_cancel", true),
                    new BottomButtonSetup(true, "global_remove", true, cancelClicked)
                };
        ModalPopupSetupData popupSetupData = new ModalPopupSetupData(
                "remove_question",
                null,       // params
                buttonSetup,
                new AuxiliaryButtonSetup(false),
                ModalElementContainer.BlockerState.CLOSE,
                CommonPopupSettings.PopupWidth);

        SimpleMessageModalOption.SimpleMessageSetupData messageDrawerData = new SimpleMessageModalOption.SimpleMessageSetupData(
                "codecard_remove_confirm",
                new object[] { itemData.scannedItemExpansionName });

        List<ModalDrawerOption.ModalOptionSetupData> segments = new List<ModalDrawerOption.ModalOptionSetupData>()
                {
                    messageDrawerData
                };
        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(popupSetupData, segments);
    }

    private void ConfirmDeleteItemModel()
    {
        // RemoveItemData ignores a null candidate; the field is cleared once removal has run.
        RemoveItemData(_deletionCandidate);
        _deletionCandidate = null;
    }
}
