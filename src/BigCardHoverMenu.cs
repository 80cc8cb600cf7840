/*
 * Shows a delayed, enlarged preview of a hovered card. BeginHoverInspection first rejects the
 * hover in several cases: the setting is off, the card is missing or damage, its entity ID starts
 * with "PRIVATE", or an open menu blocks inspection. It then places the preview from a region
 * provider, or from a fallback built on defaultPosition, and starts Show on AnywhereCoroutine.
 * Show starts loading the high-res graphic at once but only reveals the preview after
 * appearanceDelayAfterMouseEnter. Close stops a still-pending reveal and hides the preview. The
 * pending-reveal handle is static, so a hover started by any instance cancels one still waiting on
 * another.
 */
using System.Collections;
using DG.Tweening;
using JetBrains.Annotations;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Config;
using LANNOLIX.Coroutines;
using LANNOLIX.Telemetry;
using LANNOLIX.Telemetry.Events;
using LANNOLIX.UI.Actions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

public class BigCardHoverMenu : MonoBehaviour {
    [SerializeField] private RectTransform positionModifier;
    [SerializeField] private float appearanceDelayAfterMouseEnter = 1f;
    [SerializeField] private RectTransform defaultPosition;
    [SerializeField] private Canvas hoverMenuCanvas;
    [SerializeField] private CardMover cardCloneMover;
    [SerializeField] private CardPositioner hoverCardPositioner;
    [SerializeField] private Card3DGraphic hoverCardGraphic;
    [FormerlySerializedAs("boundaryRegion")] 
    [SerializeField] private RectTransform screenBoundaryRegion;
    [SerializeField] private RectTransform cardSizerRegion;

    //If bottom nav button inspection isn't detected, the overlays should use the position from its parent RectTransform
    private IHoverInspectionRegionProvider fallbackRegionProvider;
    
    /// <summary>
    /// Static, so every instance shares one pending reveal. Show sets it back to null once the
    /// delay has passed, so only a reveal that is still waiting gets stopped.
    /// </summary>
    private static Coroutine openCardHover;
    private MaterialPropertyBlock copiedMaterialProperties;
    /// <summary>
    /// Kept so a newer hover can stop an older illustration load before the graphic is
    /// reinitialised for the new card.
    /// </summary>
    private Coroutine graphicLoadRoutine;

    /// <summary>
    /// When true, the provider's screen position is clamped so the whole card stays inside
    /// screenBoundaryRegion.
    /// </summary>
    [SerializeField] private bool enforceScreenPosConstraints;
    
    //This isn't a setting that's exposed to players.
    //It's controlled exclusively by the battle grid debug menu
    public bool IsHoverInspectionSettingEnabled { get; set; } = true;

    public void BeginHoverInspection(Card3D card, [CanBeNull] IHoverInspectionRegionProvider hoverRegionProvider) {
        if (!IsHoverInspectionSettingEnabled || !card || card.IsDamage) {
            return;
        }

        // Don't show private cards
        if (card.IsDamage || card.entityID.StartsWith("PRIVATE")) {
            return;
        }
        
        // Show checks this again after the delay, because a blocking menu can open while the
        // reveal is waiting.
        if (MonoSingleton<MatchManager>.instance.MenuNavigation.IsAnyMenuOpen() && !MonoSingleton<MatchManager>.instance.MenuNavigation.CurrentMenu.AllowHoverInspectionWhileOpen) {
            return;
        }
        
        
        // Only the latest hovered card may appear. The older card's graphic load is stopped
        // separately in ApplyGraphicFromSourceCard.
        if (openCardHover != null) {
            AnywhereCoroutine.Instance.StopCoroutine(openCardHover);
        }

        // The position is taken once, before the delay, so the preview appears where the hover
        // began.
        SetHoverCardPosition(hoverRegionProvider);
        
        openCardHover = AnywhereCoroutine.Instance.StartCoroutine(Show(card));
    }

    public void Close() {
        if (!IsHoverInspectionSettingEnabled) {
            return;
        }
        
        if (openCardHover != null) {
            AnywhereCoroutine.Instance.StopCoroutine(openCardHover);
        }
        SetHoverCardVisibility(false);
    }
    
    private IEnumerator Show(Card3D card) {
        // Loading starts before the wait, so the delay also gives the high-res illustration time
        // to load.
        ApplyGraphicFromSourceCard(card);
        
        yield return new WaitForSeconds(appearanceDelayAfterMouseEnter);
        // Cleared here so that a later Close or BeginHoverInspection does not try to stop a reveal
        // that has already run.
        openCardHover = null;
        
        // A menu opened during the delay that does not allow hover inspection cancels the hover
        // without making it visible.
        if (MonoSingleton<MatchManager>.instance.MenuNavigation.IsAnyMenuOpen() && !MonoSingleton<MatchManager>.instance.MenuNavigation.CurrentMenu.AllowHoverInspectionWhileOpen) {
            yield break;
        }

        MonoSingleton<MatchManager>.instance.debugFocusedCardInfo = card.cardInfo;
        SetHoverCardVisibility(true);

        // This runs on every reveal, after the positioner's GameObject is activated. The history
        // is cleared before the clone mover is attached and told to put the card at the
        // positioner.
        hoverCardPositioner.ClearHistory();
        hoverCardPositioner.SetMover(cardCloneMover);
        cardCloneMover.ForceMovedCardIntoPosition(hoverCardPositioner);
    }

