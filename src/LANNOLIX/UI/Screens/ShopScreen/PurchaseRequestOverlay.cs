/*
 * Overlay that displays a message from a localization id. SetDisplayText also shows or hides the
 * close button, which is hidden by default. Close asks the OverlayManager to close the overlay,
 * but only while this object is active in the hierarchy.
 */
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.UI.Screens.ShopScreen
{
    public class PurchaseRequestOverlay : OverlayScreenGroup
    {
        [SerializeField] private LocText text;
        [SerializeField] private Button closeButton;

        public void SetDisplayText(string locId, bool enableCloseButton = false)
        {
            text.SetTextByIDFormat(locId);
            closeButton.gameObject.SetActive(enableCloseButton);
        }

        public void Close()
        {
            if (this.gameObject.activeInHierarchy)
            {
                ManagerSingleton<OverlayManager>.instance.CloseOverlay();
            }
        }
    }
}
