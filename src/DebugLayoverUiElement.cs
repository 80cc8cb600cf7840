/*
 * Generic base for debug menu elements. The non-generic DebugLayoverUiElement lets callers set up,
 * refresh, group and clean up any element without knowing its packet type. The generic layer casts
 * the packet, keeps it, and links it back to the element.
 */
using TMPro;
using UnityEngine;

public abstract class DebugLayoverUiElement<TSetup> : DebugLayoverUiElement
    where TSetup : DebugLayoverUiElementSetup
{
    #region Serialized Fields

    [SerializeField] private TextMeshProUGUI nameDisplay;

    #endregion

    protected TSetup typedSetupData;

    public bool IsInitialized => typedSetupData != null;
    
    public sealed override DebugLayoverUiElementSetup CachedSetupData => typedSetupData;

    protected UnityEngine.UI.Graphic NameDisplayGraphic => nameDisplay;

    public sealed override void Setup(DebugLayoverUiElementSetup setupData)
    {
        // A packet of another type throws InvalidCastException here.
        Setup((TSetup) setupData);
    }


    private void Setup(TSetup setupPacket)
    {
        if (nameDisplay)
        {
            string displayString = setupPacket.DisplayName;
            nameDisplay.SetText(displayString);
        }

        // The packet is stored before CustomSetup so subclasses can read typedSetupData.
        // SetupLayout runs last.
        this.typedSetupData = setupPacket;
        this.typedSetupData.CacheSpawnedElement(this);
        this.CustomSetup(setupPacket);
        this.SetupLayout(setupPacket: setupPacket);
    }

    protected virtual void SetupLayout(TSetup setupPacket)
    {
    }

    public sealed override void Cleanup()
    {
        this.typedSetupData?.ClearCachedElement();
        this.ClearGroupLinkage();
        // CustomCleanup runs after the packet is cleared, so overrides must not read
        // typedSetupData.
        this.typedSetupData = null;
        if (nameDisplay)
        {
            nameDisplay.SetText("UNINITIALIZED");
        }

        this.CustomCleanup();
    }

    /// <summary>
    /// Placeholder text is returned until Setup has run.
    /// </summary>
    public sealed override string DisplayName => typedSetupData != null ? typedSetupData.DisplayName : "Setup must be called first!";
    public sealed override string AccessName => typedSetupData != null ? typedSetupData.AccessName : "Setup must be called first!";

    protected virtual bool PrettifyDisplayName => true;

    protected abstract void CustomSetup(TSetup uiSetup);
    protected abstract void CustomCleanup();
}

/// <summary>
/// This allows us to treat arbitrary Debug UI elements the exact same, without generics.
/// </summary>
public abstract class DebugLayoverUiElement : MonoBehaviour
{
    /// <summary>
    /// Set by LinkToGroup and cleared by Cleanup.
    /// </summary>
    protected DebugLayoverUiGroup linkedGroup;
    
    public abstract DebugLayoverUiElementSetup CachedSetupData { get; }
    public abstract string DisplayName { get; }
    public abstract string AccessName { get; }
    public abstract void Setup(DebugLayoverUiElementSetup setupData);
    public abstract void Cleanup();

    public void RefreshWithCachedSetupData()
    {
        // Re-runs Setup with the packet already held. Before the first Setup, this passes null.
        Setup(CachedSetupData);
    }

    public void LinkToGroup(DebugLayoverUiGroup parentGroup)
    {
        linkedGroup = parentGroup;
    }

    public void ClearGroupLinkage()
    {
        linkedGroup = null;
    }
    
}
