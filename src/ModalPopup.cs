/*
 * A modal popup whose width and position come from the setup data and whose height follows its
 * content. CustomSetup sizes, positions and decorates the window with zero height. After options
 * are added, CalculateAndApplyPopupHeight computes the height one frame later. Showing and hiding
 * fade the window's alpha over fadeDuration, while SetVisibility and CustomCloseImmediate switch
 * it without fading.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class ModalPopup : ModalElementContainer
{
    [SerializeField] private AnimatedSetActive activeSetter;
    [SerializeField] private CanvasGroup windowCanvasGroup;
    [SerializeField] private CanvasGroup backgroundCanvasGroup;
    [SerializeField] private FancyHeader fancyHeader;
    [SerializeField] private GameObject fancyHorizontalTrim;

    [SerializeField] private float fadeDuration = 0.2f;
    [SerializeField] private float maxHeight = 1000.0f;
    [SerializeField] private float extraBottomContentPadding = 15.0f;

    public override bool IsFinalHeightCalculated { get; protected set; }
    public override float FinalHeight => controlledRect.rect.height;
    private bool showingBottomBar = true;

    protected override void CustomSetup(ModalContainerSetupData setupDataBase)
    {
        if (setupDataBase is ModalPopupSetupData modalPopupSetupData)
        {
            // Width
            controlledRect.SetSizeDeltaX(modalPopupSetupData.Width);
            // Height starts at zero and is set once the content height is known.
            controlledRect.SetSizeDeltaY(0.0f);

            // Position
            if (modalPopupSetupData.PositionType == ModalPopupSetupData.PositionMode.ANCHORED_POS)
            {
                // ANCHORED_POS uses Position as the anchored position directly; SCREEN_SPACE converts
                // it from screen coordinates. Any other mode leaves the position unchanged.
                controlledRect.anchoredPosition = modalPopupSetupData.Position;
            }
            else if (modalPopupSetupData.PositionType == ModalPopupSetupData.PositionMode.SCREEN_SPACE)
            {
                controlledRect.SetAnchoredPositionInScreenSpaceCoordinates(modalPopupSetupData.Position);
            }

            // Fancy Header
            bool showFancyHeader = modalPopupSetupData.FancyHeaderSetup != null;
            // The header and its trim are shown or hidden together.
            fancyHeader.gameObject.SetActive(showFancyHeader);
            fancyHorizontalTrim.gameObject.SetActive(showFancyHeader);
            if (showFancyHeader)
            {
                fancyHeader.Setup(modalPopupSetupData.FancyHeaderSetup.playerBG, modalPopupSetupData.HeaderName, modalPopupSetupData.HeaderLocID, modalPopupSetupData.FancyHeaderSetup.subHeaderText, modalPopupSetupData.FancyHeaderSetup.subHeaderLocID);
            }
        }
        else
        {
            // Width
            controlledRect.SetSizeDeltaX(CommonPopupSettings.PopupWidth);
            // Setup data without popup fields falls back to the common width, a centred position
            // and no fancy header; height again starts at zero.
            controlledRect.SetSizeDeltaY(0.0f);

            // Position
            controlledRect.anchoredPosition = Vector2.zero;

            // Fancy Header
            fancyHeader.gameObject.SetActive(false);
            fancyHorizontalTrim.gameObject.SetActive(false);
        }

        // Setup bottom button row
        showingBottomBar = setupDataBase.ShowBottomButtonRegion;
        bottomButtonContainer.gameObject.SetActive(showingBottomBar);
        // Example: an 80-high bottom bar with the default 15 of extra padding gives 95; with the
        // bar hidden the padding is 15.
        layoutGroup.padding.bottom = Mathf.RoundToInt(BottomBarHeight(showingBottomBar) + extraBottomContentPadding);

        activeSetter.Show();
    }

    protected override void TurnOnContainerIfDisabled()
    {
        activeSetter.Show();
    }

    protected override void HandleAddedOptions(List<ModalDrawerOption> options)
    {
        base.HandleAddedOptions(options);

        // Waits one frame after the base adds the options before measuring; the command receives
        // this popup as self.
        AnywhereCoroutine.Instance.YieldForFrame()
            .ThenExecute(Command.Obtain<ModalPopup>(this, self =>
            {
                // Position option buttons
                self.CalculateAndApplyPopupHeight();
            }));
    }

    private void CalculateAndApplyPopupHeight()
    {
        // The forced rebuild and layout input calculation make preferredHeight reflect the current
        // content.
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentParent);
        layoutGroup.CalculateLayoutInputHorizontal();
        layoutGroup.CalculateLayoutInputVertical();

        // Height is everything above the bottom bar + either the scrollable max height or the uncapped content height - the space needed for the bottom bar and padding
        float heightNeeded = layoutGroup.preferredHeight + TopBarHeight;

        // Example with maxHeight 1000, a header of 100 and a bottom bar of 80: content of 700
        // needs 800, stays clamped and gets 15 - 80 = -65 of padding, giving 735; content of 1200
        // needs 1300, is capped at 1000 with elastic scrolling and no extra padding.
        bool shouldClampHeight = heightNeeded > maxHeight;
        if (shouldClampHeight)
        {
            heightNeeded = maxHeight;
            scroller.movementType = ScrollRect.MovementType.Elastic;
        }
        else // Unclamp height
        {
            scroller.movementType = ScrollRect.MovementType.Clamped;
        }

        float paddingToUse = shouldClampHeight ? 0.0f : extraBottomContentPadding - BottomBarHeight(showingBottomBar);

        controlledRect.SetSizeDeltaY(heightNeeded + paddingToUse);
    }

    private float TopBarHeight => header.rect.height;
    private float BottomBarHeight(bool showBottomBar) => showBottomBar ? bottomButtonContainer.rect.height : 0;

    protected override IEnumerator CustomHide()
    {
        // Raycasts are blocked first, so the window stops taking input during the fade.
        windowCanvasGroup.blocksRaycasts = false;
        activeSetter.Hide();

        // Alpha falls from 1 towards 0 using smoothed frame time; the loop stops just short of the
        // end, so alpha is set to exactly 0 afterwards.
        for (float t = 0.0f; t < fadeDuration; t += Time.smoothDeltaTime)
        {
            windowCanvasGroup.alpha = 1 - (t / fadeDuration);
            yield return null;
        }

        windowCanvasGroup.alpha = 0.0f;
    }

    protected override void CustomCloseImmediate()
    {
        windowCanvasGroup.alpha = 0.0f;

        if (activeSetter.gameObject.activeSelf)
        {
            // Deactivated only when active, with no fade.
            activeSetter.gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        // Disabling the popup before it is closed snaps it closed immediately.
        if (!IsClosed)
        {
            SnapClosed();
        }
    }

    protected override IEnumerator CustomShow()
    {
        // Input is accepted as soon as the fade-in begins.
        windowCanvasGroup.blocksRaycasts = true;
        for (float t = 0.0f; t < fadeDuration; t += Time.smoothDeltaTime)
        {
            windowCanvasGroup.alpha = t / fadeDuration;
            yield return null;
        }

        windowCanvasGroup.alpha = 1.0f;
    }

    public override void SetVisibility(bool visible)
    {
        windowCanvasGroup.blocksRaycasts = visible;
        backgroundCanvasGroup.blocksRaycasts = visible;
        // Alpha is left unchanged; only input blocking and the window object's active state
        // change.
        controlledRect.gameObject.SetActive(visible);
    }

    // Pass in data using a derived ModalContainerSetupData object from E150 onward
    public class FancyHeaderSetup
    {
        /// <summary>
        /// Holds the sub-header text or localization ID and the player whose background the header
        /// uses; these values are passed to FancyHeader.Setup.
        /// </summary>
        public string subHeaderText;
        public string subHeaderLocID;
        public PlayerID playerBG;
        public FancyHeaderSetup(string subheaderTxt, string subheaderLocID, PlayerID player)
        {
            subHeaderText = subheaderTxt;
            subHeaderLocID = subheaderLocID;
            playerBG = player;
        }
    }
}
