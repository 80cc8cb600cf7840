/*
 * Serves as the root navigator of the debug layover and owns three sub-navigators: one for
 * screens, one for panels and one for persistent UI. Initialization passes from Initialize_Custom
 * to each sub-navigator, with this object as their parent group. AllUiGroups flattens every group
 * those navigators hold into one sequence. Its own visibility is fixed, so showing and hiding
 * happen only inside the sub-navigators.
 */
using System.Collections.Generic;
using System.Linq;
using ComSys.Utilities;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;


public class DebugLayoverNavigation : DebugLayoverUiGroup {

    [SerializeField]
    private DebugScreenNavigation screenNavigation;
    
    [SerializeField]
    private DebugPanelNavigation panelNavigation;

    [SerializeField]
    private DebugPersistentUiNavigation persistentUiNavigation;

    #region members for container UI

    /// <summary>
    /// Always reports visible and ignores SetVisibility, because this container is never hidden on
    /// its own.
    /// </summary>
    public override bool IsVisible => true;

    public override void SetVisibility(bool isVisible) {
    }

    #endregion
    
    #region members for navigation behavior

    public DebugLayoverScreen ActiveScreen => screenNavigation.FirstActive;

    public DebugScreenNavigation Screens => screenNavigation;

    public DebugPanelNavigation Panels => panelNavigation;

    public DebugPersistentUiNavigation PersistentUi => persistentUiNavigation;

    public TScreen GetScreen<TScreen>() where TScreen : DebugLayoverScreen {
        return screenNavigation.Get<TScreen>();
    }

    public TPanel GetPanel<TPanel>() where TPanel : DebugLayoverPanel {
        return panelNavigation.Get<TPanel>();
    }

    /// <summary>
    /// Yields the sub-navigators in a fixed order, so screens are initialized before panels and
    /// panels before persistent UI.
    /// </summary>
    IEnumerable<DebugLayoverUiGroup> AllNavGroups {
        get {
            yield return screenNavigation;
            yield return panelNavigation;
            yield return persistentUiNavigation;
        }
    }

    protected override void Initialize_Custom(DebugLayover layover, DebugUiElementPool uiPool, DebugLayoverUiGroup parentGroup) {
        foreach (var navGroup in AllNavGroups) {
            navGroup.Initialize(layover, uiPool, this);
        }
    }

    public IEnumerable<DebugLayoverUiGroup> AllUiGroups() {
        return Concat(screenNavigation.All, panelNavigation.All, persistentUiNavigation.All);
    }

    /// <summary>
    /// Enumerates lazily, so each navigator's All list is read only as the caller iterates; called
    /// with no arguments it yields nothing.
    /// </summary>
    public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] members) {
        foreach(IEnumerable<T> group in members) {
            foreach(T uiElement in group) {
                yield return uiElement;
            }
        }
    }

    /// <summary>
    /// Returns early when the layover is already closed; otherwise it hides the layover through the
    /// parent's Toggle(false).
    /// </summary>
    public void CloseLayover() {
        if (!parentLayover.IsOpen) {
            return;
        }

        parentLayover.Toggle(false);
    }
    #endregion
}
