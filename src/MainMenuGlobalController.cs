using UnityEngine;

public class MainMenuGlobalController : MonoBehaviour
{
    public MainMenuHeader mainHeader;
    public MainMenuHeader subHeader;
    public MainMenuNavBar navBar;
    public CurrencyRewardVFX currencyEffect;

    CurrencyDisplay[] currencyDisplays;

    // Start is called before the first frame update
    void Start()
    {
        // The display list is captured once at Start; displays created later are not refreshed.
        currencyDisplays = FindObjectsOfType<CurrencyDisplay>();
    }

    /// <summary>
    /// Turns the main header on or off via a scaling effect.
    /// </summary>
    public void ToggleHeader(bool turnOn)
    {
        if (mainHeader)
        {
            if (turnOn)
            {
                mainHeader.Activate();
            }
            else
            {
                mainHeader.Deactivate();
            }
        }
    }

    /// <summary>
    /// Turns the sub header on or off via a scaling effect.
    /// </summary>
    public void ToggleSubHeader(bool turnOn)
    {
        // Unlike the other toggles there is no null check here, so subHeader must be assigned.
        if (turnOn)
        {
            subHeader.Activate();
        }
        else
        {
            subHeader.Deactivate();
        }
    }

    public void ToggleNavBar(bool turnOn)
    {
        if (navBar)
        {
            if (turnOn)
            {
                navBar.Activate();
            }
            else
            {
                navBar.Deactivate();
            }
        }
    }

    public void RefreshCurrencyUI()
    {
        foreach(var display in currencyDisplays)
        {
            display.UpdateCurrencyAmount();
        }
    }
}
