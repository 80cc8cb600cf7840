// Stand-in for the match rules library: the board changes (modifications and their deltas) an operation carries.
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public class ActionModificationData
    {
    }

    public class ActionModification
    {
        public string actionGUID;
        public string actionOriginEntityID;
        public BoardPos actionOriginBoardPos;
        public int actionOriginIndex;
        public string subActionProcessID;
        public List<string> updatedEntityIDs = new List<string>();
        public ActionModificationData actionModificationData;
    }

    public class MoveCardsModification : ActionModification
    {
        public class MoveCardDelta
        {
            public CardAddress fromCardAddress;
            public CardAddress toCardAddress;
            public bool isRevealed;
        }

        public List<MoveCardDelta> moveCardDeltas = new List<MoveCardDelta>();
        public bool revealToP1;
        public bool revealToP2;

        public void AddMoveCard(CardEntity card, BoardPos fromPos, BoardPos toPos, string parentEntityID = null, int fromIndex = 0, int toIndex = 0)
        {
            moveCardDeltas.Add(new MoveCardDelta
            {
                fromCardAddress = new CardAddress(card.entityID, fromPos, fromIndex, card.parent?.entityID),
                toCardAddress = new CardAddress(card.entityID, toPos, toIndex, parentEntityID),
                isRevealed = revealToP1 || revealToP2
            });
        }
    }

    public class AttachCardsModification : ActionModification
    {
        public class AttachCardDelta
        {
            public CardAddress fromCardAddress;
            public CardAddress toCardAddress;
        }

        public List<AttachCardDelta> attachCardDeltas = new List<AttachCardDelta>();
        public bool combineCards;

        public void AddAttachedCard(CardEntity attached, CardEntity card, BoardPos new_pos)
        {
            attachCardDeltas.Add(new AttachCardDelta
            {
                fromCardAddress = new CardAddress(attached.entityID, attached.currentPos, attached.index, attached.parent?.entityID),
                toCardAddress = new CardAddress(attached.entityID, new_pos, card.index, card.entityID)
            });
        }
    }

    public class SwapCardsModification : ActionModification
    {
        public class SwapCardDelta
        {
            public CardAddress fromCardAddress;
            public CardAddress toCardAddress;
        }

        public List<SwapCardDelta> swapCardDeltas = new List<SwapCardDelta>();
        public bool keepCardsHidden;
        public bool swapAttachments;
    }

    public class EvolveModification : ActionModification
    {
        public class EvolveCardDelta
        {
            public CardAddress evolvingCardAddress;
            public CardAddress evolvedCardFromAddress;
            public bool devolve;
            public List<CardAddress> removedCards = new List<CardAddress>();
        }

        public List<EvolveCardDelta> EvolveCardDeltas = new List<EvolveCardDelta>();
    }

    public class ApplyDamageModification : ActionModification
    {
        public class AppliedDamageDelta
        {
            public CardAddress cardAddress;
            public int damageAmount;
            public int finalDamageAmount;
            public bool applyEffects;
            public bool hitWeakness;
            public bool hitResistance;
            public ActionVFX specialVisualEffect;
        }

        public List<AppliedDamageDelta> appliedDamageDeltas = new List<AppliedDamageDelta>();
        public ActionType actionType;
        public bool isFinal;
    }

    public class HealModification : ActionModification
    {
        public class HealDelta
        {
            public CardAddress cardAddress;
            public int healAmount;
            public int resultingDC;
        }

        public List<HealDelta> appliedHealDeltas = new List<HealDelta>();
    }

    public class KnockOutModification : ActionModification
    {
        public class KnockOutDelta
        {
            public CardAddress cardAddress;
        }

        public List<KnockOutDelta> knockOutDeltas = new List<KnockOutDelta>();
    }

    public class MoveDCModification : ActionModification
    {
        public class ModifiedDCEntity
        {
            public CardAddress cardAddress;
            public int previousDC;
            public int newDC;
        }

        public List<ModifiedDCEntity> modifiedDCEntities = new List<ModifiedDCEntity>();
    }

    public class ApplyStatusEffectModification : ActionModification
    {
        public class ApplyStatusEffectDelta
        {
            public CardAddress cardAddress;
            public AppliedStatusEffect appliedStatusEffect;
        }

        public List<ApplyStatusEffectDelta> applyStatusEffectDeltas = new List<ApplyStatusEffectDelta>();
    }

    public class RemoveStatusEffectModification : ActionModification
    {
        public class RemoveStatusEffectDelta
        {
            public CardAddress cardAddress;
            public StatusEffectKey statusEffectClass;
            public int statusEffectEnumType;
            public StatusEffectApplicationType originActionType;
        }

        public List<RemoveStatusEffectDelta> RemoveStatusEffectDeltas = new List<RemoveStatusEffectDelta>();
    }

    public class CoinFlipModification : ActionModification
    {
        public string flipResults = "";
        public bool flipUntil;
        public int headsCount;
        public bool stayOpen;
        public bool useP1Coin;
        public string uiMessageOverride;
    }

    public class CreateTriggerModification : ActionModification
    {
    }

    public class CreateUITriggerModification : ActionModification
    {
        public class UITriggerDelta
        {
            public ClientTrigger triggerKey;
            public string body;
            public int value;
        }

        public UITriggerDelta uiTriggerDelta = new UITriggerDelta();
        public List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
        public bool revealToP1;
        public bool revealToP2;
    }

    public class EndGameModification : ActionModification
    {
        public class PlayerEndGameStats
        {
            public int damageDealt;
            public int coinFlipsWon;
            public string mvpCardSourceID;
        }

        public int winner;
        public string gameEndReason;
        public PlayerEndGameStats player1Stats;
        public PlayerEndGameStats player2Stats;

        public string GetGameEndReasonLocID(bool isPlayer1)
        {
            bool won = winner == (isPlayer1 ? PlayerValues.PLAYER_1_ID : PlayerValues.PLAYER_2_ID);
            return "match_end_" + (string.IsNullOrEmpty(gameEndReason) ? "default" : gameEndReason) + (won ? "_win" : "_loss");
        }
    }

    public class ShuffleCardsModification : ActionModification
    {
        public BoardPos shuffledPos;
        public List<CardAddress> entitiesShuffled = new List<CardAddress>();
        public List<int> excludedPositions = new List<int>();
        public bool shuffleBeforeMovement;
    }

    public class UpdateDurationModification : ActionModification
    {
    }

    public class SetMetaDataModification : ActionModification
    {
        public class SetMetaDataDelta
        {
            public MetaDataKey metaDataKey;
            public object value;
        }

        public List<SetMetaDataDelta> setMetaDataDeltas = new List<SetMetaDataDelta>();
    }

    public class RevealCardsModification : ActionModification
    {
        public class RevealCardDelta
        {
            public CardAddress cardAddress;
        }

        public class RevealCardsModData : ActionModificationData
        {
            public List<RevealCardDelta> revealedCardsDelta = new List<RevealCardDelta>();
            public bool revealToP1;
            public bool revealToP2;
        }

        public class MatchRevealGroup
        {
            public List<string> HighlightedCardEntities = new List<string>();
        }

        public class MatchingRevealCardsModData : ActionModificationData
        {
            public List<MatchRevealGroup> revealGroups = new List<MatchRevealGroup>();
        }

        public RevealCards.RevealType revealType;
    }

    public static class RevealCards
    {
        public enum RevealType
        {
            MulliganReveal,
            RevealToPlayer,
            RevealForPoke,
            RevealBoardCard,
            VariableEffectReveal,
            MultiRevealPrize
        }
    }
}
