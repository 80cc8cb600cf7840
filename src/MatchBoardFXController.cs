/*
 * Owns every center-board effect instance and decides when each is shown, overlapped and
 * despawned. PlayCenterBoardEffect spawns a prefab through the injected callback and routes it by
 * its BoardFXMode into one of four slots: the current persistent pair, the incoming persistent
 * pair shared by overlaps and reduced effects, the one-shot pair (also used by pulses), and the
 * dissolve object. Timed transitions run as coroutines on the injected runner. Each coroutine
 * handle field is non-null only while that coroutine runs, and the Force methods and ClearBoard
 * use those handles to end work early. ClearBoard is the common end point: it despawns every slot,
 * stops every coroutine and resets the tracked energy types.
 */
using System;
using System.Collections;
using LANNOLIX.Coroutines;
using UnityEngine;

public class MatchBoardFXController : IBoardFXController
{
    /// <summary>
    /// Masks and dissolve instances are parented under the mask holder; main, persistent and pulse
    /// instances go under the main holder.
    /// </summary>
    private readonly Transform _renderFXMaskHolder;
    private readonly Transform _renderFXMainHolder;
    private readonly IUnmanagedCoroutineRunner _anywhereCoroutine;
    private readonly ILogger _logger;
    /// <summary>
    /// Spawn returns the BoardFXSettings of a new instance or null, and despawn releases an
    /// instance. Every call to _onDespawn on a slot field is followed by clearing or replacing that
    /// field.
    /// </summary>
    private readonly Func<Transform, BoardFXSettings> _onSpawn;
    private readonly Action<BoardFXSettings> _onDespawn;
    
    /// <summary>
    /// The current pair stays on the board with no timer until it is replaced by an overlap,
    /// dissolved or cleared.
    /// </summary>
    private BoardFXSettings _currentPersistentFXObject;
    private BoardFXSettings _currentPersistentMaskFXObject;
    /// <summary>
    /// Holds the incoming persistent pair while it overlaps the current one; reduced effects also
    /// live in these two fields.
    /// </summary>
    private BoardFXSettings _newPersistentFXObject;
    private BoardFXSettings _newPersistentMaskFXObject;
    private BoardFXSettings _oneshotFXObject;
    private BoardFXSettings _oneshotMaskFXObject;
    private BoardFXSettings _dissolveFXObject;
    /// <summary>
    /// Each handle is set back to null when its coroutine finishes or is stopped, which is how the
    /// rest of the class tests whether that phase is running.
    /// </summary>
    private Coroutine _persistentBoardCoroutine;
    private Coroutine _oneshotBoardCoroutine;
    private Coroutine _reducedBoardEffectCoroutine;
    private Coroutine _dissolveBoardCoroutine;
    private Coroutine _queueBoardCoroutine;
    /// <summary>
    /// Incremented by ClearBoard, so queued plays that captured an older value give up.
    /// </summary>
    private int _queueGeneration;
    /// <summary>
    /// Set by persistent and reduced loads; the local and opponent fields record the last type each
    /// side played, pulses included.
    /// </summary>
    private EnergyType _currentEnergyType;
    private EnergyType _localEnergyType;
    private EnergyType _opponentEnergyType;
    
    public MatchBoardFXController(Transform renderFXMainHolder, Transform renderFXMaskHolder, Func<Transform, BoardFXSettings> onSpawn, Action<BoardFXSettings> onDespawn, IUnmanagedCoroutineRunner anywhereCoroutine, ILogger logger)
    {
        _renderFXMainHolder = renderFXMainHolder;
        _renderFXMaskHolder = renderFXMaskHolder;
        _onSpawn = onSpawn;
        _onDespawn = onDespawn;
        _anywhereCoroutine = anywhereCoroutine;
        _logger = logger;
    }

