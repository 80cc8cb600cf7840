/*
 * Runs a multi-card selection: it tracks chosen cards, enables confirm only when count, group and
 * energy rules hold, and submits with an optional warning. AddSelection and RemoveSelection update
 * the list and recompute the confirm button; SubmitClicked validates and may ask for confirmation
 * before calling the base submit path. The energy-overfill warning depends on a counter written
 * during the button check, so SetConfirmButtonInteractability must run before SubmitClicked for
 * the counter to be current. On timeout, options are added automatically, in view-sorted order
 * where available, and the selection is submitted. CleanUp can hand selected cards back to their
 * last owner.
 */
using System.Collections.Generic;
using System.Linq;
using Platform;
using MatchLogic;
using UnityEngine;
using UnityEngine.UI;

public class EntitySelectionOverlay : PlayerSelectionOverlay
{
    [SerializeField] private Button confirmButton;

    [Header("External References")]
    [SerializeField]
    protected BaseCardDrag dragController;
    public BaseCardDrag DragController { get { return dragController; } }
    

    protected EntitySelection entitySelection;
    protected List<Card3D> allSelectedCards = new List<Card3D>();
    private bool alreadySubmitted;
    private bool forceSelection_FTUE;

    /// <summary>
    /// Reset to 0 at the start of SetConfirmButtonInteractability and added to by every
    /// IsGroupSatisfied call on an energy group; SubmitClicked reads it to decide on the overfill
    /// warning.
    /// </summary>
    private int extraEnergyFromPreviousValidationCheck; // each min-num selection proc will max out the energy requirement by default

    public override bool ShowBackButton { get { return false; } }

    /// <summary>
    /// Entity IDs from every group's valid options, with duplicates shared between groups collapsed
    /// by the HashSet; the order is unspecified.
    /// </summary>
    public static IEnumerable<string> CompileValidOptions( List<SelectionGroup> groupedOptions )
    {
        HashSet<string> validEntityIds = new HashSet<string>();
        foreach (var selectionGroup in groupedOptions)
        {
            foreach (var option in selectionGroup.validOptions)
            {
                validEntityIds.Add(option.entityID);
            }
        }
        return validEntityIds;
    }

    /// <summary>
    /// Same as CompileValidOptions but for card addresses, deduplicated by CardAddress equality and
    /// copied into a list.
    /// </summary>
    public static IEnumerable<CardAddress> CompileValidSelectionEntityAddresses( List<SelectionGroup> groups )
    {
        HashSet<CardAddress> validAddresses = new HashSet<CardAddress>();
        foreach (var selectionGroup in groups)
        {
            foreach (var option in selectionGroup.validOptions)
            {
                validAddresses.Add(option.cardAddress);
            }
        }
        return validAddresses.ToList();
    }

    protected override void StoreCastedSelection(PlayerSelection playerSelection)
    {
        // A new request clears the submit guard. The explicit cast throws if the selection is not
        // an EntitySelection.
        alreadySubmitted = false;
        entitySelection = (EntitySelection)playerSelection.variableSelection;
    }
    
    public virtual void AddSelection(Card3D card)
    {
        // Changing the selection re-arms submission after an error or a cancelled confirmation
        // left the guard set.
        alreadySubmitted = false;

        allSelectedCards.Add(card);
        SetConfirmButtonInteractability();
    }
    
    public virtual void RemoveSelection(Card3D card)
    {
        alreadySubmitted = false;

        allSelectedCards.Remove(card);
        SetConfirmButtonInteractability();
    }

