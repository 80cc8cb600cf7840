/*
 * Portrait base for player-selection views. SetupCustomSelectionUI caches the overlay and hands
 * the drawer builder to the subclass's SetupModalDrawer. Leaving for board inspection fades and
 * unblocks the background and hides the drawer, returning reverses this, and closing clears the
 * slots and releases the drawer's options before closing it.
 */
using MatchLogic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public abstract class PlayerSelectionOverlayCustomView_V : PlayerSelectionOverlayCustomView
{
    private EventTrigger eventTrigger;

    // Cached function calls
    protected PlayerSelectionOverlay overlay;

    // Variables from the hidden Active Set UI element
    [SerializeField] private Animator activeSetAnimator;
    [SerializeField] private CanvasGroup backgroundGraphic;
    [SerializeField] protected ModalDrawerBuilder customSelectionBuilder;

    protected abstract void SetupModalDrawer(PlayerSelection selection, ModalDrawerBuilder drawerBuilder);

    public override void SetupCustomSelectionUI(PlayerSelectionOverlay overlay, PlayerSelection selection)
    {
        // Cache frequently used variables
        this.overlay = overlay;

        SetupModalDrawer(selection, customSelectionBuilder);
    }

    /// <summary>
    /// Does nothing and does not call the base.
    /// </summary>
    public override void OnOpen(BattleMenu PreviousMenu) { }

    public override void OnLeave(BattleMenu NextMenu)
    {
        if (NextMenu is BoardInspectionMenu)
        {
            activeSetAnimator.enabled = false;
            // Raycasts stop being blocked at once while the alpha fades over 0.2 seconds, so the
            // board can be used during the fade.
            backgroundGraphic.CrossFadeAlpha(0.0f, 0.2f, null);
            backgroundGraphic.blocksRaycasts = false;

            customSelectionBuilder.Drawer.Hide();
        }
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        if (PreviousMenu is BoardInspectionMenu)
        {
            backgroundGraphic.blocksRaycasts = true;
            // The animator is re-enabled from the fade's completion callback rather than
            // immediately.
            backgroundGraphic.CrossFadeAlpha(1.0f, 0.2f, () => { activeSetAnimator.enabled = true; });

            customSelectionBuilder.Drawer.Show();
        }
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        ClearAllSlots();
        CloseSelectionDrawer();
    }

    protected virtual void OnDisable() 
    {
        // Runs whenever the component is disabled, so the drawer is snapped closed even when
        // OnClose has not run.
        customSelectionBuilder.Drawer.SnapClosed();
    }

    #region Card Selection Modal Drawer Helpers

    private void CloseSelectionDrawer()
    {
        customSelectionBuilder.ReleaseAllOptions();
        customSelectionBuilder.Drawer.Close();
    }

    #endregion
}
