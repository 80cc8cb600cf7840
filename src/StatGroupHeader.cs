/*
 * A stat table header row that adds a clickable toggle button and an arrow that rotates about z
 * between its collapsed and expanded angles. SetupHeader enables the button only when a click
 * handler is given, and it registers the arrow flip ahead of that handler. The two flip coroutines
 * share flipProgress, so reversing mid-turn continues from the current angle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class StatGroupHeader : StatGroupRow {
    [SerializeField] private float arrowFlipDuration = 0.4f;

    /// <summary>
    /// Angles in degrees about z: 180 while collapsed, 0 while expanded.
    /// </summary>
    [SerializeField] private float collapsedArrowRotation = 180;
    [SerializeField] private float expandedArrowRotation = 0;
    [SerializeField] Transform expandArrow;
    [SerializeField] Button toggleButton;

    private bool isExpanded = false;
    private float flipProgress = 0;
    private Coroutine flipCoroutine;

    public void SetupHeader(string headerName, List<int> columnData, UnityAction onClickHeader) {
        this.toggleButton.interactable = onClickHeader != null;

        // Registered before the caller's handler, so a click starts the arrow flip before the
        // handler runs.
        this.toggleButton.onClick.AddListener(this.FlipArrow);
        this.toggleButton.onClick.AddListener(onClickHeader);

        // The header fills its name and column totals through the base row setup.
        this.SetupRow(headerName, columnData);
    }

    public void FlipArrow() {
        this.StopFlip();
        // The flag flips after the start call, so the animation chosen is the one for the state
        // before the click.
        this.flipCoroutine = this.StartCoroutine(this.isExpanded? this.CollapseArrowFlipAnim() : this.ExpandArrowFlipAnim());
        this.isExpanded = !this.isExpanded;
    }
    private void StopFlip(){
        if(this.flipCoroutine != null){
            this.StopCoroutine(this.flipCoroutine);
            this.flipCoroutine = null;
        }
    }

    #region Animation Funcs
    private IEnumerator ExpandArrowFlipAnim() {
        Quaternion start = Quaternion.Euler(0, 0, this.collapsedArrowRotation), dest = Quaternion.Euler(0, 0, this.expandedArrowRotation);
        // Starting at flipProgress * duration resumes a reversed turn: with duration 0.4 and
        // progress 0.5, t starts at 0.2.
        for(
            float t = this.flipProgress * this.arrowFlipDuration; 
            t < this.arrowFlipDuration; 
            t+= Time.smoothDeltaTime
        ) {
            this.flipProgress = t / this.arrowFlipDuration;
            this.expandArrow.localRotation = Quaternion.Slerp(start, dest, this.flipProgress);
            yield return null;
        }
        this.expandArrow.localRotation = dest;
    }
    private IEnumerator CollapseArrowFlipAnim() {
        Quaternion start = Quaternion.Euler(0, 0, this.expandedArrowRotation), dest = Quaternion.Euler(0, 0, this.collapsedArrowRotation);
        for(
            float t = (1 - this.flipProgress)* this.arrowFlipDuration; 
            t < this.arrowFlipDuration; 
            t+= Time.smoothDeltaTime
        ) {
            float complement = t / this.arrowFlipDuration;
            this.flipProgress = 1 - complement;
            this.expandArrow.localRotation = Quaternion.Slerp(start, dest, complement);
            yield return null;
        }
        // Snaps to the exact target angle after the last step.
        this.expandArrow.localRotation = dest;
    }
    #endregion
}
