// Stand-in for the engine's player: builds the hub's overflow menu and its pages, as the main menu scenes hold them.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneContent
    {
        /// <summary>
        /// The hub's overflow menu (the landscape kind in the _Landscape scene), an overlay of the overlay manager, and its
        /// pages, each an overlay of its own built from its data file under Prefabs: the settings page (the new and the legacy
        /// one), the terms and privacy pages, the about page and the inbox page (with its message prefab); the menu's and the pages' buttons are wired to the methods they name, each page's back button closes it, and
        /// the hub's overflow button (the top bar's settings button in landscape) opens the menu.
        /// </summary>
        private static void BuildOverflowMenu(MainMenuController hub, OverlayManager overlays, Transform holder, bool landscape)
        {
            OverlayScreenGroup Page(string file, string name)
            {
                var page = Object.Instantiate(Resources.Load<OverlayScreenGroup>("Prefabs/" + file), holder);
                page.name = name;
                if (page.transform.Find("Back")) WireClick(page, "Back", () => overlays.CloseOverlay(page));
                return page;
            }
            var group = Page("OverflowMenu", "OverflowMenu");
            var menu = (HUBOverflowMenuController)group.gameObject.AddComponent(landscape ? typeof(HUBOverflowMenuController_L) : typeof(HUBOverflowMenuController));
            var inbox = Page("OverflowInbox", "Inbox");
            // The message prefab, whose delete and claim buttons are its own wiring (PrefabButtons), kept by its copies.
            SetField(inbox.GetComponent<HUBOverflowInboxController>(), "_inboxItemPrefab", ((InboxMessageView)LoadPrefab("Prefabs/InboxMessage", typeof(InboxMessageView), 0)).gameObject);
            var about = Page("OverflowAbout", "About").GetComponent<HUBOverflowAboutController>();
            WireClick(about, "Publisher", about.OnClickDaldedorCom);
            WireClick(about, "Credits", about.OnClickCredits);
            WireClick(about, "SharingInfo", about.OnClickSharingInfo);
            foreach (var (field, page) in new[] { ("_newSettingsController", Page("OverflowSettings", "Settings")), ("_oldSettingsController", Page("OverflowSettings", "LegacySettings")),
                         ("_tosController", Page("OverflowPage", "TermsOfUse")), ("_privacyController", Page("OverflowPage", "PrivacyPolicy")), ("_aboutController", about.GetComponent<OverlayScreenGroup>()) })
            {
                SetField(menu, field, page);
                if (page.GetComponent<HUBOverflowSettingsController>()) WireSettings(page.GetComponent<HUBOverflowSettingsController>(), overlays);
            }
            SetField(menu, "_myOverlayScreenGroup", group);
            SetField(menu, "overlayManager", overlays);
            SetField(menu, "_notificationDotInbox", group.transform.Find("Inbox/UnreadDot").gameObject);
            WireClick(group, "Settings", () => menu.OnClickSettings(overlays));
            WireClick(group, "Inbox", () => overlays.OpenOverlay(inbox));
            WireClick(group, "News", menu.OnClickNews);
            WireClick(group, "RecentNews", group.GetComponentInChildren<LANNOLIX.UI.News.NewsOverflowButton>(true).OnClickRecentNews);
            WireClick(group, "Support", menu.OnClickSupport);
            WireClick(group, "Forums", menu.OnClickForums);
            WireClick(group, "Terms", menu.OnClickTOS);
            WireClick(group, "Privacy", menu.OnClickPrivacyPolicy);
            WireClick(group, "About", menu.OnClickAbout);
            WireClick(group, "Login", menu.OnClickLoginLogout);
            WireClick(group, "Close", menu.Dismiss);
            if (menu is HUBOverflowMenuController_L landscapeMenu) WireClick(group, "Quit", landscapeMenu.OnClickQuitGame);
            else group.transform.Find("Quit").gameObject.SetActive(false);

            // The menu's overflow button: the top bar's settings button in landscape, else the overlay manager's own.
            overlays.overflowMenu = menu;
            var top = landscape ? hub.topController : null;
            if (top) SetField(top, "overflowMenu", menu);
            var button = top ? GetField<Transform>(top, "settingsButton").gameObject
                : GetField<GameObject>(overlays, "overflowButton");
            var click = button.GetComponent<Button>();
            if (!click) click = button.AddComponent<Button>();
            click.onClick.AddListener(top ? top.ShowOverflowMenu : menu.Show);
            SetField(overlays, "overflowButton", button);
        }

        /// <summary>
        /// A settings page's parts wired as the page holds them: the volume sliders, the display size list (its caption) and the
        /// windowed, card hover, reduced effects and mute toggles; the log-out button, the delete-account confirmation (the
        /// page's own copy of the generic popup) and the language buttons, whose blur is the overlay manager's.
        /// </summary>
        private static void WireSettings(HUBOverflowSettingsController settings, OverlayManager overlays)
        {
            T Find<T>(string path) where T : Component => settings.transform.Find(path).GetComponent<T>();
            Find<Slider>("Music").onValueChanged.AddListener(settings.SetMusicVolume);
            Find<Slider>("Effects").onValueChanged.AddListener(settings.SetSFXVolume);
            var resolution = Find<TMPro.TMP_Dropdown>("Resolution");
            resolution.captionText = Find<TMPro.TMP_Text>("Resolution/Caption");
            resolution.onValueChanged.AddListener(settings.OnResolutionDropdownChanged);
            Find<Toggle>("Windowed").onValueChanged.AddListener(settings.OnWindowedToggleChanged);
            Find<Toggle>("CardHover").onValueChanged.AddListener(on => settings.cardHoverToggleValue = on);
            Find<Toggle>("ReducedFX").onValueChanged.AddListener(on => settings.UseReducedBoardFX = on);
            Find<Toggle>("MuteMusic").onValueChanged.AddListener(_ => Find<MuteMusicToggleActions>("MuteMusic").MuteMusic());
            Find<Toggle>("MuteEffects").onValueChanged.AddListener(_ => Find<MuteSoundEffectsToggleActions>("MuteEffects").MuteSoundEffects());
            SetField(Find<LogOutHelper>("Account"), "LoggedInOutButtons", new[] { Find<Button>("Account/LoggedIn/LogOut") });
            var delete = Find<DeleteAccountHelper>("DeleteAccount");
            SetField(delete, "deleteAccountMessage", Object.Instantiate((ModalDrawerBuilder)LoadPrefab("Prefabs/ModalPopup", typeof(ModalDrawerBuilder), 0), settings.transform));
            delete.OverlayAnimationsProvider = Find<LanguageSelectionGroup>("Languages").OverlayAnimationsProvider = overlays.GetComponent<OverlayAnimations>();
            foreach (var language in settings.GetComponentsInChildren<LanguageSelectionButton>(true))
                language.GetComponent<Button>().onClick.AddListener(language.OnClickedButton);
        }

        private static void WireClick(Component part, string button, UnityAction call) => part.transform.Find(button).GetComponent<Button>().onClick.AddListener(call);
    }
}
