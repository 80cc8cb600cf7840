/*
 * A tutorial match indicator that waits for board animations to end and then points the tutorial
 * arrow at one board zone picked per instance. WaitForAction polls MatchNetworkParser once per
 * frame until no animations are running. It then maps the configured BoardLocation to the local or
 * opponent player's zone and passes that zone's transform to FTUEMatchManager.SetArrowPos. The
 * coroutine returns right after placing the arrow and does not wait for any player input.
 */
using System;
using System.Collections;
using UnityEngine;

namespace _Rainier.Scripts.FTUE.States.Match
{
    public class FTUEMatchBoardIndicators : RainierMatchIndicator
    {
        
        /// <summary>
        /// Deck and discard targets exist only for the local player; active, prize and hand targets
        /// exist for both sides.
        /// </summary>
        public enum BoardLocation
        {
            PlayerActiveCard,
            OpponentActiveCard,
            PlayerPrizeCard,
            OpponentPrizeCard,
            PlayerHand,
            OpponentHand,
            PlayerDeck,
            PlayerDiscard
        }

        /// <summary>
        /// Set in the inspector; it alone decides which zone WaitForAction points at.
        /// </summary>
        [Header("Board locations don't have exit conditions")]
        [SerializeField] private BoardLocation boardLocation;

        protected override IEnumerator WaitForAction()
        {
            var ftueMatchManager = FTUEMatchManager.Instance;
            var matchManager = MatchManager.instance;
            var player = matchManager.board.GetPlayer(PlayerID.LOCAL);
            var opponent = matchManager.board.GetPlayer(PlayerID.OPPONENT);

            // Waiting here means the arrow is placed only once the board has settled, not partway
            // through an animation.
            while (MatchNetworkParser.PerformingAnimations())
            {
                yield return null;
            }

            switch (boardLocation)
            {
                case BoardLocation.PlayerActiveCard:
                    ftueMatchManager.SetArrowPos(player.active.transform);
                    break;
                case BoardLocation.OpponentActiveCard:
                    ftueMatchManager.SetArrowPos(opponent.active.transform);
                    break;
                case BoardLocation.PlayerPrizeCard:
                    ftueMatchManager.SetArrowPos(player.prize.transform);
                    break;
                case BoardLocation.OpponentPrizeCard:
                    ftueMatchManager.SetArrowPos(opponent.prize.transform);
                    break;
                case BoardLocation.PlayerHand:
                    ftueMatchManager.SetArrowPos(player.hand.transform);
                    break;
                case BoardLocation.OpponentHand:
                    ftueMatchManager.SetArrowPos(opponent.hand.transform);
                    break;
                case BoardLocation.PlayerDiscard:
                    ftueMatchManager.SetArrowPos(player.discard.transform);
                    break;
                case BoardLocation.PlayerDeck:
                    ftueMatchManager.SetArrowPos(player.deck.transform);
                    break;
                default:
                    // Reached only when the field holds a value outside the eight named members,
                    // such as an unexpected serialized integer.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
