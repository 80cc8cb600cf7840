/*
 * The base selection overlay: it opens for a selection request, moves and highlights the card that
 * started it, and sends the result back. OpenWithSelectionRequest stores the request and callback,
 * subscribes to match interrupts, lets the subclass cast the selection and hands setup to the
 * custom view. It ends along one of three paths: SubmitSelectionAndClose fills and sends the
 * response, MatchInterrupt abandons without sending, and OnTimeExpired closes back before the
 * subclass decides. Each path removes the interrupt subscription. Subclasses plug in through
 * StoreCastedSelection, PopulatePlayerSelectionResponse and CleanUp.
 */
using System;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using UnityEngine;

public class PlayerSelectionOverlay : BattleMenu, IBoardSelectionListener, ISelectionRequestHandler
{
    [Header("External References")]
    [SerializeField] public CardInspectionMenu cardInspectionMenu;
    
    [Header("Internal References")]
    [SerializeField] protected PlayerSelectionOverlayCustomView customViewProvider;
    
    [SerializeField] private CardMover activatedCardMover;
    [SerializeField] private AnimatedSetActive activeSetter;

    [SerializeField] private Action<PlayerSelection> onFinished;

    protected bool isAwaitingSelection;
    protected PlayerSelection playerSelection;
    private Card3D activatedCard;

    protected override BattleMenuCustomView CustomView { get { return customViewProvider; } }

    private static IRainierDynamicStringProvider _dynamicStringProvider = null;
    /// <summary>
    /// Created on first use and shared by every overlay through the static field.
    /// </summary>
    protected static IRainierDynamicStringProvider dynamicStringProvider
    {
        get
        {
            if (_dynamicStringProvider == null)
            {
                _dynamicStringProvider = DynamicStringProviderFactory.CreateDynamicStringProvider(LANNOLIX.Localization.LocalizationManager.Instance, ManagerSingleton<CardDatabaseManager>.instance, ManagerSingleton<GameSettingsEndpoint>.instance);
            }
            
            return _dynamicStringProvider;
        }
    }

    public ModalDrawerBuilder GetAssociatedModalBuilder()
    {
        // Null unless the custom view implements IModalContainerUser.
        return this.customViewProvider is IModalContainerUser modalContainerUser ? modalContainerUser.GetModalBuilder() : null;
    }

    public bool IsAwaitingSelection { get { return isAwaitingSelection; } }
    public override Card3D GetMainCard { get { return activatedCard; } }

    public static string GetSelectionDescription( PlayerSelection selection )
    {
        return dynamicStringProvider.UpdateSelectionLocStrings(
                                             selection.variableSelection.variableSelectionSettings.plLocID,
                                             selection.variableSelection.locParams);
    }

    public void OpenWithSelectionRequest(PlayerSelection playerSelection, Action<PlayerSelection> onFinished, Action<PlayerSelection> onContinueWithoutClosing)
    {
        this.onFinished = onFinished;
        this.playerSelection = playerSelection;
        activeSetter?.Show();
        Open();

        // Every close path removes this handler; removing it twice has no effect.
        MatchNetworkParser.matchOperationInterrupt += MatchInterrupt;
        this.playerSelection = playerSelection;
        // Runs after Open and after playerSelection is set, so subclasses can read both.
        StoreCastedSelection(playerSelection);

        activatedCard = GetActivatedCardForSelectionRequest(playerSelection);

        // When the custom view positions the activated card itself, it can call
        // StartMovingActivatedCard later.
        if (!customViewProvider.ControlsActivatedCardPositioner)
        {
            StartMovingActivatedCard();
        }

        customViewProvider.SetupCustomSelectionUI(this, playerSelection);
    }

