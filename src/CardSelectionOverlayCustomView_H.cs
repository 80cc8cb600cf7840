/*
 * Runs a horizontal card selection, where cards are dragged between a source carousel and a
 * destination row. SetupCustomSelectionUI reads the EntitySelection from the PlayerSelection and
 * writes the prompt text. It then picks a linear or carousel destination from the summed slot
 * count and sets up both sides with the overlay's drag controller. Cards move between the two
 * sides through SetOwnership calls that this view exposes as bridge methods, and cleanup and timer
 * expiry are forwarded to both sides. OnLeave and OnReturn fade and disable the panels only when
 * moving to or from board or card inspection.
 */
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI that lets players interact with cards from a list of <see cref="EntityOption"/>s.
/// Presents a list of options in a bottom drawer.
/// Depending on the player's intentions, they can drag the cards into the drawer
/// or short-up-drag the card to move it on the row above.
/// </summary>
public class CardSelectionOverlayCustomView_H : PlayerSelectionOverlayCustomView, ICardSelectionBridge, ISortedSourceCardProvider
{
    [SerializeField] private CardSelectionCarouselSource selectionSource;
    [SerializeField] private SelectionDestinationSwapper selectionDestination;
    [SerializeField] private CanvasGroup fadeCanvas;
    [SerializeField] private Animator fadeAnimator;
    [SerializeField] private LocText descriptionText;
    [SerializeField] private PlayerBasedAssetSwap messageBarAssetSwapper;
    [SerializeField] private float popupWidth = 980;
    /// <summary>
    /// Slot threshold for the destination layout. With the default of 6, a total of 1 to 5 slots
    /// gets the linear destination and 6 or more gets the carousel.
    /// </summary>
    [SerializeField] int carouselChangeoverSlotCount = 6;
    
    /// <summary>
    /// Holds the fade started in OnLeave so OnReturn can stop it if the player comes back early.
    /// The fade's completion callback sets it back to null.
    /// </summary>
    Coroutine crossfadeAlphaCoroutine;

    /// <inheritdoc />
    public override void OnOpen(BattleMenu PreviousMenu)
    {
    }

    /// <inheritdoc />
    public override void OnClose(BattleMenu NextMenu)
    {
        ClearAllSlots();
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        // Only the two inspection menus trigger the fade-out. Leaving to any other menu leaves the
        // view as it is.
        if (NextMenu is BoardInspectionMenu || NextMenu is CardInspectionMenu)
        {
            fadeAnimator.enabled = false;
            // Fades the canvas to 0 over 0.25 seconds. The returned coroutine is stored so a quick
            // return can stop it before it finishes.
            crossfadeAlphaCoroutine = fadeCanvas.CrossFadeAlpha(0, 0.25f, () =>
            {
                crossfadeAlphaCoroutine = null;
            });
            selectionSource.gameObject.SetActive(false);
            selectionDestination.gameObject.SetActive(false);
            // Stops the faded canvas from catching input while the inspection menu is on screen.
            fadeCanvas.blocksRaycasts = false;
        }
        
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        if (PreviousMenu is BoardInspectionMenu || PreviousMenu is CardInspectionMenu)
        {
            // Stops a fade that is still running, so it can't keep lowering the alpha after the
            // view is shown again.
            if (crossfadeAlphaCoroutine != null)
            {
                AnywhereCoroutine.Instance.StopCoroutine(crossfadeAlphaCoroutine);
            }
            fadeAnimator.enabled = true;
            fadeCanvas.blocksRaycasts = true;
            selectionSource.gameObject.SetActive(true);
            selectionDestination.gameObject.SetActive(true);
        }
    }