    /// <summary>
    /// Spawns the main prefab first and reads its FxMode to choose the path; the mask prefab is
    /// spawned only for modes that use one. Only the ReducedPersistent path uses dissolveEffect.
    /// </summary>
    public void PlayCenterBoardEffect(Transform mainEffect, Transform mask, bool localPlayer, EnergyType energyType = EnergyType.Energy, Transform dissolveEffect = null)
    {
        if (!mainEffect)
        {
            _logger?.LogError(RainierLogType.INTERACTIONS.ToString(), "Unable to play Board effect because main effect is null");
            return;
        }
    
        BoardFXSettings mainFXObject = _onSpawn(mainEffect);
        // Unity's overloaded bool test is false for null or destroyed objects, so a prefab lacking
        // BoardFXSettings stops here.
        if (!mainFXObject)
        {
            _logger?.LogError(RainierLogType.INTERACTIONS.ToString(), "Unable to play Board effect because BoardFXSettings are not attached to main effect");
            return;
        }

        // Dissolve and Pulse are routed before the mask check because neither uses a mask.
        if (mainFXObject.FxMode == BoardFXSettings.BoardFXMode.Dissolve)
        {
            LoadDissolvePersistentEffect(mainFXObject, localPlayer);
            return;
        }
        
        if (mainFXObject.FxMode == BoardFXSettings.BoardFXMode.Pulse)
        {
            LoadPulseOneshotBoardFX(mainFXObject, localPlayer, energyType);
            return;
        }
        
        if (!mask)
        {
            _logger?.LogError(RainierLogType.INTERACTIONS.ToString(), "Unable to play Board effect because mask is null");
            return;
        }
        
        BoardFXSettings maskFXObject = _onSpawn(mask);
        if (!maskFXObject)
        {
            _logger?.LogError(RainierLogType.INTERACTIONS.ToString(), "Unable to play Board effect because BoardFXSettings are not attached to mask");
            return;
        }
        
        if (mainFXObject.FxMode == BoardFXSettings.BoardFXMode.Persistent)
        {
            LoadPersistentBoardFX(mainFXObject, maskFXObject, localPlayer, energyType);
            return;
        }
        
        if (mainFXObject.FxMode == BoardFXSettings.BoardFXMode.ReducedPersistent)
        {
            LoadReducedPersistentBoardFX(mainFXObject, maskFXObject, localPlayer, energyType, dissolveEffect);
            return;
        }

        if (mainFXObject.FxMode == BoardFXSettings.BoardFXMode.OneShot)
        {
            LoadOneshotBoardFX(mainFXObject, maskFXObject, localPlayer);
            return;
        }
    }

    /// <summary>
    /// Waits until no one-shot and no persistent overlap is running. A second call replaces the
    /// stored handle, and ClearBoard still cancels every queued play that has not started.
    /// </summary>
    public void QueueCenterBoardEffect(Transform mainEffect, Transform mask, bool localPlayer, EnergyType energyType = EnergyType.Energy)
    {
        _queueBoardCoroutine = _anywhereCoroutine.StartCoroutine(WaitToPlayCenterBoardEffect(mainEffect, mask, localPlayer, energyType));
    }

    private IEnumerator WaitToPlayCenterBoardEffect(Transform mainEffect, Transform mask, bool localPlayer, EnergyType energyType)
    {
        // The generation is captured before waiting so that a ClearBoard during the wait can be
        // detected. The loop below then polls each step until neither the one-shot nor the overlap
        // coroutine handle is set.
        int generation = _queueGeneration;
        while (_oneshotBoardCoroutine != null || _persistentBoardCoroutine != null) yield return null;
        // A changed generation means ClearBoard ran during the wait, so the queued effect is
        // dropped rather than played on the cleared board.
        if (generation != _queueGeneration) yield break;
        PlayCenterBoardEffect(mainEffect, mask, localPlayer, energyType);
        _queueBoardCoroutine = null;
    }

    /// <summary>
    /// Loads a new Center Board 3d Effect.
    /// </summary>
    /// <param name="mainEffect"> Main 3D Effect Instance. </param>
    /// <param name="mask"> Mask 3D Effect Instance. </param>
    /// <param name="localPlayer"> Defines if effect will be rotate to Opponent player or not. </param>
    /// <param name="energyType"> Defines the color of the effect. </param>
    public void LoadPersistentBoardFX(BoardFXSettings mainEffect, BoardFXSettings mask, bool localPlayer, EnergyType energyType = EnergyType.Energy)
    {
        // Both slots being filled means an overlap is still in progress. Forcing it despawns the
        // old current pair and promotes the incoming one. For example, with A current and B
        // overlapping, loading C despawns A, makes B current, and C then overlaps B.
        if (_newPersistentFXObject && _currentPersistentFXObject)
        {
            ForceCenterBoardComplete();
        }
    
        // When a persistent pair is already shown, the new pair overlaps it on a timer; when none
        // is shown, it becomes current at once with no timer.
        if (_currentPersistentFXObject)
        {
            SetNewPersistentBoardFX(mainEffect, mask, localPlayer);
        }
        else
        {
            SetCurrentPersistentBoardFX(mainEffect, mask, localPlayer);
        }

        _currentEnergyType = energyType;
        SetPlayerEnergyType(energyType, localPlayer);
        PlayBoardEffectFullSFX(_currentEnergyType);
    }

