// Stand-in for the engine's player: builds the objects that the start-up scenes would hold, as the engine loads a scene file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// No scene files are written: when a scene the start-up needs is loaded, this creates its objects and
    /// fills their serialized fields, the way the engine deserializes a scene.
    /// </summary>
    public static partial class SceneContent
    {
        public const string LanguageButtonName = "Language_en";

        /// <summary>The first scene of the build: the splash, whose EndPreload loads the start-up scene over it.</summary>
        public const string PreloadSceneName = "Preload";

        /// <summary>Hooks scene loading and loads the first scene.</summary>
        public static void StartGame()
        {
            // The player runs in its own folder, so relative paths in the settings reach its data.
            System.IO.Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            BuildScenesOnLoad();
            SceneManager.LoadScene(PreloadSceneName);
        }

        /// <summary>From now on, a scene that is loaded gets its content.</summary>
        public static void BuildScenesOnLoad()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Debug.Log($"Player: scene '{scene.name}' loaded");
            if (scene.name == PreloadSceneName) BuildPreloadScene();
            else if (scene.name == GameManager.StartupSceneName) BuildInScene(scene, () => BuildStartupScene());
            else if (scene.name == GameManager.RestartSceneName) BuildRestartScene();
            else if (scene.name.StartsWith("MainMenu_3")) BuildMainMenuScene(scene.name.EndsWith("_Landscape"));
            else if (scene.name.StartsWith("VersusScreenGroup")) BuildVersusScene(scene);
            else if (IsMatchScene(scene.name)) BuildMatchScene();
            else if (IsMatchResultsScene(scene.name)) BuildInScene(scene, () => BuildMatchResultsScene());
        }

        /// <summary>
        /// A scene loaded over another (additively) holds the objects built for it: they are not the active scene's, which
        /// may be unloaded under them.
        /// </summary>
        private static void BuildInScene(Scene scene, Action build)
        {
            var active = SceneManager.GetActiveScene();
            var before = new HashSet<GameObject>(UnityEngine.Object.FindObjectsOfType<GameObject>(true));
            build();
            if (scene == active) return;
            foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>(true))
                if (!before.Contains(go) && go.transform.parent == null && go.scene == active) SceneManager.MoveGameObjectToScene(go, scene);
        }

        /// <summary>
        /// The splash scene: its EndPreload, which loads the start-up scene additively, unloads this one, fades its transition
        /// image out and removes itself with the image (no art: a blank image).
        /// </summary>
        public static EndPreload BuildPreloadScene()
        {
            var root = new GameObject(PreloadSceneName, typeof(RectTransform), typeof(Canvas));
            root.SetActive(false);
            var image = new GameObject("TransitionImage", typeof(RectTransform)).AddComponent<UnityEngine.UI.RawImage>();
            image.transform.SetParent(root.transform, false);
            var preload = root.AddComponent<EndPreload>();
            preload.sceneName = GameManager.StartupSceneName;
            preload.transitionImage = image;
            root.SetActive(true);
            return preload;
        }

        /// <summary>The start-up scene: the startup screen, and the GameManager with every start-up manager under it.</summary>
        public static GameManager BuildStartupScene()
        {
            var screen = new GameObject("StartupScreen").AddComponent<StartupScreenText>();
            SetField(screen, "versionText", new GameObject("VersionText").AddComponent<TMPro.TextMeshProUGUI>());
            SetField(screen, "loadingText", new GameObject("LoadingText").AddComponent<TMPro.TextMeshProUGUI>());
            screen._startupLoc = new GameObject("StartupLocalization").AddComponent<LANNOLIX.Localization.StartupLocalization>();

            var root = new GameObject("GameManager");
            root.SetActive(false);
            // The message box is kept across scenes with the GameManager: the log-out and account notices open it in the hub.
            var message = UnityEngine.Object.Instantiate(Resources.Load<SimpleMessage>("Prefabs/SimpleMessage"), root.transform);
            SetField(screen, "_simpleMessage", message);
            var gameManager = root.AddComponent<GameManager>();
            gameManager.startupScreenText = screen;
            foreach (var type in StartupManagerTypes())
            {
                var child = new GameObject(type.Name);
                child.transform.SetParent(root.transform, false);
                // A manager stays disabled in the scene until the GameManager starts it.
                ((Behaviour)child.AddComponent(type)).enabled = false;
                if (Companions.TryGetValue(type, out var companions))
                    foreach (var companion in companions) child.AddComponent(companion);
            }
            // The telemetry service's object sits beside the managers in the scene.
            new GameObject("NewRelicManager").AddComponent<LANNOLIX.NewRelic.NewRelicManager>().transform.SetParent(root.transform, false);
            // So does the main-thread dispatcher that server callbacks are queued on (kept across scenes).
            new GameObject("Dispatcher").AddComponent<UnityMainThreadDispatcher>();
            GiveDebugLayoverPrefab(root.GetComponentInChildren<DebugManager>(true));
            var sceneObjects = root.GetComponentsInChildren<MonoBehaviour>(true).Concat(screen.GetComponentsInChildren<MonoBehaviour>(true)).ToList();
            // The overlay manager's overlays are the hub's: they are built with the hub (BuildMainMenuScene).
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true).Where(c => !(c is OverlayManager)).ToList()) FillSerializedFields(component, sceneObjects);
            var login = root.GetComponentInChildren<LoginManager>(true);
            var languagePanel = GetField<Component>(login, "_languageAnimation");
            // One button for each language whose data ships.
            foreach (var language in new[] { "en", "fr" })
            {
                var button = new GameObject("Language_" + language).AddComponent<UnityEngine.UI.Button>();
                button.transform.SetParent(languagePanel.transform, false);
                button.onClick.AddListener(() => login.SelectLanguage(language));
            }
            SetUpAnimators(root);
            WireBattleWindows(root);
            root.SetActive(true);
            return gameManager;
        }

        /// <summary>The components a manager's scene object holds beside it, which the manager gets with GetComponent.</summary>
        private static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>
        {
            { typeof(LocalizationBootstrapper), new[] { typeof(LANNOLIX.Localization.LocalizationManager) } },
            { typeof(ConfigManager), new[] { typeof(LocalConfigManager) } },
            { typeof(FTUEManager), new[] { typeof(Animator) } },
            { typeof(OverlayManager), new[] { typeof(InvisibleUIRaycastTarget), typeof(OverlayAnimations) } },
            { typeof(RainierAudio), new[] { typeof(GlobalAudioCollection) } },
        };

        /// <summary>The prefabs a scene's fields hold that ship as prefab data files under src/Resources (field, file).</summary>
        private static readonly Dictionary<string, string> ScenePrefabs = new Dictionary<string, string>
        {
            { "ResourceManager._cardPrefab", "Prefabs/Card3D" },
            { "ResourceManager._innerCardPrefab", "Prefabs/InnerCard" },
            { "ResourceManager._energyPrefab", "Prefabs/Energy" },
            { "ResourceManager._toolPrefab", "Prefabs/Tool" },
            { "ResourceManager._cardBasicPrefab", "Prefabs/CardBasic" },
            { "ResourceManager._cardUIPrefab", "Prefabs/CardUI" },
            { "FXManager._standardFXEventPrefab", "Prefabs/FXEvent" },
            // Indexed by badge type: damage, poison, burn, buff, debuff.
            { "ResourceManager._badgesPrefab", "Prefabs/DamageBadge;Prefabs/StatusBadge;Prefabs/StatusBadge;Prefabs/BuffBadge;Prefabs/BuffBadge" },
            { "ResourceManager._damageFXCounterPrefab", "Prefabs/DamageCounter" },
            { "NetworkManager.outroPrefab", "Prefabs/BattleOutro" },
            // Parts of the start-up scene itself, built from their data file in place.
            { "RainierManager.genericModalDrawer", "Prefabs/ModalDrawer" },
            { "RainierManager.genericModalPopup", "Prefabs/ModalPopup" },
            { "OverlayManager.matchmakingOverlay", "Prefabs/MatchmakingOverlay" },
            // The tutorial's battle window and dialogue parts, one of each for each orientation.
            { "FTUEManager.portraitParts", "Prefabs/FTUEBattleWindow" },
            { "FTUEManager.landscapeParts", "Prefabs/FTUEBattleWindow" },
            { "DialogueManager.portraitParts", "Prefabs/DialogueParts" },
            { "DialogueManager.landscapeParts", "Prefabs/DialogueParts" },
            { "ContentItemGrantingOverlay.boosterRewardTemplate", "Prefabs/BoosterReward" },
            { "ContentItemGrantingOverlay.softCurrencyRewardTemplate", "Prefabs/CurrencyReward" },
            { "ContentItemGrantingOverlay.hardCurrencyRewardTemplate", "Prefabs/CurrencyReward" },
            { "ContentItemGrantingOverlay.traderCurrencyRewardTemplate", "Prefabs/CurrencyReward" },
            // The booster reward's 3D pack and the cards it holds (no art).
            { "ContentItemRewardController_Booster.assetTemplate", "Prefabs/BoosterPack" },
            { "ContentItem3DAsset_Booster.cardTemplate", "Prefabs/BoosterPackCard" },
            // The hub's own modal drawers, built as the generic one, and the match scene's reveal grid drawer.
            { "ConsentFlow.noMigrationConfirmation", "Prefabs/ModalDrawer" },
            { "HUBProfileController._modalDrawer", "Prefabs/ModalDrawer" },
            { "HUBEditDeckController.modalDrawer", "Prefabs/ModalDrawer" },
            // The landscape deck editor's filter overlay, built from its data file in place; its page's filter group and option toggle.
            { "HUBEditDeckController.landscapeFilterOverlay", "Prefabs/CollectionFilterOverlay" },
            { "FilterSettingsPage.filterGroupPrefab", "Prefabs/CollectionFilterGroup" },
            { "ExpandableFilterGroupParts.togglePrefab", "Prefabs/CollectionFilterToggle" },
            { "GlobalStatusConditionOverlayCustomView_H.sideDrawer", "Prefabs/ModalDrawer" },
            { "LostZoneDisplayCustomView_H.sideDrawerBuilder", "Prefabs/ModalDrawer" },
            { "CardRevealGridMenu.drawerBuilder", "Prefabs/ModalDrawer" },
            // Indexed by entry type: the options a confirmation uses (message, preference toggle, button), a server message's long text, the mulligans' page and a purchase's cost.
            { "ModalDrawerBuilder.optionPrefabs", Slots((ModalDrawerEntryType.StandardMessage, "Prefabs/DrawerMessageOption"), (ModalDrawerEntryType.PlayerPrefToggle, "Prefabs/DrawerToggleOption"), (ModalDrawerEntryType.BasicButton, "Prefabs/DrawerButtonOption"), (ModalDrawerEntryType.LongMessage, "Prefabs/DrawerLongTextOption"), (ModalDrawerEntryType.LandscapeMulligan, "Prefabs/DrawerMulliganOption"),
                (ModalDrawerEntryType.ItemCost, "Prefabs/DrawerItemCostOption"), (ModalDrawerEntryType.IconDynamicButton, "Prefabs/DrawerIconDynamicOption")) },
            // Parts of the main menu scene: the profile's outfit editor (colour drawer panels) and the avatar view parts.
            { "MainMenuController.profileScreenController", "Prefabs/ProfileScreen" },
            { "MainMenuController.profileController", "Prefabs/ProfileCustomization" },
            { "HUBProfileController._avatarViewParts", "Prefabs/AvatarViewParts" },
            { "AvatarGroupObjectsController._togglePrefab", "Prefabs/ColorSwatchToggle" },
            // The shop's pooled prefabs, in the order the code indexes them: the product; the item-set graphics by template
            // index (0-8 a single item's type, 9-13 the bundle kinds), one blank kind for all; a drop-rate row, then its rate.
            { "ResourceManager.shopProductResources", "Prefabs/ShopProduct" },
            { "ResourceManager.shopLayoutResources", string.Join(";", Enumerable.Repeat("Prefabs/ShopItemSetGraphics", 14)) },
            { "ResourceManager.offeringRatesResources", "Prefabs/DropRateCardRow;Prefabs/DropRate" },
            // The hub's shop screen and product overlay, built from their data files in place; the shop's page templates
            // (the currency page is also the shop overlay's page) and the product overlay's item slot.
            { "MainMenuController.shopScreenController", "Prefabs/ShopScreen" },
            { "OverlayManager.productOverlay", "Prefabs/ShopProductOverlay" },
            { "ShopBuilder.featuredSubScreenTemplate", "Prefabs/ShopFeaturedPage" },
            { "ShopBuilder.bundleSubScreenTemplate", "Prefabs/ShopBundlesPage" },
            { "ShopBuilder.expansionsSubScreenTemplate", "Prefabs/ShopExpansionsPage" },
            { "ShopBuilder.currencySubScreenTemplate", "Prefabs/ShopCurrencyPage" },
            { "ShopBuilder.codeCardRedemptionScreenTemplate", "Prefabs/ShopCodeCardPage" },
            { "ShopPageOverlay.shopPage", "Prefabs/ShopCurrencyPage" },
            { "ShopProductOverlay.productItemTemplate", "Prefabs/ShopProductItem" },
            { "ShopProductOverlay.deckItemTemplate", "Prefabs/ShopProductItem" },
            // The expansion challenge screen's tier list, its tier cells and its two quest panels.
            { "HUBExpansionChallengeScreenController.tiers", "Prefabs/ExpansionChallengeTiers" },
            { "ExpansionChallengeTiersController.tierZeroPrefab", "Prefabs/ExpansionChallengeTier" },
            { "ExpansionChallengeTiersController.tierOneAndUpPrefab", "Prefabs/ExpansionChallengeTier" },
            { "DailyQuestsController.questPanelA", "Prefabs/DailyQuestPanel" },
            { "DailyQuestsController.questPanelB", "Prefabs/DailyQuestPanel" },
            // The hub's rewards overlay (a challenge tier's, several tiers', a tier unlock's), built from its data file in place; its reward slot.
            { "OverlayManager.rewardsOverlay", "Prefabs/RewardsOverlay" },
            { "ContentItemRewardOverlay.rewardTemplate", "Prefabs/ShopProductItem" },
            { "ContentItemRewardOverlay.deckRewardTemplate", "Prefabs/ShopProductItem" },
            // The deck customization screen's grid row and its items (each orientation's).
            { "HUBDeckCustomizationController.rowPrefab", "Prefabs/CustomizationRow" },
            { "ResourceManager._itemLandscapeCustomizationPrefab", "Prefabs/CustomizationItem" },
            { "ResourceManager._itemPortraitCustomizationPrefab", "Prefabs/CustomizationItem" },
            // A map's entry is keyed by the map's field and the entry's kind: the news page's title and body option.
            { "NewsPage.newsOptionPrefabs_TitleBody", "Prefabs/NewsTitleBodyOption" },
        };

        /// <summary>
        /// The buttons of a prefab data file, each calling a method of the script at or above it, as the prefab file
        /// holds them (persistent listeners, which its copies keep): (file, button's path, script type, method); the code-card page's ten list rows each delete their code.
        /// </summary>
        private static readonly (string file, string button, Type script, string method)[] PrefabButtons = new (string file, string button, Type script, string method)[]
        {
            ("Prefabs/ShopProduct", "", typeof(ShopProductController), nameof(ShopProductController.OnClick)),
            ("Prefabs/ShopBundlesPage", "Scroll/Content/ViewAll", typeof(ShopPageBundlesScreen), nameof(ShopPageBundlesScreen.OnClickViewAll)),
            ("Prefabs/ShopExpansionsPage", "Templates/Expansion/Select", typeof(ExpansionSelection), nameof(ExpansionSelection.SelectExpansion)),
            ("Prefabs/ShopProductOverlay", "Purchase", typeof(ShopProductOverlay), nameof(ShopProductOverlay.OnClickPurchase)),
            ("Prefabs/ShopProductOverlay", "BoosterOdds", typeof(ShopProductOverlay), nameof(ShopProductOverlay.OnClickBoosterOdds)),
            ("Prefabs/ShopProductOverlay", "Close", typeof(ShopProductOverlay), nameof(ShopProductOverlay.Deactivate)),
            ("Prefabs/ShopProductItem", "", typeof(ProductItemSummarySlot), nameof(ProductItemSummarySlot.OnClickProduct)),
            ("Prefabs/ShopCodeCardPage", "Submit", typeof(ShopPageCodeCardScreen), nameof(ShopPageCodeCardScreen.OnClickSubmitButton)),
            ("Prefabs/ShopCodeCardPage", "Clear", typeof(ShopPageCodeCardScreen), nameof(ShopPageCodeCardScreen.OnClickClearInputField)),
            ("Prefabs/ShopCodeCardPage", "CollectAll", typeof(ShopPageCodeCardScreen), nameof(ShopPageCodeCardScreen.OnClickCollectAllButton)),
            ("Prefabs/InboxMessage", "Delete", typeof(InboxMessageView), nameof(InboxMessageView.OnDeleteButtonClicked)),
            ("Prefabs/InboxMessage", "Reward/Claim", typeof(InboxRewardIcon), nameof(InboxRewardIcon.OnClickActionButton)),
        }.Concat(Enumerable.Range(0, 10).Select(row => ("Prefabs/ShopCodeCardPage", $"List/Row{row}/Delete", typeof(ScannedCardListViewItem), nameof(ScannedCardListViewItem.OnClickDeleteIcon)))).ToArray();

        /// <summary>The buttons of a prefab data file that call their script's method with a bool, as the prefab file holds them.</summary>
        private static readonly (string file, string button, Type script, string method, bool argument)[] PrefabBoolButtons =
        {
            // A challenge tier's reward slots: the free one's click, and the paid one's.
            ("Prefabs/ExpansionChallengeTier", "Free", typeof(ExpansionChallengeRewardController), nameof(ExpansionChallengeRewardController.OnClick), false),
            ("Prefabs/ExpansionChallengeTier", "Paid", typeof(ExpansionChallengeRewardController), nameof(ExpansionChallengeRewardController.OnClick), true),
        };

        /// <summary>The ScenePrefabs entries that are parts of the scene rather than prefabs: each holds its own copy.</summary>
        private static readonly HashSet<string> SceneParts = new HashSet<string> { "RainierManager.genericModalDrawer", "RainierManager.genericModalPopup", "CardRevealGridMenu.drawerBuilder", "OverlayManager.matchmakingOverlay", "ConsentFlow.noMigrationConfirmation", "HUBProfileController._modalDrawer", "HUBEditDeckController.modalDrawer", "HUBEditDeckController.landscapeFilterOverlay", "GlobalStatusConditionOverlayCustomView_H.sideDrawer", "LostZoneDisplayCustomView_H.sideDrawerBuilder",
            "MainMenuController.profileScreenController", "MainMenuController.profileController", "HUBProfileController._avatarViewParts", "MainMenuController.shopScreenController", "OverlayManager.productOverlay",
            "FTUEManager.portraitParts", "FTUEManager.landscapeParts", "DialogueManager.portraitParts", "DialogueManager.landscapeParts",
            "HUBExpansionChallengeScreenController.tiers", "DailyQuestsController.questPanelA", "DailyQuestsController.questPanelB", "OverlayManager.rewardsOverlay" };

        /// <summary>
        /// The kind a scene holds in a field (by the holder's type or a base type, and the field) where the field's own type,
        /// or its kind named most like the field, is not the one the scene holds (none: the scene leaves the field empty).
        /// </summary>
        private static readonly Dictionary<string, Type> FieldKinds = new Dictionary<string, Type>
        {
            // The friends tab reaches the scene's managers and the platform's services through these.
            { "FriendsHUBScreenController.componentReferenceProvider", typeof(_Rainier.Scripts.Utils.ReferenceProvider.SingletonComponentReferenceProvider) },
            { "FriendsHUBScreenController.serviceReferenceProvider", typeof(_Rainier.Scripts.Utils.ReferenceProvider.PlatformServiceProvider) },
            { "FriendsHUBScreenController.sceneReferenceProvider", null }, // the friend notification monitor is not in the main menu
            // A category selector's default tab is one of its own category tabs.
            { "BasicCategorySelector.defaultTab", typeof(CardCategoryOption) },
            // A reference provider's fallback is another scene's provider, which the scene does not hold.
            { "ComponentReferenceProvider.fallbackProvider", null },
            // An overlay's own parent target is left empty in the scene: over another overlay's close it returns under the overlay manager's.
            { "OverlayScreenGroup.parentTarget", null },
            // A drop target's intermediate mover is optional: a dropped card goes straight to its receiver.
            { "PlayerCardDropTarget.optionalIntermediateMover", null },
            // The collection filters' card group (the energy group has its own prefab).
            { "FilterSettingsPage.filterGroupPrefab", typeof(ExpandableFilterGroupParts) },
            // The shop overlay shows the currency page.
            { "ShopPageOverlay.shopPage", typeof(ShopPageCurrencyScreen) },
            // The shop's expansion menu is the landscape page's, opened by its animator: the draggable drawer is the portrait page's.
            { "ShopPageExpansionsScreen.expansionDrawer", null },
            { "ExpansionMenuController.drawer", null },
            // The deck list's draggable drawer is the portrait screen's; the landscape deck panel stands beside the list.
            { "HUBDeckSelectController.draggableDrawer", null },
            // The swiped category tab bar is the portrait deck editor's; the landscape editor has its category selector's tabs.
            { "HUBEditDeckController.dragSelectScrollRect", null },
            // A deck panel renames its deck in the landscape rename popup.
            { "DeckPanel_L.editDeckNamePopup", typeof(LandscapeEditDeckNamePopupGroup) },
            // The deck list's entries can be favourited, with their star.
            { "DeckSelectList.deckEntryPrefab", typeof(FavoritableDeckSelectEntry) },
            { "FavoritableDeckSelectEntry.starredDeckToggle", typeof(SilencableToggle) },
            // The hub's overflow menu is built with its pages (BuildOverflowMenu).
            { "OverlayManager.overflowMenu", null },
            { "HUBTopController_L.overflowMenu", null },
            // A carousel lays out copies of its own slot mover (a part of its prefab, as in the Match scene's stack carousel).
            { "CarouselLayout.slotPrefab", typeof(CarouselSlotMover) },
        };

        /// <summary>The kind of object the field holds on this holder: the scene's choice (FieldKinds), else <see cref="Kind"/>.</summary>
        private static Type FieldKind(object holder, FieldInfo field)
        {
            for (var type = holder.GetType(); type != null; type = type.BaseType)
                if (FieldKinds.TryGetValue(type.Name + "." + field.Name, out var kind)) return kind;
            return Kind(field.FieldType, field.Name);
        }

        /// <summary>The ScenePrefabs key of the field on this holder: its own type's (or a base type's) where one is listed, else the declaring type's.</summary>
        private static string PrefabKey(object holder, FieldInfo field)
        {
            for (var type = holder.GetType(); type != null; type = type.BaseType)
                if (ScenePrefabs.ContainsKey(type.Name + "." + field.Name)) return type.Name + "." + field.Name;
            return field.DeclaringType.Name + "." + field.Name;
        }

        /// <summary>A list of prefab files by entry type, a slot with none left empty.</summary>
        private static string Slots(params (ModalDrawerEntryType slot, string file)[] files) =>
            string.Join(";", Enumerable.Range(0, (int)ModalDrawerEntryType.Count).Select(i => files.FirstOrDefault(f => (int)f.slot == i).file));

        /// <summary>Every concrete manager of the game's own code, but the GameManager itself.</summary>
        public static IEnumerable<Type> StartupManagerTypes()
        {
            return typeof(GameManager).Assembly.GetTypes()
                .Where(t => typeof(ManagerBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(GameManager) && t != typeof(ManagerBase))
                .OrderBy(t => t.Name, StringComparer.Ordinal);
        }

        private static void BuildRestartScene()
        {
            var restart = new GameObject("Restart").AddComponent<RestartProject>();
            SetField(restart, "RestartToScene", GameManager.StartupSceneName);
        }

        /// <summary>
        /// What a scene file holds for a component's object fields that the code leaves unset (strings, lists and
        /// serializable classes the engine already fills): a reference to another scene object of the field's type
        /// points at it; a settings asset is the Resources data file of its type (else a blank asset); a prefab that
        /// ships as a data file (ScenePrefabs) is that prefab (a part of the scene, its copy), its parts filled in turn and pointing at each other (an
        /// array of prefabs lists its files, separated by ';');
        /// any other object (a prefab, a part of the scene) is a blank placeholder: an inactive object named as the
        /// field, with the field's component type (for an abstract type, the kind named most like the field). A placeholder's own fields, and the object fields of a serializable
        /// class the component holds, are filled the same way, to FillDepth levels; a serializable class with a
        /// "key" field is keyed by its field's name, as each is named in a scene file, and an empty map from an enum
        /// to objects holds an entry for each of the enum's values (a prefab that ships, keyed by the map's field and the value).
        /// </summary>
        public static void FillSerializedFields(Component target, IList<MonoBehaviour> sceneObjects) => Fill(target, target.transform, sceneObjects, 0);

        private const int FillDepth = 3;

        private static void Fill(object target, Transform owner, IList<MonoBehaviour> sceneObjects, int depth)
        {
            foreach (var field in SerializedFields(target.GetType()))
            {
                var type = field.FieldType;
                if (type.IsArray && ScenePrefabs.TryGetValue(field.DeclaringType.Name + "." + field.Name, out var files) && !((Array)field.GetValue(target)).Cast<UnityEngine.Object>().Any(o => o))
                {
                    var prefabs = files.Split(';').Select(file => LoadPrefab(file, type.GetElementType(), depth)).ToArray();
                    var array = Array.CreateInstance(type.GetElementType(), prefabs.Length);
                    Array.Copy(prefabs, array, prefabs.Length);
                    field.SetValue(target, array);
                    continue;
                }
                if (!typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    var part = field.GetValue(target);
                    if (part == null || depth >= FillDepth || type.IsValueType || type == typeof(string) || type.Assembly == typeof(UnityEngine.Object).Assembly) continue;
                    if (part is System.Collections.IDictionary map && map.Count == 0 && type.BaseType is Type { IsGenericType: true } mapType
                        && mapType.GetGenericArguments() is var kv && kv.Length >= 2 && kv[0].IsEnum && typeof(UnityEngine.Object).IsAssignableFrom(kv[1]))
                        // A map from a kind to its object holds one entry for every kind.
                        foreach (var kind in Enum.GetValues(kv[0]))
                            map[kind] = Kind(kv[1], field.Name + "_" + kind) is Type entry ? Value(field.Name + "_" + kind, entry, field.DeclaringType.Name + "." + field.Name + "_" + kind, owner, sceneObjects, depth) : null;
                    if (part is System.Collections.IEnumerable) continue;
                    // A pool's prefab list that ships as data files (ScenePrefabs) holds them, in their order.
                    if (part is ResourceItem pool && (pool.prefabs?.Length ?? 0) == 0 && ScenePrefabs.TryGetValue(field.DeclaringType.Name + "." + field.Name, out var pooled))
                        pool.prefabs = pooled.Split(';').Select(file => new ResourcePrefab { friendlyName = file, prefabTemplate = (Transform)LoadPrefab(file, typeof(Transform), depth) }).ToArray();
                    if (type.GetField("key") is FieldInfo key && key.FieldType == typeof(string)) key.SetValue(part, field.Name);
                    Fill(part, owner, sceneObjects, depth + 1);
                    continue;
                }
                if (field.GetValue(target) as UnityEngine.Object || (type = FieldKind(target, field)) == null) continue;
                if (OwnRequired(target, type) is Component own) { field.SetValue(target, own); continue; }
                var value = Value(field.Name, type, PrefabKey(target, field), owner, sceneObjects, depth);
                // A part never points at itself (a placeholder filled again among a prefab's parts would be its own fallback).
                if (value && value != (object)target) field.SetValue(target, value);
            }
        }

        private static UnityEngine.Object Value(string name, Type type, string prefabKey, Transform owner, IList<MonoBehaviour> sceneObjects, int depth)
        {
            UnityEngine.Object value;
            if (type.IsAbstract) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                value = Resources.Load(type.Name, type) ?? ScriptableObject.CreateInstance(type);
            else if (typeof(MonoBehaviour).IsAssignableFrom(type) && sceneObjects.FirstOrDefault(type.IsInstanceOfType) is UnityEngine.Object existing)
                value = existing;
            else if (prefabKey != null && ScenePrefabs.TryGetValue(prefabKey, out var prefab) && LoadPrefab(prefab, type, depth) is UnityEngine.Object shipped)
                value = SceneParts.Contains(prefabKey) ? UnityEngine.Object.Instantiate(shipped, owner) : shipped;
            else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                value = Placeholder(name, type, owner, prefabKey);
                // The placeholder and the scripts its object holds with it (those it requires).
                if (value is MonoBehaviour placeholder && depth < FillDepth)
                    foreach (var held in placeholder.GetComponents<MonoBehaviour>()) Fill(held, placeholder.transform, sceneObjects, depth + 1);
            }
            else if (type.GetConstructor(Type.EmptyTypes) != null)
                value = (UnityEngine.Object)Activator.CreateInstance(type);
            else return null;
            if (string.IsNullOrEmpty(value.name)) value.name = name;
            return value;
        }

        /// <summary>
        /// The kind of object a field of this type holds in a scene: the type itself, or for an abstract script or asset
        /// type or a prefab or template script field, its kind whose name has most of the field's words (the type itself first;
        /// none if it has no kind).
        /// </summary>
        private static Type Kind(Type type, string field)
        {
            if (!type.IsAbstract && (!IsOriginal(field) || !typeof(MonoBehaviour).IsAssignableFrom(type))) return type;
            if (!typeof(MonoBehaviour).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var words = System.Text.RegularExpressions.Regex.Matches(field, "[A-Za-z][a-z]+").Select(m => m.Value.ToLowerInvariant()).ToList();
            return type.Assembly.GetTypes().Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                .OrderByDescending(t => words.Count(w => t.Name.ToLowerInvariant().Contains(w))).ThenBy(t => t != type).ThenBy(t => t.Name, StringComparer.Ordinal).FirstOrDefault();
        }

        /// <summary>A part that a script requires on its own object (a toggle wrapper's toggle) is the one its field points at.</summary>
        private static Component OwnRequired(object target, Type type) =>
            target is Component holder && holder.GetType().GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>()
                .Any(r => new[] { r.m_Type0, r.m_Type1 }.Any(t => t != null && type.IsAssignableFrom(t))) ? holder.GetComponent(type) : null;

        /// <summary>A field named as a prefab or a template holds the original that the code copies.</summary>
        private static bool IsOriginal(string field) => field.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || field.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>A prefab shipped as a data file, its parts filled in turn and pointing at each other.</summary>
        private static UnityEngine.Object LoadPrefab(string file, Type type, int depth)
        {
            var shipped = Resources.Load(file, type);
            if (!shipped) return null;
            var root = shipped is GameObject go ? go : ((Component)shipped).gameObject;
            foreach (var (_, path, script, method) in PrefabButtons.Where(b => b.file == file))
                if (root.transform.Find(path).GetComponent<UnityEngine.UI.Button>() is var button && button.onClick.GetPersistentEventCount() == 0)
                    UnityEditor.Events.UnityEventTools.AddPersistentListener(button.onClick, (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), button.gameObject.GetComponentInParent(script, true), method));
            foreach (var (_, path, script, method, argument) in PrefabBoolButtons.Where(b => b.file == file))
                if (root.transform.Find(path).GetComponent<UnityEngine.UI.Button>() is var button && button.onClick.GetPersistentEventCount() == 0)
                    UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(button.onClick, (UnityEngine.Events.UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<bool>), button.gameObject.GetComponentInParent(script, true), method), argument);
            var parts = root.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (var part in parts) Fill(part, part.transform, parts, depth + 1);
            return shipped;
        }

        /// <summary>
        /// A placeholder is a UI object (with a RectTransform) for a rect, a UI component, a plain object (most that
        /// scripts point at are parts of the UI) or a script that holds UI parts.
        /// </summary>
        private static bool IsUi(Type type) => type == typeof(GameObject) || typeof(RectTransform).IsAssignableFrom(type) || IsUiType(type)
            || typeof(MonoBehaviour).IsAssignableFrom(type) && SerializedFields(type).Any(f => f.FieldType == typeof(RectTransform) || IsUiType(f.FieldType));

        private static bool IsUiType(Type type) => type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro" || type == typeof(CanvasGroup) || type == typeof(Canvas);

        private static UnityEngine.Object Placeholder(string name, Type type, Transform parent, string key = null)
        {
            // A place a UI part lays out its own parts in stands on the canvas too.
            var go = new GameObject(name, IsUi(type) || type == typeof(Transform) && parent is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.SetActive(false);
            go.transform.SetParent(IsOriginal(name) ? Originals(parent) : parent, false);
            go.SetActive(IsOriginal(name));
            var component = type == typeof(GameObject) ? null : go.GetComponent(type) ?? go.AddComponent(type);
            ScrollView(go);
            if (PartCompanions.TryGetValue(type.Name, out var companions) || key != null && PartCompanions.TryGetValue(key, out companions)) foreach (var companion in companions) go.AddComponent(companion);
            return component ? component : go;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        private static void SetField(object target, string field, object value)
        {
            var type = target.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null) type = type.BaseType;
            type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>The console's user on the first-run language prompt: clicks English (step 0), then the message box's Continue (step 1).</summary>
        public static bool AnswerLanguagePrompt(int step)
        {
            if (step == 0)
            {
                var button = GameObject.Find(SceneContent.LanguageButtonName);
                if (button == null || !button.transform.parent.GetComponent<MenuGroupAnimation>().isOpen) return false;
                Console.WriteLine("Player: the user picks English");
                Click(button.GetComponent<UnityEngine.UI.Button>());
                return true;
            }
            var message = UnityEngine.Object.FindObjectsOfType<SimpleMessage>().FirstOrDefault(m => m.IsOpen);
            if (message == null) return false;
            Console.WriteLine("Player: the user confirms the language");
            Click(MessageButton(message, "confirmButton"));
            return true;
        }

        /// <summary>A message box's confirm or cancel button.</summary>
        public static UnityEngine.UI.Button MessageButton(SimpleMessage message, string button) =>
            GetField<UnityEngine.UI.Button>(message, button);

        /// <summary>The user's click on a button: its own pointer click, which answers only an active, interactable button.</summary>
        private static void Click(UnityEngine.UI.Selectable target) =>
            ((UnityEngine.EventSystems.IPointerClickHandler)target).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
    }
}
