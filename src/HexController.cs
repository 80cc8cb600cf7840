/*
 * Returns its own transform to the "FX" pool, under FXManager's pool transform, _duration seconds
 * after Activate is called.
 */
using System.Collections;
using UnityEngine;

using PathologicalGames;
using LANNOLIX.Coroutines;

public class HexController : MonoBehaviour {
    [SerializeField] private float _duration = 1f;


    public void Activate(Card3D card) {
        //start coroutine to despawn self after fixed interval
        StartCoroutine(IE_Deactivate());
    }

    public IEnumerator IE_Deactivate() {
        yield return new WaitForSeconds(_duration);
        PoolManager.Pools["FX"].Despawn(transform, ManagerSingleton<FXManager>.instance._FXPool.transform);
    }
}
