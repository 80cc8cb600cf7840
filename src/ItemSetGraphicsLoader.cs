/*
 * Picks which preassigned graphic slots show each item of an item set, loads the items into them,
 * and then scales the group to fit its parent. Initialize hides every slot and the object itself,
 * shows a pooled loading icon, and calls LoadItemSetMapping to build a dynamic map. In that map,
 * custom slot groups whose slot count equals the item count for their type replace the default
 * groups. GetItemSlot then hands out slots by advancing a per-group itemIndex cursor. Each load
 * callback counts down numberOfItemsLoading; at zero the icon is recycled and the object is shown,
 * while ResizeToParent separately measures the loaders with GetBounds and rescales the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Platform.RainierCommon;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using RainierClientSDK;
using TMPro;
using SharedLogicUtils.DataActions;
using SharedLogicUtils;
using SharedLogicUtils.source.DataTypes;
using DataTypes = SharedLogicUtils.source.DataTypes;

/// <summary>
/// Contains references to graphics for the same type of item to support varying amounts of each item loaded into the same shop item.
/// The selected configuration of GameObjects to show depends on what items are found in an ItemSet.  If there is no configuration
/// that matches exactly what's in an ItemSet, the most generic type will be shown.
/// Example: a pack that grants 2 cards and 1 avatar won't find a card configuration that is expecting 2 avatars, so it defaults to
/// the generic type that supports a varying number of cards and avatars.
/// </summary>
public class ItemSetGraphicsLoader : MonoBehaviour
{
    /// <summary>
    /// ResizeToParent compares the parent's width and height with the content's: Fit takes the
    /// smaller ratio, Fill the larger, the Fit_ modes one axis, and NONE skips resizing entirely.
    /// </summary>
    public enum ScaleMode
    {
        Fit,
        Fit_Width,
        Fit_Height,
        Fill,
        NONE,
    }

    /// <summary>
    /// GetItemType maps item data types onto these values, and they index the per-type count array
    /// in LoadItemSetMapping; BOOSTER_STACK is never returned by GetItemType and only marks the
    /// slot group used for stacked boosters.
    /// </summary>
    public enum ItemType
    {
        BOOSTER_STACK = -1,
        BOOSTER = 0,
        CARD = 1,
        AVATAR = 2,
        DECK_BOX = 3,
        SLEEVE = 4,
        COIN = 5,
        CURRENCY = 6,
        DECK = 7,
        BUILD_BATTLE = 8
    }

    /// <summary>
    /// A group of slots for one item type; itemIndex is the cursor GetItemSlot advances to hand out
    /// the next free slot, and amount (the slot count) is what LoadItemSetMapping compares with the
    /// item count.
    /// </summary>
    [System.Serializable]
    public class ItemTypeSlots
    {
        public ItemType itemType;
        public ItemGraphicsLoader[] itemSlots;
        [HideInInspector]
        public int itemIndex;
        public int amount { get { return itemSlots.Length; } }

        public override string ToString()
        {
            return String.Format("ItemType: {0} Amount: {1} slots: {2}", itemType, itemSlots.Length, itemSlots);
        }

        public ItemTypeSlots()
        { }

        /// <summary>
        /// The slot array is new but holds the same loader references, so copies share GameObjects;
        /// only the cursor is independent and starts at zero.
        /// </summary>
        public ItemTypeSlots(ItemTypeSlots copyRef)
        {
            itemIndex = 0;
            itemType = copyRef.itemType;
            itemSlots = new ItemGraphicsLoader[copyRef.itemSlots.Length];
            copyRef.itemSlots.CopyTo(itemSlots, 0);
        }
    }

    [System.Serializable]
    public class ItemSetMap
    {
        public string friendlyName = "New Map";
        public ItemTypeSlots[] itemMappings;

        public override string ToString()
        {
            var rows = "Item Map " + friendlyName;
            for (int i = 0; i < itemMappings.Length; i++)
            {
                rows += String.Format("\nItem {0}: [{1}]", i, itemMappings[i]);
            }
            return rows;
        }

        public ItemSetMap()
        { }

        /// <summary>
        /// Copies each group through the ItemTypeSlots copy constructor, so the copy has its own
        /// cursors over the same loaders.
        /// </summary>
        public ItemSetMap(ItemSetMap copyRef)
        {
            friendlyName = copyRef.friendlyName;
            itemMappings = new ItemTypeSlots[copyRef.itemMappings.Length];
            for (int i = 0; i < copyRef.itemMappings.Length; i++)
            {
                itemMappings[i] = new ItemTypeSlots(copyRef.itemMappings[i]);
            }
        }
    }

    //The below references to RectTransforms are the different slot types that an item can be loaded into.
    [HeaderAttribute("References")]
    [FormerlySerializedAs("itemTypeSlots")]
    public ItemTypeSlots[] defaultItemSlots;

    [HeaderAttribute("Variables")]
    public ScaleMode scaleMode = ScaleMode.Fit;
    public ItemSetMap[] customMappings;
    /// <summary>
    /// Static, so every instance obtains and recycles its loading icon from the same pool.
    /// </summary>
    static LANNOLIX.Pools.Pool<GameObject> loadingImagePool = new LANNOLIX.Pools.Pool<GameObject>(0);
    string itemSetId = "";
    Image loadingImage;
    ItemSetMap currentMap;
    /// <summary>
    /// Set to the full count before any load starts, so a callback fired during Load cannot drive
    /// it to zero early.
    /// </summary>
    int numberOfItemsLoading = 0;
    List<ItemGraphicsLoader> itemGraphicsLoaders;
    /// <summary>
    /// The BOOSTER_STACK group held by reference (not copied); slot 0 shows the first booster and
    /// slot 1 shows the total booster count.
    /// </summary>
    ItemTypeSlots boosterStacks;
    /// <summary>
    /// Set by LoadItemSetMapping to the total booster units when they exceed the default booster
    /// slots; zero turns stacking off.
    /// </summary>
    int numberOfBoosterStacks = 0;

    private bool shouldStackBoosters { get { return numberOfBoosterStacks > 0; } }

    /// <summary>
    /// The id is kept only for the error message in ResizeToParent.
    /// </summary>
    public void Initialize(string itemSetId)
    {
        this.itemSetId = itemSetId;
        ItemSet itemSet;
        ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(itemSetId, out itemSet);
        Initialize(itemSet);
    }

    public void Initialize(ItemSet itemSet)
    {
        if (itemSet.itemSet == null)
        {
            return;
        }

        // Stays hidden until OnAllItemsLoaded reactivates it, so partly loaded sets are never
        // visible.
        gameObject.SetActive(false);
        foreach (var defaultItemSlot in defaultItemSlots)
        {
            for (var item = 0; item < defaultItemSlot.itemSlots.Length; item++)
            {
                if (defaultItemSlot.itemSlots[item] != null)
                {
                    defaultItemSlot.itemSlots[item].gameObject.SetActive(false);
                    
                    // The booster stack group is reused across calls rather than copied, so its
                    // cursor must be reset here on every Initialize.
                    if (defaultItemSlot.itemType == ItemType.BOOSTER_STACK)
                    {
                        boosterStacks = defaultItemSlot;
                        boosterStacks.itemIndex = 0;
                    }
                }
            }
        }

        DisplayLoadingIcon();

        // Must run before GetItemSlot, because it sets currentMap and numberOfBoosterStacks, which
        // decide where each item goes.
        LoadItemSetMapping(itemSet);

        var itemDataToLoad = new List<KeyValuePair<ItemData, ItemGraphicsLoader>>();

        //Place items in the appropriate slot for display.
        foreach (ItemData item in itemSet.itemSet)
        {
            // Currency-like items take one slot whatever their amount; others take one slot per
            // unit, and amount 0 still takes one. Example: Card amount 3 gives three GetItemSlot
            // calls, Currency amount 500 gives one.
            int itemQuantity = ShouldIgnoreQuantity(item.itemType) ? 1 : item.amount;
            for (var itemIndex = 0; itemIndex < System.Math.Max(1, itemQuantity); itemIndex++)
            {
                var itemSlot = GetItemSlot(item);
                // A null slot means no slot was left or the item was invalid, so that unit is not
                // displayed.
                if (itemSlot != null)
                {
                    itemDataToLoad.Add(new KeyValuePair<ItemData, ItemGraphicsLoader>(item, itemSlot));
                }
            }
        }

        numberOfItemsLoading = itemDataToLoad.Count;
        itemGraphicsLoaders = new List<ItemGraphicsLoader>();
        var itemIdx = 0;
        foreach (KeyValuePair<ItemData, ItemGraphicsLoader> loader in itemDataToLoad)
        {
            itemIdx++;
            LoadItemIntoSlot(loader.Key, loader.Value);
        }
        if (scaleMode != ScaleMode.NONE)
        {
            // Started on the shared coroutine runner because this object was deactivated above,
            // and Unity cannot start coroutines on an inactive object.
            LANNOLIX.Coroutines.AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(ResizeToParent());
        }
    }

    /// <summary>
    /// Does nothing without a ResourceManager, leaving loadingImage null so HideLoadingIcon has
    /// nothing to recycle.
    /// </summary>
    void DisplayLoadingIcon()
    {
        if (ManagerSingleton<ResourceManager>.instance == null) { return; }

        var go = loadingImagePool.Obtain();
        go.name = "Loading Icon";

        loadingImage = go.GetComponent<Image>();

        if (loadingImage == null)
        {
            loadingImage = go.AddComponent<Image>();
        }

        // Parented to this object's parent, not to this object, so the icon stays visible while
        // this object is inactive.
        loadingImage.transform.SetParent(transform.parent);

        // Last sibling draws on top of the item graphics.
        loadingImage.transform.SetAsLastSibling();
        loadingImage.raycastTarget = false;
        var rect = loadingImage.GetComponent<RectTransform>();
        if (rect == null)
        {
            rect = go.AddComponent<RectTransform>();
        }
        // Anchors 0 to 1 with zero offsets stretch the icon over the whole parent.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.localScale = Vector3.one;
        rect.anchoredPosition3D = Vector3.zero;

        loadingImage.sprite = ManagerSingleton<ResourceManager>.instance._defaultItemSprite;
        loadingImage.preserveAspect = true;
        loadingImage.enabled = true;

        go.SetActive(true);
    }

    /// <summary>
    /// The null check makes repeated calls harmless, so both Unload and OnAllItemsLoaded can call
    /// it.
    /// </summary>
    void HideLoadingIcon()
    {
        if (loadingImage)
        {
            loadingImage.gameObject.SetActive(false);
            loadingImagePool.Recycle(loadingImage.gameObject);
            loadingImage = null;
        }
    }

    /// <summary>
    /// Call only after Initialize, which creates the loader list.
    /// </summary>
    public virtual void Unload()
    {
        foreach (var loader in itemGraphicsLoaders)
        {
            loader.Unload();
        }
        itemGraphicsLoaders.Clear();
        HideLoadingIcon();
    }

    /// <summary>
    /// These three types also map to CURRENCY in GetItemType.
    /// </summary>
    private bool ShouldIgnoreQuantity(DataTypes.ItemData.ItemType itemType)
    {
        return itemType == DataTypes.ItemData.ItemType.Currency
            || itemType == DataTypes.ItemData.ItemType.BattleCurrency
            || itemType == DataTypes.ItemData.ItemType.DailyPuzzleCharge;
    }

    private void LoadItemIntoSlot(ItemData itemData, ItemGraphicsLoader itemLoader)
    {
        // The pooled loading icon replaces the per-slot default image.
        itemLoader.displayDefaultImageUntilLoaded = false;
        itemLoader.controller = this;
        itemLoader.Load(itemData, (bool b) =>
            {
                // The slot is activated and counted whatever the success flag is.
                itemLoader.gameObject.SetActive(true);
                OnItemLoaded(b);
            }
        );
        itemGraphicsLoaders.Add(itemLoader);
    }

    /// <summary>
    /// Failed loads count the same as successful ones, so the set is still revealed when some items
    /// fail.
    /// </summary>
    private void OnItemLoaded(bool success)
    {
        numberOfItemsLoading--;
        if (numberOfItemsLoading <= 0)
        {
            OnAllItemsLoaded();
        }
    }

    private void OnAllItemsLoaded()
    {
        HideLoadingIcon();
        gameObject.SetActive(true);
    }

    IEnumerator ResizeToParent()
    {
        //We just want to size the items to fit 'inside' the parent, which would normally stretch the parent to
        //fit the items instead. To work around this, we reset the RectTransform to default values,
        //wait until the new size has been applied, then use the new size as references for how to scale up the items.
        var parentTransform = transform.parent.GetComponent<RectTransform>();
        if (parentTransform == null)
        {
            yield break;
        }

        // The comment above explains why: the transform is reset first, then measured after
        // layout.
        transform.ClearLocalTransform();
        yield return new WaitForEndOfFrame();
        float left = 0, right = 0, top = 0, bottom = 0;
        if (GetBounds(parentTransform, itemGraphicsLoaders, ref left, ref right, ref top, ref bottom))
        {
            // Example: left -100, right 300 gives width 400; offset.x is -(200 - 100) = -100,
            // which moves the bounds' centre (100) to the origin.
            var width = Mathf.Abs(left) + Mathf.Abs(right);
            var height = Mathf.Abs(bottom) + Mathf.Abs(top);
            var offset = new Vector3(width / 2 + left, height / 2 + bottom, 0f) * -1;

            var parentWidth = parentTransform.rect.width;
            var parentHeight = parentTransform.rect.height;

            // use the corner to corner of each axis (top, right, bottom, left) as the relative way
            // to find how much you should scale the height/width of the sprites
            var ratio = new Vector2(parentWidth / width, parentHeight / height);
            var scale = 1f;
            switch (scaleMode)
            {
                case ScaleMode.Fit:
                    scale = Mathf.Min(ratio.x, ratio.y);
                    break;
                case ScaleMode.Fit_Width:
                    scale = ratio.x;
                    break;
                case ScaleMode.Fit_Height:
                    scale = ratio.y;
                    break;
                case ScaleMode.Fill:
                    scale = Mathf.Max(ratio.x, ratio.y);
                    break;
            }
            // Keeps the scale positive so a negative ratio cannot mirror the content.
            scale = Mathf.Abs(scale);
            
            transform.localScale = transform.localScale * scale;
            // The offset is in pre-scale units, so it is multiplied by the same scale to keep the
            // content centred after scaling.
            transform.localPosition = transform.localPosition + offset * scale;
        }
        else
        {
            Debug.LogError("Unable to resize transform of ItemSetGraphicsLoader itemSetId: " + itemSetId + " gameObject: " + gameObject.name);
        }
    }

    /// <summary>
    /// Returns the union of the items' rects in rootTransform's local space. False means the list
    /// was null or empty, or no item had a RectTransform; the ref values are then left as passed
    /// in.
    /// </summary>
    public static bool GetBounds(Transform rootTransform, IEnumerable<ItemGraphicsLoader> items, ref float left, ref float right, ref float top, ref float bottom)
    {
        var first = true; // Help us initialize the value rect
        var foundBounds = false;

        if (items == null || !items.Any())
        {
            Debug.LogError("No item graphics passed into GetBounds");
            return false;
        }
        
        foreach (var item in items)
        {
            var rect = item.gameObject.GetComponent<RectTransform>();

            if (rect != null)
            {
                // Each rect's pivot position is brought into root space, then its pivot-relative
                // edges (xMin, xMax, yMin, yMax) are added after scaling.
                var nodeTransform = rootTransform.InverseTransformPoint(rect.position);
                var nodeRect = rect.rect;
                // The world scale is converted back through the root so edges are measured in root
                // units.
                var nodeScale = rootTransform.InverseTransformVector(rect.lossyScale);
                // The first rect found sets the bounds outright; later rects only widen them.
                if (first)
                {
                    first = false;
                    foundBounds = true;
                    left = nodeTransform.x + nodeRect.xMin * nodeScale.x;
                    right = nodeTransform.x + nodeRect.xMax * nodeScale.x;
                    bottom = nodeTransform.y + nodeRect.yMin * nodeScale.y;
                    top = nodeTransform.y + nodeRect.yMax * nodeScale.y;
                }
                else
                {
                    left = Mathf.Min(nodeTransform.x + nodeRect.xMin * nodeScale.x, left);
                    right = Mathf.Max(nodeTransform.x + nodeRect.xMax * nodeScale.x, right);
                    bottom = Mathf.Min(nodeTransform.y + nodeRect.yMin * nodeScale.y, bottom);
                    top = Mathf.Max(nodeTransform.y + nodeRect.yMax * nodeScale.y, top);
                }
            }
        }

        return foundBounds;
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Figure out which dynamic mappings we should use for our item loading
    /// </summary>
    /// <param name="itemSet"></param>
    private void LoadItemSetMapping(ItemSet itemSet)
    {
        currentMap = null;
        numberOfBoosterStacks = 0;
        // One counter per ItemType name, indexed by the enum value.
        int[] itemData = new int[System.Enum.GetNames(typeof(ItemType)).Length];

        foreach (ItemData item in itemSet.itemSet)
        {
            // Amount 0 counts as 1 here. Currency amounts are counted in full, so Currency 500
            // could only match a custom group with 500 slots.
            itemData[(int)GetItemType(item.itemType)] += Mathf.Max(1, item.amount);
        }
        
        //First build up the prefix items match exactly the Item Set 
        var matchingMappings = new Dictionary<ItemType, ItemTypeSlots>();
        // Every group of every custom map is tested on its own, so matches from different maps can
        // combine; a later match for the same type overwrites an earlier one.
        foreach (var map in customMappings)
        {
            foreach (var mapping in map.itemMappings)
            {
                // Matching is exact. Example: 2 cards and 1 avatar match a 2-slot card group but
                // not a 2-slot avatar group, so avatars use the default group.
                if (mapping.amount == itemData[(int)mapping.itemType])
                {
                    matchingMappings[mapping.itemType] = mapping;
                }
            }
        }

        currentMap = new ItemSetMap();
        currentMap.friendlyName = "Dynamic Map";
        // One entry per default group, in the same order, so a type present only in custom maps is
        // never shown.
        currentMap.itemMappings = new ItemTypeSlots[defaultItemSlots.Length];
        for(int i = 0; i < defaultItemSlots.Length; i++)
        {
            // The copy keeps default cursors untouched; a matched custom group is used directly,
            // so its cursor is reset instead.
            var defaultSlot = new ItemTypeSlots(defaultItemSlots[i]);
            ItemTypeSlots matchedSlot;
            if (matchingMappings.TryGetValue(defaultSlot.itemType, out matchedSlot))
            {
                matchedSlot.itemIndex = 0;
                currentMap.itemMappings[i] = matchedSlot;
            }
            else
            {
                //Default to generic item slot
                currentMap.itemMappings[i] = defaultSlot;
            }

            //set booster
            if (defaultSlot.itemType == ItemType.BOOSTER && defaultSlot.itemSlots.Length < itemData[(int)ItemType.BOOSTER])
            {
                numberOfBoosterStacks = itemData[(int)ItemType.BOOSTER];
            }
        }
    }

    private ItemGraphicsLoader GetItemSlot(ItemData itemData)
    {
        if (!ItemGraphicsLoader.IsValidItem(itemData)) { return null; }
        // In stacking mode the first booster unit gets slot 0 and the second gets slot 1, labelled
        // with the total. Example: 5 boosters give slot 0, then slot 1 showing 5, then null three
        // times.
        if (shouldStackBoosters && itemData.itemType == DataTypes.ItemData.ItemType.Booster && boosterStacks != null)
        {
            if (boosterStacks.itemIndex == 0)
            {
                var result = boosterStacks.itemSlots[0];
                boosterStacks.itemIndex++;
                if (result == null)
                {
                    Debug.LogError(string.Format("expecting a game object in {0} -> {1} at index [{2}], but it was null.", name, "boosterStacks", boosterStacks.itemIndex) +
                        "Please assign the reference to the correct ItemSetGraphicsLoader.");
                }
                return result;
            } else if (boosterStacks.itemIndex == 1) {
                boosterStacks.itemSlots[1].manualQuantity = numberOfBoosterStacks;
                boosterStacks.itemIndex++;
                return boosterStacks.itemSlots[1];
            }
            return null;
        }

        // The first group with a matching type and a free slot wins, and its cursor moves on.
        foreach (ItemTypeSlots itemMapping in currentMap.itemMappings)
        {
            if (itemMapping != null && itemMapping.itemSlots != null && 
                ItemTypeEquals(itemMapping.itemType, itemData.itemType) &&
                itemMapping.itemSlots.Length > itemMapping.itemIndex)
            {
                var result = itemMapping.itemSlots[itemMapping.itemIndex];
                itemMapping.itemIndex++;
                // A missing reference is logged and returned as null, so that unit is skipped.
                if (result == null)
                {
                    Debug.LogError(string.Format("expecting a game object in {0} -> {1} at index [{2}], but it was null.", name, "itemTypeSlots", itemMapping.itemIndex) +
                        "Please assign the reference to the correct ItemSetGraphicsLoader.");
                }
                return result;
            }
        }

        return null;
    }

    public static bool ItemTypeEquals(ItemType itemLoaderType, DataTypes.ItemData.ItemType itemDataType)
    {
        //compare the ItemType from the ItemGraphicsLoader against the appropriate type defined by the ItemData's item type
        return itemLoaderType == GetItemType(itemDataType);
    }

    /// <summary>
    /// Types not listed fall back to CARD.
    /// </summary>
    public static ItemType GetItemType(DataTypes.ItemData.ItemType itemDataType)
    {
        switch (itemDataType)
        {
            case DataTypes.ItemData.ItemType.Card:
                return ItemType.CARD;
            case DataTypes.ItemData.ItemType.Coin:
                return ItemType.COIN;
            case DataTypes.ItemData.ItemType.DeckBox:
                return ItemType.DECK_BOX;
            case DataTypes.ItemData.ItemType.Sleeve:
                return ItemType.SLEEVE;
            case DataTypes.ItemData.ItemType.Avatar:
                return ItemType.AVATAR;
            case DataTypes.ItemData.ItemType.Booster:
                return ItemType.BOOSTER;
            case DataTypes.ItemData.ItemType.Deck:
                return ItemType.DECK;
            case DataTypes.ItemData.ItemType.BattleRecipe:
                return ItemType.BUILD_BATTLE;
            case DataTypes.ItemData.ItemType.Currency:
            case DataTypes.ItemData.ItemType.BattleCurrency:
            case DataTypes.ItemData.ItemType.DailyPuzzleCharge:
                return ItemType.CURRENCY;
        }
        return ItemType.CARD;
    }
}
