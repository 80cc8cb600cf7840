/*
 * Turns a particle system's stop into a C# event. Awake sets stopAction to Callback so Unity calls
 * OnParticleSystemStopped, which invokes every added handler.
 */
using System;
using UnityEngine;
[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemStoppedRebroadcaster : MonoBehaviour {
    [SerializeField] private ParticleSystem myPS;

    private Action onSystemStop;

    /// <summary>
    /// myPS must be assigned in the inspector, because RequireComponent does not fill the field.
    /// </summary>
    private void Awake() {
        var main = myPS.main;
        main.stopAction = ParticleSystemStopAction.Callback;
    }

    public void OnParticleSystemStopped() {
        onSystemStop?.Invoke();
    }

    public void AddSystemStopCallback(Action systemStopCallback) {
        onSystemStop += systemStopCallback;
    }

    public void RemoveSystemStopCallback(Action systemStopCallback) {
        onSystemStop -= systemStopCallback;
    }

    private void OnDestroy() {
        onSystemStop = null;
    }
}