    private void ApplyGraphicFromSourceCard(Card3D card) {
        if (graphicLoadRoutine != null) {
            AnywhereCoroutine.Instance.StopCoroutine(graphicLoadRoutine);
        }
        // The graphic is marked unloaded and re-initialised with the new card's source ID before
        // the high-res load starts, so the load works on the new card.
        hoverCardGraphic.MarkUnloaded();
        hoverCardGraphic.Init(card.cardSourceID, -1, null);
        graphicLoadRoutine = AnywhereCoroutine.Instance.StartCoroutine(hoverCardGraphic.UseHighResIllustration());
    }

    private void SetHoverCardPosition(IHoverInspectionRegionProvider regionProvider) {
        // The fallback is built on first use and then reused for every hover that supplies no
        // provider.
        if (fallbackRegionProvider == null) {
            fallbackRegionProvider = new FallbackHoverRegionProvider(
                hoverMenuCanvas,
                defaultPosition
            );
        }
        
        if (regionProvider == null) {
            regionProvider = fallbackRegionProvider;
        }
        var newPos = regionProvider.GetHoverCardScreenSpacePosition();

        if (enforceScreenPosConstraints) {
            newPos = ConstrainScreenPos(newPos);
        }
        
        // Turns the screen point into the canvas's local space through its world camera. If the
        // point can't be mapped, the call returns false and the previous position is kept.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(hoverMenuCanvas.transform as RectTransform, newPos, hoverMenuCanvas.worldCamera, out var localPoint)) {
            positionModifier.localPosition = localPoint;
        }
    }

    /// <summary>
    /// Reused buffer for corners. GetWorldCorners fills them bottom-left, top-left, top-right,
    /// bottom-right, so indices 0 and 2 are opposite corners.
    /// </summary>
    private readonly Vector3[] worldCorners = new Vector3[4];
    /// <summary>
    /// Insets the boundary by half the card's on-screen size on each side, so a card centred at the
    /// result stays inside. Example: the boundary spans screen x 0–1000 and the card sizer is 200
    /// wide, so the half extent is 100 and x is clamped to 100–900. A request at 950 becomes 900.
    /// </summary>
    private Vector2 ConstrainScreenPos(Vector2 requestedScreenPos) {
        var cam = MonoSingleton<MatchManager>.instance.cam.cardCamera;
        
        screenBoundaryRegion.GetWorldCorners(worldCorners);
        
        var minCardRegionInScreenSpace = (Vector2)cam.WorldToScreenPoint(worldCorners[0]);
        var maxCardRegionInScreenSpace = (Vector2)cam.WorldToScreenPoint(worldCorners[2]);

        cardSizerRegion.GetWorldCorners(worldCorners);
        var minCardSizerRegionInScreenSpace = (Vector2)cam.WorldToScreenPoint(worldCorners[0]);
        var maxCardSizerRegionInScreenSpace = (Vector2)cam.WorldToScreenPoint(worldCorners[2]);
        
        var cardHalfExtent = (maxCardSizerRegionInScreenSpace - minCardSizerRegionInScreenSpace) / 2;
        // Abs keeps the half extent positive even if the projected corners come out in reversed
        // order.
        cardHalfExtent.x = Mathf.Abs(cardHalfExtent.x);
        cardHalfExtent.y = Mathf.Abs(cardHalfExtent.y);
        
        var insetMinConstraint = minCardRegionInScreenSpace + cardHalfExtent;
        var insetMaxConstraint = maxCardRegionInScreenSpace - cardHalfExtent;

        return new Vector2(
            Mathf.Clamp(requestedScreenPos.x, insetMinConstraint.x, insetMaxConstraint.x),
            Mathf.Clamp(requestedScreenPos.y, insetMinConstraint.y, insetMaxConstraint.y)
        );
    }

    /// <summary>
    /// Visibility is the active state of the positioner's GameObject, which is the slot the clone
    /// mover places the card into.
    /// </summary>
    private void SetHoverCardVisibility(bool isVisible) {
        hoverCardPositioner.gameObject.SetActive(isVisible);
    }
}

/// <summary>
/// Used when BeginHoverInspection gets no region provider. It returns the default rect's pivot,
/// converted to screen space for the hover canvas.
/// </summary>
public class FallbackHoverRegionProvider : IHoverInspectionRegionProvider {
    
    private readonly Canvas canvas;
    private readonly RectTransform defaultRect;

    public FallbackHoverRegionProvider(Canvas canvas, RectTransform defaultRect) {
        this.canvas = canvas;
        this.defaultRect = defaultRect;
    }
    
    public Vector2 GetHoverCardScreenSpacePosition() {
        return defaultRect.GetPivotInScreenSpace(canvas);
    }
}
