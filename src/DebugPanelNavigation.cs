/*
 * Shows debug panels one at a time inside a container object that is turned on when a panel is
 * shown and turned off once the last panel closes. Whenever a panel is shown, the previous panel's
 * header utilities go back to the pool and the new panel's utilities are spawned into the shared
 * header area. It also shows short text messages for a set duration, with a new message replacing
 * the current one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

using UnityEngine;

public class DebugPanelNavigation : DebugNavigationGroup<DebugLayoverPanel>, IRuntimeMessageDisplay {
    [SerializeField] GameObject panelContainer;
    
    [SerializeField]
    [Range(0.2f, 10)]
    private float timedMessageEnabledDuration = 2f;

    [SerializeField]
    private Transform panelUtilsContentParent;

    [SerializeField]
    private TextMeshProUGUI timedMessage;
    private Coroutine timedMessageRoutine = null;

    public void RefreshPanelUtilsHeader() {
        UpdatePanelUtilsHeader(FirstActive);
    }
    
    public void DisplayMessage(string message) {
        // Stops the running message first, so a new message gets its full duration instead of
        // being cleared early by the previous coroutine.
        StopTempMessageRoutine();
        this.timedMessageRoutine = StartCoroutine(ShowTempMessageRoutine(message, this.timedMessageEnabledDuration));
    }

    protected override void RespondToShownGroup(DebugLayoverPanel shownPanel) {
        base.RespondToShownGroup(shownPanel);
        UpdatePanelUtilsHeader(shownPanel);
    }

    protected override void RespondToAllGroupsClosed() {
        base.RespondToAllGroupsClosed();
        ClearPanelUtilsHeader();
        SetGroupRootVisibility(false);
    }
    
    /// <summary>
    /// Has no default panel, so the panel area starts with no active panel.
    /// </summary>
    protected override DebugLayoverPanel DefaultActiveGroup { get; }

    public override void SetGroupRootVisibility(bool isVisible) {
        this.panelContainer.SetActive(isVisible);
    }

    protected override bool IsGroupRootVisible => this.panelContainer.activeSelf;

    protected override bool AreGroupsMutuallyExclusive => true;

    protected override bool AllowNoActiveGroups => true;

    

    private void UpdatePanelUtilsHeader(DebugLayoverPanel targetPanel) {
        // Returns the old header elements to the pool before spawning the new ones, so headers
        // from earlier panels never pile up.
        CleanupPooledUiElements(panelUtilsContentParent);
        SpawnUiElementsToGroup(targetPanel.HeaderUtilities, this.panelUtilsContentParent);
    }

    private void ClearPanelUtilsHeader() {
        CleanupPooledUiElements(panelUtilsContentParent);
    }

    /// <summary>
    /// Clears the message when disabled, so no text or routine handle is left over for the next
    /// time the object is enabled.
    /// </summary>
    private void OnDisable() {
        ClearTimedMessage();
    }

    private void StopTempMessageRoutine() {
        if (this.timedMessageRoutine != null) {
            StopCoroutine(this.timedMessageRoutine);
        }
        ClearTimedMessage();
    }

    private IEnumerator ShowTempMessageRoutine(string message, float duration_s) {
        this.timedMessage.enabled = true;
        this.timedMessage.text = message;

        yield return new WaitForSeconds(duration_s);

        ClearTimedMessage();
    }

    private void ClearTimedMessage() {
        // Drops the routine handle so that a later StopTempMessageRoutine does not try to stop a
        // coroutine that has already finished.
        this.timedMessageRoutine = null;
        this.timedMessage.text = "";
        this.timedMessage.enabled = false;
    }
}
