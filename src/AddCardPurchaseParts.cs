/*
 * Sets up the purchase button: when unowned is true it shows the unowned label and the error icon
 * instead of the default icon; references that are not assigned are skipped.
 */
using LANNOLIX;
using LANNOLIX.Localization;
using UnityEngine;

public class AddCardPurchaseParts : MonoBehaviour
{
    [Header("Required  Local References")]

    [SerializeField]
    private LocText buttonText;

    [SerializeField]
    private GameObject defaultIcon;

    [SerializeField]
    private GameObject errorIcon;

    public void Setup(bool unowned)
    {
        if (buttonText)
        {
            buttonText.SetTextByID(unowned ? @"ui_purchase_unowned" : @"ui_purchase_common");
        }

        if (defaultIcon)
        {
            defaultIcon.SetActive(!unowned);
        }

        if (errorIcon)
        {
            errorIcon.SetActive(unowned);
        }
    }
}
