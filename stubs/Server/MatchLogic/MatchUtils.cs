// Stand-in for the match rules library: simple questions about board positions.
namespace MatchLogic
{
    public static class MatchUtils
    {
        public static bool IsPrize(BoardPos pos) => pos == BoardPos.P1Prize || pos == BoardPos.P2Prize;

        public static bool IsHand(BoardPos pos) => pos == BoardPos.P1Hand || pos == BoardPos.P2Hand;

        public static bool IsOutOfPlay(BoardPos pos)
        {
            switch (pos)
            {
                case BoardPos.P1FocusA:
                case BoardPos.P2FocusA:
                case BoardPos.P1Bench:
                case BoardPos.P2Bench:
                case BoardPos.Bench:
                case BoardPos.Stadium:
                    return false;
                default:
                    return true;
            }
        }

        public static bool IsPosPrivate(BoardPos pos)
        {
            return IsHand(pos) || IsPrize(pos) || pos == BoardPos.P1Deck || pos == BoardPos.P2Deck;
        }
    }
}
