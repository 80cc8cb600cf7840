/*
 * Returns this object to the "FX" pool a given number of seconds after Activate. The wait runs on
 * AnywhereCoroutine rather than on this component.
 */
using System.Collections;
using UnityEngine;

using PathologicalGames;
using LANNOLIX.Coroutines;

public class TimedFXDespawn : MonoBehaviour {
    private Transform _thisTransform;

    public void Start() {
        _thisTransform = transform;
    }

    public void Activate(float duration) {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_DeSpawn(duration));
    }

    public IEnumerator IE_DeSpawn(float duration) {
        yield return new WaitForSeconds(duration);
        PoolManager.Pools["FX"].Despawn(_thisTransform, ManagerSingleton<FXManager>.instance._FXPool.transform);
    }
}
