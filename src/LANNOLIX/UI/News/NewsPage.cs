/*
 * Fills the news content area with pooled drawer options. Two dictionaries keyed by entry type
 * hold the active and inactive option lists; Awake creates a list pair for every type and
 * pre-spawns hidden deck-grid and title-body options. PopulatePageEntries takes an option for each
 * entry, reusing an inactive one or spawning a new one, and puts a divider between consecutive
 * entries. ReleaseAllEntries cleans up and hides every active option and returns it to its
 * inactive list. Callers release before populating, as the overlay's SetPage does; otherwise the
 * previous page's options stay active.
 */
using DG.Tweening.Plugins;
using SharedLogicUtils.source.DataTypes.News;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.UI.News
{
    public class NewsPage : MonoBehaviour
    {
        [SerializeField]
        private ModalDrawerOptionMap newsOptionPrefabs;

        [SerializeField]
        private RectTransform pageContentParent;

        private Dictionary<ModalDrawerEntryType, List<ModalDrawerOption>> activeContentEntries = new Dictionary<ModalDrawerEntryType, List<ModalDrawerOption>>();
        private Dictionary<ModalDrawerEntryType, List<ModalDrawerOption>> inactiveContentEntries = new Dictionary<ModalDrawerEntryType, List<ModalDrawerOption>>();

        /// <summary>
        /// Number of options of each pooled type to pre-spawn in Awake.
        /// </summary>
        private const int initialPoolSize = 1;

        #region Iabelable Pooling Logic

        public void PopulatePageEntries(List<NewsContentEntryData> entriesInPage)
        {
            for (int i = 0; i < entriesInPage.Count; i++)
            {
                if(i > 0)
                {
                    // Dividers go only between entries, e.g. 3 entries give entry, divider, entry,
                    // divider, entry.
                    GetDivider().transform.SetAsLastSibling();
                }

                ModalDrawerOption.ModalOptionSetupData data = GetModalOptionData(entriesInPage[i]);

                ModalDrawerOption content = GetContentEntry(entriesInPage[i].NewsContentType);
                content.Setup(null, data);
                // Moving each option to the end keeps sibling order equal to entry order, even for
                // reused options.
                content.transform.SetAsLastSibling();
            }

            // The layout is rebuilt a frame later, on the overlay manager's coroutine host rather
            // than immediately.
            OverlayManager.instance.StartCoroutine(WaitAFrameThenForceUpdateUI());
        }

        IEnumerator WaitAFrameThenForceUpdateUI()
        {
            yield return null;
            LayoutRebuilder.ForceRebuildLayoutImmediate(pageContentParent);
        }

        private ModalDrawerOption.ModalOptionSetupData GetModalOptionData(NewsContentEntryData entry)
        {
            switch(entry.NewsContentType)
            {
                case NewsContentType.TitleBody:
                    return new TitleBodyModalOption.TitleBodyOptionSetupData(entry.titleLocId, entry.bodyLocId);
                case NewsContentType.DeckDisplay:
                    return new DeckGridModalOption.DeckGridOptionSetupData(entry.titleLocId, entry.deckDefinitionIDs);
                default:
                    // Other content types get no setup data.
                    return null;
            }
        }

        private ModalDrawerOption GetContentEntry(NewsContentType contentType)
        {
            switch(contentType)
            {
                case NewsContentType.TitleBody:
                    return GetDrawerOption(ModalDrawerEntryType.TitleBody);
                case NewsContentType.DeckDisplay:
                    return GetDrawerOption(ModalDrawerEntryType.DeckGrid);
                default:
                    // An unrecognized content type takes a divider from the pool.
                    return GetDivider();
            }
        }

        private ModalDrawerOption GetDivider()
        {
            return GetDrawerOption(ModalDrawerEntryType.Divider);
        }

        private ModalDrawerOption GetDrawerOption(ModalDrawerEntryType contentType)
        {
			ModalDrawerOption drawerOption;
            // Indexing the dictionaries requires InitializePools to have run, which Awake ensures.
            if (inactiveContentEntries[contentType].Count == 0)
            {
                drawerOption = SpawnNewsElement(contentType);
                activeContentEntries[contentType].Add(drawerOption);
            }
            else
            {
                // Takes the option at the front of the inactive list and reactivates it.
                drawerOption = inactiveContentEntries[contentType][0];
                inactiveContentEntries[contentType].RemoveAt(0);
                activeContentEntries[contentType].Add(drawerOption);
                drawerOption.gameObject.SetActive(true);
            }

            return drawerOption;
        }

        public void ReleaseAllEntries()
        {
            // Walks every enum value below the Count member, so ModalDrawerEntryType values must
            // run from 0 with Count last.
            for (int i = 0; i < (int)ModalDrawerEntryType.Count; i++)
            {
                ModalDrawerEntryType type = (ModalDrawerEntryType)i;

                if (activeContentEntries[type] != null)
                {
                    foreach (ModalDrawerOption content in activeContentEntries[type])
                    {
                        content.Cleanup();
                        inactiveContentEntries[type].Add(content);
                        content.gameObject.SetActive(false);
                    }

                    // Cleared after the loop, since removing items inside the foreach would break
                    // the enumeration.
                    activeContentEntries[type].Clear();
                }
            }
        }

        private void InitializePools()
        {
            for (int i = 0; i < (int)ModalDrawerEntryType.Count; i++)
            {
                inactiveContentEntries[(ModalDrawerEntryType)i] = new List<ModalDrawerOption>();
                activeContentEntries[(ModalDrawerEntryType)i] = new List<ModalDrawerOption>();
            }

            // With initialPoolSize 1 this loop runs once with i at 0, so the divider branch is
            // skipped and dividers are spawned on first use.
            for (int i = 0; i < initialPoolSize; i++)
            {
                ModalDrawerOption newEntry = SpawnNewsElement(ModalDrawerEntryType.DeckGrid);
                inactiveContentEntries[ModalDrawerEntryType.DeckGrid].Add(newEntry);
                newEntry.gameObject.SetActive(false);

                newEntry = SpawnNewsElement(ModalDrawerEntryType.TitleBody);
                inactiveContentEntries[ModalDrawerEntryType.TitleBody].Add(newEntry);
                newEntry.gameObject.SetActive(false);

                if(i > 0)
                {
                    newEntry = SpawnNewsElement(ModalDrawerEntryType.Divider);
                    inactiveContentEntries[ModalDrawerEntryType.Divider].Add(newEntry);
                    newEntry.gameObject.SetActive(false);
                }
            }
        }

        private ModalDrawerOption SpawnNewsElement(ModalDrawerEntryType type)
        {
			ModalDrawerOption prefab;
			// When the map has no prefab for the type, nothing is instantiated and the lookup's
			// out value is returned as it stands.
			if (newsOptionPrefabs.TryGetValue(type, out prefab))
			{
                prefab = Instantiate(prefab, pageContentParent);
			}
            return prefab;
        }

        #endregion Iabelable Pooling Logic

        private bool didInit = false;
        private void Awake()
        {
            if(!didInit)
            {
                InitializePools();
            }
            didInit = true;
        }
    }
}
