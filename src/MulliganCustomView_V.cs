/*
 * Shows each mulligan as a page of freshly spawned cards. SetupDisplay stores the mulligans, makes
 * one numbered tab title per mulligan, sets up the header and description, and keeps the bottom
 * button's callback for when the view closes. Tab changes call ShowPage, which spawns the cards
 * under mulliganOwner and routes their taps here. A tap opens card inspection and hides the modal
 * drawer until inspection closes. Leaving for inspection animates the card slots out and hides the
 * listed canvases, and returning reverses this.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Localization;
using static MulliganController;

public class MulliganCustomView_V : MulliganCustomView, IBoardSelectionListener
{
    [SerializeField] private CardDisplayGridModalOption cardGrid;
    [SerializeField] private PlayerCardOwner mulliganOwner;

    [SerializeField] private LocText playerNameDisplay;
    [SerializeField] private string pMulliganSingularLocID;
    [SerializeField] private string pMulliganPluralLocID;
    [SerializeField] private string opMulliganSingularLocID;
    [SerializeField] private string opMulliganPluralLocID;
    [SerializeField] private string mulliganTabTitleLocID;
    [SerializeField] private PlayerBasedAssetSwap headerAssetSwap;

    [SerializeField] private TabArrowsModalOption tabArrows;
    [SerializeField] private SimpleMessageModalOption descriptionMessage;

    [SerializeField] private AnimatedSetActive[] canvasesToHideOnCardInspection;

    public bool sortCards = false;
    public bool IsAwaitingSelection => true;

    List<BasicUiStackMover> cardStacks;
    List<Mulligan> mulligans;
    Button.ButtonClickedEvent onClose;

    public override void SetupDisplay(BattleMenu sourceMenu, string playerName, PlayerID whichPlayer, List<Mulligan> mulligans, BottomButtonSetup bottomSetup)
    {
        this.mulligans = mulligans;

        List<string> titleLocs = new List<string>();
        List<object[]> titleLocParameters = new List<object[]>();

        // Numbers start at 1; for three mulligans the parameters are {1}, {2} and {3}.
        for (int i = 1; i <= mulligans.Count; i++)
        {
            titleLocs.Add(mulliganTabTitleLocID);
            titleLocParameters.Add(new object[] { i });
        }

        playerNameDisplay.SetTextDirect(playerName);
        headerAssetSwap.SetAssetForPlayer(whichPlayer);

        TabArrowsModalOption.TabArrowsSetupData tabData = new TabArrowsModalOption.TabArrowsSetupData(titleLocs, ShowPage, titleLocParameters, true);
        tabArrows.Setup(null, tabData);

        // The bottom button's click event is not wired to a button here; it is stored and invoked
        // when the view closes.
        onClose = bottomSetup.OnClick;

        string descriptionLocID;
        if (mulligans.Count == 1)
        {
            descriptionLocID = whichPlayer == PlayerID.LOCAL ? pMulliganSingularLocID : opMulliganSingularLocID;

        }
        else
        {
            descriptionLocID = whichPlayer == PlayerID.LOCAL ? pMulliganPluralLocID : opMulliganPluralLocID;

        }
        // The count is passed as the message parameter for both the singular and the plural key.
        descriptionMessage.SetupForLoc(descriptionLocID, new object[] { mulligans.Count });
    }

    public override void OnOpen(BattleMenu PreviousMenu)
    {
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        cardGrid.Cleanup();

        // Nothing is invoked if SetupDisplay never ran.
        onClose?.Invoke();
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        if (NextMenu is CardInspectionMenu)
        {
            SetCardsVisibility(false);
        }
    }
    

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        if (PreviousMenu is CardInspectionMenu)
        {
            SetCardsVisibility(true);
        }
    }

    /// <summary>
    /// Every card passes: passedFilter is the same list instance as the input, and failedFilter is
    /// empty.
    /// </summary>
    void CardFilter(List<Card3D> inputCards, out List<Card3D> passedFilter, out List<Card3D> failedFilter)
    {
        passedFilter = inputCards;
        failedFilter = new List<Card3D>();
    }

    public void SetCardsVisibility(bool isVisible)
    {
        // Stops any running show or hide animations before new ones start. cardStacks must already
        // be set by UpdateCards.
        StopAllCoroutines();
        if (isVisible)
        {
            foreach (BasicUiStackMover cardStack in cardStacks)
            {
                StartCoroutine(CardPresetAnimations.SlotShowAnim(cardStack.MyRect, cardStack.initScale));
            }
            foreach (AnimatedSetActive canvas in canvasesToHideOnCardInspection)
            {
                canvas.Show();
            }
        }
        else
        {
            foreach (BasicUiStackMover cardStack in cardStacks)
            {
                StartCoroutine(CardPresetAnimations.SlotHideAnim(cardStack.MyRect));
            }
            foreach (AnimatedSetActive canvas in canvasesToHideOnCardInspection)
            {
                canvas.Hide();
            }
        }
    }

    void ShowPage(int pageI)
    {
        // pageI is used directly as the index into the stored mulligans.
        Mulligan mulligan = mulligans[pageI];
        UpdateCards(mulligan.cardEntityIds);
    }

    public void UpdateCards(List<string> cardEntityIds)
    {
        List<Card3D> mulliganCards = new List<Card3D>();
        foreach (string entityId in cardEntityIds)
        {
            Card3D card = ManagerSingleton<RainierManager>.instance.cardSpawner.SpawnCard3D();
            // Every card's data is set with PlayerID.LOCAL, whichever player the mulligan belongs
            // to.
            card.SetData(PlayerID.LOCAL, entityId, RainierClientSDK.CardInfo.Get(entityId));
            card.SetOwnership(mulliganOwner, false, false, false);
            card.OverrideOwnerTapBehavior(this, false);

            mulliganCards.Add(card);
        }

        // Sorted with Card3D's default comparison before the grid receives the cards.
        mulliganCards.Sort();

        cardGrid.Setup(null, new CardDisplayGridModalOption.CardDisplayGridSetupData(mulliganCards, MoverType.DiscardDisplayOverlay, true, true));


        if(sortCards)
        {
            cardGrid.ReorganizeCardsWithFilter(CardFilter);

        }
        // Refreshed after each page change, so visibility toggles act on the cards currently
        // shown.
        cardStacks = cardGrid.GetCardStackList();
    }

    public void ReportSelection(Card3D card)
    {
        // Assigned before Show, replacing any earlier handler, so the drawer reappears when this
        // inspection closes.
        MonoSingleton<MatchManager>.instance.cardInspectionMenu.onMenuClose = () =>
        {
            ManagerSingleton<RainierManager>.instance.genericModalDrawer.SetVisibility(true);
        };
        MonoSingleton<MatchManager>.instance.cardInspectionMenu.Show(card);
        ManagerSingleton<RainierManager>.instance.genericModalDrawer.SetVisibility(false);
    }
}
