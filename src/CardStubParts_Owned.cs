/*
 * Extends stub setup by tinting the thumbnail white when its preferred card is owned, and
 * unownedColor when none are.
 */
using UnityEngine;

public class CardStubParts_Owned : CardStubParts
{
    public Color unownedColor = Color.gray;

    public override void SetupStub(ArchetypeDBCards dataRowList, UnityEngine.Events.UnityAction clickAction,
        QuantityDisplayMode quantityDisplay = QuantityDisplayMode.DECK)
    {
        base.SetupStub(dataRowList, clickAction, quantityDisplay);
        cardImage.color = dataRowList.GetPreferredDisplayCard().OwnedQuantity > 0 ? Color.white : unownedColor;
    }
}
