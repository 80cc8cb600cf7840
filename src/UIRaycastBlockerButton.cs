using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This script is used to block mouse inputs as opaque ui elements would, but without needing a graphic component.
/// When blocking certain raycasts, ui elements may not have a graphically opaque surface thats receptive to mouse input
/// But still needing to align and register raycast checks. We still need these raycasts to block behind purposefully the exact
/// same way other objects do.
/// For that reason, you have this. Behold, a seamless, invisible button that you can assign to an input that does nothing but get in the way.
/// The rectTransform and collider components will do all the work.
/// </summary>
public class UIRaycastBlockerButton : InteractableButton
{
    /// <summary>
    /// This interactable Button does not actually do anything on interaction (other than being very much in the way)
    /// </summary>
    public override void OnClick()
    {
    }
}
