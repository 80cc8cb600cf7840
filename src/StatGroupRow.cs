/*
 * Displays one row of a stat table, a name and a set of integer columns, on a light or darkened
 * background chosen by the caller for banding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StatGroupRow : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI rowNameDisplay;
    [SerializeField] private List<TextMeshProUGUI> columnEntries = new List<TextMeshProUGUI>();

    [SerializeField] private Graphic bgGraphic;
    [SerializeField] private Color darkenedColor = new(0.8f, 0.8f, 0.8f);
    [SerializeField] private Color lightColor = new(1, 1, 1);

    public void SetupRow(string rowName, List<int> columnData) {   
        this.rowNameDisplay.text = rowName;
        // Only as many columns as both lists have are filled: 3 entries with 1 value show the
        // first entry and hide the other two.
        int max = Mathf.Min(columnData.Count, this.columnEntries.Count);

        int i = 0;
        for(; i < max; i++) {
            this.columnEntries[i].gameObject.SetActive(true);
            this.columnEntries[i].SetText(columnData[i].ToString());
        }
        // Continues from where the first loop stopped, hiding every unused column entry.
        for(; i < this.columnEntries.Count; i++) {
            this.columnEntries[i].gameObject.SetActive(false);
        }
    }

    public void SetRowColor(bool isLight) {
        this.bgGraphic.color = isLight ? this.lightColor : this.darkenedColor;
    }
}
