/*
 * Telemetry event for a card played from hand, recording the match, the card and what it was
 * attached to, with "Not Attached" when no target is passed.
 */
using LANNOLIX.Telemetry;
using UnityEngine;

public class CardPlayedFromHandEvent : TelemetryEvent
{
    public override string Name { get { return "card-played-from-hand"; } }

    public CardPlayedFromHandEvent(string playedCardName, string playedCardID, string MatchID, string attachedToName = "Not Attached", string attachedToID = "Not Attached")
    {
        Data["match_id"] = MatchID;

        Data["card_name"] = playedCardName;
        Data["card_id"] = playedCardID;

        Data["attached_to_card_name"] = attachedToName;
        Data["attached_to_card_id"] = attachedToID;

        object value;
        // The deck name comes from the telemetry wrapper's shared cache; with no cached entry the
        // placeholder string is sent.
        Data["deck_name"] = ManagerSingleton<TelemetryManagerWrapper>.instance.DataCache.TryGetValue("deck_name", out value) ? value : "no_deck_name_cached";
    }
}
