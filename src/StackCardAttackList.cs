/*
 * Shows the attack and ability buttons for a card whose isDaldedor flag is set, together with a
 * retreat and weakness/resistance bar, and keeps the button objects in pools for reuse.
 * SetupActionList stores the two selection callbacks, makes the CanvasGroup visible and builds
 * entries from AttackOverlay's combined setup data. RefreshActionList reuses those stored
 * callbacks, so SetupActionList must run first. Entries are popped from per-type stacks or
 * instantiated, moved under the visible parent, and moved back under the hidden parent by
 * CleanupActionList. After each build, the visible region is resized two frames later to the
 * layout's preferred height, capped at the info boundary's height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using MatchLogic;
using UnityEngine;
using UnityEngine.UI;

public class StackCardAttackList : MonoBehaviour
{
    /// <summary>
    /// SetVisibility changes only this group's alpha and raycast blocking, so the GameObject stays
    /// active while the list is hidden.
    /// </summary>
    [SerializeField] private CanvasGroup enabler;
    [SerializeField] private AttackEntryAssetRegistry attackAssets;
    
    /// <summary>
    /// Its rect height is read when a resize is queued and is the largest height resizedRegion is
    /// given.
    /// </summary>
    [SerializeField] private RectTransform infoGroupBoundary;
    [SerializeField] private RectTransform resizedRegion;
    [SerializeField] private WeakResistRetreatBar retreatGroup;
    [SerializeField] private LayoutGroup visibleEntryLayout;
    [SerializeField] private Transform visibleEntryParent;
    /// <summary>
    /// Holds pooled entries that are not on display, and is also the first parent of newly
    /// instantiated entries.
    /// </summary>
    [SerializeField] private Transform unusedEntryParent;

    [SerializeField] private AttackOption attackOptionPrefab;
    [SerializeField] private AbilityOption abilityOptionPrefab;

    /// <summary>
    /// usedAttacks and unusedAttacks form one pool: SetupActionOptions moves entries from the stack
    /// into the list, and CleanupActionList moves them back.
    /// </summary>
    private List<AttackOption> usedAttacks = new List<AttackOption>();
    private Stack<AttackOption> unusedAttacks = new Stack<AttackOption>();
    /// <summary>
    /// Defaults to reporting the player's turn until SetIsMyTurn replaces it. Each entry receives
    /// the delegate held when that entry is set up.
    /// </summary>
    public Func<bool> IsMyTurn = () => true;

    private List<AbilityOption> usedAbilities = new List<AbilityOption>();
    private Stack<AbilityOption> unusedAbilities = new Stack<AbilityOption>();
    
    /// <summary>
    /// Kept so that RefreshActionList can rebuild entries with the same callbacks that
    /// SetupActionList was given.
    /// </summary>
    Action<Card3D, MatchAction> CurrActionSelectCallback;
    Action<Card3D, MatchAction> CurrRetreatSelectCallback;

    public bool IsVisible
    {
        get; private set;
    }

    public List<AttackOption> UsedAttacks
    {
        get { return usedAttacks; }
    }

    public List<AbilityOption> UsedAbilities
    {
        get { return usedAbilities; }
    }

    public RetreatOption RetreatOption
    {
        get { return retreatGroup.RetreatButton;}
    }

    public void SetupActionList(Card3D card, Action<Card3D, MatchAction> OnActionSelect, Action<Card3D, MatchAction> OnRetreatSelect)
    {
        // A card without isDaldedor only hides the list here, and the stored callbacks and current
        // entries stay as they were.
        if (!card.isDaldedor)
        {
            SetVisibility(false);
            return;
        }

        CurrActionSelectCallback = OnActionSelect;
        CurrRetreatSelectCallback = OnRetreatSelect;
        
        SetVisibility(true);
        
        List<ModalDrawerOption.ModalOptionSetupData> attackSetupList = AttackOverlay.GetCombinedSetupDataForUiActionDisplay(card, OnActionSelect, attackAssets);
        SetupActionOptions(attackSetupList);
        
        retreatGroup.SetupRetreatEntry(card, OnRetreatSelect, attackAssets);
    }

    /// <summary>
    /// The boundary height is captured when the command is queued, not when it runs. Example: a
    /// preferred layout height of 900 with a 600 boundary gives a region height of 600, while a
    /// preferred height of 400 gives 400.
    /// </summary>
    void RebuildLayoutAndResize()
    {
        ICommand resizeCmd = Command.Obtain<RectTransform, LayoutGroup, float>(resizedRegion, visibleEntryLayout, infoGroupBoundary.rect.height, (RectTransform targetRect, LayoutGroup layout, float maxHeight) =>
        {
            // Forces an immediate layout pass so that preferredHeight reflects the children that
            // were just reparented.
            LayoutRebuilder.ForceRebuildLayoutImmediate(layout.transform as RectTransform);
            layout.CalculateLayoutInputVertical();
            float newHeight = Mathf.Min(layout.preferredHeight, maxHeight);
            targetRect.SetSizeDeltaY(newHeight);
        });
        AnywhereCoroutine.Instance.YieldForFrames(2).ThenExecute(resizeCmd);
    }

    public void RefreshActionList(Card3D card)
    {
        // A card without isDaldedor leaves the entries, the retreat bar and the visibility
        // unchanged.
        if (!card.isDaldedor)
        {
            return;
        }
        List<ModalDrawerOption.ModalOptionSetupData> attackSetupList = AttackOverlay.GetCombinedSetupDataForUiActionDisplay(card, CurrActionSelectCallback, attackAssets);

        int combinedCount = usedAbilities.Count + usedAttacks.Count;
        // Abilities go before attacks here, so entries are matched by index against setup data
        // expected in that same order. A type mismatch is logged and that entry keeps its old
        // data.
        List<CardActionOption> combinedList = new List<CardActionOption>(combinedCount);
        combinedList.AddRange(usedAbilities);
        combinedList.AddRange(usedAttacks);
        
        // A different count returns the current entries to the pool and forces a full rebuild.
        if (attackSetupList.Count != combinedCount)
        {
            //Something changed so need to just rebuild the whole list
            CleanupActionList();
            // This path returns before retreatGroup is updated, so the strength/weakness display
            // and the retreat entry keep their previous setup.
            SetupActionOptions(attackSetupList);
            return;
        }
        
        for (int i = 0; i < combinedCount; i++)
        {
            var displayedOption = combinedList[i];
            var newSetupData = attackSetupList[i];
            if (!AttackOverlay.SanityCheckType(displayedOption, newSetupData))
            {
                Debug.LogError($"There's a mismatch of modal option and modal setup data! Content is type {displayedOption.GetType()} and setup is type {newSetupData.GetType()}");
                continue;
            }
            // Reuses the existing object with new data. SetCanInteract is not called again, so the
            // entry keeps the turn delegate from its first setup.
            displayedOption.Setup(null, newSetupData);
        }
        retreatGroup.SetupStrengthWeakDisplay(card);
        retreatGroup.SetupRetreatEntry(card, CurrRetreatSelectCallback, attackAssets);
    }

    public void SetIsMyTurn(Func<bool> isMyTurn)
    {
        IsMyTurn = isMyTurn;
    }

    void SetVisibility(bool isVisible)
    {
        IsVisible = isVisible;
        enabler.alpha = isVisible ? 1f : 0f;
        enabler.blocksRaycasts = isVisible;
    }

    /// <summary>
    /// Entries are only reparented and pushed back onto their stacks. They are never destroyed, and
    /// they keep the data from their last setup.
    /// </summary>
    public void CleanupActionList()
    {
        foreach (AttackOption attack in usedAttacks)
        {
            unusedAttacks.Push(attack);
            attack.transform.SetParent(unusedEntryParent);
        }

        foreach (AbilityOption abilityOption in usedAbilities)
        {
            unusedAbilities.Push(abilityOption);
            abilityOption.transform.SetParent(unusedEntryParent);
        }

        usedAttacks.Clear();
        usedAbilities.Clear();
    }

    /// <summary>
    /// For each setup item, takes a pooled entry of the matching type or instantiates one, resets
    /// its scale and rotation, records it as used, reparents it visibly and applies the data. Setup
    /// data of any other entry type is skipped. The resize is queued once after the loop, even for
    /// an empty list.
    /// </summary>
    void SetupActionOptions(List<ModalDrawerOption.ModalOptionSetupData> setupList)
    {
        foreach (ModalDrawerOption.ModalOptionSetupData setupData in setupList)
        {
            CardActionOption cardActionOption = null;
            
            if (setupData.EntryType() == ModalDrawerEntryType.AttackButton)
            {
                AttackOption attack = unusedAttacks.Any() ? unusedAttacks.Pop() : Instantiate(attackOptionPrefab, unusedEntryParent);
                Transform t = attack.transform;
                t.localScale = Vector3.one;
                t.localRotation = Quaternion.identity;
                cardActionOption = attack;
                usedAttacks.Add(attack);
                attack.transform.SetParent(visibleEntryParent);
                attack.Setup(null, setupData);
            }
            else if (setupData.EntryType() == ModalDrawerEntryType.AbilityButton)
            {
                AbilityOption ability = unusedAbilities.Any() ? unusedAbilities.Pop() : Instantiate(abilityOptionPrefab, unusedEntryParent);
                Transform t = ability.transform;
                t.localScale = Vector3.one;
                t.localRotation = Quaternion.identity;
                cardActionOption = ability;
                usedAbilities.Add(ability);
            }

            // Uses Unity's object-to-bool conversion, which is false when no entry was made for
            // this data.
            if (cardActionOption)
            {
                cardActionOption.transform.SetParent(visibleEntryParent);
                cardActionOption.Setup(null, setupData);
                cardActionOption.SetCanInteract(IsMyTurn);
            }
        }

        RebuildLayoutAndResize();
    }

    /// <summary>
    /// The retreat bar defines what each state value means, and the value is passed on unchanged.
    /// </summary>
    public void PointArrowAtWeakResistOrRetreat(int state)
    {
        retreatGroup.PointArrowAtElement(state);
    }
}
