/*
 * Serialized references tie this MonoBehaviour to a filter input, a dropdown, a status label,
 * three buttons and a BundleGrantingListView. Public handler methods receive those controls'
 * events, and two Action fields let an owner subscribe to a grant event and a close event, each
 * passing this controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BundleGrantingController : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _filterText = null;

    [SerializeField]
    private TMP_Dropdown _bundlesDropdown = null;

    [SerializeField]
    private TMP_Text _statusText = null;

    [SerializeField]
    private Button _addIdToClaimListButton = null;

    [SerializeField]
    private Button _redeemAllItemsInListButton = null;

    [SerializeField]
    private Button _closeFormButton = null;

    private List<string> _lastList = null;

    [SerializeField]
    private BundleGrantingListView _bundleGrantingListView = null;

    /// <summary>
    /// Keyed by filter text, with a list of id strings for each key.
    /// </summary>
    private Dictionary<string, List<string>> _idListsByFilter = new Dictionary<string, List<string>>();
    private string _lastFilter = "";

    /// <summary>
    /// A stack of dropdown option objects kept apart from the dropdown itself.
    /// </summary>
    private Stack<TMP_Dropdown.OptionData> _dropdownOptionDataPool = new Stack<TMP_Dropdown.OptionData>();

    public Action<BundleGrantingController> OnGrantBundlesListener;
    public Action<BundleGrantingController> OnCloseFormListener;

    void Start()
    {
    }


    public void OnClickAddToList()
    {
    }

    public void OnClickGrantBundle()
    {
    }

    IEnumerator ClaimActionCoroutine(List<string> itemSetIds)
    {
        yield break;
    }

    public void OnDropdownValueChanged(int newValue)
    {
    }

    public void OnFilterInputValueChanged(string newValue)
    {
    }

    public void OnClickCloseFormButton()
    {
    }

    /// <summary>
    /// Its signature matches BundleGrantingListView.OnRefreshListViewListener, which RefreshList
    /// invokes after every rebuild.
    /// </summary>
    private void OnRefreshListViewListener(BundleGrantingListView sender)
    {
    }
}
