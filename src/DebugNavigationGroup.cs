/*
 * Tracks a serialized list of child UI groups of one kind and which of them are active, and shows
 * or hides them through Show, Hide and HideAll. Derived navigators set the policy through abstract
 * members: whether groups are mutually exclusive, whether zero active groups is allowed, which
 * group is active by default and how the root container is shown. After each change a virtual
 * Respond hook runs so a derived class can update its headers or container. Children are
 * initialized with this navigator as their parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComSys.Utilities;
using JetBrains.Annotations;
using UnityEngine;

public abstract class DebugNavigationGroup<TGroup> : DebugLayoverUiGroup where TGroup : DebugLayoverUiGroup {

    [SerializeField]
    private List<TGroup> groups;
    
    /// <summary>
    /// Holds the active groups in the order they were shown, and FirstActive reads the first entry;
    /// in mutually exclusive navigators Show leaves only the shown group here.
    /// </summary>
    private List<TGroup> activeGroups = new List<TGroup>();

    /// <summary>
    /// Caches Get results by requested type, but a type with no matching group is not cached, so it
    /// is searched again on each call.
    /// </summary>
    private Dictionary<Type, TGroup> groupMap = new Dictionary<Type, TGroup>();

    protected abstract TGroup DefaultActiveGroup { get; }

    /// <summary>
    /// Fills an empty active list with DefaultActiveGroup on first read, so a navigator starts with
    /// its default group active without an explicit Show.
    /// </summary>
    public TGroup FirstActive {
        get {
            if (!activeGroups.Any()) {
                TGroup first = DefaultActiveGroup;
                if (first) {
                    activeGroups.Add(first);
                }
            }

            return activeGroups.First();
        }
    }

    public IEnumerable<TGroup> AllActive => activeGroups;

    public IReadOnlyList<TGroup> All => groups;

    public abstract void SetGroupRootVisibility(bool isVisible);
    protected abstract bool IsGroupRootVisible { get; }

    protected abstract bool AreGroupsMutuallyExclusive { get; }

    protected abstract bool AllowNoActiveGroups { get; }

    public override bool IsVisible => true;

    public override void SetVisibility(bool isVisible) {
    }

    public TGroupImpl Get<TGroupImpl>() where TGroupImpl : TGroup {
        var key = typeof(TGroupImpl);
        if (!groupMap.ContainsKey(key)) {
            // Takes the first serialized group assignable to TGroupImpl, so asking for a base type
            // returns whichever matching subclass is listed earliest.
            TGroup panel = groups.FirstOrDefault((panel) => panel is TGroupImpl);
            if (panel) {
                groupMap[key] = panel;
            }
        }

        return groupMap.TryGetValue(key, out TGroup found) ? (TGroupImpl)found : default;
    }

    public void SetSubgroupVisibility<TGroupImpl>(bool isVisible) where TGroupImpl : TGroup {
        TGroupImpl group = Get<TGroupImpl>();
        if (!group) {
            Debug.LogError($"Can't find a subgroup of type {typeof(TGroupImpl).Name} registered to navigation " +
                           $"controller of type {GetType().Name}");
            return;
        }

        if (isVisible) {
            Show(group);
        }
        else {
            Hide(group);
        }
    }

    /// <summary>
    /// Turns the root container on first, so a group shown from a fully closed state is not placed
    /// inside a hidden root.
    /// </summary>
    public void Show(TGroup shownGroup) {
        if (!IsGroupRootVisible) {
            SetGroupRootVisibility(true);
        }

        if (AreGroupsMutuallyExclusive) {
            // Every other group is hidden and dropped before the new one is added. If shownGroup
            // was already active it stays in the list and is not added again.
            activeGroups.RemoveAll((group) => {
                if (group == shownGroup) {
                    return false;
                }

                group.Hide();
                return true;
            });
        }

        if (!activeGroups.Contains(shownGroup)) {
            activeGroups.Add(shownGroup);
        }
        shownGroup.Show();
        RespondToShownGroup(shownGroup);
    }

    /// <summary>
    /// Only logs, and changes nothing, when the group is not active or when it is the last active
    /// group in a navigator that must keep one open.
    /// </summary>
    public void Hide(TGroup hidingGroup) {
        if (!activeGroups.Contains(hidingGroup)) {
            Debug.LogWarning($"{typeof(TGroup)} Navigator: You are trying to hide a UI group of " +
                             $"type {hidingGroup.GetType()} (gmo named '{hidingGroup.name}') " +
                             $"that is not active.");
            return;
        }

        if (activeGroups.Count == 1 && AllowNoActiveGroups == false) {
            const string backingPropName = nameof(AllowNoActiveGroups);
            Debug.LogError($"{typeof(TGroup)} Navigator: You are trying to hide the only open group (type " +
                           $"{hidingGroup.GetType()}, gmo name '{hidingGroup.name}') " +
                           $" with {backingPropName} set to false for this nav implementation.");
            return;
        }
        
        hidingGroup.Hide();
        activeGroups.Remove(hidingGroup);
        RespondToHiddenGroup(hidingGroup);

        // Fires RespondToAllGroupsClosed only when the last group has just been removed and an
        // empty state is allowed.
        if (AllowNoActiveGroups && !activeGroups.Any()) {
            RespondToAllGroupsClosed();
        }
    }

    /// <summary>
    /// Hides each active group without calling RespondToHiddenGroup for it, then clears the list
    /// and fires RespondToAllGroupsClosed once.
    /// </summary>
    public void HideAll() {
        if (!AllowNoActiveGroups) {
            Debug.LogError("You can't HideAll groups if AllowNoActiveGroups is overridden to return false!");
            return;
        }

        foreach (TGroup activeGroup in activeGroups) {
            activeGroup.Hide();
        }
        activeGroups.Clear();
        RespondToAllGroupsClosed();
    }

    /// <summary>
    /// Runs the base step first, then initializes every serialized child with this navigator as its
    /// parent, whether that child is active or not.
    /// </summary>
    protected override void InitializeChildren(DebugLayover layover, DebugUiElementPool pool, DebugLayoverUiGroup parentGroup) {
        base.InitializeChildren(layover, pool, parentGroup);
        foreach(TGroup group in groups) {
            group.Initialize(layover, pool, this);
        }
    }

    protected virtual void RespondToShownGroup(TGroup shownGroup) {
        // Optional for derived classes to implement.
    }

    protected virtual void RespondToHiddenGroup(TGroup hiddenGroup) {
        // Optional for derived classes to implement.
    }

    protected virtual void RespondToAllGroupsClosed() {
        // Optional for derived classes to implement.
    }
}