    public void SubmitClicked()
    {
        // Blocks repeat clicks until a selection change or a cancelled confirmation clears the
        // guard.
        if (alreadySubmitted)
        {
            return;
        }

        // Filled in before Validate, so a subclass's response is what gets checked.
        PopulatePlayerSelectionResponse();

        if (!entitySelection.Validate())
        {
            // The error's button gets an empty event, so the guard stays set until the player
            // changes the selection.
            this.customViewProvider.ShowSubmissionError("global_warning", "still_have_selections", "global_cancel", new Button.ButtonClickedEvent());
            alreadySubmitted = true;
            return;
        }

        if (DoesSubmissionNeedConfirmation(entitySelection, out SubmissionConfirmationReason submissionConfirmationReason))
        {
            // In forced mode an incomplete selection is refused, and dismissing the warning
            // re-arms submission.
            if (forceSelection_FTUE)
            {
                var warningButtonClicked = new Button.ButtonClickedEvent();
                warningButtonClicked.AddListener(ResetAlreadySubmittedFlag);
                this.customViewProvider.ShowSubmissionError("global_warning", "still_have_selections", "global_cancel", warningButtonClicked);
            }
            else
            {
                // Overfill warns about extra energy; every other reason uses the "selections still
                // open" message.
                var messageKey = submissionConfirmationReason == SubmissionConfirmationReason.ENERGY_OVERFILL ? "selected_more_energy"
                        : "still_have_selections_confirm";

                var messagekeyDismissed = messageKey + "_dismissed";
                // The "_dismissed" key lets a player turn this warning off; once it is dismissed,
                // submission goes straight through.
                if (!MessageDismissalPreferences.IsDismissed(messagekeyDismissed))
                {
                    // Continue submits and closes; cancel only clears the guard, keeping the
                    // current selection.
                    MonoSingleton<MatchManager>.instance.Confirm.ConfirmMatchAction(SubmitSelectionAndClose,
                                       ResetAlreadySubmittedFlag,
                                       "global_warning",
                                       messageKey,
                                       "global_continue",
                                       "global_cancel",
                                       messagekeyDismissed);
                }
                else
                {
                    SubmitSelectionAndClose();
                }
            }
            // Set whichever branch ran, so clicks during an open dialog are ignored.
            alreadySubmitted = true;
            return;
        }
        
        SubmitSelectionAndClose();
        alreadySubmitted = true;
    }

    private void ResetAlreadySubmittedFlag()
    {
        alreadySubmitted = false;
    }

    private enum SubmissionConfirmationReason
    {
        NO_CONFIRMATION,
        SELECTION_NOT_FULL,
        ENERGY_OVERFILL
    }

    /// <summary>
    /// Assumes at least one selection group, because group 0 is read first.
    /// </summary>
    private bool DoesSubmissionNeedConfirmation(EntitySelection selection, out SubmissionConfirmationReason confirmationReason)
    {
        bool shouldConfirm;
        
        // A spending-energy group in slot 0 is judged only on overfill: any extra energy counted
        // by the last check triggers the warning, and the other groups are not looked at.
        if(!string.IsNullOrEmpty(selection.selectionGroups[0].energyValue)
            && !selection.selectionGroups[0].energyGain)
        {
            // Energy is submitted as its own group, which creates unique validation.
            // If below requirement, the confirmation will (correctly) fail since there are no valid choices to fill the req.
            // We also know this will only return true if the energy group is the only invoked group (at time of writing)
            // so in the case > 0, we just know to overfill energy
            shouldConfirm = extraEnergyFromPreviousValidationCheck > 0;

            confirmationReason = shouldConfirm ? SubmissionConfirmationReason.ENERGY_OVERFILL : SubmissionConfirmationReason.NO_CONFIRMATION;
            return shouldConfirm;
        }

        shouldConfirm = false;
        if (selection.variableSelectionSettings is EntitySelectionSettings entitySelectionSettings)
        {
            // Non-exclusive groups: warn if any group still has room and unselected valid options.
            // With max 3, 1 selected and 4 valid: 1 < 3, 4 > 0 and 1 < 4, so it warns.
            if (!entitySelectionSettings.exclusiveGroupings)
            {
                // Checks whether there is a group that can have more selections and valid remaining selections
                shouldConfirm = selection.selectionGroups.Any(group => {
                    int numSelected = group.selectedOptions.Count;
                    int maxAmount = group.maxAmount;

                    int numValid = group.validOptions.Count;

                    return numSelected < maxAmount && numValid > 0 && numSelected < numValid;
                });

            }
            else
            {
                // Checks whether no group with valid selections has been filled up
                shouldConfirm = !selection.selectionGroups.Any(group => {
                    int numSelected = group.selectedOptions.Count;
                    int maxAmount = group.maxAmount;

                    int numValid = group.validOptions.Count;

                    return numSelected == maxAmount && numValid > 0;
                });
            }
            // No warning once the total reaches the overall maximum, whatever the per-group state.
            shouldConfirm &= allSelectedCards.Count < entitySelection.totalMaxAmount;
        }

        confirmationReason = shouldConfirm ?  SubmissionConfirmationReason.SELECTION_NOT_FULL : SubmissionConfirmationReason.NO_CONFIRMATION;
            return shouldConfirm;
    }

    public void RegisterCardStacksWithOverlay(List<CardRectTransformMover> cardStacks)
    {
        customViewProvider.RegisterCardSlots(cardStacks);
    }

    protected override void PopulatePlayerSelectionResponse()
    {
        // Not all selection overlays need this
    }
    
