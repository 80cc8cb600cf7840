// Stand-in for the match rules library: absolute board positions of the match model (P1/P2 zones).
namespace MatchLogic
{
    public enum BoardPos
    {
        None = 0, UNSPECIFIED = None, NONE = None, Null = None, UNKNOWN = None, GRID = None, LOCAL_PLAY = None, PLAYER = None, Main = None, PLAY = None, HAND = None, Hand = None,
        P1Deck, PLAYER_DECK = P1Deck, LOCAL_DECK = P1Deck, PLAYER_BASE = P1Deck,
        P2Deck, OPPONENT_DECK = P2Deck, OPPONENT_BASE = P2Deck,
        P1Hand, HAND_LOCAL = P1Hand, LocalHand = P1Hand, HAND0 = P1Hand,
        P2Hand, HAND_OPPONENT = P2Hand, RemoteHand = P2Hand,
        P1FocusA, PLAYER1_ACTIVE = P1FocusA, ACTIVE1 = P1FocusA, ACTIVE_LOCAL = P1FocusA, LOCAL_ACTIVESPOT = P1FocusA, BattlePlayerSlot1 = P1FocusA, ACTIVE = P1FocusA, ActiveDaldedor = P1FocusA,
        P2FocusA, PLAYER2_ACTIVE = P2FocusA, ACTIVE2 = P2FocusA, ACTIVE_OPPONENT = P2FocusA, REMOTE_ACTIVESPOT = P2FocusA, BattlePlayerSlot2 = P2FocusA,
        P1Bench, LOCAL_BENCH = P1Bench, BENCH_LOCAL = P1Bench, BenchPlayerSlot1 = P1Bench, BENCH = P1Bench,
        P2Bench, REMOTE_BENCH = P2Bench, BENCH_OPPONENT = P2Bench, OPPONENT_BENCH = P2Bench, BenchPlayerSlot2 = P2Bench,
        P1Discard, DISCARD1 = P1Discard, DISCARD_PILE_LOCAL = P1Discard,
        P2Discard, DISCARD2 = P2Discard, DISCARD_PILE_OPPONENT = P2Discard,
        P1Prize, PRIZES_LOCAL = P1Prize, PRIZES_1 = P1Prize, PLAYER1_CARD_PEEK = P1Prize,
        P2Prize, PRIZES_OPPONENT = P2Prize, PRIZES_2 = P2Prize, PLAYER2_CARD_PEEK = P2Prize,
        P1LostZone, LOST_ZONE_LOCAL = P1LostZone,
        P2LostZone, LOST_ZONE_OPPONENT = P2LostZone,
        Stadium, STADIUM = Stadium,
        Bench,
        Limbo, PENDING = Limbo, PENDING_LOCAL = Limbo,
        Weakness,
        Resistance,
        Player, PLAYER_LOCAL = Player, A2 = Player,
        Opponent, PLAYER_OPPONENT = Opponent, B2 = Opponent,
        // ACTIVE, ActiveDaldedor and BENCH name the local player's (player 1's) spots, as the client compares a card's position with them.
        // Distinct: owner-relative, either-player or unknown spots; PENDING_OPPONENT shares a switch with PENDING_LOCAL.
        Tool, EVENT_DECK, PRIZE, PRIZES, PRIZE_LOSER, SECRET, PRIVATE_PILE, PENDING_OPPONENT,
        InvalidPosition = -1, Invalid = InvalidPosition, INVALID = InvalidPosition
    }
}
