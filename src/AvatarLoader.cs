/*
 * SetAvatarItems takes equipped item strings keyed by customization type; its body is empty.
 */
using SharedLogicUtils;
using SharedSDKUtils;
using System.Collections.Generic;
using UnityEngine;

public class AvatarLoader : MonoBehaviour
{
    public void SetAvatarItems(Dictionary<AvatarCustomizationType, string> equippedItems)
    {
    }
}
