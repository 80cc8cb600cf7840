/*
 * Manages a stack of open overlay screens in which the last list entry is the top. Opening pushes
 * a screen, moves the previous top under reparentTarget (optionally scaling it down) and updates
 * blur and input-blocker state. Closing the top pops it, moves the one below back to its parent
 * and reapplies that screen's blur and raycast settings. Overlays below the top can also be
 * removed without touching the top. BlockInput sets a hard block that opening leaves alone and
 * that closing the last overlay does not clear.
 */
using System.Collections.Generic;
using UnityEngine;
using LANNOLIX.UI.Screens;
using LANNOLIX.UI.News;
using LANNOLIX.UI.Screens.ShopScreen;
using LANNOLIX.UI.Screens.EventScreen;

/// <summary>
/// Both lazy getters below depend on these components being present.
/// </summary>
[RequireComponent(typeof(InvisibleUIRaycastTarget), typeof(OverlayAnimations))]
public class OverlayManager : ManagerSingleton<OverlayManager>
{
    public Transform HUDTransform;
    public ShopProductOverlay productOverlay;
    public ExpansionGalleryOverlayController expansionGalleryOverlay;
    public DeckGalleryOverlayController deckGalleryOverlay;
    public BigCardOverlayController bigCardOverlay;
    public AddCardOverlayManager addCardOverlay;
    public RewardOverlaysController rewardsOverlay;
    public ContentItemGrantingOverlay contentItemGrantingOverlay;
    public ExpansionChallengeAnimationsOverlay expansionAnimationsOverlay;
    public ChallengePassOverlay challengePassOverlay;
    public PurchaseRequestOverlay pendingPopupOverlay;
    public ErrorOverlay errorOverlay;
    public ShopPageOverlay shopOverlay;
    public MatchmakingOverlay matchmakingOverlay;
    public BundlesOverlay bundlesOverlay;
    public LoadingPopupOverlay popupOverlay;
    public GiftsOverlay giftsOverlay;
    public NewsOverlay newsOverlay;
    public BoosterDropRatesScreenController boosterDropRatesOverlay;

    [SerializeField] private RectTransform parentTarget, reparentTarget;

    private List<OverlayScreenGroup> openOverlays = new List<OverlayScreenGroup>();
    private InvisibleUIRaycastTarget _inputBlocker;
    private OverlayAnimations _anims;
    private bool isBlurred = false;
    private bool hardBlock = false;

    public SCG_Blur _blurCameraComponent;
    public InfoPopup infoPopup;
    public ProfessorTooltip professorTooltip;
    public ConfirmOverlay confirmOverlay;
    public HUBOverflowMenuController overflowMenu;
    [SerializeField] private GameObject overflowButton;

    public ItemGrantButtonController itemGrantButtonController;
    public RewardsPopupButtonController rewardsPopupButtonController;

    /// <summary>
    /// True only when the button exists, is active in the hierarchy and its parent Canvas is
    /// enabled.
    /// </summary>
    public bool OverflowButtonIsVisible => overflowButton && overflowButton.activeInHierarchy && overflowButton.GetComponentInParent<Canvas>().enabled;

    private InvisibleUIRaycastTarget inputBlocker
    {
        get
        {
            // Lazily fetched and cached, and fetched again if Unity reports the cached component
            // as destroyed.
            if (!_inputBlocker) return _inputBlocker = GetComponent<InvisibleUIRaycastTarget>();
            return _inputBlocker;
        }
    }

    private OverlayAnimations anims
    {
        get {
            if (!_anims) return _anims = GetComponent<OverlayAnimations>();
            return _anims;
        }
    }

    public bool hasOverlayOpen => openOverlays.Count > 0;

    /// <summary>
    /// Top of the stack, or null when nothing is open.
    /// </summary>
    public OverlayScreenGroup currentOverlay => hasOverlayOpen ? openOverlays[openOverlays.Count - 1] : null;

    void Start()
    {
        // Input passes through until an overlay opens. The blur component is exposed for other
        // code.
        inputBlocker.raycastTarget = false;
        _blurCameraComponent = anims.GetBlurComponent();
    }

    #region OverlayPage global functions

    public void OpenOverlay(OverlayScreenGroup overlay)
    {
        // Duplicates are ignored. Exclusivity is checked against the current top only.
        if(IsOverlayAlreadyOpen(overlay) || WillCurrentOverlayExclusivityBeViolated(overlay))
        {
            return;
        }

        RectTransform canv = overlay.transform as RectTransform;
        // The cast gives null for a non-RectTransform, so positioning is skipped.
        if(canv) canv.anchoredPosition = Vector2.zero;

        // While hardBlock is on, the blocker keeps blocking whatever the overlay requests.
        if (inputBlocker && !hardBlock)
        {
            inputBlocker.raycastTarget = overlay.raycastTarget;
        }
        // Blur animates only on a change. For example, opening a second blurred overlay over a
        // blurred one leaves the blur as is.
        if(overlay.blurOnOpen != isBlurred)
        {
            anims.AnimateOverlayBlur(overlay.blurOnOpen);
            isBlurred = overlay.blurOnOpen;
        }

        // This must run before Add, while the previous top is still the last entry.
        if (openOverlays.Count > 0)
        {
            SendToPreviousLayer(openOverlays[openOverlays.Count - 1]);
        }
        
        openOverlays.Add(overlay);
        overlay.OnActivate(this);
    }

