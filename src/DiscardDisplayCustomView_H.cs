/*
 * Shows discard cards in a side drawer that a ModalDrawerBuilder builds at runtime, with a header
 * naming the first card's player. SetupDiscardDisplay must run first: it stores the card list,
 * builds the drawer with a filtered card grid and a close button, and caches the grid for
 * SetUiInteractability. While an AttackOverlay sits on top, the drawer background blocks input,
 * and returning from it restores click-to-close. OpenDiscardPileInfoPanel reuses the stored list
 * to fill a one-row stat table in the shared popup.
 */
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DiscardDisplayCustomView_H : DiscardDisplayCustomView
{
    [SerializeField]
    SideDrawer.AnchorEdge attachedEdge;
    [SerializeField]
    ModalDrawerBuilder sideBarBuilder; 
    [SerializeField]
    CardDisplayOverlayHeader sidebarHeader;  

    /// <summary>
    /// Stored by SetupDiscardDisplay so OpenDiscardPileInfoPanel builds its stats from the same
    /// cards.
    /// </summary>
    private List<Card3D> movedCards;

    FilteredCardGridModalOption activeCardGrid;

    public override void OnOpen(BattleMenu PreviousMenu)
    {
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        sideBarBuilder.CloseDrawer();
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        // Switches the background from the CLOSE mode set at setup to BLOCK, so clicks behind the
        // attack overlay do not reach the drawer's blocker.
        if (NextMenu is AttackOverlay)
        {
            sideBarBuilder.Drawer.SetBackgroundInteractionMode(ModalElementContainer.BlockerState.BLOCK);
        }
    }
    public override void OnReturn(BattleMenu PreviousMenu)
    {
        if (PreviousMenu is AttackOverlay)
        {
            sideBarBuilder.Drawer.SetBackgroundInteractionMode(ModalElementContainer.BlockerState.CLOSE);
        }
    }

    public override void SetupDiscardDisplay(BattleMenu sourceMenu, List<Card3D> cards, string headerLocID)
    {
        movedCards = cards;
        var options = new List<ModalDrawerOption.ModalOptionSetupData>
        {
            new FilteredCardGridModalOption.FilteredCardGridSetupData(cards, new Vector2(-1000f, 0), MoverType.DiscardDisplayOverlay, true),
        };
        var closeButtonPress = new Button.ButtonClickedEvent();
        // The close button closes the source menu through a Command, not the drawer itself; the
        // drawer is closed in OnClose.
        closeButtonPress.AddListener(() => Command.Obtain(sourceMenu, menu => { menu.Close(); }).Execute());
        sideBarBuilder.SetupModalDrawer(new HorizontalDrawerSetupData(headerLocID, null, new BottomButtonSetup(true, "global_close", true, closeButtonPress, null),
            attachedEdge, null, ModalElementContainer.BlockerState.CLOSE), options);

        activeCardGrid = sideBarBuilder.Drawer.GetFirstDrawerOptionOfType<FilteredCardGridModalOption>();
        // The owner comes from the first card, so an empty list throws here after the drawer is
        // already built.
        PlayerID player = cards[0].playerID;
        sidebarHeader.SetupHeader(LocalizationManager.Instance.GetString(headerLocID), NetworkMatchController.GetPlayerName(player), player); 
    }

    public override void SetUiInteractability(bool isInteractable)
    {
        // The grid is unset before setup, and Unity's bool check also treats a destroyed option as
        // false.
        if (activeCardGrid)
        {
            activeCardGrid.SetGroupToggleInteractibility(isInteractable);
        }
        // Index 0 is the single bottom button, the close button created in SetupDiscardDisplay.
        sideBarBuilder.Drawer.SetBottomButtonInteractability(0, isInteractable);
    }

    public void OpenDiscardPileInfoPanel()
    {


        var popupData = new ModalPopupSetupData("discard_stats", null,
            new List<BottomButtonSetup> { new BottomButtonSetup(true, "global_close", true, null, null) },
            new AuxiliaryButtonSetup(false, null, null, null), ModalElementContainer.BlockerState.CLOSE, CommonPopupSettings.PopupWidth,
            Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS);

        var talbeGroupInfos = StatTableModalOption.CompileOneRowStatGroups(movedCards);

        var options = new List<ModalDrawerOption.ModalOptionSetupData>
        {
            new StatTableModalOption.StatTableSetupData(talbeGroupInfos, 1, false, new List<string>())
        };

        RainierManager.instance.genericModalPopup.SetupModalDrawer(popupData, options);
    }
}
