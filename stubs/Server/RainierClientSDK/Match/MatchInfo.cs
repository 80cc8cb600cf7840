// Stand-in for the game server's client SDK: a match as the client sees it (board, actions, players), kept by the StandInServer.
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using SharedSDKUtils;
using StandInServer;

namespace RainierClientSDK
{
    public class MatchInfoDetails
    {
        public string gameplayType;
        public string gameMode;
    }

    public class PlayerInfo
    {
        public PlayerDetails details;
        public bool isPlayer1;
        public int benchLimit = 5;
        public float matchRemainingTime;
        public float operationRemainingTime;
        public bool timeActive;
        public List<AppliedStatusEffect> posStatusEffects = new List<AppliedStatusEffect>();
        public List<AppliedStatusEffect> negsStatusEffects = new List<AppliedStatusEffect>();

        public bool HasTimeLeftInMatch() => !MatchService.useMatchTimer || matchRemainingTime > 0f;
    }

    public class MatchInfo
    {
        public enum MatchState
        {
            Waiting,
            CHOOSE_PRIZES_STATE,
            Active,
            Ended
        }

        public string matchID;
        public bool isPlayer1 = true;
        public bool isUnityPlayer;
        public bool matchStarted;
        public MatchState matchState = MatchState.Waiting;
        public MatchInfoDetails matchDetails = new MatchInfoDetails();
        public PlayerInfo myPlayerInfo = new PlayerInfo();
        public PlayerInfo opPlayerInfo = new PlayerInfo();
        public readonly Dictionary<string, MatchAction> actions = new Dictionary<string, MatchAction>();
        public bool canRetreat;
        public bool canEndTurn;
        public bool endTurnRequested;
        private MatchBoard board = new MatchBoard();

        // The rules stand-in's state of the match: whose turn it is (0 while both set up, then 1 or 2), the damage each
        // card has taken and each card's attacks have dealt, the coin flips each side has won (player 1's first), the
        // actions printed on each card, what each card may do now, the open selection request and the answers the server
        // has taken.
        internal int turnPlayer;
        internal int firstPlayer = PlayerValues.PLAYER_1_ID;
        // A scripted (tutorial) match keeps its deck order and its bot moves only as the tutorial's steps say, until
        // the bot is started; otherwise the bot plays its turns by itself.
        internal bool scripted;
        internal bool botAutoplay;
        internal readonly Dictionary<string, int> damage = new Dictionary<string, int>();
        internal readonly Dictionary<CardEntity, int> dealt = new Dictionary<CardEntity, int>();
        internal readonly int[] coinFlipsWon = new int[2];
        internal readonly Dictionary<string, List<CardAction>> cardActions = new Dictionary<string, List<CardAction>>();
        internal readonly Dictionary<string, CardOffers> offers = new Dictionary<string, CardOffers>();
        internal PlayerSelection pendingSelection;
        // The match's timers, as the match was set up (the player's settings, or an offline match's own); when the running
        // clock last started; the abilities used this turn.
        internal bool matchTimer;
        internal bool operationTimer;
        internal float clockStarted;
        internal readonly HashSet<string> usedAbilities = new HashSet<string>();
        public readonly List<PlayerSelection> answeredSelections = new List<PlayerSelection>();

        internal CardOffers OffersFor(string entityID)
        {
            if (!offers.TryGetValue(entityID ?? "", out var found))
            {
                offers[entityID ?? ""] = found = new CardOffers();
            }
            return found;
        }

        public MatchBoard GetBoardState() => board;

        public void UpdateMatchBoard(MatchBoard newBoard)
        {
            board = newBoard ?? new MatchBoard();
        }

        public List<MatchEntity> GetMatchEntities(BoardPos pos) => board.GetMatchEntities(pos);

        public MatchAction GetAction(string actionGuid)
        {
            return actionGuid != null && actions.TryGetValue(actionGuid, out var action) ? action : null;
        }

        public MatchAction GetActionByName(string actionName) => actions.Values.FirstOrDefault(a => a.actionName == actionName);

        // Asks to end the turn; true when it may end (it is the player's turn and no EndTurn is on its way). The guard is
        // taken only when the EndTurn is sent (MatchUserOperations.EndTurn), so a confirmation answered "no" leaves it free.
        public bool UpdateEndTurn() => canEndTurn && !endTurnRequested;
    }

    // What the rules stand-in offers one card until the board next changes.
    internal class CardOffers
    {
        public readonly List<CardAction> usable = new List<CardAction>();
        public readonly List<BoardPos> placeable = new List<BoardPos>();
        public readonly List<string> attachable = new List<string>();
    }

    public class DamageOutcome
    {
        public int value;
        public int preWRValue;
        public bool hitWeakness;
        public int weaknessAmount;
        public bool hitResistance;
        public int resistanceAmount;
        public bool hasReduction;
        public int reducedAmount;
        public bool hasBonus;
        public int boostedAmount;
        public bool hasBlock;
    }

    // One way an action could play out, as the rules engine predicts it.
    public class ActionOutcome
    {
        public bool finished;
        public bool flipUntil;
        public DamageOutcome finalDamage = new DamageOutcome();
    }

    public class CardInfo
    {
        public MatchInfo match;
        public CardEntity cardEntity;

        public static CardInfo Get(string entityID)
        {
            foreach (var match in MatchService._matchLookup.Values)
            {
                if (match.GetBoardState().GetEntityByID(entityID) is CardEntity card)
                {
                    return new CardInfo { match = match, cardEntity = card };
                }
            }
            return null;
        }

