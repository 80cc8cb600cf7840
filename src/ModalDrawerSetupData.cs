/*
 * Holds the drawer setup that ModalDrawer.CustomSetup reads on top of the base data: whether the
 * mask background shows, whether the header is forced visible, an optional custom header that gets
 * reparented into the drawer, and which player's colors tint the header. Both constructors pass
 * the shared arguments to the base class and then store these four settings.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ModalDrawerSetupData : DrawerSetupData
{
    public RectTransform CustomHeader = null;
    public bool forceShowHeader = true;
    public bool ShowBackground = true;
    /// <summary>
    /// UNKNOWN is the default; it hides both player color groups and gives the header the neutral
    /// text color.
    /// </summary>
    public PlayerID headerForPlayer = PlayerID.UNKNOWN;

    public ModalDrawerSetupData(string headerName, BottomButtonSetup bottomButtonSetup, AuxiliaryButtonSetup auxButtonSetup = default, ModalElementContainer.BlockerState blockerState = ModalElementContainer.BlockerState.CLOSE, UIDrawer.ModalDrawerHeaderType headerType = UIDrawer.ModalDrawerHeaderType.DEFAULT, bool forceShowHeader = true, bool ShowBackground = true, UnityAction onClose = null, PlayerID headerColorization = PlayerID.UNKNOWN, RectTransform customHeader = null, bool isClosableViaAutomation = false)
        : base(headerName, bottomButtonSetup, auxButtonSetup, blockerState, headerType, onClose, isClosableViaAutomation)
    {
        this.ShowBackground = ShowBackground;
        this.forceShowHeader = forceShowHeader;

        this.CustomHeader = customHeader;
        this.headerForPlayer = headerColorization;
    }

    /// <summary>
    /// Differs from the other overload only in the header: it takes a localization ID plus format
    /// arguments instead of a header name.
    /// </summary>
    public ModalDrawerSetupData(string headerLocID, object[] headerArgs, BottomButtonSetup bottomButtonSetup, AuxiliaryButtonSetup auxButtonSetup, ModalElementContainer.BlockerState blockerState = ModalElementContainer.BlockerState.CLOSE, UIDrawer.ModalDrawerHeaderType headerType = UIDrawer.ModalDrawerHeaderType.DEFAULT, bool forceShowHeader = true, bool ShowBackground = true, UnityAction onClose = null, PlayerID headerColorization = PlayerID.UNKNOWN, RectTransform customHeader = null, bool isClosableViaAutomation = false)
        : base(headerLocID, headerArgs, bottomButtonSetup, auxButtonSetup, blockerState, headerType, onClose, isClosableViaAutomation)
    {
        this.ShowBackground = ShowBackground;
        this.forceShowHeader = forceShowHeader;

        this.CustomHeader = customHeader;
        this.headerForPlayer = headerColorization;
    }

    public static class CommonPopupSettings
    {
        /// <summary>
        /// Because this is static readonly, the aspect ratio is read once, when the class is first
        /// used. The width is 980 in landscape and 600 otherwise, and it does not change if the
        /// orientation changes later.
        /// </summary>
        public static readonly float popupWidth = (GameManager.IsLandscapeAspectRatio() ? 980f : 600f);
    }
}
