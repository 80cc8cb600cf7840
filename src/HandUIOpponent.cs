/// <summary>
/// Opponent hand UI: shows the count whenever any slot exists, with no extra per-card behaviour.
/// </summary>
public class HandUIOpponent : HandUIController {
    protected override bool ShouldShowHandCount(int slotCount) {
        return slotCount > 0;
    }

    protected override void TrackCardChange_Custom(Card3D card, bool wasAdded, int totalNumCards) {
    }

    protected override void RespondToHandChanges() {
    }
}
