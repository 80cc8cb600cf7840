/*
 * Match indicator that waits for the orientation's modal drawer to open, then either disables all
 * its buttons and stops, or focuses the chosen button and advances once the drawer closes. With
 * blockActions set, nothing here advances the state.
 */
using System.Collections;
using UnityEngine;


public class FTUEStatusEffectsIndicator : RainierMatchIndicator {
    [Header("If blockActions is true, you will need another behavior with an exit condition")]
    [SerializeField]
    bool blockActions;
    [Header("To choose the Close button, set this to -1")]
    [SerializeField]
    [DrawIf("blockActions", false)]
    int choice;

    protected override IEnumerator WaitForAction() {
        // The drawer is fetched once, for the orientation at that moment, and reused by every loop
        // below.
        var drawer = ManagerSingleton<RainierManager>.instance
            .GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation).Drawer;
        while (drawer.IsClosed) {
            yield return null;
        }

        if (blockActions) {
            drawer.ToggleAllButtons(state: false);
            yield break;
        }

        drawer.FocusOnButton(choice);

        while (!drawer.IsClosed) {
            yield return null;
        }

        // Buttons are turned back on only after the drawer closes.
        drawer.ToggleAllButtons(state: true);

        NextState();
    }
}
