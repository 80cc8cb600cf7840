/*
 * Shows mulligans in the shared modal drawer popup. SetupDisplay builds the popup data from the
 * header, the single bottom button and a fancy header for the player. It picks a description key
 * by mulligan count and player, and adds one mulligan option wired to OnClickCard. Clicking a card
 * hides the modal builder and opens the big card overlay; closing that overlay shows the builder
 * again. Only OnClose does any work among the lifecycle methods.
 */
using System.Collections.Generic;
using UnityEngine;
using static MulliganController;

public class MulliganCustomView_H : MulliganCustomView
{
    [SerializeField] private float popupWidth = 980f;

    [SerializeField] private string pMulliganSingularLocID;
    [SerializeField] private string pMulliganPluralLocID;
    [SerializeField] private string opMulliganSingularLocID;
    [SerializeField] private string opMulliganPluralLocID;
    [SerializeField] private string mulliganHeaderLocID;

    CardUI inspectedCard;

    public override void OnOpen(BattleMenu PreviousMenu)
    {
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        ManagerSingleton<RainierManager>.instance.genericModalPopup.CloseDrawer();
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
    }

    public override void SetupDisplay(BattleMenu sourceMenu, string playerName, PlayerID whichPlayer, List<Mulligan> mulligans, BottomButtonSetup bottomSetup)
    {
        ModalPopupSetupData setupData = new ModalPopupSetupData(mulliganHeaderLocID, null, new List<BottomButtonSetup>() { bottomSetup }, new AuxiliaryButtonSetup(false), ModalElementContainer.BlockerState.BLOCK, popupWidth, Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS, null, new ModalPopup.FancyHeaderSetup(playerName, null, whichPlayer));

        string descriptionLocID;
        // Exactly one mulligan uses the singular key; zero or two or more use the plural key.
        if (mulligans.Count == 1)
        {
            descriptionLocID = whichPlayer == PlayerID.LOCAL ? pMulliganSingularLocID : opMulliganSingularLocID;

        }
        else
        {
            descriptionLocID = whichPlayer == PlayerID.LOCAL ? pMulliganPluralLocID : opMulliganPluralLocID;

        }

        List<ModalDrawerOption.ModalOptionSetupData> setupList = new List<ModalDrawerOption.ModalOptionSetupData>() { new LandscapeMulliganModalOption.LandscapeMulliganSetupData(descriptionLocID, mulligans, OnClickCard) };

        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(setupData, setupList);
    }


    void OnClickCard(CardUI card)
    {
        // A repeated tap on the card already being inspected is ignored until OnOverlayClose
        // clears it.
        if (inspectedCard == card)
        {
            return;
        }


        inspectedCard = card;

        ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation).SetVisibility(false);

        MonoSingleton<MatchManager>.instance.bigCardUIOverlay.Show(card, Vector2.zero, true, OnOverlayClose);
    }

    void OnOverlayClose()
    {
        inspectedCard = null;
        ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation).SetVisibility(true);
    }

}
