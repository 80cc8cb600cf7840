using TMPro;
using UnityEngine;

/// <summary>
/// Toggle for headers of sub-menus, updates header value
/// </summary>
public class HeaderToggle : MonoBehaviour
{
    /// <summary>
    /// The label for the header.
    /// </summary>
    [SerializeField] private TextMeshProUGUI label;

    /// <summary>
    /// The reset button that can be clicked to reset this header's settings.
    /// </summary>
    [SerializeField]
    private GameObject resetButton;

    /// <summary>
    /// Toggle style to use when the option is selected
    /// </summary>
    private FontStyles selectedStyle = FontStyles.Bold | FontStyles.UpperCase;

    /// <summary>
    /// Toggle style to use when the option is not selected
    /// </summary>
    private FontStyles deselectedStyle = FontStyles.Normal | FontStyles.UpperCase;

    /// <summary>
    /// Updates the styling of the header based on whether or not it is toggled on
    /// </summary>
    /// <param name="toggleOn">Whether or not this group is expanded.</param>
    public void ToggleUpdated(bool toggleOn)
    {
        if (toggleOn)
        {
            // Subclasses can hide the reset button for an expanded header through
            // ShouldShowResetButton.
            SetClearButtonVisibility(ShouldShowResetButton());

            label.fontStyle = selectedStyle;
        }
        else
        {
            SetClearButtonVisibility(false);

            label.fontStyle = deselectedStyle;
        }
    }

    /// <summary>
    /// Sets the clear button visibility based on the passed in value
    /// </summary>
    /// <param name="visible">Whether or not to display the clear button.</param>
    public void SetClearButtonVisibility(bool visible)
    {
        // resetButton is required; a header with no reset button assigned throws here.
        resetButton.SetActive(visible);
    }

    /// <summary>
    /// Determines whether to show the reset button for this header toggle. Allows inheriting classes to override as-needed
    /// </summary>
    /// <returns>Returns true if the reset button should be shown for this toggle, false otherwise.</returns>
    public virtual bool ShouldShowResetButton()
    {
        return true;
    }
}
