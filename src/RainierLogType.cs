/*
 * Log categories from DEFAULT to MATCH_FAILSAFE. Values are implicit, so DEFAULT is 0 and each
 * later entry adds one, and reordering the entries changes their numbers.
 */
using UnityEngine;

#pragma warning disable 1591
public enum RainierLogType
{
    DEFAULT,
    SERVER,
    INTERACTIONS,
    CARD_MOVEMENT,
    HAND,
    CARD,
    SYSTEM,
    UI,
    RESOURCES,
    TEST,
    AVATAR,
    LOGIN,
    GAMEOBJECT,
    CONFIG,
    DECK,
    AUDIO,
    REQUESTQUEUE,
    PROGRESSION,
    MATCHLOGIC,
    COMMERCE,
    IAP,
    PLATFORM,
    PERFORMANCE,
    INBOX,
    GAME_STATE_CHANGE,
    MATCH_FAILSAFE
}
#pragma warning restore 1591
