/*
 * Top HUD group that writes the level and currency numbers into text fields; Initialize fills in
 * fixed values and marks the group initialized.
 */
using TMPro;
using UnityEngine;

public class HUBTopController : HUBGroupController
{
    #region Fields
    [SerializeField] private TextMeshProUGUI _levelText;
    [SerializeField] private TextMeshProUGUI _softCurrencyText;
    [SerializeField] private TextMeshProUGUI _hardCurrencyText;
    #endregion

    #region Overrides
    protected override void Start()
    {
        base.Start();  
    }

    public override void Initialize()
    {
        // Writes 10 and 100 and sets _isInitialized directly, without calling base.Initialize.
        SetSoftCurrencyText(10);
        SetHardCurrencyText(100);
        _isInitialized = true;
    }

    #endregion

    #region Methods
    public void SetSoftCurrencyText(int val)
    {
        // An unassigned text field is skipped without error.
        if (_softCurrencyText)
        {
            _softCurrencyText.text = val.ToString();
        }
    }

    public void SetHardCurrencyText(int val)
    {
        if (_hardCurrencyText)
        {
            _hardCurrencyText.text = val.ToString();
        }
    }
    #endregion
}
