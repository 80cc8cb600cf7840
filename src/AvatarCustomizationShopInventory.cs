/*
 * Groups avatar customization items by customization type. The constructor creates an empty list
 * for every value of the enum, so lookups normally find one. GetListForType returns the stored
 * list itself, so callers fill the inventory by changing that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AvatarCustomizationShopInventory {
    public Dictionary<SharedSDKUtils.AvatarCustomizationType, List<AvatarCustomizationData>> customizationsByType = new Dictionary<SharedSDKUtils.AvatarCustomizationType, List<AvatarCustomizationData>>();

    public AvatarCustomizationShopInventory() {
        foreach (SharedSDKUtils.AvatarCustomizationType customizationType in Enum.GetValues(typeof(SharedSDKUtils.AvatarCustomizationType))) {
            customizationsByType.Add(customizationType, new List<AvatarCustomizationData>());
        }
    }

    public List<AvatarCustomizationData> GetListForType(SharedSDKUtils.AvatarCustomizationType type) {
        List<AvatarCustomizationData> customizations;
        if(customizationsByType.TryGetValue(type, out customizations)) {
            return customizations;
        }

        // This fallback only runs for a key outside the enum's declared values, such as a cast
        // integer, and it registers a new empty list for that key.
        customizationsByType.Add(type, new List<AvatarCustomizationData>());
        return customizationsByType[type];
    }
}
