/*
 * Collects the match's sound hooks and picks energy-specific sounds from two dictionaries edited
 * in the inspector. Attack sounds are chosen by energy type and size, falling back to the smallest
 * assigned size. Jumbotron sounds are chosen by energy type and length, with no fallback.
 * Persistent and reduced jumbotron sounds are tracked as a single current loop: it is stopped
 * before a new one starts, can be sent into its outro, and is stopped when the collection is
 * destroyed, while pulses play on top without being tracked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LANNOLIX;
using LANNOLIX.Audio.API;
using LANNOLIX.Collections.Reorderable;
using UnityEngine;

public class MatchAudioCollection : RainierAudioCollection
{
    public static MatchAudioCollection _instance;

    public AudioControlHook shuffleAudio1;
    public AudioControlHook shuffleAudio2;
    public AudioControlHook deckToHandAudio;
    public AudioControlHook cardsToPrizePile1;
    public AudioControlHook cardsToPrizePile2;
    public AudioControlHook setupPhaseAudio;
    public AudioControlHook menuPopInAudio;
    public AudioControlHook flipCardAudio;
    public AudioControlHook placeCardAudio1;
    public AudioControlHook placeCardAudio2;
    public AudioControlHook defaultButtonAudio;
    public AudioControlHook cardFromHandAudio;
    public AudioControlHook defeatAudio;
    public AudioControlHook victoryAudio;
    public AudioControlHook cardHandFilterButton;
    public AudioControlHook cardPullFromHandCancel;
    public AudioControlHook cardPlaceBench;
    public AudioControlHook attachDamageCounter;
    public AudioControlHook attatchTool;
    public AudioControlHook coinFlipMetal;
    public AudioControlHook coinFlipPlastic;
    public AudioControlHook cardDrawnFromDeck;
    public AudioControlHook cardPlaceActive;
    public AudioControlHook cardReveal;
    public AudioControlHook cardDiscardWhoosh;
    public AudioControlHook cardDiscardDeposit;
    public AudioControlHook cardDiscardFinished;
    public AudioControlHook cardBigCardViewIn;
    public AudioControlHook cardBigCardViewOut;
    public AudioControlHook cardAttachEnergy;
    public AudioControlHook cardOpponentAttachEnergy;
    public AudioControlHook attackButtonClick;
    public AudioControlHook endTurn;
    public AudioControlHook healCard;
    public AudioControlHook evolveCard;
    public AudioControlHook knockedOut;
    public AudioControlHook coinFlipWin;
    public AudioControlHook coinFlipLoss;
    public AudioControlHook yourTurnPrompt;
    public AudioControlHook opponentTurnPrompt;
    public AudioControlHook cardSlotDrop;
    public AudioControlHook attackCardView;
    public AudioControlHook chooseFirstOrSecond;
    public AudioControlHook cardMovement;
    public AudioControlHook prizeCardConfetti;
    public AudioControlHook marneSpecial;
    public AudioControlHook VUnion;
    public AudioControlHook cantDraw;
    public AudioControlHook deckSearchHandToSlot;
    public AudioControlHook opponentDeckToHand;
    public AudioControlHook opponentPendingToDiscard;
    public AudioControlHook playerPendingToDiscard;
    public AudioControlHook opponentPlacingActive;
    public AudioControlHook opponentPlacingBench;
    public AudioControlHook playerPlacesActiveOpening;
    public AudioControlHook toolToBench;
    public AudioControlHook trainerToBoard;
    public AudioControlHook suddenDeathStinger;
    public AudioControlHook drawFromDeck;
    public AudioControlHook placeInHand;
    public AudioControlHook drawFromDeckMulti;
    public AudioControlHook placeInHandMulti;
    public AudioControlHook cardsNoMatch;
    public AudioControlHook cardsMatch;

    /// <summary>
    /// Maps each special condition tag to one hook, edited as a reorderable list in the inspector.
    /// </summary>
    [SerializeField]
    [Reorderable()]
    public StatusConditionSfxMap statusEffectSfx;

    /// <summary>
    /// Per energy type, the set of attack and jumbotron hooks that PlayAttackSfx and
    /// PlayEnergyBasedJumbotronSFX look up.
    /// </summary>
    [SerializeField]
    [Reorderable()]
    private SfxByEnergyType energySfx;

    /// <summary>
    /// The one persistent or reduced jumbotron sound currently tracked, or null; pulses are never
    /// stored here.
    /// </summary>
    private AudioControlHook currentEnergyBasedJumbotronSFX;

    public static MatchAudioCollection instance
    {
        get {
            return _instance;
        }
    }

    public override void AfterStart()
    {
        _instance = this;
    }
    /// <summary>
    /// Coroutine for StartCoroutine; it waits in scaled time because it uses WaitForSeconds, then
    /// plays through the base collection's Play.
    /// </summary>
    public IEnumerator PlaySFXWithDelay(AudioControlHook sfx, float delay)
    {
        yield return new WaitForSeconds(delay);

        Play(sfx);
    }

    /// <summary>
    /// Plays nothing when the energy type has no entry or its EnergySfx has no hook assigned at
    /// all.
    /// </summary>
    public void PlayAttackSfx(EnergyType eType, AttackSizeType size)
    {
        EnergySfx sfx;
        if(energySfx.TryGetValue(eType, out sfx))
        {
            AudioControlHook audioControlHook = sfx.GetAttackSfxForSize(size);
            if (audioControlHook)
            {
                Play(audioControlHook);
            }
        }
    }

    public void PlayEnergyBasedJumbotronSFX(EnergyType eType, EnergyBoardEffectLength eLength)
    {
        EnergySfx sfx;
        if (energySfx.TryGetValue(eType, out sfx))
        {
            AudioControlHook audioControlHook = sfx.GetJumbotronSFXByLength(eLength);
            if (audioControlHook)
            {
                // Lengths other than Pulse replace the tracked loop: with a Persistent fire sound
                // tracked, a Reduced water request stops fire and tracks water, while a Pulse
                // request plays over fire and leaves it tracked.
                if (!eLength.Equals(EnergyBoardEffectLength.Pulse))
                {
                    StopEnergyBasedJumbotronSFX();
                    currentEnergyBasedJumbotronSFX = audioControlHook;
                }
                Play(audioControlHook);
            }
        }
    }

    /// <summary>
    /// AudioControlHook.Stop releases the event instance, so a later Play of the same hook creates
    /// a new one; clearing the field makes repeated calls do nothing.
    /// </summary>
    public void StopEnergyBasedJumbotronSFX()
    {
        if (currentEnergyBasedJumbotronSFX)
        {
            currentEnergyBasedJumbotronSFX.Stop();
            currentEnergyBasedJumbotronSFX = null;
        }
    }

    /// <summary>
    /// Fires the tracked sound's cue so it moves from its loop into the outro; the hook does this
    /// only while it holds a created event instance.
    /// </summary>
    public void TransitionOutroJumbotronSFX()
    {
        currentEnergyBasedJumbotronSFX.TriggerOutroFromLoop();
    }

    /// <summary>
    /// Stops the tracked loop before the base teardown runs.
    /// </summary>
    protected override void OnDestroy()
    {
        StopEnergyBasedJumbotronSFX();
        base.OnDestroy();
    }
}

[Serializable]
public class SfxByEnergyType : ReorderableDictionary<EnergyType, EnergySfx, SfxByEnergyType.Kvp>
{
    [Serializable]
    public class Kvp : BKvp { }

    /// <summary>
    /// Proposes the next enum value for a colliding key, so underlying value 2 becomes 3; the
    /// returned key is not checked here for a further collision.
    /// </summary>
    public override EnergyType GetUniqueKey(EnergyType duplicateKey)
    {
        return (EnergyType)(duplicateKey + 1);
    }
}

/// <summary>
/// Six optional hooks for one energy type: three attack sizes and three jumbotron lengths.
/// </summary>
[Serializable]
public class EnergySfx
{
    [SerializeField]
    AudioControlHook small;

    [SerializeField]
    AudioControlHook medium;

    [SerializeField]
    AudioControlHook large;

    [SerializeField]
    AudioControlHook jumbotronPersistent;

    [SerializeField]
    AudioControlHook jumbotronReduced;

    [SerializeField]
    AudioControlHook jumbotronPulse;

    public AudioControlHook GetAttackSfxForSize(AttackSizeType size)
    {
        AudioControlHook audioControlHook = null;
        switch (size)
        {
            case AttackSizeType.Small:
                audioControlHook = small;
                break;
            case AttackSizeType.Medium:
                audioControlHook = medium;
                break;
            case AttackSizeType.Large:
                audioControlHook = large;
                break;
        }

        // Falls back when the requested size is unassigned or matches no case: with only medium
        // set, a Large request returns medium.
        if (!audioControlHook)
        {
            audioControlHook = GetSmallestAvailableSound();
        }

        return audioControlHook;
    }

    /// <summary>
    /// Returns null for an unassigned length or an unmatched value; callers check the result before
    /// playing.
    /// </summary>
    public AudioControlHook GetJumbotronSFXByLength(EnergyBoardEffectLength length)
    {
        AudioControlHook audioControlHook = null;
        switch (length)
        {
            case EnergyBoardEffectLength.Persistent:
                audioControlHook = jumbotronPersistent;
                break;
            case EnergyBoardEffectLength.Reduced:
                audioControlHook = jumbotronReduced;
                break;
            case EnergyBoardEffectLength.Pulse:
                audioControlHook = jumbotronPulse;
                break;
        }

        return audioControlHook;
    }

    /// <summary>
    /// Checks small, then medium, then large, and returns large even when it is null, so the result
    /// is null only if all three are unassigned.
    /// </summary>
    AudioControlHook GetSmallestAvailableSound()
    {
        if (small)
        {
            return small;
        }
        else if (medium)
        {
            return medium;
        }
        else
        {
            return large;
        }
    }
}

[Serializable]
public class StatusConditionSfxMap : ReorderableDictionary<MatchLogic.SpecialConditionEffect.EffectTag, AudioControlHook, StatusConditionSfxMap.Kvp>
{
    [Serializable] public class Kvp : BKvp { }

    /// <summary>
    /// Same next-value rule as SfxByEnergyType, applied to condition tags.
    /// </summary>
    public override MatchLogic.SpecialConditionEffect.EffectTag GetUniqueKey(MatchLogic.SpecialConditionEffect.EffectTag duplicateKey)
    {
        return (MatchLogic.SpecialConditionEffect.EffectTag)(duplicateKey + 1);
    }
}
