using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModalDrawer : UIDrawer
{
    #region Custom SerialFields
    [Header("Custom Inspector References")]
    [SerializeField]
    private RectTransform boundary;
    [SerializeField]
    protected Mask windowMask;
    [SerializeField]
    private GameObject playerHeaderColorGroup;
    [SerializeField]
    private GameObject opponentHeaderColorGroup;
    [SerializeField]
    private GameObject providedCustomHeaderBG;
    [SerializeField]
    private TextMeshProUGUI headerTextForColorization;
    [SerializeField]
    private Color neutralPlayerTextColor;
    [SerializeField]
    private Color specificPlayerTextColor;
    [SerializeField]
    private RectTransform customHeaderParent;
    [SerializeField]
    private LetterboxedGapFillManager optionalLetterboxData;
    [SerializeField]
    private AnimatedSetActive hideableGraphics;
    [Header("Custom Designer Variables")]
    [SerializeField]
    private float expandDuration = 0.75f;
    [SerializeField]
    private float collapseDurationPercent = 0.75f;
    [SerializeField]
    private float collapseDelay = 2f;
    [SerializeField, Range(0.1f, 1f)]
    private float collapsePercentToSlideOffscreen = 0.6f;
    [SerializeField]
    private bool addHeaderHeightToDrawerOpenHeight = true;

    
    #endregion

    #region Data

    private float finalHeight;
    private float hideableImageHeight;
    private Coroutine ExpansionCoroutine;
    private float remainingCollapseDuration;

    public override bool IsFinalHeightCalculated { get; protected set; }

    public override float FinalHeight
    {
        get
        {
            return finalHeight;
        }
    }
    #endregion

    #region Unity Functions
    private void Start()
    {
        hideableImageHeight = hideableGraphics.GetComponent<RectTransform>().rect.height;
        controlledRect.anchoredPosition = new Vector2(0, GetClosedYAnchoredPos());
    }
    #endregion

    protected override void CustomSetup(ModalContainerSetupData setupDataBase)
    {
        base.CustomSetup(setupDataBase);

        if(setupDataBase is ModalDrawerSetupData setupInfo)
        {
            windowMask.showMaskGraphic = setupInfo.ShowBackground;
            forceShowHeader = setupInfo.forceShowHeader;

            providedCustomHeaderBG.SetActive(setupInfo.CustomHeader);

            if(setupInfo.CustomHeader)
            {
                setupInfo.CustomHeader.SetParent(customHeaderParent);

                //Make sure scale/rotation/pos is set so the Layout Group does its math properly.
                setupInfo.CustomHeader.localScale = Vector3.one;
                setupInfo.CustomHeader.localPosition = Vector3.zero;
                setupInfo.CustomHeader.localRotation = Quaternion.identity;

                //These might or might not be needed too, but no need for the extra jitter
                setupInfo.CustomHeader.anchoredPosition = Vector2.zero;
                setupInfo.CustomHeader.sizeDelta = Vector2.zero;
            }

            UpdateColorizedHeader(setupInfo.headerForPlayer);
        }
    }

    public void UpdateColorizedHeader(PlayerID targetPlayer, string headerLocId = null, object[] headerArgs = null)
    {
        playerHeaderColorGroup.SetActive(targetPlayer == PlayerID.LOCAL);
        opponentHeaderColorGroup.SetActive(targetPlayer == PlayerID.OPPONENT);
        headerTextForColorization.color = targetPlayer == PlayerID.UNKNOWN ? neutralPlayerTextColor : specificPlayerTextColor;

        if (headerLocId != null)
        {
            UpdateHeaderText("", headerLocId, headerArgs);
        }
    }

    private float GetClosedYAnchoredPos()
    {
        float targetYAnchoredPosValue = 0;
        if(header)
        {
            targetYAnchoredPosValue -= header.sizeDelta.y;
        }
        if(optionalLetterboxData) //Must move back the full height since wrapping in a container to center it messes with .rect and .sizeDelta
        {
            targetYAnchoredPosValue -= Mathf.Abs(optionalLetterboxData.BottomOffset);
        }
        targetYAnchoredPosValue -= bottomButtonContainer.sizeDelta.y;

        return targetYAnchoredPosValue;
    }

    private float BottomButtonRectHeight()
    {
        if (!bottomButtonContainer.gameObject.activeSelf)
            return 0f;

        return bottomButtonContainer.sizeDelta.y;
    }

    private float HeaderHeight()
    {
        return header.rect.height;
    }

    private float CalculatePreferredHeightForCurrentContent()
    {
        return layoutGroup.preferredHeight + BottomButtonRectHeight() + (addHeaderHeightToDrawerOpenHeight ? HeaderHeight() : 0f);
    }

    private float GetExpandedHeight(float preferredHeight, float customExpansionHeight)
    {
        return Mathf.Min(preferredHeight, boundary.rect.height * customExpansionHeight);
    }

    protected override void StopRunningCoroutines()
    {
        base.StopRunningCoroutines();

        if (ExpansionCoroutine != null && gameObject.activeSelf)
        {
            StopCoroutine(ExpansionCoroutine);
        }
        ExpansionCoroutine = null;
    }

    #region ModalDrawerFunctions
    protected override IEnumerator CustomShow()
    {
        ExpansionCoroutine = StartCoroutine(ExpandCoroutine());

        yield return SlidePanelIn();
    }

    protected override IEnumerator CustomHide()
    {
        ExpansionCoroutine = StartCoroutine(CollapseDrawerViewport());
        yield return new WaitForSeconds(remainingCollapseDuration * collapsePercentToSlideOffscreen);
        yield return SlidePanelOut();

        hideableGraphics.Hide();
    }

    protected override void CustomCloseImmediate()
    {
        StopRunningCoroutines();
        controlledRect.SetSizeDeltaY(bottomButtonContainer.sizeDelta.y);
        controlledRect.SetPivotY(1.0f);
        controlledRect.anchoredPosition = new Vector2(0, GetClosedYAnchoredPos());

        hideableGraphics.Hide();
    }

    private IEnumerator SlidePanelIn()
    {
        float startAnchoredPosY = GetClosedYAnchoredPos();
        float endAnchoredPosY = 0;

        float startTime = revealDuration * (1.0f - controlledRect.pivot.y);
        for (float t = startTime; t < revealDuration; t += Time.smoothDeltaTime)
        {
            float normalizedTime = (t / revealDuration);
            controlledRect.SetPivotY(1.0f - normalizedTime);
            controlledRect.SetAnchoredPosY(Mathf.LerpUnclamped(startAnchoredPosY, endAnchoredPosY, normalizedTime));
            yield return null;
        }

        controlledRect.SetPivotY(0.0f);
        controlledRect.SetAnchoredPosY(endAnchoredPosY);
    }

    private IEnumerator SlidePanelOut()
    {
        float hideDuration = revealDuration * collapseDurationPercent;
        float startAnchoredPosY = 0;
        float endAnchoredPosY = GetClosedYAnchoredPos();

        float startTime = hideDuration * controlledRect.pivot.y;

        yield return new WaitForSeconds(collapseDelay);
        for (float t = startTime; t < hideDuration; t += Time.smoothDeltaTime)
        {
            float normalizedTime = (t / hideDuration);
            controlledRect.SetPivotY(normalizedTime); //Lerp Pivot + AnchoredPos would take too long, so just set it unilaterally
            controlledRect.SetAnchoredPosY(Mathf.Lerp(startAnchoredPosY, endAnchoredPosY, normalizedTime));
            yield return null;
        }

        controlledRect.SetPivotY(1);
        controlledRect.SetAnchoredPosY(endAnchoredPosY);
    }

    private IEnumerator ExpandCoroutine(float customExpansionHeight = 1)
    {
        yield return RecomputeLayoutDimensionsForCurrentContent();

        float preferredHeight = CalculatePreferredHeightForCurrentContent();
        finalHeight = GetExpandedHeight(preferredHeight, customExpansionHeight);
        float viewPortHeight = layoutGroup.preferredHeight;

        AdjustUiForCalculatedHeight(preferredHeight, finalHeight);

        yield return ExpandDrawerViewport(preferredHeight, customExpansionHeight);
    }

    private IEnumerator ExpandDrawerViewport(float preferredHeight, float customExpansionHeight)
    {
        float startHeight = controlledRect.sizeDelta.y;
        float expandedHeight = GetExpandedHeight(preferredHeight, customExpansionHeight);
        float remainingDuration = ((1 - (startHeight / expandedHeight)) * expandDuration);

#if UNITY_EDITOR || DEVELOPMENT_BUILD
        if(DebugConstants.LogModalDrawerShifting)
        {
            Debug.Log($"{name} -- Current Height: {controlledRect.sizeDelta.y}, Preferred: {preferredHeight} -- Viewport Height: {boundary.rect.height} -- Clamped To: {expandedHeight}");
            Debug.Log($"{name} -- Total Duration: {expandDuration}, Remaining: {remainingDuration}");
        }
#endif

        for (float t = 0; t < remainingDuration; t += Time.smoothDeltaTime)
        {
            controlledRect.SetSizeDeltaY(Mathf.LerpUnclamped(startHeight, expandedHeight, normalizedDrawerOpenCurve.Evaluate(t / remainingDuration)));
            yield return null;
        }

        controlledRect.SetSizeDeltaY(expandedHeight);
    }

    private IEnumerator CollapseDrawerViewport()
    {
        IsFinalHeightCalculated = false;
        float totalDuration = expandDuration * collapseDurationPercent;
        float startHeight = controlledRect.sizeDelta.y;
        float collapsedHeight = bottomButtonContainer.sizeDelta.y;
        float remainingDuration = (startHeight / (boundary.rect.height - collapsedHeight)) * totalDuration;
        remainingCollapseDuration = remainingDuration;

#if UNITY_EDITOR || DEVELOPMENT_BUILD
        if (DebugConstants.LogModalDrawerShifting)
        {
            Debug.Log($"{name} -- Current Height: {controlledRect.sizeDelta.y} -- Collapsed Height: {collapsedHeight}");
            Debug.Log($"{name} -- Collapse Duration: {totalDuration}, Remaining: {remainingDuration}");
        }
#endif

        yield return new WaitForSeconds(collapseDelay);

        for (float t = 0; t < remainingDuration; t += Time.smoothDeltaTime)
        {
            controlledRect.SetSizeDeltaY(Mathf.LerpUnclamped(startHeight, collapsedHeight, normalizedDrawerCloseCurve.Evaluate(t / remainingDuration)));
            yield return null;
        }

        //And for modal drawer just set the height directly and move offscreen with animation curve
        controlledRect.SetSizeDeltaY(collapsedHeight);
    }
    #endregion

    #region Shared Functions

    private IEnumerator RecomputeLayoutDimensionsForCurrentContent()
    {
        IsFinalHeightCalculated = false;
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.transform as RectTransform);
        yield return null;
        IsFinalHeightCalculated = true;
    }

    private void AdjustUiForCalculatedHeight(float contentHeight, float drawerHeight)
    {
        bool fitsInDrawerViewport = contentHeight <= boundary.rect.height;
        header.gameObject.SetActive(forceShowHeader || !fitsInDrawerViewport);
        scroller.enabled = !fitsInDrawerViewport;

        if (drawerHeight > hideableImageHeight)
        {
            hideableGraphics.Show();
        }
    }

    private string GetDrawerContentsPrintableString()
    {
        StringBuilder sb = new StringBuilder();
        foreach (ModalDrawerOption option in CurrentOptions)
        {
            sb.AppendLine(option ? $"{option.GetType()} : '{option.name}'" : "Null element");
        }
        return sb.ToString();
    }
        #endregion
}