    public void LoadReducedPersistentBoardFX(BoardFXSettings mainEffect, BoardFXSettings mask,  bool localPlayer, EnergyType energyType = EnergyType.Energy, Transform dissolve = null)
    {
        PlayReducedBoardFX(mainEffect, mask, localPlayer, dissolve);
        _currentEnergyType = energyType;
        SetPlayerEnergyType(energyType, localPlayer);
        PlayBoardEffectReducedSFX(_currentEnergyType);
    }
    
    /// <summary>
    /// Used to set the current FX when no FX is currently playing
    /// </summary>
    /// <param name="mainEffect">Main 3D Effect Instance.</param>
    /// <param name="mask">Mask 3D Effect Instance.</param>
    /// <param name="localPlayer">Defines if effect will be rotate to Opponent player or not.</param>
    private void SetCurrentPersistentBoardFX(BoardFXSettings mainEffect, BoardFXSettings mask, bool localPlayer)
    {
        mainEffect.SetParentAndRotation(_renderFXMainHolder, localPlayer);
        mask.SetParentAndRotation(_renderFXMaskHolder,localPlayer);
        _currentPersistentFXObject = mainEffect;
        _currentPersistentMaskFXObject = mask;
        // The incoming pair takes the true renderer order; OnPersistentBoardStart sets the
        // outgoing pair to false when an overlap begins.
        _currentPersistentFXObject.UpdateRendererOrder(true);
        _currentPersistentMaskFXObject.UpdateRendererOrder(true);
    }
    
    /// <summary>
    /// Used to set the new FX when there's an FX currently playing. 
    /// </summary>
    /// <param name="mainEffect">Main 3D Effect Instance.</param>
    /// <param name="mask">Mask 3D Effect Instance.</param>
    /// <param name="localPlayer">Defines if effect will be rotate to Opponent player or not.</param>
    private void SetNewPersistentBoardFX(BoardFXSettings mainEffect, BoardFXSettings mask, bool localPlayer)
    {
        mainEffect.SetParentAndRotation(_renderFXMainHolder, localPlayer);
        mask.SetParentAndRotation(_renderFXMaskHolder, localPlayer);
    
        _newPersistentFXObject = mainEffect;
        _newPersistentMaskFXObject = mask;
        _newPersistentFXObject.UpdateRendererOrder(true);
        _newPersistentMaskFXObject.UpdateRendererOrder(true);
        // After the new effect's TimeUntilDespawn seconds, the old pair is despawned and this pair
        // takes its place as current.
        _persistentBoardCoroutine = _anywhereCoroutine.StartCoroutine(PlayPersistentBoardEffect(_newPersistentFXObject.TimeUntilDespawn));
    }

