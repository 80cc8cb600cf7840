/*
 * Runs one pooled FX event through its lifetime. InitializeEvent records the start time and waits
 * out the delay. SetupEvent then spawns the FX object from the "FX" pool under the move transform
 * and starts two coroutines on FXManager: one moves the event, applies damage to the card and
 * reports completion, and the other cleans up. FXEventObject holds the per-event settings written
 * by FXController and the spawned object that is returned to the pool.
 */
using UnityEngine;
using System;
using System.Collections;

using PathologicalGames;

[Serializable]
public class FXEventObject {
	[HideInInspector]public float _delayTime = 0;
	[HideInInspector]public float _totalEventTime;
	[HideInInspector]public float _curveHeight;
	[HideInInspector]public FXCurveType _curveType;
	[HideInInspector]public FXBoardType _boardType;
	[HideInInspector]public Vector3 _position;
	[HideInInspector]public Transform _eventSystem;
	[HideInInspector]public Transform _fxObject;
	[HideInInspector]public Card3DAttackInfo _fxAttackInfo;
	[HideInInspector]public FXEventMovementType _fxMovementType;
	[HideInInspector]public Transform _parentTransform;

	/// <summary>
	/// Returns the spawned FX object, stored in _eventSystem, to the pool under FXManager's pool
	/// transform. It then drops the references so the pooled event keeps nothing.
	/// </summary>
	public void CleanUp() {
		if (_eventSystem != null) {
			PoolManager.Pools["FX"].Despawn(_eventSystem, ManagerSingleton<FXManager>.instance._FXPool.transform);
		}
		if (_fxObject) {
			_fxObject = null;
		}
		
		// An event created without attack info has no card reference to drop.
		if (_fxAttackInfo != null) {
			_fxAttackInfo._card = null;
		}
		_eventSystem = null;
	}
}

public class FXEvent : MonoBehaviour {
	[HideInInspector] public FXEventObject _fxEventObject;

	private Transform _thisTransform;
	private float _eventStartTime;
	private string _objSpawnPath;

	private Transform _moveTransform;
	private Transform _spawnedObjectTransform;

	public void Awake() {
		_thisTransform = transform;
		// The MoveTransform child carries the curve offset and holds the spawned FX.
		// InitializeEvent checks that it was found.
		_moveTransform = _CoreUtils.FindTransformChildByName(_thisTransform.gameObject, "MoveTransform");
	}

	public void InitializeEvent(Action onEventComplete) {
		_eventStartTime = Time.time;

		if (_moveTransform) {
			_CoreUtils.ParentAndClear(_thisTransform, _moveTransform);
		}
		StartCoroutine(IE_DelayEvent(onEventComplete));
	}

	public IEnumerator IE_DelayEvent(Action onEventComplete) {
		// With a delay of 0, the condition is already false in the starting frame, so SetupEvent
		// runs inside the StartCoroutine call.
		while (Time.time < _eventStartTime + _fxEventObject._delayTime) {
			yield return null;
		}
		SetupEvent(onEventComplete);
	}

	public void SetupEvent(Action onEventComplete) {
		_spawnedObjectTransform = PoolManager.Pools["FX"].Spawn(_fxEventObject._fxObject, 
			_fxEventObject._fxMovementType == FXEventMovementType.Melee? _fxEventObject._position : _thisTransform.position, Quaternion.identity);
		if (_spawnedObjectTransform) {
			_fxEventObject._eventSystem = _spawnedObjectTransform;

			_CoreUtils.ParentAndClear(_moveTransform, _spawnedObjectTransform);
		}

		ManagerSingleton<FXManager>.instance.StartCoroutine(IE_ProcessEventObject(onEventComplete));
		// Cleanup waits total minus delay, because setup already happened delay seconds after the
		// start. For example, with delay 1 and total 4, cleanup comes about 4 s after the start,
		// when the process loop also ends.
		ManagerSingleton<FXManager>.instance.StartCoroutine(IE_CleanupEvent(_fxEventObject._totalEventTime - _fxEventObject._delayTime));
	}

