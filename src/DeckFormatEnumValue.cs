/*
 * Marks a scene object with a deck format value for other components to read.
 */
using SharedSDKUtils;
using UnityEngine;

public class DeckFormatEnumValue : MonoBehaviour
{
    public DeckFormat formatEnum;
}
