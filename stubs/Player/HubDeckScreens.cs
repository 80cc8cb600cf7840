// Stand-in for the engine's player: the parts of the main menu scene's deck and friends screens that the scene shows and wires.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneContent
    {
        /// <summary>
        /// The deck list's buttons and toggles as the scene shows them, wired as the scene and the entry prefab wire them:
        /// an entry's click selects its deck and its star reports the favourite; the format button switches the format; the
        /// search field filters the list; the create button's drawer offers a new deck and an import from the clipboard; the
        /// deck panel's buttons (edit, favourite, delete, rename, export, test) show. In the editor, the card stubs open the
        /// add-card overlay (add, remove and close buttons), the collection drawer follows the editor's category selector and lists
        /// its cards in its grid, its filter buttons open the editor's filter overlay, and the validity drawers show their rows.
        /// </summary>
        private static void BuildDeckScreens(MainMenuController menu, List<MonoBehaviour> scene)
        {
            var decks = menu.deckSelectController;
            if (!decks) return;
            var list = (DeckSelectList)Field(decks, "deckList");
            Own<Button>((GameObject)Field(list, "createDeckPrefab"));
            var entry = (FavoritableDeckSelectEntry)Field(list, "deckEntryPrefab");
            UnityEventTools.AddPersistentListener(Own<Button>(entry.gameObject).onClick, entry.ReportDeckOptionClicked);
            var star = (SilencableToggle)Field(entry, "starredDeckToggle");
            UnityEventTools.AddPersistentListener(star.onToggleChangedEvent, entry.ReportStarToggled);
            foreach (var format in new[] { "standardFormatButton", "expandedFormatButton" })
                UnityEventTools.AddPersistentListener(Own<Button>((GameObject)Field(decks, format)).onClick, decks.OnFormatToggle);
            var search = Part<TMPro.TMP_InputField>(decks.transform, "SearchField");
            UnityEventTools.AddPersistentListener(search.onValueChanged, decks.OnSearchTextUpdated);
            foreach (var options in new[] { "createDeckStandardPopupOptions", "createDeckExpandedPopupOptions" })
            {
                var create = new IconDynamicButtonModalOption.IconDynamicSetupData { headerTextId = "ui_create_empty_deck", closeSettingsOnClick = true, buttonAction = new UnityEngine.Events.UnityEvent() };
                UnityEventTools.AddPersistentListener(create.buttonAction, decks.CreateEmptyStandardDeck);
                var import = new IconDynamicButtonModalOption.IconDynamicSetupData { headerTextId = "ui_import_deck", closeSettingsOnClick = true, buttonAction = new UnityEngine.Events.UnityEvent() };
                UnityEventTools.AddPersistentListener(import.buttonAction, decks.BeginImportDeckFromClipboard);
                SetField(decks, options, new List<IconDynamicButtonModalOption.IconDynamicSetupData> { create, import });
            }
            var panel = decks.GetDeckPanel();
            // The deck panel exports through the list's settings drawer, which holds the selected deck.
            panel.deckSelectSettings = (DeckSelectSettings)Field(decks, "settingsDrawer");
            // The rename popup: its name field, and its done and cancel buttons wired as its prefab wires them.
            foreach (var deckPanel in menu.GetComponentsInChildren<DeckPanel_L>(true))
                if (deckPanel.editDeckNamePopup is LandscapeEditDeckNamePopupGroup rename)
                {
                    if (Field(rename, "deckTitleInputField") is Component name) name.gameObject.SetActive(true);
                    UnityEventTools.AddPersistentListener(Part<Button>(rename.transform, "Done").onClick, rename.OnDone);
                    UnityEventTools.AddPersistentListener(Part<Button>(rename.transform, "Cancel").onClick, rename.OnCancel);
                }
            foreach (var part in new Component[] { panel.editDeckButton, panel.favoriteToggle, panel.deleteDeckButton, panel.editDeckNameButton, panel.exportDeckButton, panel.testDeckButton, panel.deckTitleText, panel.deckCountText })
                part.gameObject.SetActive(true);

            // The deck panels' card stubs are clicked to open the add-card overlay, whose add and remove buttons its prefab wires.
            foreach (var deckPanel in menu.GetComponentsInChildren<ModifiedDeckPanel>(true))
                if (Field(deckPanel, "cardStackPrefab") is CardStubParts stub && stub.CardButton) stub.CardButton.gameObject.SetActive(true);
            // The editor's collection drawer lists the category its category selector picks, in its content window, searched by
            // its search field.
            var editor = menu.editDeckController;
            if (editor && editor.CollectionDrawer)
            {
                SetField(editor.CollectionDrawer, "cardCategorySelector", Field(editor, "categorySelector"));
                // A row of the collection's grid holds its card stubs, four to a row.
                var grid = (ScrollerController)Field(editor.CollectionDrawer, "contentWindow");
                if (grid && grid.cellViewPrefab && grid.cellViewPrefab.images.Count == 0)
                    for (int i = 0; i < 4; i++)
                    {
                        var stub = Part<CardStubParts>(grid.cellViewPrefab.transform, "images_" + i);
                        FillPart(stub, scene, null, 1);
                        grid.cellViewPrefab.images.Add(stub);
                    }
                foreach (var part in new[] { (Component)Field(editor.CollectionDrawer, "contentWindow"), editor.CollectionDrawer.textSearchField })
                    if (part) part.gameObject.SetActive(true);
                // The collection's filter buttons open the editor's filter overlay (its data file); it and its filter page follow the
                // editor's category selector. It has no sorting page (the
                // landscape editor sorts in its other overlay), and its page's clear-filter button is not the overlay itself (the
                // collection holds it, not built here). An option toggle's wrapper hears its toggle, as the prefab wires it.
                var selector = (GlobalCategorySelector)Field(editor, "categorySelector");
                var filters = ((Component)Field(editor, "landscapeFilterOverlay")).GetComponent<SortingFilterOverlay>();
                SetField(filters, "categorySelector", selector);
                SetField(filters, "sortingPage", null);
                var page = (FilterSettingsPage)Field(filters, "filterPage");
                SetField(page, "cardCategorySelector", selector);
                SetField(page, "collectionClearFilterButton", null);
                SetField(selector, "setupLandscapeFilterOverlay", filters);
                WireToggles(((ExpandableFilterGroupParts)Field(page, "filterGroupPrefab")).togglePrefab.transform);
                foreach (var button in new[] { editor.CollectionDrawer.filterButton, editor.CollectionDrawer.filterButtonApplied })
                    UnityEventTools.AddPersistentListener(button.onClick, editor.ToggleLandscapeFilterOverlay);
            }
            // A validity drawer shows its title and its rows' container.
            foreach (var drawer in menu.GetComponentsInChildren<DeckValidityDrawer>(true))
                foreach (var part in new[] { "title", "validationRowContainer" })
                    if (Field(drawer, part) is Component shown) shown.gameObject.SetActive(true);
            var addCard = OverlayManager.instance ? OverlayManager.instance.addCardOverlay : null;
            if (addCard)
                foreach (var (button, action) in new (string, UnityEngine.Events.UnityAction)[] { ("addButton", addCard.AddClicked), ("removeButton", addCard.RemoveClicked) })
                {
                    var part = (Button)Field(addCard, button);
                    part.gameObject.SetActive(true);
                    UnityEventTools.AddPersistentListener(part.onClick, action);
                }
            // The add-card overlay's close button closes it, as its prefab wires it.
            if (addCard) UnityEventTools.AddPersistentListener(Part<Button>(addCard.transform, "Close").onClick, addCard.CloseAddCardOverlay);
        }

        /// <summary>
        /// The friends tab's rows hold their friend buttons (the cell prefab, its parts filled as the scene's are); the tab's add
        /// button opens the add-friend overlay, which the hub holds among its overlays (shown and hidden by the canvas group's
        /// controller): its name field and its send button, reaching the friends service through the tab's service provider;
        /// a request's answer shows in its answer text while its answer clip plays, whose event at its end tells the overlay
        /// (which then closes after a sent request, else takes a new name); its close button closes it.
        /// </summary>
        private static void BuildFriendsScreens(MainMenuController menu, List<MonoBehaviour> scene)
        {
            var friends = menu.friendsScreenController;
            if (!friends) return;
            var row = (LANNOLIX.UI.Screens.FriendsScreen.FriendButtonRowCellView)Field(friends, "friendButtonPrefab");
            Own<HorizontalLayoutGroup>(row.gameObject);
            var cell = Part<LANNOLIX.UI.Screens.FriendsScreen.FriendButtonEnhancedCellView>(Originals(row), "buttonPrefab");
            FillPart(cell, scene, null, 1);
            SetField(row, "buttonPrefab", cell.gameObject);

            var overlay = new GameObject("AddFriendOverlay", typeof(RectTransform));
            overlay.SetActive(false);
            overlay.transform.SetParent(menu.transform.Find("Overlays") ?? menu.transform, false);
            var addFriend = overlay.AddComponent<AddFriendOverlayScreenGroup>();
            SetField(addFriend, "_inputField", Part<TMPro.TMP_InputField>(overlay.transform, "Name"));
            var send = Part<Button>(overlay.transform, "Send");
            UnityEventTools.AddPersistentListener(send.onClick, addFriend.AddFriend);
            SetField(addFriend, "sendRequestButton", send);
            SetField(addFriend, "serviceReferenceProvider", Field(friends, "serviceReferenceProvider"));
            var answer = Part<TMPro.TextMeshProUGUI>(overlay.transform, "Answer").gameObject.AddComponent<LANNOLIX.Localization.LocText>();
            var clip = overlay.AddComponent<Animation>();
            clip.AddClip(new AnimationClip { name = "RequestAnswer", length = 1f, events = new[] { new AnimationEvent { functionName = nameof(addFriend.OnRequestAnimationComplete) } } }, "RequestAnswer");
            foreach (var answered in new[] { addFriend.OnAddFriendSuccess, addFriend.OnAddFriendFail })
            {
                UnityEventTools.AddPersistentListener(answered, answer.SetTextByID);
                answered.AddListener(_ => clip.Play("RequestAnswer"));
            }
            UnityEventTools.AddPersistentListener(addFriend.OnClose, addFriend.Deactivate);
            UnityEventTools.AddPersistentListener(Part<Button>(overlay.transform, "Close").onClick, addFriend.Close);
            overlay.SetActive(true);
            UnityEventTools.AddPersistentListener(friends.OnOpenAddFriend, addFriend.Activate);
            UnityEventTools.AddPersistentListener(Part<Button>(friends.transform, "AddFriendButton").onClick, friends.OpenAddFriendOverlay);
        }

        /// <summary>
        /// A card category selector's tabs, one for each category it counts (their counts are indexed by category), under
        /// the parent it finds them in; its default tab is one of them. A tab's toggle reports its category when turned on;
        /// the tabs are one toggle group on their parent (one on at a time, the one on not clicked off).
        /// </summary>
        private static void BuildCategoryTabs(Transform root)
        {
            foreach (var selector in root.GetComponentsInChildren<BasicCategorySelector>(true))
            {
                var parent = (Transform)Field(selector, "tabParent") ?? selector.transform;
                if (parent.GetComponentsInChildren<CardCategoryOption>(true).Any()) continue;
                parent.gameObject.SetActive(true);
                var group = parent is RectTransform ? Own<ImprovedToggleGroup>(parent.gameObject) : null;
                if (group) SetField(group, "toggleParent", parent);
                var tabs = new[] { CardCategory.Daldedor, CardCategory.Trainer, CardCategory.Energy, CardCategory.All }.Select(category =>
                {
                    var tab = Part<CardCategoryOption>(parent, category.ToString());
                    SetField(tab, "reportedData", category);
                    SetField(tab, "categoryName", "category_" + category.ToString().ToLowerInvariant());
                    var toggle = tab.gameObject.AddComponent<SilencableToggle>();
                    UnityEventTools.AddPersistentListener(toggle.onToggleChangedEvent, tab.OnCategoryToggleChanged);
                    toggle.SetParentGroup(group);
                    return tab;
                }).ToList();
                var placeholder = (CardCategoryOption)Field(selector, "defaultTab");
                SetField(selector, "defaultTab", tabs.First(t => !placeholder || t.ReportedData == placeholder.ReportedData));
            }
        }

        /// <summary>A toggle wrapper hears its toggle, as its prefab wires it.</summary>
        private static void WireToggles(Transform root)
        {
            foreach (var toggle in root.GetComponentsInChildren<ImprovedToggle>(true))
                if (toggle.MyToggle.onValueChanged.GetPersistentEventCount() == 0)
                    UnityEventTools.AddPersistentListener(toggle.MyToggle.onValueChanged, toggle.ToggleChanged);
        }

        private static T Own<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();

        private static object Field(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
                if (type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo field) return field.GetValue(target);
            return null;
        }
    }
}
