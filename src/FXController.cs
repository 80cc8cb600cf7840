/*
 * Base spawner for keyframed FX events. CreateFXEvent takes a standard event object from the "FX"
 * pool, fills a new FXEventObject with timing, curve, board and target data, places the event and
 * starts it. Subclasses can override the virtual hooks; in this base class,
 * ConvertPositionsToRender and RemoveFXEvent do nothing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using PathologicalGames;
using LANNOLIXCommandSequence;

public class FXController : MonoBehaviour {
    protected Transform _thisTransform;
    protected List<FXEvent> _standardFXEventList = new List<FXEvent>();

    public virtual void Awake() {
        _thisTransform = transform;
    }

    public virtual void CreateFXEvent(Transform fxObject, float delay, float duration, float cuveHeight, FXCurveType curveType, FXBoardType boardType, 
        Vector3 position, Vector3 spawnerPosition, FXEventMovementType movementType, Transform fxParent = null, Card3DAttackInfo attackInfo = null, Action onEventComplete = null) {

        Transform parent = fxParent;

        // Spawned at (0, 1000, 0), then placed below once the movement type is known.
        Transform eventSystem = PoolManager.Pools["FX"]
            .Spawn(ManagerSingleton<FXManager>.instance._standardFXEventPrefab, new Vector3(0f, 1000f, 0f), Quaternion.identity);

        if (eventSystem) {
            FXEvent _keyFrameController = eventSystem.GetComponent<FXEvent>();
            if (_keyFrameController) {
                FXEventObject fxEvent = new FXEventObject();
                if (fxEvent != null) {
                    fxEvent._delayTime = delay;
                    fxEvent._totalEventTime = duration;
                    fxEvent._curveHeight = cuveHeight;
                    fxEvent._boardType = boardType;
                    fxEvent._curveType = curveType;
                    fxEvent._fxMovementType = movementType;
                    fxEvent._fxObject = fxObject;
                    fxEvent._fxAttackInfo = attackInfo;
                    
                    fxEvent._parentTransform = parent;

                    if (boardType == FXBoardType.Render) {
                        // Because the base conversion does nothing, a Render event keeps _position
                        // at Vector3.zero unless a subclass writes it.
                        ConvertPositionsToRender(ref fxEvent._position, position);
                    }
                    else {
                        fxEvent._position = position;
                    }

                    _keyFrameController._fxEventObject = fxEvent;

                    // A Melee event is parented under fxParent at its origin. Other movement types
                    // start at spawnerPosition, and FXEvent moves them from there.
                    if(movementType == FXEventMovementType.Melee) {
                        eventSystem.SetParent(parent);
                        eventSystem.localPosition = Vector3.zero;
                    }
                    else {
                        eventSystem.position = spawnerPosition;
                    }
                    // Must run after _fxEventObject is assigned, because the delay coroutine reads
                    // it.
                    _keyFrameController.InitializeEvent(onEventComplete);
                }
            }
        }
    }

    public virtual void RemoveFXEvent(FXEvent evt) {

    }

    public virtual void ConvertPositionsToRender(ref Vector3 translatedPosition, Vector3 currentPosition) {

    }
}
