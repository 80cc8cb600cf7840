/*
 * Holds a RectTransform to rotate and one to keep its orientation; Start does nothing.
 */
using UnityEngine;

public class ShopPageCodeCardScanImageRotator : MonoBehaviour
{
    [SerializeField]
    private RectTransform _itemToRotate;

    [SerializeField]
    private RectTransform _itemToRetainOrientation;

    private void Start()
    {
    }
}
