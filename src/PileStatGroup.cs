/*
 * Builds one collapsible group of a stat table: a header that shows column totals, above one row
 * per entry. It animates the content height between showing only the header and showing every row.
 * SetupStatGroup spawns the rows, sums each column into the header, hands the header
 * ToggleExpandedState as its click handler, and bands the row colours, returning the colour the
 * next group should start with. Both animation coroutines share expansionProgress, so a toggle in
 * mid-animation resumes from the current height.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Random = UnityEngine.Random;
using UnityEngine.Events;

public class PileStatGroup : MonoBehaviour {
    [SerializeField] private float expandDuration = 0.3f;
    [SerializeField] private StatGroupHeader statGroupHeaderPrefab;
    [SerializeField] private StatGroupRow statGroupRowPrefab;
    [SerializeField] RectTransform contentParent;

    private int numRows;
    private Coroutine expansionAnim;
    private float collapsedHeight, expandedHeight;
    private float expansionProgress;
    private bool isExpanded;

    //Returns whether dark/light banding should continue or restart on this tally
    public bool SetupStatGroup(string groupName, List<string> rowNames, List<List<int>> rowCounts, int numColumns, bool lightBG) {
        // The collapsed height is the header prefab's height, and content starts at that height so
        // only the header shows.
        this.collapsedHeight = ((RectTransform)this.statGroupHeaderPrefab.transform).rect.height;
        this.contentParent.SetSizeDeltaY(this.collapsedHeight);

        StatGroupHeader header = Instantiate(this.statGroupHeaderPrefab, this.contentParent);

        // An empty group gets a header of zero totals and a null handler, which leaves its toggle
        // button non-interactable. Because that one header used up a band, the flipped flag is
        // returned.
        if (rowCounts.Count == 0) {
            header.SetupHeader(groupName, GetEmptyColumnHeaderSum(numColumns), null);
            header.SetRowColor(lightBG);
            return !lightBG;
        }

        List<StatGroupRow> allRows = new List<StatGroupRow>();
        allRows.Add(header);

        this.numRows = rowCounts.Count;
        // With a header 40 high, rows 30 high and 2 rows, this gives 40 + 30 * 2 = 100.
        this.expandedHeight = this.collapsedHeight + ((RectTransform)this.statGroupRowPrefab.transform).rect.height * this.numRows;

        List<int> headerColumnSum = GetEmptyColumnHeaderSum(numColumns);
        for (int i = 0; i < rowNames.Count; i++) {
            StatGroupRow row = Instantiate(this.statGroupRowPrefab, this.contentParent);
            row.SetupRow(rowNames[i], rowCounts[i]);
            // Each rowCounts[i] needs at least numColumns entries. Rows [2,1] and [3,0] sum to a
            // header of [5,1].
            for (int col = 0; col < numColumns; col++)
            {
                headerColumnSum[col] += rowCounts[i][col];
            }
            allRows.Add(row);
        }

        header.SetupHeader(groupName, headerColumnSum, ToggleExpandedState);

        // Now banding this sucker
        foreach (StatGroupRow statRow in allRows)
        {
            statRow.SetRowColor(lightBG);
            lightBG = !lightBG;
        }

        return lightBG;
    }


    #region Animation
    private void StopExpansionCoroutines() {
        if(this.expansionAnim != null) { this.StopCoroutine(this.expansionAnim); }
        this.expansionAnim = null;
    }
    /// <summary>
    /// This group and the header's arrow both start collapsed and flip on the same click, so they
    /// stay in step.
    /// </summary>
    public void ToggleExpandedState() {
        this.StopExpansionCoroutines();
        // The flag is flipped after the start call, so the coroutine chosen is the one for the
        // state before the toggle.
        this.expansionAnim = this.StartCoroutine(this.isExpanded? this.CollapseAnim() : this.ExpandAnim());
        this.isExpanded = !this.isExpanded;
    }

    private List<int> GetEmptyColumnHeaderSum(int numColumns) {
        List<int> headerColumnSum = new List<int>(numColumns);
        for (int j = 0; j < numColumns; j++)
        {
            headerColumnSum.Add(0);
        }
        return headerColumnSum;
    }

    private IEnumerator ExpandAnim() {
        // Starts partway in: if a collapse stopped at progress 0.4, t starts at 0.4 * 0.3 = 0.12
        // s.
        for(float t = this.expansionProgress * this.expandDuration; t < this.expandDuration; t+= Time.smoothDeltaTime) {
            this.expansionProgress = t / this.expandDuration;
            this.contentParent.SetSizeDeltaY(Mathf.Lerp(this.collapsedHeight, this.expandedHeight, this.expansionProgress));
            yield return null;
        }
        // Snaps to the exact end height after the last frame step.
        this.contentParent.SetSizeDeltaY(this.expandedHeight);
    }
    private IEnumerator CollapseAnim() {
        // Collapse measures time from the expanded end, so progress 0.4 starts t at (1 - 0.4) *
        // duration and keeps expansionProgress as 1 - complement.
        for(float t = (1-this.expansionProgress) * this.expandDuration; t < this.expandDuration; t+= Time.smoothDeltaTime) {
            float complement = t / this.expandDuration;
            this.expansionProgress = 1- complement;
            this.contentParent.SetSizeDeltaY(Mathf.Lerp(this.expandedHeight, this.collapsedHeight, complement));
            yield return null;
        }
        this.contentParent.SetSizeDeltaY(this.collapsedHeight);
    }
    #endregion
}
