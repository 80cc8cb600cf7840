/*
 * Indicator for the play screen: every element counts as a transition, focus-only comes from the
 * inspector, and the element is returned as its integer position.
 */
using UnityEngine;

public class FTUEPlayScreenIndicator : RainierScreenIndicator {
    [SerializeField]
    PlayScreenButtonController.PlayScreenElement element;
    [SerializeField]
    bool onlyFocus;

    public FTUEPlayScreenIndicator() {
        screenType = ScreenType.Play;
    }

    protected override int GetElementPos() {
        SetTransition(true);
        SetFocusOnly(onlyFocus);
        return (int)element;
    }
}
