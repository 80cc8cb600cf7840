/*
 * Toggle group for the inspect overlay's side menu. It decides which buttons are shown and usable
 * for the selected card, and it tracks one active toggle whose page lives inside a vertical
 * expander. When a different page toggle turns on, the expander retracts, the old page is hidden,
 * the expander expands again if needed, and the new page is shown. When the active toggle turns
 * off, the expander retracts with the page's hide as its callback. The buff and debuff buttons
 * open modal drawers that report back to the overlay when a status panel opens or closes.
 */
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine.Events;

public class StackCardOverlayToggleGroup : ImprovedToggleGroup
{
    [SerializeField]
    private AutomaticVerticalExpander menuExpander;
    [SerializeField]
    private ImprovedToggle stackToggle;
    [SerializeField]
    private Button infoButton;
    [SerializeField]
    private ImprovedToggle infoToggle;
    [SerializeField]
    private StackCardOverlay stackOverlay;
    [SerializeField]
    private Button buffButton;
    [SerializeField]
    private Image buffIcon;
    [SerializeField]
    private Button debuffButton;
    [SerializeField]
    private Image debuffIcon;
    [SerializeField]
    private Button stackButton;

    /// <summary>
    /// The last toggle that turned on; it is null after that toggle turns off, so the next page
    /// opens without a retract first.
    /// </summary>
    ImprovedToggle activeToggle;
    Card3D currentCard;

    public void SetCurrentCard(Card3D selectedCard)
    {
        currentCard = selectedCard;
        MonoSingleton<MatchManager>.instance.debugFocusedCardInfo = selectedCard.cardInfo;
        // Trainer cards hide all four buttons and retract the menu, and the info toggle is turned
        // off with SetState_Silent.
        if (selectedCard.isTrainer)
        {
            infoToggle.SetState_Silent(false);
            menuExpander.AutoRetract();
            SetToggleVisibility(false);
        }
        else
        {
            SetToggleVisibility(true);
            // Other cards show the buttons, switch the info toggle back on and set the buff and
            // debuff buttons from the card's current statuses.
            infoToggle.SetState_Reinvoke(true);
            SetupBuffButtonInteractability();
            SetupDebuffButtonInteractability();
        }

        // Owned cards are only counted: with zero owned cards both the stack toggle and the stack
        // button become non-interactable.
        int numOwnedCards = 0;
        foreach (Card3D ownedCard in selectedCard.GetOwnedCards())
        {
            numOwnedCards++;
        }
        stackToggle.SetInteractability(numOwnedCards > 0);
        stackButton.interactable = numOwnedCards > 0;

    }

    private void SetToggleVisibility(bool activeState)
    {
        buffButton.gameObject.SetActive(activeState);
        debuffButton.gameObject.SetActive(activeState);
        stackButton.gameObject.SetActive(activeState);
        infoButton.gameObject.SetActive(activeState);
        
    }

    private void SetupBuffButtonInteractability()
    {
        bool hasBuffs = StatusDisplayHelper.CardHasBuffs(currentCard);
		buffButton.interactable = hasBuffs;
        buffIcon.gameObject.SetActive(hasBuffs);
    }

    private void SetupDebuffButtonInteractability()
    {
		bool hasDebuffs = StatusDisplayHelper.CardHasDebuffs(currentCard);
        debuffButton.interactable = hasDebuffs;
        debuffIcon.gameObject.SetActive(hasDebuffs);
    }

    protected override void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
        // A toggle turning off retracts the active toggle's page even when that toggle is a
        // different one; a non-page active toggle is just cleared, and with no active toggle
        // nothing happens.
        if (!updatedToggle.IsOn && activeToggle != null)
        {
            if (activeToggle is StackCardPageToggle pageToggle)
            {
                menuExpander.AutoRetract(pageToggle.HideControlledPage);   
            }
            activeToggle = null;
        }
        else if (updatedToggle.IsOn)
        {
            HandlePageSwap(updatedToggle, activeToggle);
            activeToggle = updatedToggle;
        }
    }

    private void HandlePageSwap(ImprovedToggle updatedToggle, ImprovedToggle previousToggle)
    {
        // When switching between two different page toggles, the old page is hidden and the new
        // page shown inside the retract callback rather than right away.
        if (previousToggle != null && previousToggle is StackCardPageToggle && updatedToggle !=  previousToggle)
        {
            menuExpander.AutoRetract(() => 
            {
                ((StackCardPageToggle)previousToggle).HideControlledPage();
                if (updatedToggle is StackCardPageToggle theToggle)
                {
                    // AutoExpand is called only when the expander is closing or not moving; if it
                    // is already opening, only the page is shown.
                    if (menuExpander.CurrMotionState == AutomaticVerticalExpander.MotionState.CLOSING 
                        || menuExpander.CurrMotionState == AutomaticVerticalExpander.MotionState.NO_MOVEMENT)
                    {
                        menuExpander.AutoExpand();
                    }
                    theToggle.ShowControlledPage();
                }
            });
        }
        else if (updatedToggle is StackCardPageToggle theToggle)
        {
            if (menuExpander.CurrMotionState == AutomaticVerticalExpander.MotionState.CLOSING 
                || menuExpander.CurrMotionState == AutomaticVerticalExpander.MotionState.NO_MOVEMENT)
            {
                menuExpander.AutoExpand();
            }
            theToggle.ShowControlledPage();
        }
    }


    public void SetupBuffsModalDrawer()
    {
        // Passing the overlay's callbacks lets its custom view react when the status drawer opens
        // and closes.
        StatusDisplayHelper.ShowBuffsDrawerForCard(currentCard, stackOverlay.OnStatusViewOpen, stackOverlay.OnStatusViewClosed);
    }

    public void SetupDebuffsModalDrawer()
    {
        StatusDisplayHelper.ShowDebuffsDrawerForCard(currentCard, stackOverlay.OnStatusViewOpen, stackOverlay.OnStatusViewClosed);
    }

    /// <summary>
    /// The focus helpers make the button interactable even for a card without buffs or debuffs,
    /// overriding the setup done in SetCurrentCard.
    /// </summary>
    public void FocusBuffs()
    {
        FTUEMatchManager.Instance.SetFocusPosOnUI(buffButton.transform);
        buffButton.interactable = true;
    }

    public void FocusDebuffs()
    {
        FTUEMatchManager.Instance.SetFocusPosOnUI(debuffButton.transform);
        debuffButton.interactable = true;
    }

    public void SetEffectButtonStates(bool state)
    {
        buffButton.interactable = state;
        debuffButton.interactable = state;
    }
}