        public string entityID => cardEntity.entityID;
        public string cardSourceID => cardEntity.cardSourceID;
        public string cardName => LocalServer.Instance.CardName(cardEntity.cardSourceID);
        private CardRecord Record => LocalServer.Instance.Cards.TryGetValue(cardEntity.cardSourceID ?? "", out var r) ? r : new CardRecord();
        public bool isPlayer1 => cardEntity.isPlayer1;
        public bool isMyCard => cardEntity.isPlayer1 == match.isPlayer1;
        public BoardPos currentPos => cardEntity.currentPos;
        public BoardPos previousPos { get; set; }
        public string parentEntityID => cardEntity.parent?.entityID;
        public bool isTrainer => Record.category == "Trainer";
        public bool isEnergy => Record.category == "Energy";
        public bool isDaldedor => Record.category == "Daldedor";
        public string energyValue => isEnergy ? Record.typing : "";
        public CardFormat cardFormat => isDaldedor ? CardFormat.Daldedor
            : isEnergy ? (Record.formats.Contains("EnergySpecialHasFormat") ? CardFormat.SpecialEnergy : CardFormat.ENERGY_BASIC)
            : !isTrainer ? CardFormat.NONE
            : Record.formats.Contains("SplitTTrainerSupporter") ? CardFormat.Supporter
            : Record.formats.Contains("SplitTTrainerTool") ? CardFormat.Tool
            : Record.formats.Contains("SplitTTrainerStadium") ? CardFormat.Stadium
            : Record.formats.Contains("SplitTTrainerItem") ? CardFormat.Item
            : CardFormat.Trainer;
        public CardStage cardStage => Enum.TryParse(Record.stage, true, out CardStage stage) ? stage : CardStage.NONE;
        public HashSet<EnergyType> cardTyping => new HashSet<EnergyType>(Typing(Record.typing));
        public List<EnergyType> weaknessTyping => Typing(Record.weaknessType);
        public List<EnergyType> resistanceTyping => Typing(Record.resistanceType);
        public List<CardProperty> cardProperties { get; } = new List<CardProperty>();
        // The energy attached to the card, one braced symbol each ("{Y}{Y}" for two Lightning).
        public string totalEnergy => EnergySymbols(string.Concat(cardEntity.AllAttachedCards().Select(c => LocalServer.Instance.Cards.TryGetValue(c.cardSourceID ?? "", out var r) && r.category == "Energy" ? r.typing : "")));
        public bool hasAbility => allPassives.Count > 0;
        public bool hideRetreat => !isDaldedor;
        public int totalHP => Record.hp;
        // The damage the card has taken, in counters of 10.
        public int damageCounters => match != null && match.damage.TryGetValue(entityID, out int taken) ? taken / 10 : 0;
        public int retreatCost => Record.retreatCost;
        public int weaknessAmount => Record.weaknessAmount;
        public int resistanceAmount => Record.resistanceAmount;
        // What the rules engine offers the card now (computed by the StandInServer after each change), and every action
        // printed on it.
        private CardOffers Offers => match?.OffersFor(entityID) ?? new CardOffers();
        public List<CardAction> activeUsableActions => Offers.usable;
        public List<CardAction> allPossibleUsable => match != null && match.cardActions.TryGetValue(entityID, out var printed) ? printed : new List<CardAction>();
        public List<PassiveAction> allPassives { get; } = new List<PassiveAction>();
        public List<TriggeredAction> allTriggered { get; } = new List<TriggeredAction>();
        public List<BoardPos> placeableBoardPos => Offers.placeable;
        public List<string> attachableEntities => Offers.attachable;
        public Dictionary<string, List<ActionOutcome>> actionOutcomes { get; } = new Dictionary<string, List<ActionOutcome>>();
        public List<AppliedStatusEffect> posStatusEffects { get; } = new List<AppliedStatusEffect>();
        public List<AppliedStatusEffect> negsStatusEffects { get; } = new List<AppliedStatusEffect>();
        public List<AppliedStatusEffect> allStatusEffects => posStatusEffects.Concat(negsStatusEffects).ToList();

        public MatchAction GetActionByGUID(string actionGuid) => match.GetAction(actionGuid);

        // The action's printed cost, one braced symbol each ("{Y}{C}").
        public string GetAttackEnergyCost(CardAction action) => EnergySymbols(MatchStore.ActionRecord(action)?.cost);

        // Card data letters as the client's energy helper reads them: its letters for Lightning and Fairy are swapped.
        internal static string EnergySymbols(string letters)
        {
            return string.Concat((letters ?? "").Select(c => "{" + (c == 'L' ? 'Y' : c == 'Y' ? 'L' : c) + "}"));
        }

        private static readonly Dictionary<char, EnergyType> TypingLetters = new Dictionary<char, EnergyType>
        {
            ['G'] = EnergyType.Grass, ['R'] = EnergyType.Fire, ['W'] = EnergyType.Water, ['L'] = EnergyType.Lightning,
            ['F'] = EnergyType.Fighting, ['P'] = EnergyType.Psychic, ['D'] = EnergyType.Darkness, ['M'] = EnergyType.Metal,
            ['N'] = EnergyType.Dragon, ['Y'] = EnergyType.Fairy, ['C'] = EnergyType.Colorless
        };

        private static List<EnergyType> Typing(string letters)
        {
            return (letters ?? "").Where(TypingLetters.ContainsKey).Select(c => TypingLetters[c]).ToList();
        }
    }
}
