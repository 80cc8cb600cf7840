/// <summary>
/// when making adjustments to this enum, please go have a look at 
/// FanRecipes.cs so you can add to or alter the appropriate recipe.
/// </summary>
public enum MoverType
{
    /// <summary>
    /// Bypass (-1) lies outside the normal range.
    /// </summary>
    Bypass = -1,
    Default = 0, //do not use this explicitly. Will just appear as having a null mover.
    AttachedCardDaldedor = 1,
    AttachedCardEnergy,
    AttachedCardTool,
    Deck,
    DiscardPile,
    ActiveSlot,
    HandSlot,
    BenchSlot,
    /// <summary>
    /// PrizeCardBoard is set to 19, so the count restarts at PendingSlot, which is 9. OppoDeck is
    /// then 10 and LostZone is 18, so 19 stays unique.
    /// </summary>
    PrizeCardBoard = 19,
    PendingSlot = 9,
    OppoDeck,
    OppoDiscardPile,
    OppoActiveSlot,
    OppoHandSlot,
    OppoBenchSlot,
    OppoPrizeCardSlot,
    OppoPendingSlot,
    ProcessingCardSlot,
    LostZone,
    /// <summary>
    /// StadiumSlot is 20, which makes CardDrag 21, and the values keep counting up. Inserting an
    /// entry above here changes every value after it.
    /// </summary>
    StadiumSlot = 20,
    CardDrag,
    StackCardView,
    CardInspection,
    PileSelectionSource,
    SelectionDestination,
    LostZoneDisplayOverlay,
    DiscardDisplayOverlay,
    PrizeCardDisplayOverlay,
    CardAction,
    HandCardInspection,
    GenericGridOverlay,
    Offscreen,
    ReparentHandSlot,
    OppoProcessingSlot,
    RevealCard,
    DetachedFromActive,
    DetachedFromBench,
    DetachedFromPending,
    Shuffle,
    DeckLift,
    Combination,
    TinyBoard,
    Null = Default,
    None = Default
}