    private void PlayReducedBoardFX(BoardFXSettings mainEffect, BoardFXSettings mask,  bool localPlayer, Transform dissolve = null)
    {
        // Earlier reduced and dissolve state is ended first. If a dissolve coroutine is running,
        // ending it calls ClearBoard, which also removes the current persistent pair.
        if (_newPersistentFXObject ||  _newPersistentMaskFXObject || _dissolveFXObject)
        {
            ForceReducedBoardComplete();
        }
        
        // Reduced effects use the incoming slots, never the current ones, so they are removed by
        // their own timer rather than promoted.
        mainEffect.SetParentAndRotation(_renderFXMainHolder, localPlayer);
        mask.SetParentAndRotation(_renderFXMaskHolder, localPlayer);
    
        _newPersistentFXObject = mainEffect;
        _newPersistentMaskFXObject = mask;
        _newPersistentFXObject.UpdateRendererOrder(true);
        _newPersistentMaskFXObject.UpdateRendererOrder(true);
        // This coroutine times the despawn and, through a nested coroutine, the later dissolve.
        _reducedBoardEffectCoroutine = _anywhereCoroutine.StartCoroutine(IEPlayReducedBoardEffect(_newPersistentFXObject.TimeUntilDespawn, _newPersistentFXObject.TimeUntilDissolve, localPlayer, dissolve));
    }
    /// <summary>
    /// Loads a new One shot Board 3D Effect.
    /// </summary>
    /// <param name="mainEffect"> Main 3D Effect Instance. </param>
    /// <param name="mask"> Mask 3D Effect Instance. </param>
    /// <param name="localPlayer"> Defines if effect will be rotate to Opponent player or not. </param>
    public void LoadOneshotBoardFX(BoardFXSettings mainEffect, BoardFXSettings mask, bool localPlayer)
    {
        // if there is an oneshot effect still playing force it to finish before playing a new one
        if (_oneshotFXObject)
        {
            ForceOneshotBoardComplete();
        }
        
        mainEffect.SetParentAndRotation(_renderFXMainHolder, localPlayer);
        mask.SetParentAndRotation(_renderFXMaskHolder, localPlayer);
    
        _oneshotFXObject = mainEffect;
        _oneshotMaskFXObject = mask;
        _oneshotFXObject.UpdateRendererOrder(true);
        _oneshotMaskFXObject.UpdateRendererOrder(true);
        // One-shots never overlap each other: any previous one was ended above, and this one
        // despawns itself after TimeUntilDespawn.
        _oneshotBoardCoroutine = _anywhereCoroutine.StartCoroutine(PlayOneshotBoardEffect(_oneshotFXObject.TimeUntilDespawn));
    }

    public void LoadPulseOneshotBoardFX(BoardFXSettings mainEffect, bool localPlayer, EnergyType energyType)
    {
        // if there is an oneshot effect still playing force it to finish before playing a new one
        if (_oneshotFXObject)
        {
            ForceOneshotBoardComplete();
        }
        
        // A pulse fills only the one-shot main slot, so it shares the one-shot timer and
        // IsFXPlaying reports it as OneShot.
        mainEffect.SetParentAndRotation(_renderFXMainHolder, localPlayer);
        _oneshotFXObject = mainEffect;
        _oneshotFXObject.UpdateRendererOrder(true);
        
        // Records the pulse's energy for its side, which DoPlayerEnergyTypesMatch compares;
        // _currentEnergyType is left unchanged.
        SetPlayerEnergyType(energyType, localPlayer);
        _oneshotBoardCoroutine = _anywhereCoroutine.StartCoroutine(PlayOneshotBoardEffect(_oneshotFXObject.TimeUntilDespawn));
        
        PlayBoardEffectPulseSFX(_currentEnergyType);
    }
    

    /// <summary>
    /// Coroutine used to handle overlapping persistent effects. 
    /// </summary>
    /// <param name="completionTime"> How much time the 3D effect will be playing until is finished.</param>
    private IEnumerator PlayPersistentBoardEffect(float completionTime)
    {
        // Before the wait, the outgoing current pair's renderer order is set to false while the
        // incoming pair keeps true.
        OnPersistentBoardStart();
        yield return new WaitForSeconds(completionTime);
        OnPersistentBoardComplete();
        // Clearing the handle tells queued plays and the Force methods that no overlap is running
        // any more.
        _persistentBoardCoroutine = null;
    }

    private void OnPersistentBoardStart()
    {
        if (_currentPersistentFXObject)
        {
            _currentPersistentFXObject.UpdateRendererOrder(false);
        }
        if (_currentPersistentMaskFXObject)
        {
            _currentPersistentMaskFXObject.UpdateRendererOrder(false);
        }
    }

