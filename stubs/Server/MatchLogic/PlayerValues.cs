// Stand-in for the match rules library: the ids the rules give the two players (a winner field holds one).
namespace MatchLogic
{
    public static class PlayerValues
    {
        public const int PLAYER_1_ID = 1;
        public const int PLAYER_2_ID = 2;
    }
}