	public IEnumerator IE_ProcessEventObject(Action onFxComplete) {
		var elapsedTime = 0f;
		var startPos = _thisTransform.position;
		var card = _fxEventObject._fxAttackInfo != null ? _fxEventObject._fxAttackInfo._card : null;
		bool didInvokeFxComplete = false;
		if (_fxEventObject._fxMovementType == FXEventMovementType.Melee && card) {
			//the reason we do this before the loop is that the FX has to kill something under the card, if not it'll
			// look weird
			if (_fxEventObject._fxAttackInfo._attackAmount != KOActionOperation.KODamageIndicator 
				&& card.health) {
				// The completion callback is handed to ModifyDamageTotal, and the flag records
				// this so the callback is not invoked again below.
				card.health.ModifyDamageTotal(_fxEventObject._fxAttackInfo._attackAmount, true, onFxComplete);
				didInvokeFxComplete = true;
			}

			if (card.IsInOwnerSlot()) {
				ManagerSingleton<FXManager>.instance.SpawnHexFXEvent(_fxEventObject._fxAttackInfo._hexType,
					Vector3.zero, card, _fxEventObject._fxAttackInfo._attackingCard, false, false);
			}
		}
		// elapsedTime counts from _eventStartTime, including the delay, and is updated after it is
		// used. For example, with delay 1 and total 4, the lerp starts at about 0.25.
		while (Time.time < _eventStartTime + _fxEventObject._totalEventTime) {
			if (_fxEventObject._fxMovementType == FXEventMovementType.Projectile) {
				_thisTransform.position =
					Vector3.Lerp(startPos, _fxEventObject._position, elapsedTime / _fxEventObject._totalEventTime);
			}

			if (_fxEventObject._boardType == FXBoardType.Main) {
				ProcessCurve(elapsedTime);
			}

			elapsedTime = Time.time - _eventStartTime;
			yield return null;
		}

		// Projectile hits are applied on arrival. Because the movement type has a single value, at
		// most one of the two damage calls runs.
		if ((card) &&
			(_fxEventObject._fxAttackInfo._attackAmount != KOActionOperation.KODamageIndicator) &&
			(_fxEventObject._fxMovementType == FXEventMovementType.Projectile) &&
			(card.health)) {
			card.health.ModifyDamageTotal(_fxEventObject._fxAttackInfo._attackAmount, true, onFxComplete);
			didInvokeFxComplete = true;
		}

		// The callback is invoked here only when neither damage call received it.
		if (!didInvokeFxComplete) {
			onFxComplete?.Invoke();
		}

	}

	public void ProcessCurve(float elapsedTime) {
		var curveValue = 0f;
		// Traces half a sine over the event: 0 at the start, _curveHeight at the midpoint and 0
		// again at the end. For example, height 5, total 4 and elapsed 2 give 5. Curve types
		// without a case leave the move transform untouched.
		curveValue = Mathf.Sin(Mathf.PI * (elapsedTime / _fxEventObject._totalEventTime)) * _fxEventObject._curveHeight;
		switch (_fxEventObject._curveType) {
			case FXCurveType.SineCurveUp:
				_moveTransform.localPosition = new Vector3(0f, curveValue, 0f);
				break;
			case FXCurveType.SineCurveDown:
				_moveTransform.localPosition = new Vector3(0f, curveValue * -1f, 0f);
				break;
			case FXCurveType.SineCurveLeft:
				_moveTransform.localPosition = new Vector3(curveValue * -1f, 0f, 0f);
				break;
			case FXCurveType.SineCurveRight:
				_moveTransform.localPosition = new Vector3(curveValue, 0f, 0f);
				break;
			case FXCurveType.SineCurveDiagonalLeft:
				_moveTransform.localPosition = new Vector3(curveValue * -1f, curveValue, 0f);
				break;
			case FXCurveType.SineCurveDiagonalRight:
				_moveTransform.localPosition = new Vector3(curveValue, curveValue, 0f);
				break;
		}
	}

	/// <summary>
	/// After cleanup, the event despawns itself through FXManager. _fxEventObject stays null until
	/// FXController assigns a new one.
	/// </summary>
	public IEnumerator IE_CleanupEvent(float waitTime) {
		yield return new WaitForSeconds(waitTime);

		_fxEventObject.CleanUp();
		_fxEventObject = null;

		ManagerSingleton<FXManager>.instance.DeSpawnBoardFXEvent(this);
	}
}
