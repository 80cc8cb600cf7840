/*
 * Coordinates a set of ImprovedToggles. Each toggle reports its changes to FilterStatusChanged,
 * which locks a selected toggle when an empty selection is disallowed and switches the others off
 * under unique selection. It then syncs any attached CardFilterOptionDataHolder option and calls
 * the OnFilterStatusChanged hook for subclasses. Members are found lazily under toggleParent or
 * registered by hand, and a helper can freeze the parent's layout group.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.UI;

public class ImprovedToggleGroup : MonoBehaviour
{
    #region Members
    [SerializeField]
    private bool allowNoneSelected;

    [SerializeField]
    private bool useUniqueSelection = true;

    [SerializeField]
    private bool triggerDeactivationCallbacksOnUniqueSelection;

    [SerializeField]
    protected RectTransform toggleParent;

    /// <summary>
    /// Null until ToggleElements is first read or toggles are registered by hand;
    /// ClearRegisteredToggles sets it back so the next read scans toggleParent again.
    /// </summary>
    private ImprovedToggle[] toggleElements;

    protected ImprovedToggle[] ToggleElements
    {
        get
        {
            return toggleElements ?? (toggleElements = toggleParent.GetComponentsInChildren<ImprovedToggle>());
        }
    }

    public bool AllowNoSelection
    {
        get
        {
            return allowNoneSelected;
        }
    }

    public bool UseUniqueSelection
    {
        get
        {
            return useUniqueSelection;
        }
    }

    /// <summary>
    /// One shared instance is reused by every wait instead of allocating one per yield.
    /// </summary>
    static WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

    #endregion

    #region Functions

    /// <summary>
    /// The base group always reports itself as at its default, and SetToDefault does nothing;
    /// subclasses can override both.
    /// </summary>
    public virtual bool IsDefault()
    {
        return true;
    }

    public virtual void SetToDefault()
    {
    }

    public void DisableLayoutGroupOnToggleParent()
    {
        // Layout inputs are calculated now, before the coroutine later switches the layout group
        // off.
        HorizontalOrVerticalLayoutGroup layout = toggleParent.GetComponent<HorizontalOrVerticalLayoutGroup>();
        if (layout)
        {
            layout.CalculateLayoutInputHorizontal();
            layout.CalculateLayoutInputVertical();
        }

        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(DisableLayoutAfterAFrame());
    }

    public void SetAllowNoneSelected(bool allow)
    {
        allowNoneSelected = allow;
    }

    public void SetUseUniqueSelection(bool useUnique)
    {
        useUniqueSelection = useUnique;
    }

    IEnumerator DisableLayoutAfterAFrame()
    {
        // Two end-of-frame waits let layout passes run before the group is disabled.
        yield return wfeof;
        yield return wfeof;

        // The parent may have been destroyed during the wait.
        if(!toggleParent)
        {
            yield break;
        }

        // Only one layout group is disabled: a grid layout group takes priority over a horizontal
        // or vertical one.
        GridLayoutGroup glg = toggleParent.GetComponent<GridLayoutGroup>();
        if (glg)
        {
            glg.enabled = false;
        }
        else
        {
            HorizontalOrVerticalLayoutGroup layout = toggleParent.GetComponent<HorizontalOrVerticalLayoutGroup>();
            if(layout)
            {
                layout.enabled = false;
            }
        }
    }

    public void FilterStatusChanged(ImprovedToggle updatedToggle, bool silentChange)
    {
        // With allowNoneSelected false, a toggle that is on becomes non-interactable so the user
        // can't clear the selection; toggles that are off stay clickable.
        updatedToggle.MyToggle.interactable = allowNoneSelected || !updatedToggle.MyToggle.isOn;

        if (updatedToggle.MyToggle.isOn && useUniqueSelection)
        {
            DeactivateNonMatchingToggles(updatedToggle, silentChange);
        }

        // Syncing and the hook run when the toggle turned on, on any change when selection isn't
        // unique, or on any change when triggerDeactivationCallbacksOnUniqueSelection is set. For
        // example, in unique mode with that flag off, a toggle turning off is ignored here.
        if((updatedToggle.MyToggle.isOn || !useUniqueSelection) || triggerDeactivationCallbacksOnUniqueSelection)
        {
            CardFilterOptionDataHolder dataTracker = updatedToggle.GetComponent<CardFilterOptionDataHolder>();
            if (dataTracker)
            {
                dataTracker.GetCardFilterOption().SetOptionState(updatedToggle.IsOn);
            }

            OnFilterStatusChanged(updatedToggle, silentChange);
        }
    }

    public void ManuallyRegisterToggles(IEnumerable<ImprovedToggle> toggles)
    {
        // Replaces the scanned list; the enumerable is copied into a new array.
        toggleElements = toggles.ToArray();
    }

    public void ClearRegisteredToggles()
    {
        toggleElements = null;
    }

    /// <summary>
    /// Every other toggle is forced off, including ones already off. Silent changes go through
    /// SetState_Silent so their callbacks stay quiet; otherwise isOn is assigned, which raises each
    /// toggle's onValueChanged when its value changes.
    /// </summary>
    private void DeactivateNonMatchingToggles(ImprovedToggle activatedToggle, bool silentChange)
    {
        for (int i = 0; i < ToggleElements.Length; i++)
        {
            if (ToggleElements[i] != activatedToggle)
            {
                if(silentChange)
                {
                    ToggleElements[i].SetState_Silent(false);
                }
                else
                {
                    ToggleElements[i].MyToggle.isOn = false;
                }

                //Fixes issues with programmatically deactivating toggles
                CardFilterOptionDataHolder dataTracker = ToggleElements[i].GetComponent<CardFilterOptionDataHolder>();
                if (dataTracker)
                {
                    dataTracker.GetCardFilterOption()?.SetOptionState(false);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Set the interactability of all toggles in the group
    /// </summary>
    /// <param name="isInteractable"></param>
    public void SetGroupInteractability(bool isInteractable)
    {
        // Goes through each toggle's SetInteractability, so OnInteractableChanged runs only for
        // toggles whose interactability actually changes.
        for (int i = 0; i < ToggleElements.Length; i++)
        {
            ToggleElements[i].SetInteractability(isInteractable);
        }
    }

    /// <summary>
    /// Runs after option syncing; silent tells overrides whether the change came through
    /// SetState_Silent.
    /// </summary>
    protected virtual void OnFilterStatusChanged(ImprovedToggle updatedToggle, bool silent)
    {
    }
}