    private bool WillCurrentOverlayExclusivityBeViolated(OverlayScreenGroup newOverlay)
    {
        // False on an empty stack because currentOverlay is null. A new overlay that ignores
        // exclusivity is always allowed.
        return !newOverlay.IgnoresOverlayExclusivity && currentOverlay && currentOverlay.IsExclusiveOverlay;
    }

    private bool IsOverlayAlreadyOpen(OverlayScreenGroup overlay)
    {
        return openOverlays.Contains(overlay);
    }

    /// <summary>
    /// An open overlay below the top is hidden and removed from the list; otherwise the top overlay is closed.
    /// </summary>
    public void CloseOverlay(OverlayScreenGroup overlay)
    {
        // Removing a lower overlay leaves blur, input blocking and parents untouched, because
        // those reflect the top.
        if (overlay != null && overlay != currentOverlay && openOverlays.Contains(overlay))
        {
            overlay.OnDeActivate();
            openOverlays.Remove(overlay);
            return;
        }
        CloseOverlay();
    }

    public void ForceCloseOverlay(OverlayScreenGroup overlay)
    {
        if(openOverlays.Count == 0) return;
        if(openOverlays.Contains(overlay))
        {
            // Deactivate may already call back into CloseOverlay and remove it. The check below
            // closes it only if it is still on top afterwards.
            overlay.Deactivate();
            if(overlay == currentOverlay)
            {
                CloseOverlay(currentOverlay);
            }
        }
    }

    public void CloseOverlayInStack(OverlayScreenGroup overlay)
    {
        if(openOverlays.Count == 0) return;
        // -1 means the overlay is not open, and the call does nothing.
        int index = openOverlays.IndexOf(overlay);
        if(index >= 0)
        {
            overlay.Deactivate();
            
            if(overlay == currentOverlay)
            {
                CloseOverlay(currentOverlay);
            }
            else if (openOverlays.Contains(overlay))
            {
                openOverlays.Remove(overlay);
            }
        }
    }

    public void CloseOverlay()
    {
        if (openOverlays.Count == 0)
        {
            return;
        }

        // The top is hidden before the list changes, so indexes below still count it.
        openOverlays[openOverlays.Count-1].OnDeActivate();

        if (openOverlays.Count > 1)
        {
            // The overlay just below the top becomes the new top and gets back its parent, blur
            // and raycast setting. Blur is re-animated even if unchanged.
            OverlayScreenGroup pageOnTop = openOverlays[openOverlays.Count-2];
            RetrieveFromPreviousLayer(pageOnTop);
            isBlurred = pageOnTop.blurOnOpen;
            anims.AnimateOverlayBlur(isBlurred);
            inputBlocker.raycastTarget = pageOnTop.raycastTarget;
        }
        else
        {
            if (isBlurred)
            {
                isBlurred = false;
                anims.AnimateOverlayBlur(isBlurred);
            }
            if (!hardBlock) 
                inputBlocker.raycastTarget = false;
        }

        // Removal comes last so the Count-2 index above pointed at the entry below the top.
        openOverlays.RemoveAt(openOverlays.Count-1);
    }

    public void CloseAllOverlays()
    {
        // Each pass must shrink the list to end the loop. If Deactivate did not remove the top,
        // CloseOverlay pops it. For example, with three open overlays whose Deactivate removes
        // them, the loop runs three times with no extra close.
        while(openOverlays.Count > 0)
        {
            int before = openOverlays.Count;
            currentOverlay.Deactivate();
            if(before == openOverlays.Count)
            {
                CloseOverlay(currentOverlay);
            }
        }
    }

    private void SendToPreviousLayer(OverlayScreenGroup overlay)
    {
        RectTransform rt = overlay.GetComponent<RectTransform>();
        // Layers pushed behind go under reparentTarget with zeroed position and size delta
        // relative to it.
        rt.SetParent(reparentTarget);
        rt.anchoredPosition = Vector2.zero;
        rt.localPosition = Vector3.zero;
        rt.sizeDelta = Vector2.zero;
        if (overlay.animateOnPopLayer)
        {
            anims.SendToPrevious(rt);
        }
        else
        {
            rt.localScale = Vector3.one;
        }
    }

    private void RetrieveFromPreviousLayer(OverlayScreenGroup overlay)
    {
        RectTransform rt = overlay.GetComponent<RectTransform>();
        // An overlay's own parentTarget takes precedence over the manager's default.
        rt.SetParent(overlay.parentTarget? overlay.parentTarget : parentTarget);
        rt.anchoredPosition = Vector2.zero;
        rt.localPosition = Vector3.zero;
        rt.sizeDelta = Vector2.zero;
        if (overlay.animateOnPopLayer)
        {
            anims.ReturnToThis(rt);
        }
        else
        {
            rt.localScale = Vector3.one;
        }
    }

    public void BlockInput(bool state)
    {
        // BlockInput(false) turns raycasting off even if the top overlay wants it.
        inputBlocker.raycastTarget = state;
        hardBlock = state;
    }

    public bool HasBlocker()
    {
        return inputBlocker != null;
    }

    public bool IsCurrentOverlay(OverlayScreenGroup overlay)
    {
        return currentOverlay == overlay;
    }

    public bool IsOpenOverlay(OverlayScreenGroup overlay)
    {
        return openOverlays.Contains(overlay);
    }

    #endregion
}
