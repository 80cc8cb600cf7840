/*
 * Drives the control strip shown over an attack overlay for one card. SetupForCard records the
 * overlay and card, then hides the status buttons and the optional action-list button for trainer
 * cards. For other cards it sets the buff and debuff buttons from StatusDisplayHelper checks, and
 * it then shows the strip; Hide clears the card and hides it again. The Show methods open status
 * views for the card last set up, so they rely on SetupForCard having run since the last Hide. The
 * Focus methods and SetBottomButtonStates switch Button components on or off and move
 * FTUEMatchManager's focus.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using _Rainier.Scripts.Decorators;

public class AttackOverlayHUD : MonoBehaviour
{
    [RequiredDecorator("Required To Show/Hide HUD")]
    [SerializeField]
    private AnimatedSetActive visibilityController;
    
    [RequiredDecorator("Required To Turn On/Off status buttons together for non-applicable cards")]
    [SerializeField]
    private GameObject statusButtonGroup;
    
    [RequiredDecorator("Required to set interactability")]
    [SerializeField]
    private Button buffButton;
    [RequiredDecorator("Required to turn on if buffs are present")]
    [SerializeField]
    private GameObject buffActiveIndicator;

    [RequiredDecorator("Required to set interactability")]
    [SerializeField]
    private Button debuffButton;
    [RequiredDecorator("Required to turn on if debuffs are present ")]
    [SerializeField]
    private GameObject debuffActiveIndicator;

    [SerializeField]
    private Button stackViewButton;


    [Header("Optional References")]
    [SerializeField]
    private Button actionListButton;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private CardMover actionListCardMover;
    [SerializeField]
    private RectSizeDeltaComplement cardMoverSizer;
    
    
    /// <summary>
    /// Kept so the combined status popup can toggle this overlay's background hitbox; it may be
    /// null, so every use goes through the null-conditional operator.
    /// </summary>
    private AttackOverlay sourceOverlay;
    /// <summary>
    /// Card whose statuses the Show methods open; it is set near the end of SetupForCard and set
    /// back to null by Hide.
    /// </summary>
    private Card3D currentCard;

    public void SetupForCard(AttackOverlay sourceOverlay, Card3D card)
    {
        this.sourceOverlay = sourceOverlay;
        var isTrainerCard = card.isTrainer;
        // Trainer cards get no status buttons or action list; their buff and debuff buttons keep
        // whatever the previous card set, but they are hidden with the group.
        statusButtonGroup.SetActive(!isTrainerCard);
        // actionListButton is optional, so it is only toggled when assigned.
        if(actionListButton)
        {
            actionListButton.gameObject.SetActive(!isTrainerCard);
        }

        if(!isTrainerCard)
        {
            SetupBuffButtonInteractability(card);
            SetupDebuffButtonInteractability(card);
        }

        currentCard = card;
        visibilityController.Show();
    }

    public void Hide()
    {
        currentCard = null;
        visibilityController.Hide();
    }

    private void SetupBuffButtonInteractability(Card3D card)
    {
        var hasBuffs = StatusDisplayHelper.CardHasBuffs(card);
        buffButton.interactable = hasBuffs;
        buffActiveIndicator.SetActive(hasBuffs);
    }

    private void SetupDebuffButtonInteractability(Card3D card)
    {
        var hasBuffs = StatusDisplayHelper.CardHasDebuffs(card);
        debuffButton.interactable = hasBuffs;
        debuffActiveIndicator.SetActive(hasBuffs);
    }

    public void ShowBuffs()
    {
        StatusDisplayHelper.ShowBuffsDrawerForCard(currentCard, null, null);
    }

    public void ShowDebuffs()
    {
        StatusDisplayHelper.ShowDebuffsDrawerForCard(currentCard, null, null);
    }

    public void ShowAllStatusesInPopup()
    {
        // Passes DisableAttackCloseHitbox and then EnableAttackCloseHitbox as the popup's two
        // callbacks, so the source overlay's background hitbox can be switched off and back on
        // around the popup.
        StatusDisplayHelper.ShowCombinedStatusPopupForCard(currentCard, DisableAttackCloseHitbox, EnableAttackCloseHitbox);
    }

    private void DisableAttackCloseHitbox()
    {
        sourceOverlay?.ToggleBackgroundHitbox(false);
    }

    private void EnableAttackCloseHitbox()
    {
        sourceOverlay?.ToggleBackgroundHitbox(true);
    }

    public void BringAttackCardIntoListMover(Card3D card, RectTransform drawerDrivingRect)
    {
        // The sizer always takes the new driving rect; only moving the card's positioner depends
        // on a card mover being assigned.
        cardMoverSizer.SetDrivingRect(drawerDrivingRect);
        if(actionListCardMover)
        {
            card.positioner.SetMover(actionListCardMover);
        }
    }

    public void FocusBuffs()
    {
        // Moves focus to the button and re-enables its component, undoing an earlier
        // SetBottomButtonStates(false) for this one button only.
        FTUEMatchManager.Instance.SetFocusPosOnUI(buffButton.transform);
        buffButton.enabled = true;
    }

    public void FocusDebuffs()
    {
        FTUEMatchManager.Instance.SetFocusPosOnUI(debuffButton.transform);
        debuffButton.enabled = true;
    }

    /// <summary>
    /// Sets Button.enabled, not interactable, so the interactability chosen in SetupForCard
    /// survives and returns when state is true again; the buff and debuff buttons are required,
    /// while the other three are optional and are checked first.
    /// </summary>
    public void SetBottomButtonStates(bool state)
    {
        buffButton.enabled = state;
        debuffButton.enabled = state;
        if(stackViewButton)
        {
            stackViewButton.enabled = state;
        }
        if(actionListButton)
        {
            actionListButton.enabled = state;
        }
        if(closeButton)
        {
            closeButton.enabled = state;
        }
    }

    public void FocusCloseButton()
    {
        // With no close button assigned, neither the button nor the focus changes.
        if(!closeButton) 
        {
            return;
        }
        closeButton.enabled = true;
        FTUEMatchManager.Instance.SetFocusPosOnUI(closeButton.transform);
    }
}
