/*
 * Picks one of two sprites for an Image based on the player, and decides which player a set of
 * card addresses belongs to. The MessageBarBgState value is cast and used directly as an index
 * into assets, so every state used must fit in that array.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MatchLogic;
using RainierClientSDK;

public class PlayerBasedAssetSwap : MonoBehaviour
{
    [SerializeField] private Sprite[] assets = new Sprite[2];
    [SerializeField] private Image setImage;

    public void SetAssetForPlayer(PlayerID player)
    {
        SetAssetForPlayer(GetStateForPlayer(player));
    }

    public void SetAssetForPlayer(MessageBarBgState state) => setImage.sprite = assets[(int)state];

    public static MessageBarBgState GetStateForPlayer(PlayerID player)
    {
        return player == PlayerID.OPPONENT ?
                MessageBarBgState.OpponentRed :
                MessageBarBgState.PlayerBlue;
    }

    public static PlayerID FindPlayerIdForCardAddressList(List<CardAddress> addresses)
    {
        // Addresses whose entity has no CardInfo are skipped. If any remaining card is the local
        // player's, the list counts as local.
        var isOwnersCard = addresses.Where(x => CardInfo.Get(x.entityID) != null)
                                    .Select(addr => CardInfo.Get(addr.entityID))
                                    .Any(card => card.isMyCard);

        if (isOwnersCard)
            return PlayerID.LOCAL;

        // Otherwise a card in the event deck also makes it local. An empty list falls through to
        // OPPONENT.
        bool hasCardInEventDeck = addresses.Any(address => address.pos == BoardPos.EVENT_DECK);

        if (hasCardInEventDeck)
            return PlayerID.LOCAL;

        return PlayerID.OPPONENT;
    }
}