    public void StartMovingActivatedCard()
    {
        // With no activated card, nothing moves and isAwaitingSelection stays false.
        if (activatedCard)
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(activatedCard.view.graphic.UseHighResIllustration(true));

            activatedCard.positioner.SetMover(activatedCardMover);
            activatedCard.view.suppressSelectionHighlight = true;
            // Routes taps on the activated card to this overlay until OnClose clears the override.
            activatedCard.OverrideOwnerTapBehavior(this, false);
            isAwaitingSelection = true;
        }
    }

    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        customViewProvider.OnOpen(PreviousMenu);
        base.OnOpen(PreviousMenu);
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        customViewProvider.OnClose(NextMenu);
        activeSetter?.Hide();

        // Reverses StartMovingActivatedCard, switching the illustration back to normal resolution,
        // and clears the card and awaiting flag.
        if (activatedCard)
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(activatedCard.view.graphic.UseHighResIllustration(false));

            activatedCard.view.suppressSelectionHighlight = false;
            activatedCard.ClearOwnerTapBehaviorOverride();
            activatedCard = null;
            isAwaitingSelection = false;
        }
        base.OnClose(NextMenu);
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        customViewProvider.OnLeave(NextMenu);
        base.OnLeave(NextMenu);
    }
    public override void OnReturn(BattleMenu PreviousMenu)
    {
        customViewProvider.OnReturn(PreviousMenu);
        base.OnReturn(PreviousMenu);
    }

    public void ReportSelection(Card3D selection)
    {
        // Opens inspection for the selected card unless inspection is already open.
        if(!cardInspectionMenu.isOpen)
        {
            cardInspectionMenu.Show(selection);
        }
    }

    protected void SubmitSelectionAndClose()
    {
        MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;

        if (activatedCard != null)
        {
            // A card listed in the focus override goes to the waiting owner; any other activated
            // card goes back to its previous mover.
            if (playerSelection.variableSelection.overrideCardFocus.Any(eid => eid == activatedCard.entityID))
            {
                activatedCard.SetOwnership(MonoSingleton<MatchManager>.instance.WaitingOwner);
            }
            else
            {
                activatedCard.positioner.GoToPreviousMover(false);
            }
        }

        // Must come before SelectInput so the subclass's answer, such as the chosen action index,
        // is in what gets sent.
        PopulatePlayerSelectionResponse();

        MatchUserOperations.SelectInput(playerSelection);
        // Called after sending and before CleanUp, so callbacks still see the filled selection.
        onFinished?.Invoke(playerSelection);

        CleanUp();
        Close();
    }

    protected virtual void StoreCastedSelection(PlayerSelection playerSelection)
    {

    }
    
    protected virtual void PopulatePlayerSelectionResponse()
    {

    }

    protected virtual void CleanUp()
    {
        customViewProvider.CleanUp();
    }

    protected Card3D GetActivatedCardForSelectionRequest(PlayerSelection selection)
    {
        if (selection == null || selection.originCardEntityID == null)
        {
            return null;
        }
        // The first focus-override ID takes the place of the origin card.
        string originEntityID = selection.variableSelection.overrideCardFocus.Count > 0
                ? selection.variableSelection.overrideCardFocus[0]
                : selection.originCardEntityID;

        // Returns null when that card is itself a selectable option, so it is not moved to the
        // activated-card mover.
        if (selection.variableSelection is EntitySelection entitySelection && entitySelection.allOptions.Exists(ca => ca.entityID == originEntityID))
        {
            return null;
        }

        return MonoSingleton<MatchManager>.instance.GetCard(originEntityID);
    }

    public virtual void OnTimeExpired()
    {
        MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;
        // Subclass overrides call this first and then pick and submit a result.
        CloseUntilOnTriggeringMenu();
        
        customViewProvider.OnTimerExpired();
    }

    private void MatchInterrupt(bool shouldNotDismissSelection)
    {
        if (activatedCard != null)
        {
            // Unlike a submit, the card always returns to its previous mover and nothing is sent;
            // only the finish callback is called.
            activatedCard.positioner.GoToPreviousMover(false);
        }

        onFinished?.Invoke(playerSelection);

        MatchNetworkParser.matchOperationInterrupt -= MatchInterrupt;
        CleanUp();
        Close();
    }
}
