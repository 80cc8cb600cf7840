/*
 * Chooses which shop layout prefab to spawn for an item set, by index into the resource manager's
 * shopLayoutResources, and returns spawned loaders to that pool.
 */
using SharedLogicUtils.source.DataTypes;
using UnityEngine;

public class ItemSetGraphicTemplates : MonoSingleton<ItemSetGraphicTemplates> {
    /// <summary>
    /// A single item uses the index from ItemSetGraphicsLoader.GetItemType. Otherwise items are
    /// counted per ItemData.ItemType value and the rules below are checked in order. The first
    /// match wins, and 12 is the fallback.
    /// </summary>
    private int GetTemplateIndex(ItemSet itemSetData) {
        // Loads single-item bundle
        if (itemSetData.itemSet.Count == 1) {
            int singleIndex = (int)ItemSetGraphicsLoader.GetItemType(itemSetData.itemSet[0].itemType);
            return singleIndex;
        }

        int[] itemTypeCount = new int[System.Enum.GetValues(typeof(ItemData.ItemType)).Length];

        foreach (ItemData itemData in itemSetData.itemSet) {
            itemTypeCount[(int)itemData.itemType]++;
        }

        // Loads the default deck template bundle
        if (itemTypeCount[9] == 1 && itemTypeCount[10] == 1 && itemTypeCount[2] == 1 && itemTypeCount[5] == 1 &&
            itemTypeCount[11] == 0 && itemTypeCount[3] == 0 && itemTypeCount[1] == 0 && itemTypeCount[0] == 0 && itemTypeCount[7] == 0) {
            // Needs exactly one item each of types 9, 10, 2 and 5 and none of 11, 3, 1, 0 or 7.
            // Extra items of other types still match.
            return 9;
        }

        if (itemTypeCount[4] == 1) {
            return 11;
        }

        if (itemTypeCount[11] > 0) {
            return 10;
        }

        if (itemTypeCount[5] > 1) {
            return 13;
        }

        // Loads the bundle item combo thumbnail bundle
        return 12;
    }

    public ItemSetGraphicsLoader SpawnItemSetGraphicLoader(ItemSet itemSetData, Transform targetParent = null) {
        int templateIndex = GetTemplateIndex(itemSetData);
        // templateIndex is passed on directly as the prefab index.
        return ManagerSingleton<ResourceManager>.instance.shopLayoutResources.SpawnPrefab<ItemSetGraphicsLoader>(templateIndex, targetParent);
    }

    public void DespawnItemSetGraphicLoaderAndReturnToPool(Transform instance) {
        ManagerSingleton<ResourceManager>.instance.shopLayoutResources.DespawnPrefabAndReturnToPool(instance);
    }
}
