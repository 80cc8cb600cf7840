// Stand-in for the match rules library: the selection requests a player answers during a match.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public class VariableSelectionSettings
    {
        public enum SelectionMethod
        {
            NONE = 0,
            AnySelection, GRID = AnySelection,
            PileSelection, SPOT = PileSelection,
            SelectableHand, HAND = SelectableHand, FROM_HAND = SelectableHand,
            BoardSelection, FIELD = BoardSelection, FROM_ALL_BATTLEFIELD = BoardSelection,
            AttachedSelection, ATTACHED = AttachedSelection,
            AttachedBoardSelection, ATTACHED_BOARD = AttachedBoardSelection,
            EnergyTransfer,
            TextSelection, BINARY = TextSelection,
            CoinFlip, COIN_FLIP = CoinFlip, ARBITRARY_SELECTION = CoinFlip,
            DamageAllocation, DAMAGE_REPARENT = DamageAllocation, DAMAGE_COUNTERS = DamageAllocation, Counter = DamageAllocation, REPARENT_BATTLE_MENU = DamageAllocation,
            PrizeSelection, PRIZE_CARD_SELECTION = PrizeSelection,
            NumberSelection, MULLIGAN_SELECTION = NumberSelection, INFINITE_SCROLL = NumberSelection,
            OptionalActionSelection, PLAYER_ACTION_SELECTION = OptionalActionSelection,
            PromoteNewActive, ACTIVE_DROP = PromoteNewActive,
            prevActions
        }

        public SelectionMethod selectionMethod;
        public string plLocID;
        public bool ignoreOpponentMessaging;
    }

    public class EntitySelectionSettings : VariableSelectionSettings
    {
        public bool exclusiveGroupings;
        public bool allowReselect;
        public bool keepHidden;
        public bool revealOnly;
    }

    public class VariableSelection
    {
        public VariableSelectionSettings variableSelectionSettings = new VariableSelectionSettings();
        public List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
        public List<string> overrideCardFocus = new List<string>();

        public VariableSelectionSettings.SelectionMethod selectionMethod => variableSelectionSettings.selectionMethod;
    }

    public class EntityOption
    {
        public string entityID;
        public string parentEntityID;
        public string uniqueData;
        public CardAddress cardAddress;
    }

    public class SelectionGroup
    {
        public List<EntityOption> validOptions = new List<EntityOption>();
        public List<CardAddress> selectedOptions = new List<CardAddress>();
        public List<CardAddress> blockedOptions = new List<CardAddress>();
        public List<int> allowedSelectionAmounts = new List<int>();
        public int minAmount;
        public int maxAmount;
        /// <summary>The energy cost the group's selection pays (or gains), in cost-string form; empty when none.</summary>
        public string energyValue;
        public bool energyGain;
        /// <summary>The kind of card the group holds, used to label the group.</summary>
        public CardFormat groupingFormat;

        public List<string> SelectedOptionIDs => selectedOptions.Select(o => o.entityID).ToList();
        public bool allCardsAreP1 => AllCardsIn(BoardPos.P1Deck, BoardPos.P1Hand, BoardPos.P1FocusA, BoardPos.P1Bench, BoardPos.P1Discard, BoardPos.P1Prize, BoardPos.P1LostZone);
        public bool allCardsAreP2 => AllCardsIn(BoardPos.P2Deck, BoardPos.P2Hand, BoardPos.P2FocusA, BoardPos.P2Bench, BoardPos.P2Discard, BoardPos.P2Prize, BoardPos.P2LostZone);

        bool AllCardsIn(params BoardPos[] side) => validOptions.Count > 0 && validOptions.All(o => o.cardAddress != null && side.Contains(o.cardAddress.pos));

        public void AddToSelectedOptionsByEntityID(string entityID)
        {
            EntityOption option = validOptions.FirstOrDefault(o => o.entityID == entityID);
            if (option != null && !selectedOptions.Any(a => a.entityID == entityID))
                selectedOptions.Add(option.cardAddress ?? new CardAddress(option.entityID, BoardPos.None, 0, option.parentEntityID));
        }
    }

    public class EntitySelection : VariableSelection
    {
        public List<SelectionGroup> selectionGroups = new List<SelectionGroup>();
        public int totalMinAmount;
        public int totalMaxAmount;
        public bool showAllOptionsByDefault;
        public bool returnToSource;
        public bool rightToLeftPlacement;

        public new EntitySelectionSettings variableSelectionSettings
        {
            get => base.variableSelectionSettings as EntitySelectionSettings;
            set => base.variableSelectionSettings = value;
        }

        public EntitySelection()
        {
            base.variableSelectionSettings = new EntitySelectionSettings();
        }

        public List<CardAddress> allOptions = new List<CardAddress>();
        public List<EntityOption> allValidOptions => selectionGroups.SelectMany(g => g.validOptions).ToList();
        public List<string> AllOptionIDs => allOptions.Select(o => o.entityID).ToList();
        public List<string> AllValidOptionIDs => allValidOptions.Select(o => o.entityID).ToList();

        public bool Validate()
        {
            int total = selectionGroups.Sum(g => g.selectedOptions.Count);
            if (total < totalMinAmount || total > totalMaxAmount)
                return false;
            foreach (SelectionGroup g in selectionGroups)
            {
                int n = g.selectedOptions.Count;
                if (g.allowedSelectionAmounts.Count > 0 ? !g.allowedSelectionAmounts.Contains(n) : n < g.minAmount || n > g.maxAmount)
                    return false;
            }
            return true;
        }
    }

    public class ReparentOption
    {
        public string entityID;
        public string parentEntityID;
        public string newParentEntityID;
        public bool wasReparented;
    }

    public class ReparentSelection : VariableSelection
    {
        public List<ReparentOption> reparentOptions = new List<ReparentOption>();
        public List<string> fromParents = new List<string>();
        public List<string> toParents = new List<string>();
        public bool unlimitedReparent;
        public bool autoComplete;
        public int minReparentedOptions;
        public int maxReparentedOptions;
        public int maxRecvPerTarget;
        public int maxSentPerParent;
        public int maxTargets;
        public int maxSelectionParents;
        public AttachType attachType;
    }

    public class DamageSelectionFrom
    {
        public string entityID;
    }

    public class DamageSelectionTo
    {
        public string entityID;
    }

    public class DamageSelectionFinal
    {
        public string entityID;
        public int currentDamageCounters;
        public int newDamageCounters;
    }

    public class DamageSelection : VariableSelection
    {
        public List<DamageSelectionFrom> fromDamageSelections = new List<DamageSelectionFrom>();
        public List<DamageSelectionTo> toDamageSelections = new List<DamageSelectionTo>();
        public List<DamageSelectionFinal> finalDamageSelections = new List<DamageSelectionFinal>();
        public bool isUnlimited;
        public int minMovableDamageTotal;
        public int maxMovableDamageTotal;
        public int minSendDamageSingle;
        public int maxSendDamageSingle;
        public int minRecvDamageSingle;
        public int maxRecvDamageSingle;
        public int minSourceSelectionCount;
        public int maxSourceSelectionCount;
        public int minTargetSelectionCount;
        public int maxTargetSelectionCount;
        public int minDamageIncrement;
        public int maxDamageIncrement;
    }

    public class TextSelection : VariableSelection
    {
        public enum SelectionType
        {
            ENERGY_TYPE,
            ROCK_PAPER_SCISSORS
        }

        public SelectionType selectionType;
        public List<string> options = new List<string>();
        public int selectedIndex = -1;
    }

    public class ActionSelection : VariableSelection
    {
        public enum EnergyFillDisplayMode
        {
            None = 0,
            ActionOwner,
            AttackOwner
        }

        public EnergyFillDisplayMode energyFillDisplayMode;
        public List<MatchAction> options = new List<MatchAction>();
        public int selectedIndex = -1;
    }

    public class PlayerSelection
    {
        public string selectionID;
        public VariableSelection variableSelection;
        public string originCardEntityID;
        public BoardPos originCardBoardPos;
        public int originCardPositionIndex;
        public string originActionRefID;
        public bool KeepOpenThroughFlaggedInterrupts;
    }

    public class OpponentSelectionInfo
    {
        public string originActionRefID;
        public VariableSelectionSettings.SelectionMethod selectionMethod;
        public VariableSelectionSettings variableSelectionSettings = new VariableSelectionSettings();
        public List<BoardPos> allValidBoardPos = new List<BoardPos>();
    }
}
