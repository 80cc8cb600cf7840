/*
 * Toggles a card stub's invalid overlay and invalid icon; either reference may be left unassigned,
 * because unassigned objects are skipped.
 */
using UnityEngine;

public class CardStubInvalidStateParts : MonoBehaviour
{
    [SerializeField] private GameObject invalidState = null;
    [SerializeField] private GameObject invalidIcon = null;

    public void SetCardValidAndOwned() 
    {
        if (invalidState) 
        {
            invalidState.SetActive(false);
        }
        if (invalidIcon) 
        {
            invalidIcon.SetActive(false);
        }
    }

    public void SetCardUnowned() 
    {
        if (invalidIcon) 
        {
            invalidIcon.SetActive(false);
        }

        if (invalidState) 
        {
            invalidState.SetActive(true);
        }
    }

    /// <summary>
    /// Both flags default to shown; callers pass false for the icon to show only the overlay, as is
    /// done for an empty stack.
    /// </summary>
    public void SetCardInvalid(bool showInvalidIcon = true, bool showInvalidState = true) 
    {
        if (invalidIcon) 
        {
            invalidIcon.SetActive(showInvalidIcon);
        }
        if (invalidState) 
        {
            invalidState.SetActive(showInvalidState);
        }
    }

}
