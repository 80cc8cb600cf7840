/*
 * Sets up a horizontal selection made from the player's hand. SetupCustomSelectionUI asks the hand
 * controller to request selection of the valid options and binds the inspect and submit buttons.
 * It then chooses a destination layout, passes it to handSelectionController and fills in the text
 * and border. Menu transitions show or hide the overlay and switch the CanvasGroup's interactable
 * and raycast flags, while OnOpen and OnClose only switch those flags.
 */
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;
    /// <summary>
    /// A UI that lets player interact with cards in a horizontal row above the board.
    /// See <see cref="HandController"/> for card movement logic.
    /// Position cards by short-up-drags. Some moves may not be possible depending on the associated <see cref="EntityOption"/>.
    /// Cards cannot be placed in the selection zone if there are too many cards already.
    /// </summary>
    public class HandSelectionOverlayCustomView_H : PlayerSelectionOverlayCustomView, ISortedSourceCardProvider
    {
        [SerializeField] private HandSelectionModalOption handSelectionController;
        [SerializeField] private SelectionDestinationSwapper destinationSwapper;
        [SerializeField] private float popupWidth = 980;
        [SerializeField] private LocText descriptionText;
        [SerializeField] private Button inspectBoardButton;
        [SerializeField] private Button submitButton;
        [SerializeField] private AnimatedSetActive overlayVisibilityController;
        [SerializeField] private CanvasGroup overlayInteractableController;
        [SerializeField] private PlayerBasedAssetSwap borderBG;
        /// <summary>
        /// Slot threshold for the destination layout. Here a total below it chooses the carousel
        /// and a total at or above it chooses the linear destination; for example, 3 gives the
        /// carousel and 8 gives linear with the default of 6.
        /// </summary>
        [SerializeField] int carouselChangeoverSlotCount = 6;
        

        /// <inheritdoc />
        public override void SetupCustomSelectionUI(PlayerSelectionOverlay overlay, PlayerSelection selection)
        {
            EntitySelection entitySelection = (EntitySelection)selection.variableSelection;
            EntitySelectionOverlay entityOverlay = (EntitySelectionOverlay)overlay;
            // The hand is prepared first, then the buttons are bound, then the drop region and
            // message bar are built. The confirm button's interactability is set last, once the
            // rest of the setup is in place.
            PrepareHandForSelection(entityOverlay, entitySelection);
            AssignInspectAndSubmitButtonCallbacks(entityOverlay);
            SetupSelectionDropRegion(entityOverlay, entitySelection);
            SetupMessageBar(entitySelection);
                
            //disable LSR completion button if there are not enough cards
            entityOverlay.SetConfirmButtonInteractability();
        }

        private void AssignInspectAndSubmitButtonCallbacks(EntitySelectionOverlay overlay)
        {
            // Listeners are cleared before they are added, so repeated setups don't stack
            // duplicate callbacks on either button.
            inspectBoardButton.onClick.RemoveAllListeners();
            inspectBoardButton.onClick.AddListener(MatchManager.instance.OpenBoardInspection);

            submitButton.onClick.RemoveAllListeners();
            submitButton.onClick.AddListener(overlay.SubmitClicked);
            
            inspectBoardButton.gameObject.RefreshAttachedListeners();
            submitButton.gameObject.RefreshAttachedListeners();
        }

        /// <inheritdoc />
        protected virtual void PrepareHandForSelection(EntitySelectionOverlay overlay,
            EntitySelection entitySelection)
        {
            // Requires the overlay to be a HandSelectionOverlay, because the valid options go to
            // its HandController. Subclasses can replace this step.
            HandSelectionOverlay handOverlay = (HandSelectionOverlay)overlay;
            handOverlay.HandController.RequestSelection(
                EntitySelectionOverlay.CompileValidOptions(entitySelection.selectionGroups));
        }

        /// <summary>
        /// Populate the selection add-on option with the immediately available cards.
        /// </summary>
        protected void SetupSelectionDropRegion(EntitySelectionOverlay handOverlay, EntitySelection entitySelection)
        {
            // hand is null when the overlay does not implement IHandProvider.
            HandController hand = (handOverlay as IHandProvider)?.Hand;
            int totalCount = entitySelection.selectionGroups.Sum((group) => group.maxAmount);
            // SetDestinationType returns the chosen destination, which must be given to
            // handSelectionController before Setup runs below.
            handSelectionController.OverrideDestination(destinationSwapper.SetDestinationType(totalCount < carouselChangeoverSlotCount ? 
                SelectionDestinationSwapper.SelectionDestinationType.Carousel : SelectionDestinationSwapper.SelectionDestinationType.Linear));
            HandSelectionModalOption.HandSelectionOptionSetupData optionSetupData = 
                new HandSelectionModalOption.HandSelectionOptionSetupData(handOverlay, entitySelection, handOverlay.DragController, hand);
            // Called with a null first argument, so only the hand option data is supplied.
            handSelectionController.Setup(null, optionSetupData);
        }

        protected void SetupMessageBar(EntitySelection entitySelection)
        {
            // Only the first group's maxAmount is used. A value of 1 picks the singular key and
            // any other value picks the plural, each formatted with that count.
            if (string.IsNullOrEmpty(entitySelection.variableSelectionSettings.plLocID))
            {
                descriptionText.SetTextByIDFormat(
                    entitySelection.selectionGroups[0].maxAmount == 1 ? 
                        "match_pick_attached_card" 
                        : "match_pick_attached_cards",
                    entitySelection.selectionGroups[0].maxAmount);
            }
            else
            {
                descriptionText.SetTextDirect(dynamicStringProvider.UpdateSelectionLocStrings(entitySelection.variableSelectionSettings.plLocID, entitySelection.locParams));
            }

            // The border art follows the player found from the option addresses.
            borderBG.SetAssetForPlayer(PlayerBasedAssetSwap.FindPlayerIdForCardAddressList(entitySelection.allOptions));
        }

        /// <inheritdoc />
        public override void OnOpen(BattleMenu PreviousMenu)
        {
            // OnOpen and OnClose only switch input on and off. OnLeave and OnReturn also hide and
            // show the overlay.
            overlayInteractableController.interactable = true;
            overlayInteractableController.blocksRaycasts = true;
        }

        /// <inheritdoc />
        public override void OnClose(BattleMenu NextMenu)
        {
            overlayInteractableController.interactable = false;
            overlayInteractableController.blocksRaycasts = false;
        }

        public override void OnLeave(BattleMenu NextMenu)
        {
            overlayVisibilityController.Hide();
            overlayInteractableController.interactable = false;
            overlayInteractableController.blocksRaycasts = false;
        }

        public override void OnReturn(BattleMenu PreviousMenu)
        {
            overlayVisibilityController.Show();
            overlayInteractableController.interactable = true;
            overlayInteractableController.blocksRaycasts = true;
        }

        /// <inheritdoc />
        public override void CleanUp()
        {
            handSelectionController.Cleanup();
        }

        /// <inheritdoc />
        public override void ShowSubmissionError(string errorTitleLocID, string errorBodyLocID,
            string errorButtonTextLocID, Button.ButtonClickedEvent errorAction)
        {
            // A single confirm button that runs the error action, shown in a popup popupWidth wide
            // with the body as its message.
            List<BottomButtonSetup> confirmButton = new()
            {
                new(true, errorButtonTextLocID, true, errorAction)
            };

            ModalPopupSetupData setupData = new(errorTitleLocID, null, confirmButton, new AuxiliaryButtonSetup(),
                ModalElementContainer.BlockerState.BLOCK, popupWidth);

            RainierManager.instance.genericModalPopup.SetupModalDrawer(setupData,
                new List<ModalDrawerOption.ModalOptionSetupData>()
                    { new SimpleMessageModalOption.SimpleMessageSetupData(errorBodyLocID) });
        }

        /// <summary>
        /// Timer expiry does nothing here, so no drag is recalled.
        /// </summary>
        public override void OnTimerExpired()
        {
        }

        public string GetFirstCardAmongValidOptions(List<EntityOption> options)
        {
            // Returns null when the selection controller has no sorted card provider.
            return handSelectionController.GetSortedCardProvider()?.GetFirstCardAmongValidOptions(options);
        }
    }
