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

        // Asks to end the turn; true when the request is taken (it is the player's turn and not already asked).
        public bool UpdateEndTurn()
        {
            if (!canEndTurn || endTurnRequested)
            {
                return false;
            }
            endTurnRequested = true;
            return true;
        }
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
        // The energy attached to the card, as a cost string ("LLF").
        public string totalEnergy => string.Concat(cardEntity.AllAttachedCards().Select(c => LocalServer.Instance.Cards.TryGetValue(c.cardSourceID ?? "", out var r) && r.category == "Energy" ? r.typing : ""));
        public bool hasAbility => allPassives.Count > 0;
        public bool hideRetreat => !isDaldedor;
        public int totalHP => Record.hp;
        // The stand-in's rules engine deals no damage.
        public int damageCounters => 0;
        public int retreatCost => Record.retreatCost;
        public int weaknessAmount => Record.weaknessAmount;
        public int resistanceAmount => Record.resistanceAmount;
        // What the rules engine would offer for the card; the stand-in's engine offers nothing.
        public List<CardAction> activeUsableActions { get; } = new List<CardAction>();
        public List<CardAction> allPossibleUsable { get; } = new List<CardAction>();
        public List<PassiveAction> allPassives { get; } = new List<PassiveAction>();
        public List<TriggeredAction> allTriggered { get; } = new List<TriggeredAction>();
        public List<BoardPos> placeableBoardPos { get; } = new List<BoardPos>();
        public List<string> attachableEntities { get; } = new List<string>();
        public Dictionary<string, List<ActionOutcome>> actionOutcomes { get; } = new Dictionary<string, List<ActionOutcome>>();
        public List<AppliedStatusEffect> posStatusEffects { get; } = new List<AppliedStatusEffect>();
        public List<AppliedStatusEffect> negsStatusEffects { get; } = new List<AppliedStatusEffect>();
        public List<AppliedStatusEffect> allStatusEffects => posStatusEffects.Concat(negsStatusEffects).ToList();

        public MatchAction GetActionByGUID(string actionGuid) => match.GetAction(actionGuid);

        // The cost the rules engine would set for the action; the stand-in's engine sets none.
        public string GetAttackEnergyCost(CardAction action) => "";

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
