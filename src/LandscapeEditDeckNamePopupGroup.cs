/*
 * Rename popup for a deck. ShowPopup stores the current name and a submit callback, fills the
 * input field and opens through AnimatedSetActive. Done cleans the typed name with
 * HUBEditDeckController.GetValidDeckName and passes it to the callback, falling back to the stored
 * name when the result is empty. Cancel puts the stored name back into the field. Both then close
 * the popup.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(Animator))]
public class LandscapeEditDeckNamePopupGroup : HUBGroupController
{
    [Header("Required Local References")]
    [SerializeField] private TMP_InputField deckTitleInputField;

    private static int animatorFlag = Animator.StringToHash("isOpen");
    /// <summary>
    /// The name restored on cancel and used as the fallback when a submitted name comes out empty.
    /// </summary>
    private string cachedDeckName;
    private UnityEngine.Events.UnityAction<string> onNameSubmitted;

    private AnimatedSetActive animator;

    /// <summary>
    /// Looks up the AnimatedSetActive component on first use and caches it for later calls.
    /// </summary>
    private AnimatedSetActive Anim
    {
        get
        {
            if (!animator)
            {
                animator = (AnimatedSetActive)GetComponent(typeof(AnimatedSetActive));
            }
            return animator;
        }
    }
    // Public Methods /////////////////////////////////////////

    public void ShowPopup(string currDeckName, UnityEngine.Events.UnityAction<string> onNameSubmitted)
    {
        this.cachedDeckName = currDeckName;
        this.onNameSubmitted = onNameSubmitted;
        if (deckTitleInputField)
        {
            deckTitleInputField.text = currDeckName;
        }
        Activate();
    }

    public override void Activate()
    {
        // Shows through the animator only and does not call base.Activate, while Deactivate also
        // calls the base method.
        Anim.Show();
    }

    public override void Deactivate()
    {
        Anim.Hide();
        base.Deactivate();
    }

    /// <summary>
    /// Changes the fallback and cancel value without reopening the popup.
    /// </summary>
    public void SetCachedDeckName(string deckName)
    {
        this.cachedDeckName = deckName;
        if (deckTitleInputField)
        {
            deckTitleInputField.text = deckName;
        }
    }

    // Button Actions ///////////////////////////////////////

    public void OnDone()
    {
        if (deckTitleInputField)
        {
            // Without an input field nothing is submitted and the callback is not invoked.
            SanitizeAndSubmitDeckName(deckTitleInputField.text);
        }
        Deactivate();
    }

    public void OnCancel()
    {
        if (deckTitleInputField)
        {
            deckTitleInputField.text = cachedDeckName;
        }
        Deactivate();
    }

    // HELPER METHODS ////////////////////////////////////////////

    private void SanitizeAndSubmitDeckName(string newDeckName)
    {
        var validNewDeckName = HUBEditDeckController.GetValidDeckName(newDeckName);
        if (string.IsNullOrEmpty(validNewDeckName))
        {
            // For example, if the typed text validates to an empty string, the previous name is
            // submitted again.
            validNewDeckName = cachedDeckName;
        }

        this.onNameSubmitted?.Invoke(validNewDeckName);
    }
}