    public void SetConfirmButtonInteractability()
    {
        this.extraEnergyFromPreviousValidationCheck = 0;

        // A minimum of -1 means exactly the maximum is needed: with max 2, only 2 selected passes.
        // Otherwise any count from the minimum up passes, so min 1 and max 3 accept 1 to 3.
        bool readyForConfirmation = entitySelection.totalMinAmount == -1
            ? allSelectedCards.Count == entitySelection.totalMaxAmount
            : allSelectedCards.Count >= entitySelection.totalMinAmount;

        readyForConfirmation &= allSelectedCards.Count <= entitySelection.totalMaxAmount;

        // All stops at the first unsatisfied group, so the energy counter only includes groups up
        // to that point.
        confirmButton.interactable = readyForConfirmation
            && entitySelection.selectionGroups.All(IsGroupSatisfied)
            && entitySelection.Validate();

    }

    private bool IsGroupSatisfied(SelectionGroup group)
    {
        int extraEnergyNeeded;

        // Groups without an energy value are counted by selections only.
        if (string.IsNullOrEmpty(group.energyValue))
        {
            if(group.allowedSelectionAmounts.Count > 0)
            {
                var numSelected = group.selectedOptions.Count;
                // A non-empty allowed-amounts list must contain the exact count: with {1, 3},
                // selecting 2 fails even inside min and max.
                if(!group.allowedSelectionAmounts.Contains(numSelected))
                {
                    return false;
                }
            }
            
            return group.selectedOptions.Count >= group.minAmount && group.selectedOptions.Count <= group.maxAmount;
        }

        // The cost string is parsed and matched greedily against energy attached to the selected
        // entities; any extra reported by the match is added to the overfill counter.
        var energyExpression = EnergyFulfillmentHelper.ConvertCostStringToList(group.energyValue);
        var attachedEnergy = EnergyFulfillmentHelper.GetAttachedEnergyFromSelectedEntityIDs(group.SelectedOptionIDs);
        var greedyResult = EnergyFulfillmentHelper.CalculateSatisfiedEnergy_Greedy(energyExpression, attachedEnergy, out extraEnergyNeeded);
        extraEnergyFromPreviousValidationCheck += extraEnergyNeeded;

        // Satisfied only if every cost entry is met.
        return greedyResult.All(status => status.Value);
    }

    protected override void CleanUp()
    {
        // Copied before the list is cleared below, so cards can still be returned to their owners
        // afterwards.
        var allSelectedCardsCached = new List<Card3D>(allSelectedCards);
        
        base.CleanUp();

        // Comment this out if you want to preserve the state between overlay closings
        CleanupCards(allSelectedCards);
        allSelectedCards.Clear();

        if(entitySelection != null && entitySelection.returnToSource)
        {
            // Only when the request asks for it; each card with a known last persistent owner is
            // handed back, from the last selected to the first.
            ReturnSelectionsToSource(allSelectedCardsCached);
        }
    }
    
    /// <summary>
    /// Hook for subclasses, called before the selection list is cleared.
    /// </summary>
    protected virtual void CleanupCards(List<Card3D> cards)
    {

    }
    
    private void ReturnSelectionsToSource(List<Card3D> selectedCards)
    {
        for (int i = selectedCards.Count - 1; i >= 0; i--)
        {
            var card = selectedCards[i];
            if (card && card.lastKnownPersistentOwner != null)
            {
                card.SetOwnership(card.lastKnownPersistentOwner, false);
            }
        }
    }

    public override void OnTimeExpired()
    {
        base.OnTimeExpired();

        if(entitySelection != null)
        {
            // Fills the groups automatically before the forced submit.
            AddAutomaticSelections();
        }

        SubmitSelectionAndClose();
    }

    private List<EntityOption> GetRemainingValidOptionsForExclusiveGroup(SelectionGroup selectionGroup)
    {
        // Only the group's own selections are excluded here, since exclusive mode fills a single
        // group.
        return GetRemainingValidOptions(selectionGroup, new SelectionGroup[] { selectionGroup });
    }

    private List<EntityOption> GetRemainingValidOptions(SelectionGroup selectionGroup, IEnumerable<SelectionGroup> allGroups)
    {
        return selectionGroup.validOptions.Where(option =>
        {
            // Drops options whose entity ID is already selected in any of the given groups.
            return !allGroups.Any(group =>
            {
                // Is this option already in any group somewhere?
                return group.selectedOptions.Exists(selectedAddress => selectedAddress.entityID == option.entityID);
            });
        }).ToList();
    }

