/*
 * Popup setup data adds width, position, position interpretation and an optional fancy header to
 * the base container data. Constructors come in two forms: a plain title, or a loc ID with
 * arguments. Each short form chains to its long form with CommonPopupSettings.PopupWidth. The last
 * constructor also gives the base a separate portrait button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ModalPopupSetupData : ModalContainerSetupData
{
    public float Width;
    public Vector2 Position;
    public PositionMode PositionType;
    public ModalPopup.FancyHeaderSetup FancyHeaderSetup;
    public string headerLocID;
	public enum PositionMode
	{
		ANCHORED_POS,	// popup position is relative to parent object root
		SCREEN_SPACE	// popup position is absolute screen space from bottom-left (e.g. 0, 0) to top-right (e.g. Screen.width, Screen.height)
	}
	
	public ModalPopupSetupData(string title, List<BottomButtonSetup> buttonSetup, AuxiliaryButtonSetup auxSetup, ModalElementContainer.BlockerState bgTapMode = ModalElementContainer.BlockerState.CLOSE)
	: this(title, buttonSetup, auxSetup, bgTapMode, CommonPopupSettings.PopupWidth)
	{
	}

	/// <summary>
	/// Through this constructor the short form defaults to a zero position in ANCHORED_POS, no
	/// close action, no fancy header and isCloseableViaAutomation false.
	/// </summary>
	public ModalPopupSetupData(string title, List<BottomButtonSetup> buttonSetup, AuxiliaryButtonSetup auxSetup, ModalElementContainer.BlockerState bgTapMode, float width, Vector2 position = default, PositionMode positionMode = PositionMode.ANCHORED_POS, UnityAction onCloseAction = null, ModalPopup.FancyHeaderSetup fancyHeader = null, bool isCloseableViaAutomation = false)
	: base(title, buttonSetup, auxSetup, bgTapMode, onCloseAction, isCloseableViaAutomation)
	{
		Width		 = width;
		Position	 = position;
		PositionType = positionMode;
		FancyHeaderSetup = fancyHeader;
	}

	public ModalPopupSetupData(string titleLocID, object[] titleArgs, List<BottomButtonSetup> buttonSetup, AuxiliaryButtonSetup auxSetup = default, ModalElementContainer.BlockerState bgTapMode = ModalElementContainer.BlockerState.CLOSE)
	: this(titleLocID, titleArgs, buttonSetup, auxSetup, bgTapMode, CommonPopupSettings.PopupWidth)
	{
	}

	public ModalPopupSetupData(string titleLocID, object[] titleArgs, List<BottomButtonSetup> buttonSetup, AuxiliaryButtonSetup auxSetup, ModalElementContainer.BlockerState bgTapMode, float width, Vector2 position = default, PositionMode positionMode = PositionMode.ANCHORED_POS, UnityAction onClose = null, ModalPopup.FancyHeaderSetup fancyHeader = null, bool isCloseableViaAutomation = false)
	: base(titleLocID, titleArgs, buttonSetup, auxSetup, bgTapMode, onClose, isCloseableViaAutomation)
	{
		Width		 = width;
		Position	 = position;
		PositionType = positionMode;
		FancyHeaderSetup = fancyHeader;
	}

    /// <summary>
    /// Position and mode have no defaults here, unlike the other full constructors, so callers must
    /// supply them. The portrait button goes to the base constructor together with the button list.
    /// </summary>
    public ModalPopupSetupData(string titleLocID, object[] titleArgs, List<BottomButtonSetup> buttonSetup, BottomButtonSetup portraitButton, AuxiliaryButtonSetup auxSetup, ModalElementContainer.BlockerState bgTapMode, float width, Vector2 position, PositionMode positionMode, UnityAction onClose = null, ModalPopup.FancyHeaderSetup fancyHeader = null, bool isCloseableViaAutomation = false)
    : base(titleLocID, titleArgs, buttonSetup, portraitButton, auxSetup, bgTapMode, onClose, isCloseableViaAutomation)
    {
        Width = width;
        Position = position;
        PositionType = positionMode;
        FancyHeaderSetup = fancyHeader;
    }
}
