// Stand-in for the shared SDK library: deck formats (the values below MAX are the rule formats).
namespace SharedSDKUtils
{
    public enum DeckFormat
    {
        Standard,
        Expanded,
        Speed,
        Theme,
        Pocket,
        Dev,
        MAX,
        STANDARD = Standard,
        EXPANDED = Expanded
    }
}
