// Stand-in for the engine's player: builds what the main menu scenes (MainMenu_3, MainMenu_3_Landscape) would hold.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player
{
    public static partial class SceneContent
    {
        /// <summary>
        /// The hub: the MainMenuController with its navigation (the landscape one in the _Landscape scene) and its
        /// play screen, the one it shows first, as its active child, the MainMenuManager, and the
        /// objects the main menu's code finds in its scene (among them the restart prompt's subscriber with its message box, and the invokers that
        /// grant the pending match currency and experience); their fields filled as for the start-up scene, where a
        /// start-up manager (kept across scenes) is the object a field of its type points at.
        /// </summary>
        public static MainMenuController BuildMainMenuScene(bool landscape)
        {
            // The scene's event system, and the hub standing on its canvas.
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var root = new GameObject("MainMenu", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler));
            root.SetActive(false);
            var menu = root.AddComponent<MainMenuController>();
            var navigation = new GameObject("Navigation", typeof(RectTransform));
            navigation.transform.SetParent(root.transform, false);
            menu.navigation = (MainMenuNavigation_P)navigation.AddComponent(landscape ? typeof(MainMenuNavigation_L) : typeof(MainMenuNavigation_P));
            foreach (var holder in new[] { "screenHolderA", "screenHolderB" })
            {
                var holderObject = new GameObject(holder, typeof(RectTransform));
                holderObject.transform.SetParent(navigation.transform, false);
                SetField(menu.navigation, holder, holderObject.AddComponent<MainMenuNavigationScreenHolder>());
            }
            // The consent flow's steps, in the order it indexes them: terms, analytics, migration prompt, progress.
            var consent = new GameObject(nameof(ConsentFlow), typeof(RectTransform)).AddComponent<ConsentFlow>();
            foreach (var step in new[] { "Terms", "Analytics", "MigratePrompt", "MigrateProgress" })
                new GameObject(step, typeof(RectTransform), typeof(MenuGroup)).transform.SetParent(consent.transform, false);
            // The hub's first screen is the controller's active child; the other screens wait as parts of the scene.
            var playScreen = new GameObject("PlayScreen", typeof(RectTransform));
            playScreen.transform.SetParent(root.transform, false);
            menu.playScreenController = playScreen.AddComponent<HUBPlayScreenController>();
            var others = new[] { typeof(MainMenuManager), typeof(MainMenuLoadOpenBoosters), typeof(GlobalMusicBootstrap), typeof(_Rainier.Scripts.Managers.StartUp.SimpleMessageEventSubscriber),
                    typeof(CardFiltersDataManager), typeof(ItemSetGraphicTemplates), typeof(DeckImportDataManager), typeof(PlayerStatsCurrencyGrantInvoker), typeof(PlayerExperienceGrantInvoker) }
                .Select(type => new GameObject(type.Name, typeof(RectTransform)).AddComponent(type)).Append(consent).ToList();
            foreach (var other in others) other.gameObject.SetActive(false);

            var named = root.GetComponentsInChildren<MonoBehaviour>(true).Concat(others.SelectMany(o => o.GetComponentsInChildren<MonoBehaviour>(true))).ToList();
            var managers = GameManager.instance ? GameManager.instance.GetComponentsInChildren<ManagerBase>(true) : Array.Empty<ManagerBase>();
            var overlays = managers.OfType<OverlayManager>().FirstOrDefault();
            // The scene's own parts (the named ones, the kept managers, the game's scripts that the hub's controller and its
            // overlay manager hold, and the hub's screens, one of each) are shared by every field of their type; any other part
            // (a text, a button) is each field's own.
            Shared.Clear();
            Shared.UnionWith(named.Concat<MonoBehaviour>(managers).Select(c => c.GetType()));
            Shared.UnionWith(new[] { typeof(MainMenuController), typeof(OverlayManager) }.SelectMany(SerializedFields).Select(f => Kind(f.FieldType, f.Name))
                .Where(t => t != null && typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly == typeof(MainMenuController).Assembly));
            Shared.UnionWith(typeof(HUBScreenController).Assembly.GetTypes().Where(t => typeof(HUBScreenController).IsAssignableFrom(t) && !t.IsAbstract));
            var scene = named.Concat<MonoBehaviour>(managers).ToList();
            // The hub's screens that ship as data files are built first, so that the overlays' fields of their type point at them.
            foreach (var field in SerializedFields(typeof(MainMenuController)).Where(f => SceneParts.Contains(nameof(MainMenuController) + "." + f.Name)))
            {
                var screen = (MonoBehaviour)Value(field.Name, field.FieldType, nameof(MainMenuController) + "." + field.Name, root.transform, scene, 0);
                field.SetValue(menu, screen);
                scene.Add(screen);
            }
            // The overlay manager is kept across scenes; its overlays and other parts are the hub's (they start once the hub's
            // controller is there and go with the hub's scene), built with the hub under its own overlay holder.
            if (overlays)
            {
                var kept = overlays.transform.Cast<Transform>().ToList();
                overlays.gameObject.SetActive(false);
                FillPart(overlays, scene, null, HubPartDepth);
                var holder = new GameObject("Overlays", typeof(RectTransform)).transform;
                holder.SetParent(root.transform, false);
                foreach (var part in overlays.transform.Cast<Transform>().Except(kept).ToList()) part.SetParent(holder, false);
                overlays.gameObject.SetActive(true);
            }
            foreach (var part in named) FillPart(part, scene, null, HubPartDepth);
            // The deck editor, made a part of the add-card overlay by its field, stands with the hub's other screens.
            if (menu.editDeckController && menu.deckSelectController) menu.editDeckController.transform.SetParent(menu.deckSelectController.transform.parent, false);
            // The parts the scene holds switched off until the code opens them, and those it holds switched on.
            foreach (var holder in root.GetComponentsInChildren<MonoBehaviour>(true))
                foreach (var field in SerializedFields(holder.GetType()).Where(f => ClosedParts.Contains(f.DeclaringType.Name + "." + f.Name) || OpenParts.Contains(f.DeclaringType.Name + "." + f.Name)))
                    ((Component)field.GetValue(holder))?.gameObject.SetActive(OpenParts.Contains(field.DeclaringType.Name + "." + field.Name));
            if (overlays) BuildOverflowMenu(menu, overlays, root.transform.Find("Overlays"), landscape);
            // The landscape hub's friends tab offers a friend's options in its overlay, not in a drawer.
            SetField(menu.friendsScreenController, "usePopupOptions", landscape);
            // The consent steps' buttons call the flow, as the scene file wires them.
            foreach (var (button, answer) in new (string, UnityEngine.Events.UnityAction)[] { ("tosConfirm", consent.AcceptTos), ("acceptAnalytics", consent.AcceptAnalyicsAll), ("denyAnalytics", consent.DenyAnalytics), ("migrate", consent.SelectMigrationConfirmation) })
                GetField<UnityEngine.UI.Button>(consent, button).onClick.AddListener(answer);
            // The challenge screen's buttons call it as the scene wires them: a quest panel's button (a finished quest is
            // collected, any other rerolled) and the get-pass button that the header shows while the pass is locked.
            foreach (var panel in root.GetComponentsInChildren<DailyQuestPanelParts>(true))
                GetField<UnityEngine.UI.Button>(panel, "_fullPanelButton").onClick.AddListener(panel.OnQuestPartsClicked);
            if (menu.expansionChallengeScreen.header.passLocked)
                Part<UnityEngine.UI.Button>(menu.expansionChallengeScreen.header.passLocked.transform, "GetPass").onClick.AddListener(menu.expansionChallengeScreen.OpenChallengePass);
            menu.expansionChallengeScreen.tiers.collectAllHolder.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(menu.expansionChallengeScreen.OnClickCollectAll);
            if (overlays) WireChallengePass(overlays.challengePassOverlay);
            if (overlays) WireRewards(overlays.rewardsOverlay);
            WireLeagueTower(menu.leagueTowerController);
            // The reward-granting overlay's collect-all button, and a tap on the summary it ends with, as its prefab wires them.
            if (overlays && overlays.contentItemGrantingOverlay is ContentItemGrantingOverlay granting)
            {
                UnityEditor.Events.UnityEventTools.AddPersistentListener(granting.collectAllButton.onClick, granting.OnClickCollectAll);
                UnityEditor.Events.UnityEventTools.AddPersistentListener(Own<UnityEngine.UI.Button>(GetField<ContentItemResultsDisplay>(granting, "resultsDisplay").gameObject).onClick, granting.OnFinalDisplayClick);
            }
            // The top bar's coin and crystal counters: the hub's main currency displays, which a grant or redemption refreshes.
            foreach (var currency in new[] { SharedLogicUtils.source.DataTypes.CurrencyType.Soft, SharedLogicUtils.source.DataTypes.CurrencyType.Hard })
            {
                var display = Part<CurrencyDisplay>(menu.topController.transform, currency + "Display");
                SetField(display, "showCurrencyType", currency);
                SetField(display, "currencyText", Part<TMPro.TextMeshProUGUI>(display.transform, "Amount").gameObject.AddComponent<LANNOLIX.Localization.LocText>());
                display.groupName = CurrencyDisplay.GROUP_NAME_MAIN_HUB;
            }
            // The shop's currency overlay closes with its Close; the error, bundle list and drop rates overlays with their own close buttons.
            if (overlays)
            {
                UnityEditor.Events.UnityEventTools.AddPersistentListener(Part<UnityEngine.UI.Button>(overlays.shopOverlay.transform, "Close").onClick, overlays.shopOverlay.Close);
                foreach (var overlay in new OverlayScreenGroup[] { overlays.errorOverlay, overlays.bundlesOverlay, overlays.boosterDropRatesOverlay })
                    UnityEditor.Events.UnityEventTools.AddPersistentListener(Part<UnityEngine.UI.Button>(overlay.transform, "Close").onClick, overlay.Deactivate);
            }
            // The news overlay's page and close buttons call the overlay, as the scene wires them.
            if (overlays && overlays.newsOverlay is LANNOLIX.UI.News.NewsOverlay news)
                foreach (var (button, handler) in new (string, UnityEngine.Events.UnityAction)[] { ("prevButton", news.PreviousClicked), ("nextButton", news.NextClicked), ("closeButton", news.CloseClicked) })
                    GetField<UnityEngine.UI.Button>(news, button).onClick.AddListener(handler);
            // The profile's tabs show its outfit editor or its stats.
            if (menu.profileScreenController && menu.profileScreenController.transform.Find("Tabs") is Transform tabs)
            {
                tabs.Find("CustomizeTab").GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener(_ => menu.profileScreenController.ShowCustomizations());
                tabs.Find("StatsTab").GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener(_ => menu.profileScreenController.ShowStats());
            }
            WireNavigation(menu, landscape);
            // The hub's Play button starts matchmaking, whose overlay's cancel leaves the queue, as the scene and prefab wire them.
            GetField<UnityEngine.UI.Button>(menu.rankedController, "playButton").onClick.AddListener(menu.rankedController.Play);
            if (overlays) WireClick(overlays.matchmakingOverlay, "Cancel", overlays.matchmakingOverlay.CancelMatchmaking);
            if (overlays) WireGameModes(menu, overlays);
            BuildDeckScreens(menu, scene);
            WireDeckCustomization(menu, landscape);
            BuildFriendsScreens(menu, scene);
            BuildCategoryTabs(root.transform);
            WireToggles(root.transform);
            SetUpShowHide(root);
            root.SetActive(true);
            foreach (var other in others) other.gameObject.SetActive(true);
            return s_Hub = menu;
        }

        /// <summary>
        /// The hub's navigation buttons, as the scene wires them: the nav bar's back arrow (in its back button's holder) goes to
        /// the previous screen; the landscape top bar holds one persistent nav button for each screen it switches to (home, the
        /// play screen shown first, then decks, social (the profile in landscape), shop, league tower and challenge), which the
        /// bar wires itself; each button's Animator runs the nav button's on/off controller.
        /// </summary>
        private static void WireNavigation(MainMenuController menu, bool landscape)
        {
            Part<UnityEngine.UI.Button>(menu.globalObjects.navBar.backBtnHolder.transform, "BackButton").onClick.AddListener(menu.navigation.GoToPreviousScreen);
            if (!landscape) return;
            var onOff = Resources.Load<RuntimeAnimatorController>("AnimatorControllers/PersistentNavButton");
            var buttons = new HUBScreenController[] { menu.playScreenController, menu.deckSelectController, menu.profileScreenController, menu.shopScreenController, menu.leagueTowerController, menu.expansionChallengeScreen }
                .Select(screen =>
                {
                    var nav = Part<PersistentNavButtonGroup>(menu.topController.transform, "Nav_" + screen.name);
                    nav.gameObject.AddComponent<Animator>().runtimeAnimatorController = onOff;
                    nav.navButton = Part<UnityEngine.UI.Button>(nav.transform, "NavButton");
                    nav.navDestination = screen;
                    return nav;
                }).ToList();
            SetField(menu.topController, "persistentNavButtons", buttons);
            // The play screen's social button, which the ranked controller presses to open the outfit editor, is the bar's social one.
            SetField(menu.rankedController, "socialButton", buttons.Single(b => b.navDestination == menu.profileScreenController).navButton);
        }

        /// <summary>
        /// The play screen's game mode tabs, ranked and casual, in one tab group on its tab bar: a tab turned on changes the
        /// gameplay type; the casual mode's info popup (shown and hidden by the canvas group's controller) closes with its close
        /// button. The legacy settings page holds the debug match settings: the action timer and auto-select toggles, the match
        /// timer toggles and the lobby code field, whose code the ranked controller's Play sends for a private match.
        /// </summary>
        private static void WireGameModes(MainMenuController menu, OverlayManager overlays)
        {
            var modes = GetField<HUBGameModeController>(menu.playScreenController, "gameModeController");
            var bar = GetField<UnityEngine.UI.ScrollRect>(modes, "tabScrollRect").content;
            var group = bar.gameObject.AddComponent<ImprovedToggleGroup>();
            SetField(group, "toggleParent", bar);
            foreach (var (type, change) in new (MatchLogic.GameplayType, UnityEngine.Events.UnityAction)[] { (MatchLogic.GameplayType.Ranked, modes.ChangeToRanked), (MatchLogic.GameplayType.Casual, modes.ChangeToCasual) })
            {
                var tab = GetField<HUBGameModeController.GameplayType2TabMap>(modes, "options")[type];
                tab.transform.SetParent(bar, false);
                tab.gameObject.SetActive(true);
                tab.SetParentGroup(group);
                UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(tab.onToggleChangedEvent, change);
            }
            var popup = GetField<CasualModeInfoPopup>(modes, "casualModePopup");
            UnityEditor.Events.UnityEventTools.AddPersistentListener(Part<UnityEngine.UI.Button>(popup.transform, "Close").onClick, popup.Deactivate);

            var debug = Part<DebugMatchToggleSettings>(GetField<OverlayScreenGroup>(overlays.overflowMenu, "_oldSettingsController").transform, "DebugMatchSettings");
            foreach (var toggle in new[] { "actionTimerToggle", "autoSelectToggle", "minute2MatchTimer", "minute15MatchTimer", "minute25MatchTimer", "minuteNoneMatchTimer" })
                SetField(debug, toggle, Part<UnityEngine.UI.Toggle>(debug.transform, toggle));
            debug.lobbyField = Part<TMPro.TMP_InputField>(debug.transform, "LobbyCode");
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(debug.actionTimerToggle.onValueChanged, debug.ToggleActionTimerButton);
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(debug.autoSelectToggle.onValueChanged, debug.ToggleAutoSelectButton);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(debug.lobbyField.onValueChanged, debug.UpdateLobbyCode);
        }

        /// <summary>
        /// The challenge pass overlay's buttons, as the scene wires them: its back button; on the main page the pass and info
        /// buttons and the pass-plus button, each opening its page; on the pass and pass-plus pages the buy button.
        /// </summary>
        private static void WireChallengePass(ChallengePassOverlay pass)
        {
            Part<UnityEngine.UI.Button>(pass.transform, "Back").onClick.AddListener(pass.OnClickBack);
            Part<UnityEngine.UI.Button>(pass.mainScreenHolder.transform, "Pass").onClick.AddListener(pass.OnClickPass);
            Part<UnityEngine.UI.Button>(pass.mainScreenHolder.transform, "Info").onClick.AddListener(pass.OnClickInfo);
            pass.passPlusButton.transform.SetParent(pass.mainScreenHolder.transform, false);
            pass.passPlusButton.onClick.AddListener(pass.OnClickPassPlus);
            Part<UnityEngine.UI.Button>(pass.passScreenHolder.transform, "Buy").onClick.AddListener(() => pass.OnClickPurchasePass(false));
            Part<UnityEngine.UI.Button>(pass.passPlusScreenHolder.transform, "Buy").onClick.AddListener(() => pass.OnClickPurchasePass(true));
        }

        /// <summary>
        /// The deck customization's way in and its parts, as the scene holds and wires them: the decks screen's options button
        /// opens the deck options popup, the deck panel's (not the editor's), whose customize button opens the customization
        /// screen; the screen, one of the hub's, shows its item grid (its items call the screen themselves), its purchase
        /// button, its animation's category objects and the loaders of the deck's box, sleeve and coin.
        /// </summary>
        private static void WireDeckCustomization(MainMenuController menu, bool landscape)
        {
            var decks = menu.deckSelectController;
            if (!decks) return;
            Part<UnityEngine.UI.Button>(decks.transform, "OptionsButton").onClick.AddListener(decks.OpenLandscapeDeckOptions);
            var options = (LandscapeDeckOptions)Field(decks, "landscapeDeckOptions");
            // The popup holds one of its two references (the editor's own popup holds the editor): here the deck panel.
            SetField(options, "editDeckController", null);
            SetField(options, "deckPanel", decks.GetDeckPanel());
            Part<UnityEngine.UI.Button>(options.transform, "Customize").onClick.AddListener(options.Settings_OpenCustomizationWindow);
            // The customization screen stands with the hub's other screens (not under the overlay whose editor first pointed at
            // it, which closes itself at its start and stopped the screen's loading of its offerings).
            var customizer = (HUBDeckCustomizationController)Field(decks, "deckCustomizer");
            customizer.transform.SetParent(decks.transform.parent, false);
            // The landscape scene's screen is set for its orientation.
            SetField(customizer, "targetOrientation", landscape ? ScreenOrientation.Landscape : ScreenOrientation.Portrait);
            // Its categories' titles (loc ids), in category order: box, sleeve, coin.
            if ((customizer.categoryTitles?.Length ?? 0) == 0) customizer.categoryTitles = new[] { "deck_box", "deck_sleeve", "deck_coin" };
            // Its item grid's scroll view is as wide as the screen (no layout sizes it), which sets how many items a row holds.
            var grid = (EnhancedUI.EnhancedScroller.EnhancedScroller)Field(customizer, "myScroller");
            ((RectTransform)grid.ScrollRect.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            grid.gameObject.SetActive(true);
            // The landscape purchase button shows; its buy button stands in the part it shows for an unowned item.
            var purchase = (PurchaseButton)Field(customizer, "purchaseButtonLandscape");
            var buy = (UnityEngine.UI.Button)Field(purchase, "buyButton");
            buy.transform.SetParent(((GameObject)Field(purchase, "buttonObj")).transform, false);
            buy.gameObject.SetActive(true);
            purchase.gameObject.SetActive(true);
            // Its animation (shown) moves the three category objects (box, sleeve, coin); a loader shows each of the deck's (no art).
            var animation = (DeckCustomizationObjectAnimation)Field(customizer, "objectAnimations");
            animation.gameObject.SetActive(true);
            if ((animation.categoryObjTransforms?.Length ?? 0) == 0)
                animation.categoryObjTransforms = new[] { "Box", "Sleeve", "Coin" }.Select(name => (Transform)Part<RectTransform>(animation.transform, name)).ToArray();
            var loaders = (AssetBundleGraphicLoader[])Field(customizer, "customizationLoaders");
            for (int i = 0; i < loaders.Length; i++)
                if (!loaders[i])
                {
                    var loader = Part<ImageAssetBundleLoader>(customizer.transform, "Loader" + i);
                    loader.image = loader.gameObject.AddComponent<UnityEngine.UI.Image>();
                    loaders[i] = loader;
                }
        }

        /// <summary>
        /// The rewards overlay's buttons, as its prefab wires them: the default button and the custom views' own bottom buttons
        /// (a league's claim button) submit the screen (the view's call to action), the close button closes it, the odds button opens the odds.
        /// </summary>
        private static void WireRewards(RewardOverlaysController rewards)
        {
            foreach (var button in new[] { "Generic/DefaultButton", "Generic/SingleTier/Button", "Generic/UnlockTier/Button" })
                WireClick(rewards, button, () => rewards.CloseScreen(true));
            WireClick(rewards, "Generic/Close", () => rewards.CloseScreen(false));
            WireClick(rewards, "Generic/BoosterOdds", rewards.OnClickBoosterOdds);
            WireClick(rewards, "Generic/League/Claim", () => rewards.CloseScreen(true));
        }

        /// <summary>
        /// The league tower's parts, as the scene holds and wires them: its season points text and its progress bar's current and
        /// best points texts have their format strings, and its season info and season rewards buttons open the season's info and
        /// its rewards.
        /// </summary>
        private static void WireLeagueTower(HUBLeagueTowerController tower)
        {
            if (!tower) return;
            tower.rankPointsText.startResourceId = "pvp_season_points";
            tower.leagueTowerProgressBar.currentProgressText.startResourceId = "pvp_progress_current";
            tower.leagueTowerProgressBar.bestProgressText.startResourceId = "pvp_progress_best";
            Part<UnityEngine.UI.Button>(tower.transform, "SeasonInfo").onClick.AddListener(tower.OpenSeasonInfo);
            Part<UnityEngine.UI.Button>(tower.transform, "SeasonRewards").onClick.AddListener(tower.OpenSeasonRewardsOverlay);
        }

        /// <summary>
        /// Hub parts (by holder type and field) that the scene holds switched off: the league tower's season reset overlay,
        /// which the season check opens, and whose being on tells the check that it opened (the top bar stays hidden).
        /// </summary>
        private static readonly HashSet<string> ClosedParts = new HashSet<string> { "LeagueTowerScreenOverlays.seasonResetOverlay" };

        /// <summary>Hub parts (by holder type and field) that the scene holds switched on: the deck panel's test deck button.</summary>
        private static readonly HashSet<string> OpenParts = new HashSet<string> { "DeckPanel_L.testDeckButton" };

        private static MainMenuController s_Hub, s_HubReported;

        /// <summary>Prints, once for each hub built, the screen the hub shows when its navigation has one.</summary>
        public static void ReportHubScreen()
        {
            if (!s_Hub || s_Hub == s_HubReported || !s_Hub.isInitialized || !s_Hub.navigation.currentScreen) return;
            s_HubReported = s_Hub;
            Console.WriteLine($"Player: the hub shows its first screen, {s_Hub.navigation.currentScreen.GetType().Name} ('{s_Hub.navigation.currentScreen.name}'), in language '{LANNOLIX.Localization.LocalizationManager.Instance.GetCurrentLanguage()}'");
        }
    }
}
