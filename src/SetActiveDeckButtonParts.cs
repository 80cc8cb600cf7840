/*
 * Drives the visuals of a set-active-deck button for the Standard and Expanded modes. SetState is
 * the main entry: it re-enables the button, shows the group for the current
 * HUBGameModeController.gameMode when both groups are set, then turns on the active, inactive or
 * invalid object for that mode and turns off the others. The state objects, groups and button are
 * null-checked, so unassigned ones are skipped. The active button's style comes from
 * GetGameModeStyle, where Expanded maps to expandedStyle and any other mode to standardStyle.
 */
using DG.Tweening;
using MatchLogic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using _Rainier.Scripts.Decorators;

public class SetActiveDeckButtonParts : MonoBehaviour
{
    /// <summary>
    /// ENABLED shows the active button, DISABLED the inactive object and INVALID the invalid object
    /// for the current mode.
    /// </summary>
    public enum ButtonState
    {
        ENABLED,
        DISABLED,
        INVALID
    };

    [Header("Standard Buttons")]
    [SerializeField]
    GameObject inactiveState;
    [SerializeField]
    GameObject invalidState;

    [Header("Expanded Buttons")]
    [SerializeField]
    GameObject expandedInactiveState;
    [SerializeField]
    GameObject expandedInvalidState;
    
    [Header("Optional Format Parent Objects")]
    [SerializeField]
    GameObject standardButtonGroup;
    [SerializeField]
    GameObject expandedButtonGroup;

    [Header("Active button")]
    [SerializeField]
    GameObject activeState;
    [SerializeField]
    Button setActiveButton;

    [SerializeField]
    [RequiredDecorator("Style for standard - Default")]
    DynamicButtonStyleSave standardStyle = null;

    [SerializeField]
    [RequiredDecorator("Style for expanded")]
    DynamicButtonStyleSave expandedStyle = null;

    [SerializeField]
    [RequiredDecorator("Target for deck format style change.")]
    DynamicButtonAnimStates activeDynamicButton = null;

    private void SetCurrentGameModeStyle(GameMode gameMode)
    {
        activeDynamicButton.SetStyle(GetGameModeStyle(gameMode));
    }


    public void SetButtonActions(UnityAction action)
    {
        if (setActiveButton)
        {
            // Removing first means repeated calls with the same action leave it registered once;
            // removing a listener that is absent does nothing.
            setActiveButton.onClick.RemoveListener(action);
            setActiveButton.onClick.AddListener(action);
        }
    }

    public void DisableButton()
    {
        if (setActiveButton)
        {
            // Only the Button component is disabled, so it ignores clicks while its objects stay
            // visible; SetState turns it back on.
            setActiveButton.enabled = false;
        }
    }

    /// <summary>
    /// Restyles the active button only; which state object is shown stays as it is until SetState
    /// runs.
    /// </summary>
    public void SetGameMode(GameMode gameMode)
    {
        SetCurrentGameModeStyle(gameMode);
    }

    public void SetState(ButtonState state)
    {
        if (setActiveButton)
        {
            setActiveButton.enabled = true;
        }
        
        ShowGameModeGroupsIfPresent();

        // The mode is read from HUBGameModeController here, not taken from the value last passed
        // to SetGameMode.
        var gameMode = HUBGameModeController.gameMode;
        switch (state)
        {
            case ButtonState.ENABLED:
                // This path only turns on activeState and applies the style; it does not change
                // the inactive or invalid objects.
                ShowEnabledButtonForGameMode(gameMode);
                break;
            case ButtonState.INVALID:
                ShowInvalidButtonsForGameMode(gameMode);
                break;
            case ButtonState.DISABLED:
                ShowDisableButtonsForGameMode(gameMode);
                break;
        }
    }

    private void ShowEnabledButtonForGameMode(GameMode gameMode)
    {
        if (activeState)
        {
            activeState.SetActive(true);
        }

        SetCurrentGameModeStyle(gameMode);
    }

    private void ShowDisableButtonsForGameMode(GameMode curMode)
    {
        if (activeState)
        {
            activeState.SetActive(false);
        }
        
        // Expanded leaves only expandedInactiveState on; every other mode is treated as Standard
        // and leaves only inactiveState on.
        if(curMode == GameMode.Expanded)
        {
            if (expandedInactiveState)
            {
                expandedInactiveState.SetActive(true);
            }

            if (expandedInvalidState)
            {
                expandedInvalidState.SetActive(false);
            }

            if (inactiveState)
            {
                inactiveState.SetActive(false);
            }

            if (invalidState)
            {
                invalidState.SetActive(false);
            }
        }

        //Standard
        else
        {
            if (inactiveState)
            {
                inactiveState.SetActive(true);
            }

            if (invalidState)
            {
                invalidState.SetActive(false);
            }

            if (expandedInactiveState)
            {
                expandedInactiveState.SetActive(false);
            }

            if (expandedInvalidState)
            {
                expandedInvalidState.SetActive(false);
            }
        }
    }

    private void ShowInvalidButtonsForGameMode(GameMode gameMode)
    {
        if (activeState)
        {
            activeState.SetActive(false);
        }

        // Same split as the disabled case, but the invalid object of the mode is the one left on.
        if(gameMode == GameMode.Expanded)
        {
            if (expandedInactiveState)
            {
                expandedInactiveState.SetActive(false);
            }

            if (expandedInvalidState)
            {
                expandedInvalidState.SetActive(true);
            }

            if (inactiveState)
            {
                inactiveState.SetActive(false);
            }

            if (invalidState)
            {
                invalidState.SetActive(false);
            }
        }

        //Standard
        else
        {
            if (inactiveState)
            {
                inactiveState.SetActive(false);
            }

            if (invalidState)
            {
                invalidState.SetActive(true);
            }

            if (expandedInactiveState)
            {
                expandedInactiveState.SetActive(false);
            }

            if (expandedInvalidState)
            {
                expandedInvalidState.SetActive(false);
            }
        }
    }

    private void ShowGameModeGroupsIfPresent()
    {
        // Both groups must be assigned; with only one set, neither is touched.
        if (standardButtonGroup && expandedButtonGroup)
        {
            if (HUBGameModeController.gameMode == GameMode.Expanded)
            {
                this.standardButtonGroup.SetActive(false);
                this.expandedButtonGroup.SetActive(true);
            }
            else
            {
                this.standardButtonGroup.SetActive(true);
                this.expandedButtonGroup.SetActive(false);
            }
        }
    }

    private DynamicButtonStyleSave GetGameModeStyle(GameMode gameMode)
    {
        DynamicButtonStyleSave buttonStyle = null;

        // Any mode other than Expanded, not only Standard, gets standardStyle.
        if (gameMode == GameMode.Expanded)
        {
            buttonStyle = expandedStyle;
        }
        else
        {
            buttonStyle = standardStyle;
        }

        return buttonStyle;
    }
}
