/*
 * Shows one tab title at a time, with arrows that step through the titles and wrap at both ends.
 * Setup stores the data, hides the arrows when there are fewer than two titles and shows the first
 * tab. On every tab change the caller's onClick runs with the new index before the title text
 * updates.
 */
using System;
using System.Collections.Generic;
using TMPro;
using LANNOLIX.Localization;
using UnityEngine;

public class TabArrowsModalOption : ModalDrawerOption
{ 
    public class TabArrowsSetupData : ModalOptionSetupData
    {
        public List<string> tabTitles = new List<string>();
        public Action<int> onClick;
        public List<object[]> locData;
        public bool useLocText;

        public TabArrowsSetupData(List<string> tabTitles, Action<int> onClick)
        {
            this.tabTitles = tabTitles;
            this.onClick = onClick;
        }

        public TabArrowsSetupData(List<string> tabTitles, Action<int> onClick, List<object[]> locData, bool useLocText)
        {
            this.tabTitles = tabTitles;
            this.onClick = onClick;
            this.locData = locData;
            this.useLocText = useLocText;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.TabArrows;
        }
    }

    public TextMeshProUGUI titleTxt;
    public GameObject tabsHolder;
    TabArrowsSetupData data;

    int currentTabIndex;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);
        if (setupData is TabArrowsSetupData aData)
        {
            data = aData;
            // Tab 0 is always shown, so tabTitles needs at least one entry.
            tabsHolder.SetActive(data.tabTitles.Count >= 2);
            ShowTab(0);
        }
    }

   /// <summary>
   /// Wraps around: with 3 titles, previous from 0 gives -1 and becomes 2, and next from 2 gives 3
   /// and becomes 0.
   /// </summary>
   public void OnClick(bool next)
    {
        int newTabIndex = next ? currentTabIndex + 1 : currentTabIndex - 1;
        if (newTabIndex < 0)
        {
            newTabIndex = data.tabTitles.Count - 1;
        }
        else if (newTabIndex >= data.tabTitles.Count)
        {
            newTabIndex = 0;
        }
        ShowTab(newTabIndex);
    }

    void ShowTab(int index)
    {
        currentTabIndex = index;
        data.onClick?.Invoke(index);
        // Without loc text the title string is shown as it is; with loc text, locData must hold
        // one argument array per title at the same index.
        if (!data.useLocText)
        {
            titleTxt.text = data.tabTitles[index];
            return;
        }
        // If the title object has no LocText, the title text is left unchanged.
        LocText loc = titleTxt.gameObject.GetComponent<LocText>();
        if (loc)
        {
            // An empty title keeps the LocText's own resource ID and only changes the format
            // arguments.
            if (string.IsNullOrEmpty(data.tabTitles[index]))
            {
                loc.SetTextByIDFormat(loc.resourceId, data.locData[index]);
            }
            else
            {
                loc.SetTextByIDFormat(data.tabTitles[index], data.locData[index]);
            }
        }
    }
}
