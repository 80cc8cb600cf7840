/*
 * Shows status effect descriptions split into positive and negative pages, switched through a
 * category filter group. Setup registers SetPage with the filters, picks the starting category,
 * passes both counts and resets the filters. Page contents are built only in SetPage, from pooled
 * CardDescriptionModalOption entries reused by index. UpdateCurrentEffects swaps the lists while
 * keeping the current category, and Cleanup cleans the entries and unregisters the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FilteredCardEffectListModalOption : ModalDrawerOption
{
    public class FilteredCardEffectListSetupData : ModalOptionSetupData
    {
        public List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffects;
        public List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffects;


        public FilteredCardEffectListSetupData(List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffects, List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffects)
        {
            this.positiveEffects = positiveEffects;
            this.negativeEffects = negativeEffects;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.FilteredEffectList;
        }
    }

    [SerializeField] private RectTransform contentParent;
    [SerializeField]private CardDescriptionModalOption entryPrefab;
    [SerializeField]private StatusConditionTypeFilterGroup statusTypeFilters;
    [SerializeField]private GameObject noStatusEffectsMessage;


    /// <summary>
    /// Holds the setup data object from Setup; UpdateCurrentEffects later writes new lists into it.
    /// </summary>
    private FilteredCardEffectListSetupData statusListSetup;

    private ModalElementContainer parentContainer;

    private List<CardDescriptionModalOption> spawnedOptions = new List<CardDescriptionModalOption>();
    [SerializeField] private ScrollRect contentScroller;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        parentContainer = parentDrawer;
        base.Setup(parentDrawer, setupData);
        if (setupData is FilteredCardEffectListSetupData statusSetupData)
        {
            // Paired with RemoveCategoryChangedCallback in Cleanup.
            statusTypeFilters.AddCategoryChangedCallback(SetPage);
            statusListSetup = statusSetupData;
            // this is an optional optimization (faster to start on Negative) if the only valid selection is negative
            if (statusSetupData.positiveEffects.Count > 0 || statusSetupData.negativeEffects.Count == 0)
            {
                // Examples: 0 positive and 2 negative starts on NEGATIVE; 0 and 0, or any positive
                // count above zero, starts on POSITIVE.
                statusTypeFilters.OverwriteDefaultValue(GlobalStatusEffectsOverlay.StatusEffectQuality.POSITIVE);
            }
            else
            {
                statusTypeFilters.OverwriteDefaultValue(GlobalStatusEffectsOverlay.StatusEffectQuality.NEGATIVE); 
            }
            statusTypeFilters.SetupCategoryCounts(statusSetupData.positiveEffects.Count, statusSetupData.negativeEffects.Count);
            statusTypeFilters.ResetToDefault(true);
        }
    }

    public void UpdateCurrentEffects(List<CardDescriptionModalOption.CardDescriptionSetupData> positive, List<CardDescriptionModalOption.CardDescriptionSetupData> negative)
    {
        // Writes into the object stored by Setup, so this must not run before Setup, while
        // statusListSetup is still null.
        this.statusListSetup.positiveEffects = positive;
        this.statusListSetup.negativeEffects = negative;
        statusTypeFilters.SetupCategoryCounts(statusListSetup.positiveEffects.Count, statusListSetup.negativeEffects.Count);
        // The current value becomes the default, so the reset below stays on the same page while
        // the counts refresh.
        statusTypeFilters.OverwriteDefaultValue(statusTypeFilters.CurrentVal);
        statusTypeFilters.ResetToDefault(true);
    }

    private void SetPage(GlobalStatusEffectsOverlay.StatusEffectQuality statusQuality)
    {
        // Any quality other than POSITIVE shows the negative list.
        SetupElements(statusQuality == GlobalStatusEffectsOverlay.StatusEffectQuality.POSITIVE ? statusListSetup.positiveEffects : statusListSetup.negativeEffects);
        // Scrolling is stopped and moved to normalizedPosition zero, the bottom-left of the
        // ScrollRect, on every page change.
        contentScroller.velocity = Vector2.zero;
        contentScroller.normalizedPosition = Vector2.zero;
    }

    private void SetupElements(List<CardDescriptionModalOption.CardDescriptionSetupData> shownEffects)
    {
        var count = shownEffects.Count;

        // The pool grows to the largest page shown and never shrinks.
        while (spawnedOptions.Count < count)
        {
            spawnedOptions.Add(Instantiate(entryPrefab, contentParent));
        }

        var i = 0;
        for (; i < count; i++)
        {
            spawnedOptions[i].Setup(parentContainer, shownEffects[i]);
            spawnedOptions[i].gameObject.SetActive(true);
        }

        // Entries past the current count are hidden, not destroyed.
        for (; i < spawnedOptions.Count; i++)
        {
            spawnedOptions[i].gameObject.SetActive(false);
        }

        // Shown only when the current page has no entries.
        noStatusEffectsMessage.SetActive(shownEffects.Count == 0);
    }

    public override void Cleanup()
    {
        base.Cleanup();
        // Entries are cleaned but stay in the pool, still active.
        foreach(CardDescriptionModalOption option in spawnedOptions)
        {
            option.Cleanup();
        }
        statusTypeFilters.RemoveCategoryChangedCallback(SetPage);
    }
}
