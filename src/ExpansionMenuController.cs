/*
 * Opens and closes an expansion menu by driving whichever of an animator, a draggable drawer, an
 * arrow and a full-screen close target are assigned; each is optional and skipped when null.
 * ToggleExpansion works out the new state and hands it to Toggle, which applies it to all of them.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpansionMenuController : MonoBehaviour {
    const string OpenStr = "isOpen";
    const string ClosedAnim = "ItemMenu_CloseIdle";
    const string OpenAnim = "ItemMenu_OpenIdle";
    [SerializeField] private Animator anim;
    [SerializeField] private DraggableDrawer drawer;
    [SerializeField] private RectTransform expansionArrow;
    [SerializeField] private InvisibleUIRaycastTarget optFullScreenCloseButtonRT;

    public void ToggleExpansion() {
        var shouldOpen = false;
        if (anim != null)
            shouldOpen = !anim.GetBool(OpenStr);
        // When a drawer is assigned, its hidden flag overrides the animator's bool and decides the
        // toggle.
        if (drawer != null)
            shouldOpen = drawer.isHidden;
        Toggle(shouldOpen);
    }
    
    public void Toggle(bool shouldOpen) {
        if (anim != null)
            anim.SetBool(OpenStr, shouldOpen);
        if (drawer != null) {
            if (shouldOpen) {
                drawer.OpenDrawer();
            }
            else {
                drawer.CloseDrawer();
            }
        }
        if (expansionArrow != null)
            expansionArrow.localEulerAngles = new Vector3(0f, 0f, shouldOpen ? 180 : 0);
        if (optFullScreenCloseButtonRT != null)
            optFullScreenCloseButtonRT.raycastTarget = shouldOpen;
    }

    public bool IsAnimating() {
        // Requires anim to be assigned. Returns true until layer 0 reaches the idle state that
        // matches the isOpen bool.
        if (anim.GetBool(OpenStr))
            return !anim.GetCurrentAnimatorStateInfo(0).IsName(OpenAnim);
        return !anim.GetCurrentAnimatorStateInfo(0).IsName(ClosedAnim);
    }
}
