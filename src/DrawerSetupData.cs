/*
 * Packages a drawer's setup for the modal container base. Each constructor wraps its single bottom
 * button in a one-element list and passes the other values through unchanged. It also records the
 * header style, which the base does not take. HorizontalDrawerSetupData builds on the loc-ID form.
 */
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>Setup shared by the drawers: one bottom button, an auxiliary button and the header style.</summary>
public class DrawerSetupData : ModalContainerSetupData
{
    /// <summary>
    /// Set only by the constructors, so it cannot change after construction.
    /// </summary>
    public readonly UIDrawer.ModalDrawerHeaderType HeaderType;

    /// <summary>
    /// Passes the header to the base as a single string, with no format arguments.
    /// </summary>
    public DrawerSetupData(string headerName, BottomButtonSetup bottomButtonSetup, AuxiliaryButtonSetup auxButtonSetup, ModalElementContainer.BlockerState blockerState, UIDrawer.ModalDrawerHeaderType headerType, UnityAction onClose, bool isClosableViaAutomation)
        : base(headerName, new List<BottomButtonSetup> { bottomButtonSetup }, auxButtonSetup, blockerState, onClose, isClosableViaAutomation)
    {
        HeaderType = headerType;
    }

    /// <summary>
    /// Passes the header ID and its format arguments to the base's loc-ID constructor.
    /// </summary>
    public DrawerSetupData(string headerLocID, object[] headerArgs, BottomButtonSetup bottomButtonSetup, AuxiliaryButtonSetup auxButtonSetup, ModalElementContainer.BlockerState blockerState, UIDrawer.ModalDrawerHeaderType headerType, UnityAction onClose, bool isClosableViaAutomation)
        : base(headerLocID, headerArgs, new List<BottomButtonSetup> { bottomButtonSetup }, auxButtonSetup, blockerState, onClose, isClosableViaAutomation)
    {
        HeaderType = headerType;
    }
}
