/*
 * Shared base for vertical entity selection views. After the base setup, it starts a coroutine
 * that waits until the drawer's final height is known and presets that height on the rect
 * complement. The coroutine then waits a few more frames and tells the overlay to start moving the
 * activated card. presetHeightWaiter tracks the coroutine so that a new setup or CleanUp stops the
 * old one. The class also builds the error drawer and the message-bar color rule, and leaves
 * GetFirstCardAmongValidOptions to subclasses.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX;
using LANNOLIX.Localization;
using LANNOLIX.NetworkSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Customview with which player cards are selected.
/// </summary>
public abstract class EntitySelectionOverlayCustomView_V : PlayerSelectionOverlayCustomView_V, ISortedSourceCardProvider
{
    [SerializeField] protected RectSizeDeltaComplement cardSizerRectComplement;
    /// <summary>
    /// Number of extra frames waited after presetting the height and before the activated card
    /// moves. The default is 2.
    /// </summary>
    [SerializeField] private int frameWait = 2;
    [SerializeField] protected ColoredMessageBar messageBarHeader;

    Coroutine presetHeightWaiter;

    public override bool ControlsActivatedCardPositioner => true;

    public override void OnClose(BattleMenu NextMenu)
    {
        base.OnClose(NextMenu);
        messageBarHeader.Close();
        // Clears the preset height when the view closes. OnReturn and the coroutine set it again.
        cardSizerRectComplement?.ClearPresetHeight();
    }

    public override void SetupCustomSelectionUI(PlayerSelectionOverlay overlay, PlayerSelection selection)
    {
        base.SetupCustomSelectionUI(overlay, selection);
        // Stops an earlier waiter so that two coroutines can't both call StartMovingActivatedCard.
        if (presetHeightWaiter != null)
            StopCoroutine(presetHeightWaiter);
        presetHeightWaiter = StartCoroutine(PresetExpansionHeightWhenSetup());

        if (!messageBarHeader.isActiveAndEnabled)
        {
            messageBarHeader.gameObject.SetActive(true);
        }
    }

    public override void CleanUp()
    {
        if (presetHeightWaiter != null)
            StopCoroutine(presetHeightWaiter);
    }

    public override void ShowSubmissionError(string errorTitleLocID, string errorBodyLocID, string errorButtonTextLocID,
        Button.ButtonClickedEvent errorAction)
    {
        // The close button has no action of its own. The error action is attached to a separate
        // button section placed under the message.
        ModalDrawerSetupData dataSetup = new ModalDrawerSetupData(errorTitleLocID, new BottomButtonSetup(false, "global_close", true, null), new AuxiliaryButtonSetup(), ModalElementContainer.BlockerState.BLOCK);
        List<ModalDrawerOption.ModalOptionSetupData> customSections = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            new SimpleMessageModalOption.SimpleMessageSetupData(errorBodyLocID),
            new SimpleButtonModalOption.SimpleButtonSetupData(errorButtonTextLocID, errorAction)
        };
        RainierManager.instance.genericModalDrawer.SetupModalDrawer(dataSetup, customSections);
    }
    public override void OnReturn(BattleMenu PreviousMenu)
    {
        // On return, the height is preset again only when the drawer already knows its final
        // height.
        if (customSelectionBuilder.Drawer.IsFinalHeightCalculated)
        {
            cardSizerRectComplement?.PreSetFinalHeight(customSelectionBuilder.Drawer.FinalHeight);
        }
        base.OnReturn(PreviousMenu);
    }

    private IEnumerator PresetExpansionHeightWhenSetup()
    {
        // Without a complement there is no height to preset, so the card starts moving
        // immediately.
        if (cardSizerRectComplement == null)
        {
            overlay.StartMovingActivatedCard();
            presetHeightWaiter = null;
            yield break;
        }
        
        while (!customSelectionBuilder.Drawer.IsFinalHeightCalculated)
        {
            yield return null;
        }
        cardSizerRectComplement?.PreSetFinalHeight(customSelectionBuilder.Drawer.FinalHeight);

        for (int i = 0; i < frameWait; i++)
        {
            yield return null;
        }

        overlay.StartMovingActivatedCard();

        presetHeightWaiter = null;
    }

    /// <summary>
    /// Options with no CardInfo are ignored. The result is blue when no known cards remain or when
    /// any of them is the player's own, and red only when every known card is an opponent's. For
    /// example, one own card and one opponent card give blue.
    /// </summary>
    public static MessageBarBgState GetMessageBarStateForEntitySelection(IEnumerable<string> allOptions)
    {
        var selectableCards = 
            from id in allOptions
            where CardInfo.Get(id) != null
            select CardInfo.Get(id);
        if(!selectableCards.Any())
            return MessageBarBgState.PlayerBlue;
        if (selectableCards.Any(card => card.isMyCard))
            return MessageBarBgState.PlayerBlue;
        return MessageBarBgState.OpponentRed;
    }

    public abstract string GetFirstCardAmongValidOptions(List<EntityOption> options);
}
