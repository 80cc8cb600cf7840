/*
 * Builds a single-choice list of localized toggles. Setup spawns one entry per option ID, gives
 * each its index and whether it is the default, then registers them all with the toggle group.
 * Entries report changes through ToggleChanged, which passes only newly selected indices to the
 * caller's callback. Cleanup destroys the entries and unregisters them so the option can be set up
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ToggleGroupModalOption : ModalDrawerOption
{
    [SerializeField]
    private ToggleGroupModalOptionEntry togglePrefab;
    [SerializeField]
    private RectTransform toggleParent;
    [SerializeField]
    private ImprovedToggleGroup toggleGroup;

    private ToggleGroupSetupData toggleInfo;

    private List<ToggleGroupModalOptionEntry> spawnedToggles = new List<ToggleGroupModalOptionEntry>();

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);

        // This is a direct cast, so any other setup data type throws here instead of being
        // skipped.
        toggleInfo = (ToggleGroupSetupData)setupData;
        SpawnToggles(toggleInfo.OptionLocIDs.Count);
        SetupToggles();
        toggleGroup.ManuallyRegisterToggles(spawnedToggles.Select(entry => ((ImprovedToggle)entry)));
    }

    private void SpawnToggles(int count)
    {
        for (int i = 0; i < count; i++)
        {
            spawnedToggles.Add(Instantiate(togglePrefab, toggleParent));
        }
    }

    private void SetupToggles()
    {
        for (int i = 0; i < toggleInfo.OptionLocIDs.Count; i++)
        {
            // With DefaultSelection 2 and four IDs, only the third entry starts on. A value
            // outside the index range leaves every entry off.
            spawnedToggles[i].Setup(this, toggleGroup, i == toggleInfo.DefaultSelection, i, toggleInfo.OptionLocIDs[i]);
        }
    }

    public override void Cleanup()
    {
        base.Cleanup();
        // Removes entries from the front until the list is empty, destroying each entry's
        // GameObject on the way.
        while (spawnedToggles.Count > 0)
        {
            Destroy(spawnedToggles[0].gameObject);
            spawnedToggles.RemoveAt(0);
        }
        spawnedToggles.Clear();
        toggleGroup.ClearRegisteredToggles();
    }

    public void ToggleChanged(ToggleGroupModalOptionEntry updatedEntry, bool isOn)
    {
        // Turning an entry off is ignored, so the callback only receives the index that became
        // selected.
        if (isOn)
        {
            toggleInfo.OnOptionSelected(updatedEntry.Index);
        }
    }

    public class ToggleGroupSetupData : ModalOptionSetupData
    {
        public delegate void OptionSelectedCallback(int optionIndex);
        public OptionSelectedCallback OnOptionSelected;
        public int DefaultSelection;

        public List<string> OptionLocIDs;

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.TextToggleGroup;
        }

        public ToggleGroupSetupData(List<string> optionNameLocIDs, int defaultSelection, OptionSelectedCallback onOptionSelected)
        {
            this.OnOptionSelected = onOptionSelected;
            this.OptionLocIDs = optionNameLocIDs;
            this.DefaultSelection = defaultSelection;
        }
    }
}
