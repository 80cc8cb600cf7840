/*
 * Asset with the valid and invalid sprites, localization ids for each game mode, and a map from
 * validation state to row text id, all read by the deck validity drawer and overlay.
 */
using SharedSDKUtils.DeckValidation;
using UnityEngine;
using DeckValState = SharedSDKUtils.DeckValidation.DeckValidationService.DeckValidState;


/// <summary>
/// Sprites and loc ids used by the deck validity drawer.
/// </summary>
[CreateAssetMenu(fileName = "DeckValidityConfig_", menuName = "Deck Validation/Deck Validity Config")]
public class DeckValidityDrawerConfig : ScriptableObject 
{
    public Sprite standardValidSprite;
    public Sprite standardInvalidSprite;

    [Header("Standard Setup")]
    [Header("LocIds")]
    public string standardTitleLocId = "deck_a_standard_deck";
    public string notLegalStandardLocId = "deck_validation_error_not_legal";
    /// <summary>
    /// Also the overlay's standard-mode summary when the deck has no validation errors.
    /// </summary>
    public string deckValidStandardLocId = "deck_valid_for_standard";
    /// <summary>
    /// Overlay summary in standard mode when errors exist in Exit mode.
    /// </summary>
    public string deckNotStandardExitLocId = "deck_not_standard_exit";

    public Sprite expandedValidSprite;
    public Sprite expandedInvalidSprite;

    [Header("Expanded Setup")]
    [Header("LocIds")]
    public string expandedTitleLocId = "deck_a_standard_deck";
    public string notLegalExpandedLocId = "deck_validation_error_not_legal";
    public string deckValidExpandedLocId = "deck_valid_for_expanded";
    public string deckNotExpandedExitLocId = "deck_not_expanded_exit";

    [Header("Shared LocIds Setup")]
    public string pleaseAddressLocId = "deck_valid_please_address_issues";
    public string noBannedLocId = "deck_no_banned";

    [Header("It is special and fixed loc for mode")]
    [Header("DO NOT USE - CardNotAllowedInFormat")]
    [LANNOLIX.Collections.Reorderable.Reorderable(headerName = "DeckValidState to string(locid)")]
    public DeckValidState2StringMap deckValidStateToLocIdMap;
}
