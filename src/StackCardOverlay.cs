/*
 * Battle menu that inspects one card up close. Show stores the card, fills the info block and
 * custom view, switches the card and its owned cards to high-res art, opens the menu and queues a
 * telemetry event. While the menu is open, the card's interaction and selection highlight are
 * suppressed and the end-turn button is blocked under one key. OnClose sends the card and its
 * owned cards back to their previous movers and undoes each of these steps. Match-state callbacks
 * decide whether senders are interactable, and orientation-specific actions are routed to the _H
 * or _V custom view by type checks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using _Rainier.Scripts.Decorators;
using LANNOLIX.Telemetry;

public class StackCardOverlay : BattleMenu, IMatchManagerCallbackListener, IRefreshableActionDisplay
{
    /// <summary>
    /// The same key is used for Block and Unblock, so only this overlay's OnClose releases the
    /// end-turn button block it placed.
    /// </summary>
    private const string blockingKey = "StackedOverlay";
    
    [RequiredDecorator("Control overlay visibility")]
    [SerializeField] private AnimatedSetActive activeSetter;

    [RequiredDecorator("Info block populates dynamic card data")]
    [SerializeField] private DaldedorCardInfoBlock infoBlock;

    [RequiredDecorator("Requires custom view for orientation-specific behaviors.")]
    [SerializeField] private StackCardOverlayCustomView customViewProvider;
    protected override BattleMenuCustomView CustomView => customViewProvider;

    [HeaderAttribute("Optional References")] 
    [SerializeField] private Button closeButton;

    private Card3D grabbedCard;
    private CardTextOverlayParts textParts;
    /// <summary>
    /// Set only by match-state callbacks, so it stays false until RegisterCallbacks has run and a
    /// state change arrives.
    /// </summary>
    private bool isMyTurn = false;

    public bool IsMyTurn()
    {
        return isMyTurn;
    }

    public CardTextOverlayParts TextParts
    {
        // Fetched lazily from this overlay's own GameObject, unlike the parts on the grabbed
        // card's graphic that Show and OnClose use.
        get
        {
            if (!textParts)
            {
                textParts = gameObject.GetComponent<CardTextOverlayParts>();
            }
            return textParts;
        }
    }

    public bool IsCardBeingInspected(Card3D card)
    {
        // grabbedCard is kept after closing, so isOpen is what makes this false for the last
        // inspected card.
        return isOpen && grabbedCard == card;
    }

    public void RefreshHPDisplay()
    {
        infoBlock.RefreshHPBar();
    }

    /// <summary>
    /// Only custom views that implement the interface refresh; other views are skipped silently.
    /// </summary>
    public void RefreshActionUsability()
    {
        if (customViewProvider is IRefreshableActionDisplay refreshableActionDisplay)
        {
            refreshableActionDisplay.RefreshActionUsability();
        }
    }

    public void RegisterCallbacks(MatchManager matchManager)
    {
        matchManager.AddMatchStateChangedCallback(OnMatchStateChanged);
    }

    /// <summary>
    /// Any state other than LocalTurn counts as not the local turn.
    /// </summary>
    private void OnMatchStateChanged(MatchManager.MatchState matchState)
    {
        isMyTurn = matchState == MatchManager.MatchState.LocalTurn;
        SetSenderInteractability(isMyTurn);
    }

    public ICommand GetActionListRefreshCommand()
    {
        return customViewProvider.GetActionListRefreshCommand();
    }

    public void Show(Card3D card)
    {
        // A null card returns before anything is shown or changed.
        if (card == null)
        {
            return;
        }

        // Visibility starts before grabbedCard is set, but Open comes last, so OnOpen finds
        // grabbedCard assigned.
        activeSetter.Show();

        grabbedCard = card;
        customViewProvider.SetupWithParentCard(this, card);
        // Passes the method itself rather than its current value, so the view can read the turn
        // state later.
        customViewProvider.SetIsMyTurn(IsMyTurn);

        infoBlock.Setup(card);

        if (MatchAudioCollection.instance)
        {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.cardFromHandAudio);
        }
        // Detailed text and high-res art for the card itself switch on only when its graphic
        // carries CardTextOverlayParts; owned cards always get high-res art.
        CardTextOverlayParts parts = grabbedCard.view.graphic.gameObject.GetComponent<CardTextOverlayParts>();
        if (parts)
        {
            parts.SetDetailedText(true);
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(grabbedCard.view.graphic.UseHighResIllustration(true));
        }

        foreach (Card3D owned in grabbedCard.GetOwnedCards())
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(owned.view.graphic.UseHighResIllustration(true));
        }

        Open();
        
        CardInspectedEvent evt = new CardInspectedEvent
        (
            card.cardInfo.cardName,
            card.cardInfo.cardSourceID,
            CardInspectedEvent.FromLocation.StackCardOverlay,
            card.view.graphic.meshHolder.GetComponent<MeshRenderer>()
        );
        TelemetryManagerWrapper.instance.manager.AddToQueue(evt);
    }

    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        base.OnOpen(PreviousMenu);

        // OnOpen and OnReturn both lock the card, but only OnOpen blocks the end-turn button,
        // which matches the single Unblock in OnClose.
        grabbedCard.interactions.canInteract = false;
        grabbedCard.view.suppressSelectionHighlight = true;
        customViewProvider.OnOpen(PreviousMenu);
        grabbedCard.view.HideAttached3DObjects();
        MonoSingleton<MatchManager>.instance.MatchInfoSidebar.EndTurnButton.Block(blockingKey);
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        base.OnReturn(PreviousMenu);

        grabbedCard.interactions.canInteract = false;
        grabbedCard.view.suppressSelectionHighlight = true;
        customViewProvider.OnReturn(PreviousMenu);
        // On return the HP bar is refreshed here, while a first open relies on infoBlock.Setup
        // from Show.
        infoBlock.RefreshHPBar();
        grabbedCard.view.HideAttached3DObjects();
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        customViewProvider.OnLeave(NextMenu);
        // Leaving for another menu gives the card back its interaction and highlight; OnReturn
        // takes them away again.
        grabbedCard.interactions.canInteract = true;
        grabbedCard.view.suppressSelectionHighlight = false;
        base.OnLeave(NextMenu);
    }

    public void OnStatusViewOpen()
    {
        customViewProvider.OnStatusPanelOpen();
    }

    public void OnStatusViewClosed()
    {
        customViewProvider.OnStatusPanelClose();
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        // While pauseClose is set the close is ignored entirely, including the base OnClose.
        if (pauseClose)
        {
            return;
        }
        grabbedCard.positioner.GoToPreviousMover();
        CardTextOverlayParts parts = grabbedCard.view.graphic.gameObject.GetComponent<CardTextOverlayParts>();
        if (parts)
        {
            parts.SetDetailedText(false);
            // GoToPreviousMover runs first, so this checks the mover the card went back to; art
            // stays high-res only when that mover is a CardAction mover, while owned cards always
            // switch back.
            if (grabbedCard.positioner.CurrentMover.Type != MoverType.CardAction)
            {
                AnywhereCoroutine.Instance.unmanaged.StartCoroutine(grabbedCard.view.graphic.UseHighResIllustration(false));
            }
        }

        foreach (Card3D owned in grabbedCard.GetComponent<Card3D>().GetOwnedCards())
        {
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(owned.view.graphic.UseHighResIllustration(false));
            owned.positioner.GoToPreviousMover();
        }

        grabbedCard.interactions.canInteract = true;
        grabbedCard.view.ShowAttached3DObject();
        grabbedCard.view.suppressSelectionHighlight = false;
        // The card is released before the overlay is asked to hide, and the overlay itself may
        // stay active until its animator reaches the off state.
        activeSetter.Hide();
        MonoSingleton<MatchManager>.instance.MatchInfoSidebar.EndTurnButton.Unblock(blockingKey);
        customViewProvider.OnClose(NextMenu);
        
        base.OnClose(NextMenu);
    }

    public void PointArrowAtHealth(int state)
    {
        if (grabbedCard != null)
        {
            grabbedCard.PointArrowAtHealth(state);
        }
    }
    public void PointArrowAtInfo(int state)
    {
        if (grabbedCard != null)
        {
            if (customViewProvider != null)
            {
                // The _H view points the arrow itself; any other view, or none, falls back to
                // infoBlock.PointArrowAtElement.
                if (customViewProvider is StackCardOverlayCustomView_H theViewProvider)
                {
                    theViewProvider.PointArrowAtWeakResistOrRetreat(state);
                }
                else
                    infoBlock.PointArrowAtElement(state);
            }
            else
                infoBlock.PointArrowAtElement(state);
        }
    }


    public void FocusBuffs()
    {
        if (customViewProvider != null)
        {
            // Buff and debuff focus and effect button states exist only on the _V view; with any
            // other view these calls do nothing.
            if (customViewProvider is StackCardOverlayCustomView_V theViewProvider)
            {
                theViewProvider.FocusBuffs();
            }
        }
    }
    public void FocusDebuffs()
    {
        if (customViewProvider != null)
        {
            if (customViewProvider is StackCardOverlayCustomView_V theViewProvider)
            {
                theViewProvider.FocusDebuffs();
            }
        }
    }
    public void SetEffectButtonStates(bool state)
    {
        if (customViewProvider != null)
        {
            if (customViewProvider is StackCardOverlayCustomView_V theViewProvider)
            {
                theViewProvider.SetEffectButtonStates(state);
            }
        }
    }
    public void FocusCloseButton()
    {
        if (!closeButton)
        {
            return;
        }
        // The close button is enabled before focus moves to it; without an assigned close button
        // nothing happens.
        closeButton.enabled = true;
        FTUEMatchManager.Instance.SetFocusPosOnUI(closeButton.transform);
    }
}
