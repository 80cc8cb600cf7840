/*
 * Keeps an ordered list of id strings and mirrors it into child rows cloned from a template. Every
 * add or remove ends in RefreshList, which creates rows as needed, fills and shows one row per id,
 * hides the spares and then notifies the listener. A row's delete click comes back through
 * OnClickedDelete using the index that row received at the last refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// A list of text items in the scene, populated as items are added to
// List<string>.
public class BundleGrantingListView : MonoBehaviour
{
    [SerializeField]
    GameObject _templateItem;

    List<string> _ids = new List<string>();
    
    List<BundleGrantingListViewItem> _listViewItems = new List<BundleGrantingListViewItem>();
    
    public Action<BundleGrantingListView> OnRefreshListViewListener;
    
    public int Count => _ids.Count;

    public List<string> GetAllIds()
    {
        // Returns a copy, so callers cannot change the internal list through it.
        return new List<string>(_ids);
    }

    public void AddItem(string item)
    {
        // No duplicate or null check, so the same id can appear more than once.
        _ids.Add(item);
        RefreshList();
    }

    public void RemoveItem(string item)
    {
        if (!string.IsNullOrEmpty(item))
        {
            // Removes only the first match; the break right after Remove is needed because
            // changing a list while a foreach enumerates it throws on the next step.
            foreach (var existing in _ids)
            {
                if (existing == item)
                {
                    _ids.Remove(existing);
                    break;
                }
            }
        }

        RefreshList();
    }

    public void RemoveItemAtIndex(int index)
    {
        if (index >= 0 && index < _ids.Count)
        {
            _ids.RemoveAt(index);
        }
        RefreshList();
    }

    public void RefreshList()
    {
        // Rows are never destroyed, only deactivated, so the pool only grows; the template must
        // carry a BundleGrantingListViewItem or the listener assignment hits null.
        while(_listViewItems.Count < _ids.Count)
        {
            BundleGrantingListViewItem newItem =  Instantiate(_templateItem, transform).GetComponent<BundleGrantingListViewItem>();
            newItem.OnClickDeleteListener = OnClickedDelete;
            _listViewItems.Add(newItem);
        }

        for (int i = 0; i < _listViewItems.Count; i++)
        {
            BundleGrantingListViewItem listViewItem = _listViewItems[i];
            if (i < _ids.Count)
            {
                listViewItem.gameObject.SetActive(true);
                // Indices are reassigned on every refresh: removing index 1 from [a,b,c] leaves
                // [a,c], and row 1 then shows c with index 1.
                listViewItem.Populate(_ids[i], i);
            }
            else
            {
                listViewItem.gameObject.SetActive(false);
            }
            
        }
        
        OnRefreshListViewListener?.Invoke(this);
    }

    public void OnClickedDelete(BundleGrantingListViewItem item)
    {
        RemoveItemAtIndex(item.index);
    }

}
