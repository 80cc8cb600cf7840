/*
 * UI for the local player's hand, animating the hand and the filter panel in and out and driving
 * three category filter buttons from per-category card counts. TrackCardChange_Custom adjusts the
 * count for the changed card's category, then pushes all counts to the buttons and decides which
 * buttons stay usable. The filter panel opens only when at least two categories qualify. Animator
 * parameters are set only while their objects are active in the hierarchy.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System;
using System.Linq;

public class HandUILocal : HandUIController {

    [Header("Local Player References")]
    [FormerlySerializedAs("handopenHolder")]
    [SerializeField] private Animator handAnim;
    [SerializeField] private Animator filtersAnim;
    [SerializeField] private HandFilterBtn daldedorBtn;
    [SerializeField] private HandFilterBtn trainerBtn;
    [SerializeField] private HandFilterBtn energyBtn;
    private static readonly int AnimKey_IsShowing = Animator.StringToHash("isShowing");
    private static readonly int AnimKey_IsOpen = Animator.StringToHash("isOpen");

    [Header("Indicator Visibility Controls")]
    [SerializeField] private int minimumSlotsToShowCount = 5;
    [SerializeField] private int minimumOfSameCardToStack = 5;
    /// <summary>
    /// Only these three categories can be counted; ModifyCategoryCount rejects any other with
    /// ArgumentException.
    /// </summary>
    private Dictionary<CardCategory, int> trackedCountsPerCategory = new Dictionary<CardCategory, int> {
        {CardCategory.Daldedor, 0},
        {CardCategory.Trainer, 0},
        {CardCategory.Energy, 0}
    };

    private void ModifyCategoryCount(CardCategory category, int delta) {
        if (trackedCountsPerCategory.ContainsKey(category) == false) {
            throw new ArgumentException($"Only {nameof(CardCategory)} keys initialized in {nameof(trackedCountsPerCategory)} are valid for tracking counts, which does not currently include {category}");
        }
        trackedCountsPerCategory[category] += delta;
    }

    /// <summary>
    /// All sums the three tracked counts, and None and NumCategories throw. Any other category
    /// missing from the map throws KeyNotFoundException from the indexer.
    /// </summary>
    public int NumCardsForCategory(CardCategory category) {
        switch (category) {
            case CardCategory.All:
                return trackedCountsPerCategory.Sum(kvp => kvp.Value);
            case CardCategory.None:
            case CardCategory.NumCategories:
                throw new ArgumentException($"Doesn't make sense to get card counts for categories of {nameof(CardCategory.NumCategories)} or {nameof(CardCategory.None)}");
        }
        return trackedCountsPerCategory[category];
    }


    protected override void RespondToHandChanges() {
        // The hand and filters hide whenever the hand is empty or in HIDDEN state, regardless of
        // category counts.
        bool show = currCount > 0 &&
                    _currentState != HandFanController.HandState.HIDDEN;

        SetHandAnimBool(AnimKey_IsShowing, show);
        SetFiltersAnimBool(AnimKey_IsShowing, show);
    }

    private void UpdateButtons(bool showDaldedor, bool showTrainer, bool showEnergy) {
        int buttonCount = 0;
        if (showDaldedor) {
            buttonCount++;
        }

        if (showTrainer) {
            buttonCount++;
        }

        if (showEnergy) {
            buttonCount++;
        }

        // With fewer than two usable categories, the panel closes and every button is disabled.
        // For example, a hand of only Trainer cards gives buttonCount 1.
        bool isStacking = (buttonCount < 2);
        if (isStacking) {
            showEnergy = showTrainer = showDaldedor = false;
        }

        SetFiltersAnimBool(AnimKey_IsOpen, !isStacking);
        daldedorBtn.SetUsability(showDaldedor);
        trainerBtn.SetUsability(showTrainer);
        energyBtn.SetUsability(showEnergy);
    }

    private void SetFiltersAnimBool(int id, bool value){
        // Skipped while the object is inactive, and this class does not reapply the value on
        // activation.
        if (filtersAnim.gameObject.activeInHierarchy) {
            filtersAnim.SetBool(id, value);
        }
    }
    private void SetHandAnimBool(int id, bool value) {
        if (handAnim.gameObject.activeInHierarchy) {
            handAnim.SetBool(id, value);
        }
    }

    protected override bool ShouldShowHandCount(int slotCount) {
        // With the default of 5, a hand laid out with 4 slots hides the count.
        return (slotCount >= minimumSlotsToShowCount);
    }

    protected override void TrackCardChange_Custom(Card3D card, bool wasAdded, int totalNumCards) {
        //Update the card category
        ModifyCategoryCount(card.Category, wasAdded ? +1 : -1);

        UpdateCategoryCounts(trackedCountsPerCategory, totalNumCards);
    }

    private void UpdateCategoryCounts(Dictionary<CardCategory, int> categoryCounts, int numberOfCards) {
        // If there is any instance of a card type, allow usability (If there is only one card, there is no point in having a filter at all).
        daldedorBtn.SetCount(categoryCounts[CardCategory.Daldedor]);
        trainerBtn.SetCount(categoryCounts[CardCategory.Trainer]);
        energyBtn.SetCount(categoryCounts[CardCategory.Energy]);
        // Determine if one card type should be sorted by multiple card instances.
        bool howManyCardsToStack = numberOfCards > minimumOfSameCardToStack;
        // Show categories if they at least exist
        UpdateButtons(categoryCounts[CardCategory.Daldedor] > 0 && howManyCardsToStack,
                      categoryCounts[CardCategory.Trainer] > 0 && howManyCardsToStack,
                      categoryCounts[CardCategory.Energy] > 0 && howManyCardsToStack);
    }
}
