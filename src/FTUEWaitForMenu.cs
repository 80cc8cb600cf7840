/*
 * Waits, polling once per frame on AnywhereCoroutine, until the match's modal drawer reaches the
 * chosen state, then advances.
 */
using System.Collections;
using UnityEngine;


public class FTUEWaitForMenu : RainierStateMachineBehaviour {
    public enum MenuState {
        Opened,
        Closed
    }

    [SerializeField]
    MenuState menuState;

    protected override void EnterState() {
        LANNOLIX.Coroutines.AnywhereCoroutine.Instance.StartCoroutine(Delay());
    }

    IEnumerator Delay() {
        bool isClosed = menuState == MenuState.Closed;
        ModalElementContainer drawer = ManagerSingleton<RainierManager>.instance.GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation).Drawer;
        // Opened loops while IsClosed is true and Closed while it is false; if the drawer is
        // already in that state, NextState runs at once.
        while (drawer.IsClosed != isClosed) {
            yield return null;
        }

        NextState();
    }
}
