/*
 * Fires one callback once every listed particle system has stopped. It does this by counting stop
 * notifications from each ParticleSystemStoppedRebroadcaster it registers with in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FXParticleSystem : MonoBehaviour {
    [SerializeField]
    private List<ParticleSystemStoppedRebroadcaster> allSystems = new List<ParticleSystemStoppedRebroadcaster>();
    private Action OnAllSystemsComplete;
    private int numSystemsComplete;

    private void Awake() {
        foreach(var particleSys in allSystems) {
            particleSys.AddSystemStopCallback(OnSubsystemComplete);
        }
    }

    private void OnSubsystemComplete() {
        Debug.Log("Subsystem Complete");
        numSystemsComplete++;
        // Counts notifications, not distinct systems. With three systems, the third notification
        // fires the callback and the count restarts at 0.
        if(numSystemsComplete >= allSystems.Count) {
            OnAllSystemsComplete?.Invoke();
            numSystemsComplete = 0;
        }
    }

    public void SetSystemCompleteCallback(System.Action onComplete) {
        OnAllSystemsComplete = onComplete;
    }

    //put this on repool or it'll break when received by network
    public void CleanupOnRepool() {
        OnAllSystemsComplete = null;
    }

    private void OnDestroy() {
        OnAllSystemsComplete = null;
    }
}