    private void OnPersistentBoardComplete()
    {
        if (_currentPersistentFXObject)
        {
            _onDespawn?.Invoke(_currentPersistentFXObject);
            // Promotes the incoming effect; if none was pending, the current slot becomes empty.
            _currentPersistentFXObject = _newPersistentFXObject;
            _newPersistentFXObject = null;
        }
        if (_currentPersistentMaskFXObject)
        {
            _onDespawn?.Invoke(_currentPersistentMaskFXObject);
            _currentPersistentMaskFXObject = _newPersistentMaskFXObject;
            _newPersistentMaskFXObject = null;
        }
    }

    private void ForceCenterBoardComplete()
    {
        // A stopped coroutine never reaches its own completion step, so each branch runs that step
        // right after stopping it. For example, a stopped overlap still promotes the incoming
        // pair.
        if(_persistentBoardCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_persistentBoardCoroutine);
            _persistentBoardCoroutine = null;
            OnPersistentBoardComplete();
        }

        if (_reducedBoardEffectCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_reducedBoardEffectCoroutine);
            _reducedBoardEffectCoroutine = null;
            OnReducedBoardEffectComplete();
        }
    }

    private IEnumerator PlayOneshotBoardEffect(float completionTime)
    {
        yield return new WaitForSeconds(completionTime);
        OnOneshotBoardComplete();
        _oneshotBoardCoroutine = null;
    }
    
    /// <summary>
    /// Coroutine used to handle overlpping reduced effects
    /// </summary>
    private IEnumerator IEPlayReducedBoardEffect(float completionTime, float dissolveStartTime, bool localPlayer, Transform dissolve = null)
    {
        // Both waits begin at the start of this coroutine. For example, with a despawn time of 3 s
        // and a dissolve time of 2 s, the dissolve instance appears at 2 s and the reduced pair is
        // removed at 3 s.
        _dissolveBoardCoroutine = _anywhereCoroutine.StartCoroutine(IEQueueDissolveEffect(dissolveStartTime, localPlayer, dissolve));
        yield return new WaitForSeconds(completionTime);
        OnReducedBoardEffectComplete();
        _reducedBoardEffectCoroutine = null;
    }

    private IEnumerator IEQueueDissolveEffect(float dissolveStartTime, bool localPlayer, Transform dissolve = null)
    {
        // Without a dissolve prefab, the reduced effect simply despawns on its own timer.
        if (!dissolve)
        {
            Debug.LogWarning("There was no Dissolve BoardFXSettings passed into OnReducedBoardEffectComplete no dissolve will happen.");
            yield break;
        }
        
        Debug.Log($"Playing dissolve in {dissolveStartTime} seconds.");
        
        yield return new WaitForSeconds(dissolveStartTime);
        
        // The prefab is spawned only after the wait, so no dissolve instance exists before then.
        BoardFXSettings dissolveBoardFXObject = dissolve
            ? _onSpawn(dissolve)
            : null;

        // This is the last step of this coroutine, whose handle is the _dissolveBoardCoroutine
        // that the called method stops and then replaces.
        LoadDissolveReducedPersistentEffect(dissolveBoardFXObject, localPlayer);
    }

    private void OnReducedBoardEffectComplete()
    {
        if (_newPersistentFXObject)
        {
            _onDespawn?.Invoke(_newPersistentFXObject);
            _newPersistentFXObject = null;
        }
        
        if (_newPersistentMaskFXObject)
        {
            _onDespawn?.Invoke(_newPersistentMaskFXObject);
            _newPersistentMaskFXObject = null;
        }

        _reducedBoardEffectCoroutine = null;
    }
    private void OnOneshotBoardComplete()
    {
        if (_oneshotFXObject)
        {
            _onDespawn?.Invoke(_oneshotFXObject);
            _oneshotFXObject = null;
        }
        if (_oneshotMaskFXObject)
        {
            _onDespawn?.Invoke(_oneshotMaskFXObject);
            _oneshotMaskFXObject = null;
        }
    }

    private void ForceOneshotBoardComplete()
    {
        if (_oneshotBoardCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_oneshotBoardCoroutine);
            _oneshotBoardCoroutine = null;
            OnOneshotBoardComplete();
        }
    }

    /// <summary>
    /// Ending a running dissolve here goes through OnDissolveBoardComplete, which clears the entire
    /// board.
    /// </summary>
    private void ForceReducedBoardComplete()
    {
        if (_reducedBoardEffectCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_reducedBoardEffectCoroutine);
            _reducedBoardEffectCoroutine = null;
            OnReducedBoardEffectComplete();
        }

        if (_dissolveBoardCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_dissolveBoardCoroutine);
            _dissolveBoardCoroutine = null;
            OnDissolveBoardComplete();
        }
    }

    /// <summary>
    /// Loads Dissolve effect that is meant to transition from a Reduced effect to <see cref="BoardFXSettings.BoardFXMode.OneShot"/> effect.
    /// </summary>
    /// <param name="dissolve">The dissolve fx prefab instance.</param>
    /// <param name="localPlayer">Define if effect will be rotate to Opponent player or not.</param>
    public void LoadDissolveReducedPersistentEffect(BoardFXSettings dissolve, bool localPlayer)
    {
        // Unlike LoadDissolvePersistentEffect, which ends a running dissolve through ClearBoard,
        // this method stops it and replaces only the dissolve instance. The other slots stay on
        // the board until the new dissolve finishes.
        MatchAudioCollection.instance?.TransitionOutroJumbotronSFX();
        
        // if there is a current dissolvefx playing stop it
        if (_dissolveBoardCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_dissolveBoardCoroutine);
            _dissolveBoardCoroutine = null;
        }
        
        // if there is still a dissolve fx in play despawn it.
        if (_dissolveFXObject)
        {
            _onDespawn?.Invoke(_dissolveFXObject);
            _dissolveFXObject = null;
        }
        
        dissolve.SetParentAndRotation(_renderFXMaskHolder, localPlayer);
        dissolve.UpdateRendererOrder(true);
        _dissolveFXObject = dissolve;
        // When this timer ends, OnDissolveBoardComplete clears the whole board, the dissolve
        // itself included.
        _dissolveBoardCoroutine = _anywhereCoroutine.StartCoroutine(PlayDissolveBoardEffect(_dissolveFXObject.TimeUntilDespawn));
    }
    
    /// <summary>
    /// Loads Dissolve effect that is meant to transition from a Persistant effect to no effect
    /// </summary>
    /// <param name="dissolve">The dissolve fx prefab instance.</param>
    /// <param name="localPlayer">Define if effect will be rotate to Opponent player or not.</param>
    public void LoadDissolvePersistentEffect(BoardFXSettings dissolve, bool localPlayer)
    {
        MatchAudioCollection.instance?.TransitionOutroJumbotronSFX();

        if (_dissolveBoardCoroutine != null)
        {
            // Forcing a running dissolve to finish calls ClearBoard, so everything on the board,
            // the old dissolve included, is removed before the new one is placed.
            ForceDissolveBoardComplete();
        }
        
        dissolve.SetParentAndRotation(_renderFXMaskHolder, localPlayer);
        dissolve.UpdateRendererOrder(true);
        _dissolveFXObject = dissolve;
        
        // The persistent effects stay under the dissolve until its TimeUntilDespawn passes; then
        // ClearBoard removes all of them.
        _dissolveBoardCoroutine = _anywhereCoroutine.StartCoroutine(PlayDissolveBoardEffect(_dissolveFXObject.TimeUntilDespawn));
    }

    private IEnumerator PlayDissolveBoardEffect(float completionTime)
    {
        yield return new WaitForSeconds(completionTime);
        OnDissolveBoardComplete();
        _dissolveBoardCoroutine = null;
    }
    
    private void OnDissolveBoardComplete()
    {
       ClearBoard();
    }

    private void ForceDissolveBoardComplete()
    {
        if (_dissolveBoardCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_dissolveBoardCoroutine);
            _dissolveBoardCoroutine = null;
            OnDissolveBoardComplete();
        }
    }
    
    public void ClearBoard()
    {
        // Also reached from inside the dissolve coroutine when a dissolve ends; that coroutine's
        // handle is stopped here and cleared again after this returns. No completion step of a
        // stopped coroutine runs.
        MatchAudioCollection.instance?.StopEnergyBasedJumbotronSFX();
        _currentEnergyType = EnergyType.Energy;
        _localEnergyType = EnergyType.Energy;
        _opponentEnergyType = EnergyType.Energy;
        
        if (_currentPersistentFXObject)
        {
            _onDespawn?.Invoke(_currentPersistentFXObject);
            _currentPersistentFXObject = null;
        }
        if (_currentPersistentMaskFXObject)
        {
            _onDespawn?.Invoke(_currentPersistentMaskFXObject);
            _currentPersistentMaskFXObject = null;
        }
        if (_newPersistentFXObject)
        {
            _onDespawn?.Invoke(_newPersistentFXObject);
            _newPersistentFXObject = null;
        }
        if (_newPersistentMaskFXObject)
        {
            _onDespawn?.Invoke(_newPersistentMaskFXObject);
            _newPersistentMaskFXObject = null;
        }
        if (_oneshotFXObject)
        {
            _onDespawn?.Invoke(_oneshotFXObject);
            _oneshotFXObject = null;
        }
        if (_oneshotMaskFXObject)
        {
            _onDespawn?.Invoke(_oneshotMaskFXObject);
            _oneshotMaskFXObject = null;
        }
        if (_dissolveFXObject)
        {
            _onDespawn?.Invoke(_dissolveFXObject);
            _dissolveFXObject = null;
        }
        
        if(_oneshotBoardCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_oneshotBoardCoroutine);
            _oneshotBoardCoroutine = null;
        }
        if(_persistentBoardCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_persistentBoardCoroutine);
            _persistentBoardCoroutine = null;
        }
        
        if (_reducedBoardEffectCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_reducedBoardEffectCoroutine);
            _reducedBoardEffectCoroutine = null;
        }
        
        if (_dissolveBoardCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_dissolveBoardCoroutine);
            _dissolveBoardCoroutine = null;
        }

        // Incrementing invalidates every queued wait, not only the latest stored handle, because
        // each wait compares the value it captured once its wait ends.
        _queueGeneration++;
        if (_queueBoardCoroutine != null)
        {
            _anywhereCoroutine.StopCoroutine(_queueBoardCoroutine);
            _queueBoardCoroutine = null;
        }
    }

    public bool IsCurrentPersistentFxTheSameAs(EnergyType energyType)
    {
        // Reflects only persistent and reduced loads, and ClearBoard resets it to Energy, so after
        // a clear a query for Energy returns true.
        return _currentEnergyType == energyType;
    }

    private void SetPlayerEnergyType(EnergyType energyType, bool localPlayer)
    {
        if (localPlayer)
        {
            _localEnergyType = energyType;
        }
        else
        {
            _opponentEnergyType = energyType;
        }
    }

    public bool DoPlayerEnergyTypesMatch()
    {
        // Both sides start and reset as Energy, so this stays true until the two sides have
        // recorded different types.
        return _localEnergyType == _opponentEnergyType;
    }

    public bool IsFXPlaying(BoardFXSettings.BoardFXMode fxMode)
    {
        switch (fxMode)
        {
            case BoardFXSettings.BoardFXMode.Persistent:
                // Only the current pair counts, so an incoming overlap or reduced effect on its
                // own does not report true. ReducedPersistent and Pulse fall through to the
                // default of false.
                return _currentPersistentFXObject || _currentPersistentMaskFXObject;
            case BoardFXSettings.BoardFXMode.OneShot:
                return _oneshotFXObject || _oneshotMaskFXObject;
            case BoardFXSettings.BoardFXMode.Dissolve:
                return _dissolveFXObject;
            default:
                return false;
        }
    }

    /// <summary>
    /// Each load path picks the matching sound length: Persistent for full loads, Reduced for
    /// reduced loads and Pulse for pulses.
    /// </summary>
    private void PlayBoardEffectFullSFX(EnergyType effectEnergyType)
    {
        MatchAudioCollection.instance?.PlayEnergyBasedJumbotronSFX(effectEnergyType, EnergyBoardEffectLength.Persistent);
    }

    private void PlayBoardEffectReducedSFX(EnergyType effectEnergyType)
    {
        MatchAudioCollection.instance?.PlayEnergyBasedJumbotronSFX(effectEnergyType, EnergyBoardEffectLength.Reduced);
    }
    
    private void PlayBoardEffectPulseSFX(EnergyType effectEnergyType)
    {
        MatchAudioCollection.instance?.PlayEnergyBasedJumbotronSFX(effectEnergyType, EnergyBoardEffectLength.Pulse);
    }
}
