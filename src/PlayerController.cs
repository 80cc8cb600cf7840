/*
 * Collects a player's card zones into an array indexed by PlayerPos and gives each assigned zone
 * this controller through Init during Awake. It also starts loading the card back for the local or
 * opponent player. Callers look up a zone by position or take a copy of the whole array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class PlayerController : MonoBehaviour
{
    [Header("References")]
    public StadiumController stadium;
    public DeckController deck;
    public DiscardController discard;
    public HandFanController hand;
    public BenchController bench;
    public PlayerCardOwner active;
    public LostZoneController lostZone;
    public PrizeController prize;
    public PendingCardController pendingCard;

    [FormerlySerializedAs("playerType")]
    [Header("Variables")]
    public PlayerID playerID;

    [SerializeField] DeckStackCardBackLoader cardBackLoader;

    private void Awake()
    {
        // Field initialisers run before Awake, so playerSlots already has COUNT entries here.
        // Positions without an assigned zone stay null and are skipped by the Init loop.
        playerSlots[(int)PlayerPos.STADIUM] = stadium;
        playerSlots[(int)PlayerPos.DECK] = deck;
        playerSlots[(int)PlayerPos.DISCARD] = discard;
        playerSlots[(int)PlayerPos.HAND] = hand;
        playerSlots[(int)PlayerPos.BENCH] = bench;
        playerSlots[(int)PlayerPos.ACTIVE] = active;
        playerSlots[(int)PlayerPos.LOSTZONE] = lostZone;
        playerSlots[(int)PlayerPos.PRIZE] = prize;
        playerSlots[(int)PlayerPos.PENDING] = pendingCard;

        for (int i = 0; i < playerSlots.Length; ++i)
        {
            if (playerSlots[i] != null)
            {
                playerSlots[i].Init(this);
            }
        }

        if (playerID == PlayerID.LOCAL)
        {
            // A player ID other than LOCAL or OPPONENT loads no card back.
            cardBackLoader.StartLoad(NetworkMatchController.playerCardBackName);
        }
        else if (playerID == PlayerID.OPPONENT)
        {
            cardBackLoader.StartLoad(NetworkMatchController.opponentCardBackName);
        }
    }

    PlayerCardOwner[] playerSlots = new PlayerCardOwner[(int)PlayerPos.COUNT];

    public List<PlayerCardOwner> GetAllPlayerSlots()
    {
        // Returns a new list, so callers can change it without touching the slot array; null
        // entries are kept.
        return new List<PlayerCardOwner>(this.playerSlots);
    }

    public PlayerCardOwner GetSlot(PlayerPos playerPos)
    {
        // Returns null for a position with no assigned zone.
        return playerSlots[(int)playerPos];
    }

    public void ToggleSingleUseActionToken(string singleUseActionKey, bool state)
    {
        MonoSingleton<MatchManager>.instance.UpdateSingleUseActionAvailability(playerID, singleUseActionKey, state);
    }

    public void SuppressBoardChanges()
    {
        // Only the bench's size changes are suppressed; other zones are unaffected.
        bench.SuppressBenchSizeChanges(true);
    }
}
