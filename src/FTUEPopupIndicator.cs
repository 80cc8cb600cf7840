/*
 * Indicator for popups that sets no flags and just returns the chosen element as its integer
 * position.
 */
using UnityEngine;


public class FTUEPopupIndicator : RainierScreenIndicator {
    [SerializeField]
    PopupButtonController.PopupElement element;

    public FTUEPopupIndicator() {
        screenType = ScreenType.Popup;
    }

    protected override int GetElementPos() {
        return (int) element;
    }
}