    /// <summary>
    /// Specifically invoked when we have reached the timeout threshold in player selection overlays.
    /// Automatically selects the first n=minSelections Cards as options, trying to fulfill fulfillments whenever possible
    /// </summary>
    private void AddAutomaticSelections()
    {
        // The explicit cast throws if the settings are not EntitySelectionSettings.
        EntitySelectionSettings entitySettings = (EntitySelectionSettings)entitySelection.variableSelectionSettings;
        int numSelectionGroups = entitySelection.selectionGroups.Count;
        // if we have exclusively one selection group OR we have multiple options, but exclusivity mode
        if (numSelectionGroups == 1 || entitySettings.exclusiveGroupings)
        {
            // fill up the last group (or group we defaulted to)
            SelectionGroup groupToFill = GetExclusiveGroupToAutoFill(entitySelection.selectionGroups);
            // Adds options to the one group until IsGroupSatisfied passes or options run out.
            AddLeftMostValidOptionsToGroupUntilSatisfied(GetRemainingValidOptionsForExclusiveGroup(groupToFill), groupToFill);
        }
        else
        {
            foreach (var selectionGroup in entitySelection.selectionGroups)
            {
                var remainingValidOptions = GetRemainingValidOptions(selectionGroup, entitySelection.selectionGroups);
                // Each group fills until it is exactly at max, until both it and the overall
                // minimum are met, or until options run out. With a total minimum of -1 the
                // overall check always holds.
                while (remainingValidOptions.Count > 0 && !selectionGroup.IsGroupAtMaxSelections())
                {
                    // If the total amount is satisfied
                    if (IsGroupSatisfied(selectionGroup) && TotalNumSelections >= entitySelection.totalMinAmount)
                    {
                        break;
                    }

                    MoveLeftMostValidOptionToSelection(remainingValidOptions, selectionGroup);
                }
            }
        }
    }

    /// <summary>
    /// Counts selections across all groups, not just the tracked card list.
    /// </summary>
    private int TotalNumSelections => entitySelection.selectionGroups.Sum(group => group.selectedOptions.Count);

    private SelectionGroup GetExclusiveGroupToAutoFill(List<SelectionGroup> selectionGroups)
    {
        // If there is a group with actual selections, we should fill THAT group
        foreach (var group in selectionGroups)
        {
            // The first group that already has a selection wins, so manual picks are completed
            // instead of being spread across groups.
            if (group.selectedOptions.Any())
            {
                return group;
            }
        }
        
        // else fills the first group
        return selectionGroups[0];
    }

    private void AddLeftMostValidOptionsToGroupUntilSatisfied(List<EntityOption> remainingOptions, SelectionGroup groupToFill)
    {
        while (remainingOptions.Count > 0)
        {
            if (IsGroupSatisfied(groupToFill))
            {
                break;
            }

            MoveLeftMostValidOptionToSelection(remainingOptions, groupToFill);
        }
    }

    private void MoveLeftMostValidOptionToSelection(List<EntityOption> remainingOptions, SelectionGroup groupToFill)
    {
        // Prefers the card the view shows first and falls back to the first remaining option;
        // callers only call this while options remain.
        string firstEntityInSortedSource = GetFirstDisplayedSourceCardAmongValidOptions(remainingOptions);

        if (firstEntityInSortedSource == null)
        {
           Debug.LogError("Couldn't obtain any valid options");
        }

        // Adds by entity ID to the group directly, not to allSelectedCards.
        groupToFill.AddToSelectedOptionsByEntityID(firstEntityInSortedSource);

        // Removing the chosen option is what moves the callers' loops forward.
        remainingOptions.RemoveAt(remainingOptions.FindIndex(option => option.entityID == firstEntityInSortedSource));
    }

    private string GetFirstDisplayedSourceCardAmongValidOptions(List<EntityOption> options)
    {
        if (customViewProvider is ISortedSourceCardProvider sortOverlay)
        {
            // If the sorting view finds none, the first option's entity ID is used.
            return sortOverlay.GetFirstCardAmongValidOptions(options) ?? options[0].entityID;
        }
        else
        {
            return options[0].entityID;
        }
    }

    public void FTUE_SetForceSelection(bool state)
    {
        this.forceSelection_FTUE = state;
    }
}

public static class SelectionGroupExtension
{
    public static bool IsGroupAtMaxSelections(this SelectionGroup group)
    {
        // Exact equality, so a group above its max does not count as at max.
        return group.selectedOptions.Count == group.maxAmount;
    }
}
