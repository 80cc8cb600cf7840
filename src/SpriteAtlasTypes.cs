/*
 * Sprite atlas categories with fixed values 0 to 5.
 */
#pragma warning disable 1591
public enum SpriteAtlasTypes
{
    Energy = 0,
    Stage = 1,
    Property = 2,
    CondensedCardStandardArtBackground = 3,
    OuterBorder = 4,
    CondensedCardFullArtBackground = 5
}
