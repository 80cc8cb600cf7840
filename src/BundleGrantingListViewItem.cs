/*
 * Represents one row of BundleGrantingListView: Populate stores the id text and its position and
 * shows the text if a label is assigned. OnClickDelete hands the row back through
 * OnClickDeleteListener.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BundleGrantingListViewItem : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _labelText;

    public string label { get; private set; }

    public int index { get; private set; }
    
    public Action<BundleGrantingListViewItem> OnClickDeleteListener;

    public void Populate(string data, int index)
    {
        label = data;
        this.index = index;
        if (_labelText)
        {
            _labelText.text = label;
        }
    }

    public void OnClickDelete()
    {
        OnClickDeleteListener?.Invoke(this);
    }
}
