using System.Threading.Tasks;
using _Rainier._Core.Scripts.Utils;
using RainierClientSDK.Inventory;
using SharedLogicUtils.DataTypes;
using SharedSDKUtils;
using UnityEngine;

/// <summary>
/// Avatar customization derivative of CustomizationInventory.
/// </summary>
[System.Serializable]
public class AvatarCustomizationPlayerInventory :  CustomizationInventory
{    
    public Outfit _currentOutfit { get; private set; }
    private System.Collections.Generic.Dictionary<string, int> _ownedCustomizationDictionary = new System.Collections.Generic.Dictionary<string, int>();

    public static string SavePath
    {
        get
        {
            return Application.persistentDataPath + "/avatarCust.save";
        }
    }

    public void Initialize()
    {
        // Initialize sends the current outfits to the service; _hasInitialized is set only after
        // that finishes, success or not.
        AsyncWrapper.WrapperAsync(SaveOutfitsToServiceAsync(), "SaveOutfitsToServiceAsync", "Initialize");
    }

    public bool HasBeenInitialized()
    {
        return _hasInitialized;
    }

    /// <summary>
    /// Marks the inventory initialized without contacting the service.
    /// </summary>
    public void ForceInitialized()
    {
        _hasInitialized = true;
    }

    /// <summary>
    /// Updates the current outfit from inventory.
    /// </summary>
    public void InitializeCurrentOutfit()
    {        
        _currentOutfit = InventoryService.currentOutfit;

        // Fills the owned dictionary from the cache in place, replacing its contents through the
        // ref.
        InventoryService.GetCachedOwnedOutfitItems(ref _ownedCustomizationDictionary);
    }

    /// <summary>
    /// Updates the inventory with owned customizations. An error callback could help, this is performing as we needed for now.
    /// </summary>
    public async void GetUpdatedOwnedCustomizations()
    {        
        await InventoryService.GetOwnedOutfitItemsAsync(_ownedCustomizationDictionary, (response) => { });
    }
    
    public override void SaveCustomizations()
    {
        AsyncWrapper.WrapperAsync(SaveOutfitsToServiceAsync(), "SaveOutfitsToServiceAsync", "SaveCustomizations");
    }

    public void AddToCurrentOutfitInMemory(AvatarCustomizationType type, string name)
    {
        // A null current outfit, before InitializeCurrentOutfit has run, makes this throw.
        _currentOutfit.customizations[type] = name;
    }

    /// <summary>
    /// The base owned lists are not updated; the item goes into the outfit in memory and reaches
    /// the inventory manager only if it is owned.
    /// </summary>
    public override void AddToInventory(int type, string name)
    {
        AddToCurrentOutfitInMemory((AvatarCustomizationType)type, name);
        if (IsOwned(type, name))
        {
            ManagerSingleton<PlayerInventoryManager>.instance.UpdateOutfitInInventory(_currentOutfit);
        }
    }

    public void SaveAvatarItemToInventoryAndService(AvatarCustomizationType type, string name)
    {
        AddToInventory((int)type, name);
        SaveCustomizations();
    }

    public void AddToOwned(string name)
    {
        if (!_ownedCustomizationDictionary.ContainsKey(name))
        {
            // A name is stored only once; a repeated add changes nothing.
            _ownedCustomizationDictionary.Add(name, 1);
        }
    }

    public void UpdateOutfit()
    {
        InitializeCurrentOutfit();
       
    }

    public bool IsCurrentLookMale()
    {
        // A missing outfit counts as male.
        return _currentOutfit == null ||  _currentOutfit.look == AvatarLookType.MALE ;
    }

    public override bool IsOwned(int type, string name)
    {
        // These type values always count as owned, whatever the dictionary holds.
        if (type == 19 || type == 17 || type == 8 ||
            type == 10 || type == 9 || type == 12)
        {
            //Equipment set from manager use this, as it is the order the server sends it back
            return true;
        }

        // Ownership is checked by name alone, ignoring type, so the same name under any other type
        // also counts.
        return _ownedCustomizationDictionary.ContainsKey(name);
    }

    public async Task SaveOutfitsToServiceAsync()
    {
        // The outfit is reloaded only when the save reports success.
        if (await ManagerSingleton<PlayerInventoryManager>.instance.SaveOutfitsToServiceAsync(true)) 
        {
            //Get Current, so we do not save stale copy to new outfit. fire and forget 
            InitializeCurrentOutfit();     

        }
        // Set after the save call, whatever its result; an exception thrown by the save skips this
        // line.
        _hasInitialized = true;
    }
}
