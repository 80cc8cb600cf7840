/*
 * Specializes the split card-grid panel for a player-versus-opponent reveal. After the base setup,
 * it labels each column header from a localization ID and shows a column's nothing-to-reveal
 * message when that column's setup list is empty. The player side reads BlueColumnSetups and the
 * opponent side reads RedColumnSetups. The setup data wraps one grid setup per player in a
 * single-item list for the base class and reports the TwoColumnCardGrid entry type.
 */
using System.Linq;
using System.Collections.Generic;
using LANNOLIX.Localization;
using UnityEngine;
using _Rainier.Scripts.Decorators;

public class TwoPlayerCardRevealModalOption : SplitPanelModalOption<CardGridUIModalOption, CardGridUIModalOption.CardGridUISetupData>
{
    [SerializeField, RequiredDecorator("Player Header must be dynamically labeled via locID")]
    private LocText playerHeaderText;
    [SerializeField]
    private GameObject nothingToRevealMessage_Player;

    [SerializeField, RequiredDecorator("Oppo Header must be dynamically labeled via locID")]
    private LocText opponentHeaderText;
    [SerializeField]
    private GameObject nothingToRevealMessage_Opponent;

    
    protected override void Setup_Custom(SplitPanelSetupData<CardGridUIModalOption.CardGridUISetupData> splitPanelSetup)
    {
        base.Setup_Custom(splitPanelSetup);

        // For any other split-panel setup data, only the base setup runs, and the headers and
        // messages keep their current state.
        if(splitPanelSetup is TwoPlayerRevealSetupData info)
        {
            playerHeaderText.SetTextByID(info.PlayerHeaderLocID);
            nothingToRevealMessage_Player.SetActive(!info.BlueColumnSetups.Any());

            opponentHeaderText.SetTextByID(info.OpponentHeaderLocID);
            nothingToRevealMessage_Opponent.SetActive(!info.RedColumnSetups.Any());
        }
    }

    public class TwoPlayerRevealSetupData : SplitPanelSetupData<CardGridUIModalOption.CardGridUISetupData>
    {
        public string PlayerHeaderLocID { get; }
        public string OpponentHeaderLocID { get; }

        /// <summary>
        /// The player grid goes into the first list and the opponent grid into the second; each
        /// list holds exactly one setup.
        /// </summary>
        public TwoPlayerRevealSetupData(CardGridUIModalOption.CardGridUISetupData playerGridSetup, string playerColumnHeaderLocID, CardGridUIModalOption.CardGridUISetupData opponentGridSetup, string opponentColumnHeaderLocID)
        : base(new List<CardGridUIModalOption.CardGridUISetupData> { playerGridSetup }, new List<CardGridUIModalOption.CardGridUISetupData> { opponentGridSetup })
        {
            PlayerHeaderLocID = playerColumnHeaderLocID;
            OpponentHeaderLocID = opponentColumnHeaderLocID;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.TwoColumnCardGrid;
        }

        private static CardGridUIModalOption.CardGridUISetupData CreateGridSetup(CardRevealGridMenu.RevealGroupInfo group, System.Action<CardUI> onCardClick)
        {
            return new CardGridUIModalOption.CardGridUISetupData(group.cardSourceIDs, onCardClick);
        }
    }
}
