/*
 * Combines a tab-arrow control with a card grid, where each tab holds a title and a list of card
 * ids. Setup passes the titles to the arrows along with ShowTab as their callback. ShowTab clears
 * the grid and sets it up again with the chosen tab's ids and the shared click callback. Setup
 * itself does not fill the grid; cards appear only when ShowTab runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardTabsModalOption : ModalDrawerOption
{
    public class CardTab
    {
        public List<string> cardIds;
        public string title;

        public CardTab(string title, List<string> cardIds)
        {
            this.title = title;
            this.cardIds = cardIds;
        }
    }

    public class CardTabsSetupData : ModalOptionSetupData
    {
        public List<CardTab> tabs;
        public System.Action<CardUI> CardClicked;

        public CardTabsSetupData(List<CardTab> tabs, System.Action<CardUI> cardClicked)
        {
            this.tabs = tabs;
            this.CardClicked = cardClicked;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.CardTabs;
        }
    }

    [SerializeField] CardGridUIModalOption display;
    [SerializeField] TabArrowsModalOption tabs;

    private int currentTabIndex = 0;

    private CardTabsSetupData data;
    private ModalElementContainer parentContainer;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);

        if (setupData is CardTabsSetupData data)
        {
            // Stored so ShowTab can hand the same container to the grid later.
            parentContainer = parentDrawer;
            this.data = data;
            List<string> tabTitles = new List<string>();
            foreach(var tab in data.tabs)
            {
                tabTitles.Add(tab.title);
            }
            var arrowsSetupData = new TabArrowsModalOption.TabArrowsSetupData(tabTitles, ShowTab);
            tabs.Setup(parentDrawer, arrowsSetupData);
        }
    }

    private void ShowTab(int index)
    {
        // The index must fall within data.tabs; titles were added in this same order, so arrow
        // index i refers to tab i.
        var tab = data.tabs[index];

        // Cleanup comes first because the grid's Setup appends entries rather than replacing them.
        this.display.Cleanup();
        var setupData = new CardGridUIModalOption.CardGridUISetupData(tab.cardIds, data.CardClicked);
        this.display.Setup(parentContainer, setupData);
    }
}
