/*
 * Base for match indicators: entering the state pushes its portrait and landscape guidance
 * settings to FTUEMatchManager, then starts WaitForAction on AnywhereCoroutine. Subclasses
 * override WaitForAction, since EnterState is sealed.
 */
using System.Collections;
using UnityEngine;


public class RainierMatchIndicator : RainierStateMachineBehaviour {
    [SerializeField]
    protected FTUEGuidanceImageSettings portraitSettings = new FTUEGuidanceImageSettings();
    [SerializeField]
    protected FTUEGuidanceImageSettings landscapeSettings = new FTUEGuidanceImageSettings();

    protected sealed override void EnterState() {
        SetIndicatorSettings();
        LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(WaitForAction());
    }

    /// <summary>
    /// The default finishes at once and never advances the state.
    /// </summary>
    protected virtual IEnumerator WaitForAction() {
        yield break;
    }

    void SetIndicatorSettings() {
        FTUEMatchManager.Instance.SetIndicatorSettings(portraitSettings, landscapeSettings);
    }
}
