/*
 * Base for debug UI groups that fill a content transform with elements drawn from a shared pool.
 * Initialize stores the pool and layover once, runs the subclass hook, then initializes children.
 * Show and Hide toggle visibility and call their hooks, and Hide also returns the pooled elements
 * under the content parent. Spawning activates an element through the pool and then forces the
 * layout group on the parent to rebuild.
 */
using System.Collections.Generic;
using LANNOLIX.Extensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Abstraction designed to encapsulate the idea of 'Screen' management.
/// </summary>
public abstract class DebugLayoverUiGroup : MonoBehaviour
{
    [SerializeField]
    protected Transform contentParent;

    public abstract bool IsVisible { get; }
    
    public abstract void SetVisibility(bool isVisible);

    public bool IsInitialized { get; private set; }
    public bool IsInitializing { get; private set; }

    /// <summary>
    /// Needed to convert Components into objects usable in layover screens.
    /// </summary>
    protected DebugUiElementPool uiPool { get; private set; }

    protected DebugLayover parentLayover { get; private set; }
    
    /// <summary>
    /// Repeat calls return at once; IsInitializing is true only while Initialize_Custom runs, and
    /// children are set up only after this group counts as initialized.
    /// </summary>
    public void Initialize(DebugLayover parentLayover, DebugUiElementPool uiPool, DebugLayoverUiGroup parentGroup)
    {
        if (IsInitialized) return;
        
        IsInitializing = true;
        
        this.uiPool = uiPool;
        this.parentLayover = parentLayover;
        Initialize_Custom(parentLayover, uiPool, parentGroup);
        
        IsInitializing = false;
        IsInitialized = true;

        InitializeChildren(parentLayover, uiPool, parentGroup);
    }

    public void Show()
    {
        // When already visible, Show_Custom is skipped, so a repeated Show does not spawn the
        // elements twice.
        if (IsVisible) return;
        
        SetVisibility(true);
        Show_Custom();
    }

    public void Hide()
    {
        // Hide has no visibility check, so every call recycles the group's elements.
        SetVisibility(false);
        Hide_Custom();

        CleanupPooledUiElements();
    }

    /// <summary>
    /// Conditional attribute: the calls to this hook, Show_Custom and Hide_Custom in this class are
    /// compiled only when ENABLE_DEBUG is defined, so without it no subclass hook runs.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    protected virtual void Initialize_Custom(DebugLayover layover, DebugUiElementPool pool, DebugLayoverUiGroup parentGroup) { }
    
    protected virtual void InitializeChildren(DebugLayover layover, DebugUiElementPool pool, DebugLayoverUiGroup parentGroup) { }
    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    protected virtual void Show_Custom() { }
    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    protected virtual void Hide_Custom() { }
    
    /// <summary>
    /// // Using this method instead of ActivateAndSetupLayoverElement allows us to not worry about external group parent transforms simple code call types
    /// </summary>
    protected void SpawnUiElementToGroup (DebugLayoverUiElementSetup uiElementSetup, bool doLayoutRebuild = true, Transform parentOverride = null)
    {
        uiPool.ActivateAndSetupLayoverElement(uiElementSetup, parentOverride ?? contentParent, this);

        if (doLayoutRebuild)
        {
            ForceRebuildGroupLayout();
        }
    }

    /// <summary>
    /// Method is provided simply to ensure a more consistent API throughout this class.
    /// Forces rebuild at the end to avoid many calls in short succession.
    /// </summary>
    protected void SpawnUiElementsToGroup(IEnumerable<DebugLayoverUiElementSetup> uiSetupPackets, Transform parentOverride = null)
    {
        // The layout rebuild is deferred, so ten setups cost one rebuild at the end instead of
        // ten.
        foreach (var setupPacket in uiSetupPackets)
        {
            SpawnUiElementToGroup(setupPacket, false, parentOverride);
        }

        ForceRebuildGroupLayout(parentOverride);
    }

    protected void CleanupPooledUiElements(Transform parentOverride = null)
    {
        uiPool.RecycleActivatedUiElementsWithParent(parentOverride ?? contentParent);
    }

    public void ExecuteActionOnUiElementsOfType<T>(System.Action<T> action, Transform parentOverride = null) where T : DebugLayoverUiElement
    {
        uiPool.ExecuteActionOnUiElementsOfType(parentOverride ?? contentParent, action);
    }

    private void ForceRebuildGroupLayout(Transform parentOverride = null)
    {
        Component parentComp = parentOverride ? parentOverride : contentParent;
        
        var layoutGroup = parentComp.GetComponent<LayoutGroup>();

        // Both checks log a warning and skip the rebuild instead of throwing.
        if (!(parentComp as RectTransform))
        {
            Debug.LogWarning($"Can't force rebuild layout for {nameof(DebugLayoverUiGroup)} of type {GetType()}, as {nameof(contentParent)} is not a {nameof(RectTransform)}.");
            return;
        }

        if (!layoutGroup)
        {
            Debug.LogWarning($"Can't force rebuild layout for {nameof(DebugLayoverUiGroup)} of type {GetType()}, as {nameof(contentParent)} does not have a {nameof(LayoutGroup)} attached.");
            return;
        }

        layoutGroup.ForceRebuild();
    }
}