    /// <inheritdoc />
    public override void SetupCustomSelectionUI(PlayerSelectionOverlay overlay, PlayerSelection selection)
    {
        CardSelectionOverlay cardOverlay = (CardSelectionOverlay)overlay;
        EntitySelection entitySelection = (EntitySelection)selection.variableSelection;
        // Sums maxAmount over every group. For example, groups with maxima 2 and 3 give 5, which
        // sets both the plural form of the text and the destination layout below.
        int totalCount = entitySelection.selectionGroups.Sum((group) => group.maxAmount);
        
        // Description
        string locID;
        // With no custom loc ID, the key follows the total: 1 gives "match_take_card" and 3 gives
        // "match_take_cards", each formatted with the count.
        if (string.IsNullOrEmpty(entitySelection.variableSelectionSettings.plLocID))
        {
            locID = totalCount > 1 ? "match_take_cards" : "match_take_card";
            descriptionText.SetTextByIDFormat(locID, totalCount);
        }
        else
        {
            // A custom ID is resolved with locParams first, and the resulting string is set
            // directly rather than looked up again.
            locID = dynamicStringProvider
                .UpdateSelectionLocStrings(entitySelection.variableSelectionSettings.plLocID,
                    entitySelection.locParams);
            descriptionText.SetTextDirect(locID);
        }
        
        // Place destination
        selectionDestination.SetDestinationType(totalCount < carouselChangeoverSlotCount ? 
            SelectionDestinationSwapper.SelectionDestinationType.Linear : SelectionDestinationSwapper.SelectionDestinationType.Carousel);
        // The source gets the valid addresses compiled from the groups plus every option, and this
        // view as its bridge. The destination type must already be set at this point, because the
        // next line sets up whichever CurrentDestination it selected.
        selectionSource.Setup(cardOverlay, cardOverlay.DragController, EntitySelectionOverlay.CompileValidSelectionEntityAddresses(entitySelection.selectionGroups), entitySelection, entitySelection.allOptions, this);
        // The destination accepts only upward drags.
        selectionDestination.CurrentDestination.Setup(cardOverlay, cardOverlay.DragController, this, entitySelection, BaseCardDrag.AllowedDragDirection.UP);
        
        // Set MessageBar player asset
        messageBarAssetSwapper.SetAssetForPlayer(PlayerBasedAssetSwap.FindPlayerIdForCardAddressList(entitySelection.allOptions));

        //disable LSR completion button if there are not enough cards
        cardOverlay.SetConfirmButtonInteractability();
    }

    /// <inheritdoc />
    public override void CleanUp()
    {
        // Tears down the destination first and then the source.
        selectionDestination.CurrentDestination.Cleanup();
        selectionSource.Cleanup();
    }

    /// <inheritdoc />
    public override void ShowSubmissionError(string errorTitleLocID, string errorBodyLocID, string errorButtonTextLocID,
        Button.ButtonClickedEvent errorAction)
    {
        // A single bottom button that shows the given text and runs the error action when clicked.
        List<BottomButtonSetup> confirmButton = new List<BottomButtonSetup> { new(true, errorButtonTextLocID, true, errorAction) };

        ModalPopupSetupData setupData = new ModalPopupSetupData(errorTitleLocID, null, confirmButton, new AuxiliaryButtonSetup(),
            ModalElementContainer.BlockerState.BLOCK, popupWidth);

        // The error body is shown as the popup's only message section, at width popupWidth.
        RainierManager.instance.genericModalPopup.SetupModalDrawer(setupData,
            new List<ModalDrawerOption.ModalOptionSetupData>() { new SimpleMessageModalOption.SimpleMessageSetupData(errorBodyLocID) });
    }

    public override void OnTimerExpired(){
        // When the timer runs out, drags in progress on both sides are recalled, so no card is
        // left held mid-drag.
        selectionSource.RecallDrag();
        selectionDestination.CurrentDestination.RecallDrag();
    }

    public void ReturnCardToSelectionSource(Card3D card)
    {
        // Moves the card back to the source, marking it as gained from a drop.
        // SendCardToSelectionDestination does the same for the current destination.
        card.SetOwnership(selectionSource, gainedFromDrop: true);
    }

    public void SendCardToSelectionDestination(Card3D card)
    {
        card.SetOwnership(selectionDestination.CurrentDestination, gainedFromDrop: true);
    }

    public void RefreshSourceValidity()
    {
        selectionSource.Refresh();
    }

    /// <summary>
    /// The current destination decides whether it can take the card, for example when it is already
    /// full.
    /// </summary>
    public bool CanCardBeSentToDestination(Card3D card)
    {
        return selectionDestination.CurrentDestination.CanGainCard(card);
    }

    public string GetFirstCardAmongValidOptions(List<EntityOption> options)
    {
        return selectionSource.GetFirstCardAmongValidOptions(options);
    }
}
