using System.Collections.Generic;
using SharedSDKUtils;

//Options list to display to the user
//Right now it functions as a CosmeticServiceResponse subset (top level, not the whole response)

  /// <summary>
  /// Contains owned customizations in a 2 dimensional array.
  /// </summary>
  [System.Serializable]
  public class CustomizationInventory : PersistentSaveData
  {
    /// <summary>
    /// Indexed by customization type; the array and each set must exist before the methods below
    /// are called, or they throw.
    /// </summary>
    public HashSet<string>[] ownedCustomizationLists;
    public bool IsDirty { get; set; }
    protected bool _hasInitialized;
    public CustomizationInventory()
    {
        // A new inventory starts dirty, so it counts as unsaved.
        IsDirty = true;
    }
    public virtual void SaveCustomizations()
    {
    }
    /// <summary>
    /// Behaves the same as the base AddToInventory, but overrides of AddToInventory may also save
    /// while this one does not.
    /// </summary>
    public virtual void AddToInventoryWithoutSaving(int type, string name)
    {
      IsDirty = true;
      ownedCustomizationLists[type].Add(name);
    }
    public virtual void AddToInventory(int type, string name)
    {
      IsDirty = true;
      ownedCustomizationLists[type].Add(name);
    }
    public virtual void RemoveFromInventory(int type, string name)
    {
      IsDirty = true;
      ownedCustomizationLists[type].Remove(name);
    }
    public virtual bool IsOwned(int type, string name)
    {
      return ownedCustomizationLists[type].Contains(name);
    }
  }
