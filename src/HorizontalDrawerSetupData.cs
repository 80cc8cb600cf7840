using UnityEngine.Events;

/// <summary>Setup of a side drawer: the screen edge it is attached to, plus the usual drawer data (header by loc ID).</summary>
public class HorizontalDrawerSetupData : DrawerSetupData
{
    public readonly SideDrawer.AnchorEdge AnchorEdge;

    public HorizontalDrawerSetupData(string headerLocID, object[] headerArgs = null, BottomButtonSetup bottomButtonSetup = default,
        SideDrawer.AnchorEdge anchorEdge = SideDrawer.AnchorEdge.RIGHT, UnityAction onClose = null,
        ModalElementContainer.BlockerState blockState = ModalElementContainer.BlockerState.CLOSE,
        UIDrawer.ModalDrawerHeaderType headerType = UIDrawer.ModalDrawerHeaderType.DEFAULT)
        : base(headerLocID, headerArgs, bottomButtonSetup, default(AuxiliaryButtonSetup), blockState, headerType, onClose, false)
    {
        AnchorEdge = anchorEdge;
    }
}
