/*
 * Landscape prize view. Selection shows the scroll bar, darkened background, submit bar and board
 * button, sets the message and swaps the submit bar's asset for the selecting player. Inspection
 * hides all of those and instead opens a right-anchored side drawer listing the prizes with a
 * close button, and fills the header. The side drawer is hidden and shown around board inspection
 * only in VIEW state, and it is closed when the view closes.
 */
using System.Collections.Generic;
using LANNOLIX.Localization;
using LANNOLIX.LANNOLIXUnityAPI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrizeSelectionOverlayCustomView_H : PrizeSelectionOverlayCustomView
{
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private GameObject submitBar;
    [SerializeField] private PlayerBasedAssetSwap submitBarAssetSwapper;
    [SerializeField] private Scrollbar selectionScrollBar;
    [SerializeField] private MaskableGraphic darkenedBackground;
    [SerializeField] private GameObject inspectBoardButton;

    [Header("External References")]
    [SerializeField] private CardDisplayOverlayHeader overlayHeader;
    [SerializeField] private ModalDrawerBuilder landscapeSideDrawerBuilder;

    protected override void SetupPrizeSelection(PrizeCardSelectionMenu parentMenu, string titleLocID, List<Card3D> prizes, int requiredNumPrizesToSelect, string message)
    {
        selectionScrollBar.gameObject.SetActive(true);
        // A duration of 0 sets the alpha at once; inspection uses the same call with an alpha of
        // 0.
        darkenedBackground.CrossFadeAlpha(1f, 0f, true);
        submitBar.SetActive(true);
        inspectBoardButton.SetActive(true);

        // When the text object carries a LocText, the message goes through SetTextDirect so that
        // component holds the text; otherwise the TextMeshPro text is set directly.
        LocText locText = descriptionText.gameObject.GetComponent<LocText>();
        if (locText)
        {
            locText.SetTextDirect(message);
        }
        else
        {
            descriptionText.text = message;
        }

        //We need to do this every time because the player that is selecting prizes box trade has changed between rounds. We need to get it from the prizes themselves
        submitBarAssetSwapper.SetAssetForPlayer(prizes.Find((prize) => prize).playerID);
    }

    protected override void SetupPrizeInspection(PrizeCardSelectionMenu parentMenu, string titleLocID, List<Card3D> prizes, Card3D firstNonemptyPrize)
    {
        selectionScrollBar.gameObject.SetActive(false);
        darkenedBackground.CrossFadeAlpha(0f, 0f, true);
        submitBar.SetActive(false);
        inspectBoardButton.SetActive(false);

        //Setup landscape side drawer
        Button.ButtonClickedEvent closeDrawerAction = new Button.ButtonClickedEvent();
        // Closing the drawer closes the whole prize menu.
        closeDrawerAction.AddListener(parentMenu.Close);

        HorizontalDrawerSetupData landscapeSideDrawerSetupData = new HorizontalDrawerSetupData(
            titleLocID,
            bottomButtonSetup: new BottomButtonSetup(true, "global_close", true, closeDrawerAction),
            anchorEdge: SideDrawer.AnchorEdge.RIGHT,
            blockState: ModalElementContainer.BlockerState.CLOSE,
            headerType: UIDrawer.ModalDrawerHeaderType.DEFAULT
            );
        List<ModalDrawerOption.ModalOptionSetupData> landscapeSideDrawerOptions = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            new CardDisplayGridModalOption.CardDisplayGridSetupData(prizes, MoverType.PrizeCardDisplayOverlay, false, false, true)
        };
        landscapeSideDrawerBuilder.SetupModalDrawer(landscapeSideDrawerSetupData, landscapeSideDrawerOptions);

        // The header's name and player come from firstNonemptyPrize, so callers must pass a
        // non-null card.
        overlayHeader.SetupHeader(LocalizationManager.Instance.GetString(titleLocID), NetworkMatchController.GetPlayerName(firstNonemptyPrize.playerID), firstNonemptyPrize.playerID);
    }

    protected override void HideMenuForBoardInspection()
    {
        // The side drawer is only built for inspection, so it is hidden only in VIEW state, while
        // the screen itself is hidden in every state.
        if (currState == PrizeCardSelectionMenu.PrizeState.VIEW)
        {
            landscapeSideDrawerBuilder.Drawer.Hide();
        }

        screen.SetActive(false);
    }

    protected override void ShowMenuFromBoardInspection()
    {
        if (currState == PrizeCardSelectionMenu.PrizeState.VIEW)
        {
            landscapeSideDrawerBuilder.Drawer.Show();
        }

        screen.SetActive(true);
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        // Marks the state CLOSED first; the side drawer is then closed in either mode.
        base.OnClose(NextMenu);

        //Close drawer if opened
        landscapeSideDrawerBuilder.CloseDrawer();
    }

    public override void OnSubmitSelection()
    {
        // After submitting, board inspection is no longer offered from this view.
        inspectBoardButton.SetActive(false);
    }
}
