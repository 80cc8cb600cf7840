/*
 * Fills a pool of thumbnail buttons, one per deck id, under a localized header that is hidden when
 * no id is given. Clicking a button activates that deck's recipe in the deck gallery overlay.
 * Items in deckGridItems are reused by index. New items are instantiated from the prefab when ids
 * outnumber them, and leftover items are hidden. Setup does not call base.Setup.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;
using SharedLogicUtils.source.DataTypes;


public class DeckGridModalOption : ModalDrawerOption
{
    [SerializeField] private LocText babyHeaderLoc;
    /// <summary>
    /// Serialized pool; it may start with items placed in the inspector, grows at runtime and never
    /// shrinks.
    /// </summary>
    [SerializeField] private List<ThumbnailAssetButtonModalOption> deckGridItems = new List<ThumbnailAssetButtonModalOption>();
    [SerializeField] private ThumbnailAssetButtonModalOption deckGridItemPrefab;
    [SerializeField] private Transform deckGridParent;

    public class DeckGridOptionSetupData : ModalOptionSetupData
    {
        public string TitleText = "";
        public List<string> DeckIDs = new List<string>();

        public DeckGridOptionSetupData(string titleText, List<string> deckIDs)
        {
            TitleText = titleText;
            DeckIDs = deckIDs;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.DeckGrid;
        }
    }

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        if (setupData is DeckGridOptionSetupData uiSetupData)
        {
            SetLocText(babyHeaderLoc, uiSetupData.TitleText);
            PopulateDeckGrid(uiSetupData.DeckIDs);
        }
    }

    private void SetLocText(LocText locTextComp, string locId)
    {
        // The header is hidden when the id is null, empty or equal to LocText.Blank.
        if (!locId.IsNullOrEmpty() && locId != LocText.Blank)
        {
            locTextComp.gameObject.SetActive(true);

            locTextComp.SetTextByID(locId);
        }
        else
        {
            locTextComp.gameObject.SetActive(false);
        }
    }

    private void PopulateDeckGrid(List<string> deckIDs)
    {
        int count = 0;
        for (; count < deckIDs.Count; count++)
        {
            //spawns a deckgriditemprefab if the deckGridItem count is more than the number of "active" items
            if (count >= deckGridItems.Count)
            {
                // Example: with 2 pooled items and 4 ids, items for indices 2 and 3 are
                // instantiated and appended, so deckGridItems[count] exists below.
                ThumbnailAssetButtonModalOption comp = GameObject.Instantiate(deckGridItemPrefab, deckGridParent);
                deckGridItems.Add(comp);
            }

            DeckThumbnailGraphicsLoader.DeckData deckData = DeckThumbnailGraphicsLoader.GetDeckItemData(deckIDs[count]);

            // When no data is found for an id, the item keeps its previous setup but is still
            // activated below.
            if (deckData != null)
            {
                // The first Avatar-type item supplies the client id passed to the thumbnail
                // button.
                var itemProperties = deckData.itemList.FirstOrDefault(x => x.itemType == ItemData.ItemType.Avatar);
                
                Button.ButtonClickedEvent click = new Button.ButtonClickedEvent();
                // The lambda captures this iteration's deckData, so each button activates its own
                // recipe.
                click.AddListener(() => { ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.deckGalleryOverlay.ActivateDeck(deckData.deckRecipe); });

                ThumbnailAssetButtonModalOption.ThumbnailAssetButtonSetupData entryData = new ThumbnailAssetButtonModalOption.ThumbnailAssetButtonSetupData(deckData.deckRecipe.id, itemProperties.clientId, click);
                deckGridItems[count].Setup(null, entryData);
            }

            deckGridItems[count].gameObject.SetActive(true);
        }

        // Continues from the first unused index to hide every pooled item beyond the ids.
        for ( ; count < deckGridItems.Count; count++)
        {
            deckGridItems[count].gameObject.SetActive(false);
        }
    }

}
