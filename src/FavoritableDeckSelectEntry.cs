/*
 * A deck row with a favorite star. Its custom setup first runs the base invalid-icon update, then
 * sets the star from the deck's starred state for the given mode. The row's toggle callback passes
 * each state change on to the star toggle.
 */
using SharedSDKUtils;
using SharedSDKUtils.DeckValidation;
using UnityEngine;

public class FavoritableDeckSelectEntry : DeckSelectEntry
{
    [SerializeField]
    private ImprovedToggle starredDeckToggle;

    public override void SetupCustomElement(DeckInfo deckInfo, MatchLogic.GameMode format, DeckValidationService.DeckValidPackage errors)
    {
        base.SetupCustomElement(deckInfo, format, errors);
        starredDeckToggle.SetState_Silent(deckInfo.IsStarred(format));
    }

    public void FavoriteToggleChanged(bool state)
    {
        starredDeckToggle.ToggleChanged(state);
    }
}
