/*
 * Shows lost zone cards in a player-toggle grid fixed in the scene, under a header whose
 * visibility is animated. SetupLostZoneDisplay fills the grid, sets the header from the first
 * card's owner and caches stacks from the separate cardGrid field. SetCardsVisibility animates
 * those stacks, so setup must come first. A CardInspectionMenu on top hides the stacks and the
 * header, and returning shows them again. The info panel uses the shared modal drawer rather than
 * the popup, and interactability changes are ignored.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class LostZoneDisplayCustomView_V : LostZoneDisplayCustomView
{
    [SerializeField]
    PlayerToggleCardDisplayGridModalOption persistentGrid;
    [SerializeField]
    protected PlayerBasedAssetSwap headerAsset;
    [SerializeField]
    CardDisplayGridModalOption cardGrid;
    [SerializeField]
    AnimatedSetActive headerVisibility;
    [SerializeField]
    CardDisplayOverlayHeader headerText; 
    
    bool ignoreInitialToggle;

    private List<BasicUiStackMover> cardStacks;

    public override void SetupLostZoneDisplay(BattleMenu sourceMenu, List<Card3D> allPlayersLostZoneCards)
    {
        persistentGrid.Setup(null, new PlayerToggleCardDisplayGridModalOption.PlayerToggleCardDisplayGridSetupData(allPlayersLostZoneCards, new Vector2(0f, 0f), MoverType.LostZoneDisplayOverlay, headerAsset));
        // Indexing the first card means an empty list throws here.
        headerText.SetupHeader(LocalizationManager.Instance.GetString("LostZoneOverlayTitle"), "", allPlayersLostZoneCards[0].playerID);
        // Stacks come from cardGrid, not persistentGrid, so the visibility animations act on
        // cardGrid's stacks.
        cardStacks = cardGrid.GetCardStackList();
    }

    public override void SetupLostZoneInfoPanel(StatTableModalOption.StatTableSetupData statTableData)
    {
		var popupData = new ModalDrawerSetupData("lost_zone_info", null,
			new BottomButtonSetup(true, "global_close", true, null, null),
			new AuxiliaryButtonSetup(false, null, null, null));
		var options = new List<ModalDrawerOption.ModalOptionSetupData>
		{
			statTableData
		};
		RainierManager.instance.genericModalDrawer.SetupModalDrawer(popupData, options);
    }

    public override void OnOpen(BattleMenu PreviousMenu)
    {
        headerVisibility.Show();
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        // The grid is cleaned up before the header hides.
        persistentGrid.Cleanup();
        headerVisibility.Hide();
    }


    public override void OnLeave(BattleMenu NextMenu)
    {
        if (NextMenu is CardInspectionMenu)
        {
            SetCardsVisibility(false);
            headerVisibility.Hide();
        }
    }
    public override void OnReturn(BattleMenu PreviousMenu)
    {
        if (PreviousMenu is CardInspectionMenu)
        {
            SetCardsVisibility(true);
            headerVisibility.Show();
        }
    }

    public void SetCardsVisibility(bool isVisible)
    {
        // Cancels running animations on this component before starting the new direction.
        StopAllCoroutines();
        if (isVisible)
        {
            foreach (var stack in cardStacks)
            {
                StartCoroutine(CardPresetAnimations.SlotShowAnim(stack.MyRect, stack.initScale));
            }
        }
        else
        {
            foreach (var stack in cardStacks)
            {
                StartCoroutine(CardPresetAnimations.SlotHideAnim(stack.MyRect));
            }
        }
    }

    public override void SetUiInteractability(bool isInteractable)
    {
    }
}
