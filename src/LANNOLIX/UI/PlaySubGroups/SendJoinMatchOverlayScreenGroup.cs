/*
 * Overlay for confirming a friend match. On activation it shows the active friend-match deck's
 * visuals and name, and Setup picks the confirm button's text for sending or joining. Its buttons
 * raise UnityEvents for deck selection, sending the request and closing. Opening the deck manager
 * first puts the game-mode controller into challenge deck selection.
 */
using DG.Tweening;
using MatchLogic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SharedSDKUtils;
using _Rainier.Scripts.Decorators;

namespace LANNOLIX.UI.PlaySubGroups
{
    public class SendJoinMatchOverlayScreenGroup : OverlayScreenGroup
    {

        private const string LOC_ID_FRIEND_MATCH_REQUEST_JOIN = "friend_match_request_join";
        private const string LOC_ID_FRIEND_MATCH_REQUEST_SEND = "friend_match_request_send";
        private OverlayManager overlayManager;

        [SerializeField, RequiredDecorator("needed to display the selected deck")]
        private DeckCustomizationTrio _deckCustomizationTrio;
        [SerializeField, RequiredDecorator("shows the deck name")]
        private TMPro.TMP_Text deckNameText;
        [SerializeField, RequiredDecorator("sets the text of the confirm match button")]
        private LocText confirmMatchText;

        public UnityEvent OnSelectDeck;
        public UnityEvent OnSendMatchRequest;
        public UnityEvent OnClose;

        protected override void Start()
        {
            // Starts hidden until an overlay manager activates it.
            Deactivate();
        }

        public override void OnActivate(OverlayManager manager)
        {
            base.OnActivate();
            overlayManager = manager;
            UpdateSelectedDeck();
        }

        public void Close()
        {
            // Needs the overlayManager stored by OnActivate.
            overlayManager.CloseOverlay(this);
            OnClose?.Invoke();
        }

        public void Setup(bool newRequest)
        {
            // true shows the send text, and false shows the join text.
            if (newRequest)
            {
                confirmMatchText.SetTextByID(LOC_ID_FRIEND_MATCH_REQUEST_SEND);
            }
            else
            {
                confirmMatchText.SetTextByID(LOC_ID_FRIEND_MATCH_REQUEST_JOIN);
            }
        }

        public void SendMatchRequest()
        {
            OnSendMatchRequest?.Invoke();
        }

        public void OpenDeckManager()
        {
            // The game type is backed up only when entering challenge selection, so a second visit
            // while already in it keeps the first backup.
            if (!HUBGameModeController.IsChallengeDeckSelection)
            {
                HUBGameModeController.IsChallengeDeckSelection = true;
                HUBGameModeController.BackupGameTypeMode();
            }
            OnSelectDeck?.Invoke();
        }

        private void UpdateSelectedDeck()
        {
            // With no active friend-match deck, the previous deck display and name are left
            // unchanged.
            if (DeckValidationManager.TryGetActiveDeck(GameMode.GAMEMODE_FRIEND_MATCH, out DeckInfo deckInfo))
            {
                _deckCustomizationTrio.SetupForDeck(deckInfo);
                deckNameText.text = deckInfo.deckName;
            }
        }
    }
}
