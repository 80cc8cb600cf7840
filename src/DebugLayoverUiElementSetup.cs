// The game's own debug overlay: the model of one UI row, kept while its pooled element comes and goes.
using System;

public abstract class DebugLayoverUiElementSetup
{
    protected DebugLayoverUiElementSetup(string displayName, string accessName)
    {
        DisplayName = displayName;
        AccessName = accessName;
    }

    public string DisplayName { get; }

    public string AccessName { get; }

    /// <summary>
    /// The element currently showing this model, or null.
    /// </summary>
    public DebugLayoverUiElement SpawnedElement { get; private set; }

    /// <summary>
    /// The element type the pool spawns for this model.
    /// </summary>
    public abstract Type TargetTypeForSetup { get; }

    public virtual string GetDescription() => DisplayName;

    public virtual void RenderToEditorPanel(IEasyDebugEditorPanelRenderer ezDebugEditor)
    {
    }

    public void CacheSpawnedElement(DebugLayoverUiElement element)
    {
        SpawnedElement = element;
    }

    public void ClearCachedElement()
    {
        SpawnedElement = null;
    }

    /// <summary>
    /// Re-reads the model's data from its sources, and rebuilds the spawned element from it when asked.
    /// </summary>
    public void RefreshModelCaches(bool refreshSpawnedElement)
    {
        UpdateCaches();
        if (refreshSpawnedElement && SpawnedElement)
        {
            SpawnedElement.RefreshWithCachedSetupData();
        }
    }

    protected virtual void UpdateCaches()
    {
    }
}

public abstract class DebugLayoverUiElementSetup<TElement> : DebugLayoverUiElementSetup where TElement : DebugLayoverUiElement
{
    protected DebugLayoverUiElementSetup(string displayName, string accessName) : base(displayName, accessName)
    {
    }

    public override Type TargetTypeForSetup => typeof(TElement);
}
