/*
 * Shows one card stack at a time as a large card and steps to neighbouring stacks through an
 * adjacent-card provider. Setup must run first: it stores the stack, the provider and the stack's
 * index from that provider. ShowNextCard and ShowPrevCard then pass these to the provider and
 * replace them with the returned stack and index before redrawing.
 */
using LANNOLIX.Localization.Impl;
using UnityEngine;

public class FrontEndCardDisplay : MonoBehaviour
{
    [SerializeField]
    private CardCountStackParts bigCardLoader;
    [SerializeField]
    private AnimatedSetActive activeSetter;

    private IAdjacentArchetypeCardStackProvider adjacentProvider;
    private ArchetypeDBCards currCardStack;
    private int currCardIndex;

    [SerializeField]
    private CardPositioner positioner;
    [SerializeField]
    private CardMover mover;

    public void Setup(ArchetypeDBCards cardData, IAdjacentArchetypeCardStackProvider adjacentCardGetter)
    {
        activeSetter.Show();

        currCardStack = cardData;
        SetupCardGraphic(currCardStack);

        adjacentProvider = adjacentCardGetter;

        currCardIndex = adjacentProvider.GetCardIndex(cardData);

        positioner.SetMover(mover);
    }

    private void SetupCardGraphic(ArchetypeDBCards cardData)
    {
        // The stack is drawn by its preferred display card, loaded with that card's own image
        // asset bundle name.
        var dbCard = cardData.GetPreferredDisplayCard();
        bigCardLoader.Setup(dbCard, dbCard.GetImageAssetBundleName());
    }

    public void ShowNextCard()
    {
        var next = adjacentProvider.GetNextCard(currCardStack, currCardIndex);
        currCardStack = next.Key;
        currCardIndex = next.Value;
        SetupCardGraphic(next.Key);
    }

    public void ShowPrevCard()
    {
        var prev = adjacentProvider.GetPreviousCard(currCardStack, currCardIndex);
        currCardStack = prev.Key;
        currCardIndex = prev.Value;
        SetupCardGraphic(prev.Key);
    }
}
