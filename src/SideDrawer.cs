using System.Collections;
using UnityEngine;

/// <summary>
/// A drawer attached to the left or right screen edge: it slides in horizontally by its own width
/// over revealDuration and slides back out when hidden.
/// </summary>
public class SideDrawer : UIDrawer
{
    public enum AnchorEdge
    {
        LEFT,
        RIGHT,
    }

    [SerializeField] private AnchorEdge defaultEdge = AnchorEdge.RIGHT;
    [SerializeField] private PlayerBasedAssetSwap headerAssetSwapper;

    public AnchorEdge CurrentEdge { get; private set; }

    public float SideDrawerWidth => controlledRect ? controlledRect.rect.width : 0f;

    public override bool IsFinalHeightCalculated { get; protected set; }

    public override float FinalHeight => controlledRect ? controlledRect.rect.height : 0f;

    public PlayerBasedAssetSwap GetHeaderAssetSwapper()
    {
        return headerAssetSwapper;
    }

    protected override void Awake()
    {
        CurrentEdge = defaultEdge;
        base.Awake();
    }

    protected override void CustomSetup(ModalContainerSetupData setupDataBase)
    {
        base.CustomSetup(setupDataBase);
        CurrentEdge = setupDataBase is HorizontalDrawerSetupData horizontal ? horizontal.AnchorEdge : defaultEdge;
        IsFinalHeightCalculated = true;
    }

    /// <summary>The anchored x at which the drawer is fully off screen past its edge.</summary>
    private float ClosedX => CurrentEdge == AnchorEdge.LEFT ? -SideDrawerWidth : SideDrawerWidth;

    protected override IEnumerator CustomShow()
    {
        yield return Slide(ClosedX, 0f, normalizedDrawerOpenCurve);
    }

    protected override IEnumerator CustomHide()
    {
        yield return Slide(controlledRect.anchoredPosition.x, ClosedX, normalizedDrawerCloseCurve);
    }

    protected override void CustomCloseImmediate()
    {
        StopRunningCoroutines();
        controlledRect.SetAnchoredPosX(ClosedX);
    }

    private IEnumerator Slide(float fromX, float toX, AnimationCurve curve)
    {
        for (float t = 0f; t < revealDuration; t += Time.deltaTime)
        {
            controlledRect.SetAnchoredPosX(Mathf.LerpUnclamped(fromX, toX, curve.Evaluate(t / revealDuration)));
            yield return null;
        }
        controlledRect.SetAnchoredPosX(toX);
    }
}
