// Stand-in for the engine's player: builds the objects that the match scenes (Match, MatchResults) would hold, as the engine loads a scene file.
using System;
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
        public static bool IsMatchScene(string name) => name == "Match" || name == "Match_Landscape";

        public static bool IsMatchResultsScene(string name) => name == "MatchResults" || name == "MatchResults_Landscape";

        /// <summary>The zones of one player's side of the board, each at the board position it stands for.</summary>
        private static readonly (string field, Type type, PlayerPos pos)[] Zones =
        {
            ("stadium", typeof(StadiumController), PlayerPos.STADIUM),
            ("deck", typeof(DeckController), PlayerPos.DECK),
            ("discard", typeof(DiscardController), PlayerPos.DISCARD),
            ("hand", typeof(HandFanController), PlayerPos.HAND),
            ("bench", typeof(BenchController), PlayerPos.BENCH),
            ("active", typeof(BaseActiveController), PlayerPos.ACTIVE),
            ("lostZone", typeof(LostZoneController), PlayerPos.LOSTZONE),
            ("prize", typeof(PrizeController), PlayerPos.PRIZE),
            ("pendingCard", typeof(PendingCardController), PlayerPos.PENDING),
        };

        /// <summary>
        /// The match scene: the MatchManager with its network parser, and the parts the match code looks up: the board
        /// (both players' zones, the local hand's UI), the camera rig, the menu navigation, the action timer, the selection
        /// overlay opener, the match audio, the board's FX view and the tutorial's match manager.
        /// Every other serialized field is filled as <see cref="FillSerializedFields"/> fills a scene's.
        /// </summary>
        public static MatchManager BuildMatchScene()
        {
            var root = new GameObject("MatchManager");
            root.SetActive(false);
            var manager = root.AddComponent<MatchManager>();
            root.AddComponent<MatchNetworkParser>();
            var rig = Part<CameraRig>(root.transform, "CameraRig");
            rig.mainCamera = Part<Camera>(rig.transform, "MainCamera");
            Part<BattleMenuNavigation>(root.transform, "BattleMenuNavigation");
            Part<ActionTimer>(root.transform, "ActionTimer");
            Part<SelectionOverlayOpener>(root.transform, "SelectionOverlayOpener");
            Part<MatchAudioCollection>(root.transform, "MatchAudio");
            var boardView = Part<Board3dViewController>(root.transform, "Board3dView");
            // The board's FX holds the render layers the view looks up, each with the anchor its effects go under; the
            // mask layer holds the background plane that board positions are mapped onto.
            var boardFX = Part<BoardFXController>(boardView.transform, "BoardFX");
            SetField(boardView, "_boardFXController", boardFX);
            foreach (var layer in new[] { "MainObject", "DefaultObject", "MaskObject" })
            {
                var layerObject = new GameObject(layer);
                layerObject.transform.SetParent(boardFX.transform, false);
                new GameObject("RenderTexture_FX_Anchor").transform.SetParent(layerObject.transform, false);
                if (layer == "MaskObject") new GameObject("Plane_Background", typeof(BoxCollider)).transform.SetParent(layerObject.transform, false);
            }
            Part<FTUEMatchManager>(root.transform, "FTUEMatchManager");

            var board = Part<BoardController>(root.transform, "Board");
            var players = new PlayerController[2];
            foreach (var id in new[] { PlayerID.LOCAL, PlayerID.OPPONENT })
            {
                var player = players[(int)id] = Part<PlayerController>(board.transform, id.ToString());
                player.playerID = id;
                foreach (var (field, type, pos) in Zones)
                {
                    var zoneGo = new GameObject(field);
                    zoneGo.transform.SetParent(player.transform, false);
                    // The hand's layout sits on the hand's object, which its controller requires.
                    if (type == typeof(HandFanController)) zoneGo.AddComponent<PlayerHandLayoutController>();
                    // Each side's active spot is its own kind, holding the mover that parents the active card to the spot (the
                    // opponent's, the one that reveals it).
                    var zone = (PlayerCardOwner)zoneGo.AddComponent(type != typeof(BaseActiveController) ? type : id == PlayerID.LOCAL ? typeof(ActiveController) : typeof(OpponentActiveController));
                    if (zone is BaseActiveController) SetField(zone, "baseSlotMover", (ActiveCardMover)Part(id == PlayerID.LOCAL ? typeof(ActiveCardMover) : typeof(OpponentActiveCardMover), zoneGo.transform, "ActiveCardMover"));
                    SetField(zone, "_playerPos", pos);
                    typeof(PlayerController).GetField(field).SetValue(player, zone);
                }
                var layout = player.hand.GetComponent<PlayerHandLayoutController>();
                layout.handController = player.hand;
                layout.slotParent = layout.transform;
                var assets = GetField<HandState2HandLayoutAssetMap>(layout, "layoutAssets");
                foreach (var state in new[] { HandFanController.HandState.EXPANDED, HandFanController.HandState.SELECTION, HandFanController.HandState.HIDDEN })
                    assets[state] = ScriptableObject.CreateInstance<HandFanExpandedLayoutAsset>();
                typeof(HandController).GetField("_layoutController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(player.hand, layout);
                if (id == PlayerID.LOCAL) player.hand.ui = Part<HandUILocal>(player.hand.transform, "HandUI");
                SetBenchLayouts(player.bench);
            }
            SetField(board, "players", players);

            var named = root.GetComponentsInChildren<MonoBehaviour>(true).ToList();
            // The scene's own parts (the named ones and the game's scripts the MatchManager holds) are one of a kind, shared
            // by every field of their type; any other part (a text, a button, a show/hide controller) is each field's own.
            Shared.Clear();
            Shared.UnionWith(named.Select(c => c.GetType()));
            Shared.UnionWith(SerializedFields(typeof(MatchManager)).Select(f => Kind(f.FieldType, f.Name)).Where(t => t != null && typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly == typeof(MatchManager).Assembly));
            // An active spot's mover is that spot's own.
            Shared.Remove(typeof(ActiveCardMover));
            Shared.Remove(typeof(OpponentActiveCardMover));
            foreach (var component in named.ToList()) FillPart(component, named, players, PartDepth);
            // Each player's sidebar holds its optional elements, each under its key: the match clock and the single-use tokens.
            foreach (var info in root.GetComponentsInChildren<BIO_Group_PlayerInfo>(true))
            {
                var optional = new List<BIO_OptionalSidebarElement>();
                foreach (var (key, type) in new[] { (SidebarConfigHelper.MatchTimerKey, typeof(BIO_PlayerClock)), (SidebarConfigHelper.GXAttackTokenKey, typeof(BIO_SingleUseActionIndicator)), (SidebarConfigHelper.VStarPowerTokenKey, typeof(BIO_SingleUseActionIndicator)) })
                {
                    var element = (BIO_OptionalSidebarElement)Part(type, info.transform, key);
                    SetField(element, "optionKey", key);
                    FillPart(element, named, players, PartDepth - 1);
                    optional.Add(element);
                }
                SetField(info, "optionalSidebarElements", optional);
            }
            // Each sidebar's clock runs in its own player's turns (the local player's, the opponent's).
            foreach (var sidebar in root.GetComponentsInChildren<BIO_HUD_MatchInfoSidebar>(true))
            {
                SetField(sidebar.Local.PlayerClock, "whichPlayer", MatchManager.MatchState.LocalTurn);
                SetField(sidebar.Oppo.PlayerClock, "whichPlayer", MatchManager.MatchState.OpponentTurn);
            }
            // A message bar's text is localized where it shows: its localized text sits on its text.
            foreach (var bar in root.GetComponentsInChildren<CentralMessageBar>(true))
                SetField(bar, "messageLocText", GetField<TMPro.TextMeshProUGUI>(bar, "messageText").gameObject.AddComponent<LANNOLIX.Localization.LocText>());
            // The stack overlay's card carousel holds its cards in carousel slots that move them.
            foreach (var view in root.GetComponentsInChildren<StackCardOverlayCustomView_H>(true))
            {
                var carousel = GetField<Component>(view, "cardCarousel");
                var slot = Part<CarouselSlotMover>(Originals(carousel), "slotPrefab");
                FillPart(slot, named, players, PartDepth - 1);
                SetField(carousel, "slotPrefab", slot);
            }
            // A card animation clip (no art) holds the one event that the card's clip player renames to Complete.
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
                foreach (var field in SerializedFields(component.GetType()).Where(f => f.FieldType == typeof(AnimationClip)))
                    if (field.GetValue(component) is AnimationClip clip && clip.events.Length == 0) clip.events = new[] { new AnimationEvent() };
            // The coin model's renderer has two material slots: its back and its front.
            foreach (var coin in root.GetComponentsInChildren<CoinAssetBundleLoader>(true))
                GetField<MeshRenderer>(coin, "coinMesh").sharedMaterials = new[] { new Material((Shader)null) { name = "Back" }, new Material((Shader)null) { name = "Front" } };
            // The coin, shown with its overlay, runs the coin's controller, which reports when the coin has landed; the result's text ids.
            foreach (var overlay in root.GetComponentsInChildren<CoinFlipOverlay>(true))
            {
                var coinAnim = GetField<Animator>(overlay, "coinAnim");
                coinAnim.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("AnimatorControllers/CoinFlip");
                coinAnim.gameObject.SetActive(true);
                SetField(overlay, "headsLocTextID", "coin_heads");
                SetField(overlay, "tailsLocTextID", "coin_tails");
            }
            WireControls(root, players[(int)PlayerID.LOCAL]);
            root.SetActive(true);
            return manager;
        }

        /// <summary>
        /// What the scene and its prefabs wire: the local side's zones a card from the hand is dropped on, each with its
        /// drop target; each card menu option's button (the option's click); the end-turn button, the avatar panel's emote
        /// button, the card menu's close hitbox and the inspected card's close button; and the in-match settings (volumes,
        /// resolution, card hover, concede, back), closed until the scene's settings button opens them.
        /// </summary>
        private static void WireControls(GameObject root, PlayerController local)
        {
            foreach (var zone in new PlayerCardOwner[] { local.active, local.bench, local.pendingCard, local.stadium })
            {
                var target = (PlayerCardDropTarget)Part(zone is StadiumController ? typeof(StadiumCardDropTarget) : typeof(PlayerCardDropTarget), zone.transform, "DropTarget");
                SetField(target, "associatedOwners", new List<BaseCardOwner> { zone });
                SetField(zone, "myDropTargets", new[] { target });
            }
            foreach (var option in root.GetComponentsInChildren<CardActionOption>(true))
                UnityEventTools.AddPersistentListener(GetField<Button>(option, "btnMain").onClick, option.OnClick);
            foreach (var endTurn in root.GetComponentsInChildren<BIO_EndTurnButton>(true))
                UnityEventTools.AddPersistentListener(GetField<Button>(endTurn, "button").onClick, endTurn.OnClick);
            foreach (var avatars in root.GetComponentsInChildren<BIO_HUD_AvatarDisplay>(true))
                UnityEventTools.AddPersistentListener(GetField<Button>(avatars, "button").onClick, avatars.EmoteButtonClicked);
            foreach (var menu in root.GetComponentsInChildren<AttackOverlay>(true))
                UnityEventTools.AddPersistentListener(GetField<GameObject>(menu, "closeHitbox").AddComponent<Button>().onClick, menu.Close);
            foreach (var inspection in root.GetComponentsInChildren<StackCardOverlay>(true))
                UnityEventTools.AddPersistentListener(GetField<Button>(inspection, "closeButton").onClick, inspection.Close);

            var panel = new GameObject("BattleSettings", typeof(RectTransform));
            panel.transform.SetParent(root.transform, false);
            panel.SetActive(false);
            var settings = panel.AddComponent<BattleSettings>();
            var toggles = panel.AddComponent<MatchToggleSettings>();
            SetField(settings, "overlayCanvas", panel.AddComponent<Canvas>());
            var music = Part<Slider>(panel.transform, "MusicVolume");
            UnityEventTools.AddPersistentListener(music.onValueChanged, settings.SetMusicVolume);
            var sfx = Part<Slider>(panel.transform, "SFXVolume");
            UnityEventTools.AddPersistentListener(sfx.onValueChanged, settings.SetSFXVolume);
            var resolutions = Part<TMPro.TMP_Dropdown>(panel.transform, "Resolution");
            UnityEventTools.AddPersistentListener(resolutions.onValueChanged, settings.OnResolutionDropdownChanged);
            var fullScreen = Part<Toggle>(panel.transform, "FullScreen");
            UnityEventTools.AddPersistentListener(fullScreen.onValueChanged, settings.OnWindowedToggleChanged);
            toggles.hoverToggle = Part<Toggle>(panel.transform, "CardHover");
            UnityEventTools.AddVoidPersistentListener(toggles.hoverToggle.onValueChanged, toggles.ToggleHoverToggleButton);
            var concede = Part<Button>(panel.transform, "Concede");
            UnityEventTools.AddPersistentListener(concede.onClick, settings.OnClickConcede);
            var back = Part<Button>(panel.transform, "Back");
            UnityEventTools.AddPersistentListener(back.onClick, settings.OnClickBackButton);
            foreach (var (field, value) in new (string, object)[] { ("_musicSlider", music), ("_sfxSlider", sfx), ("_resolutionsSelector", resolutions), ("_fullScreenToggle", fullScreen), ("hoverEnabledToggle", toggles.hoverToggle), ("_concedeButton", concede.gameObject) })
                SetField(settings, field, value);
            UnityEventTools.AddPersistentListener(Part<Button>(root.transform, "SettingsButton").onClick, settings.Toggle);
        }

        private static T GetField<T>(object target, string field) where T : class => (T)Field(target, field);

        /// <summary>
        /// The results scene: the results overlay, its return button wired to Continue and its stats page's tap target to
        /// SetButtonTappedFlag, as the prefab holds them; a stat's count text has its format string.
        /// </summary>
        public static MatchResultsScreenOverlay BuildMatchResultsScene()
        {
            // The scene's own part (the overlay) is shared; every other part (the outro banner's done button) is each field's own.
            Shared.Clear();
            Shared.Add(typeof(MatchResultsScreenOverlay));
            var root = new GameObject("MatchResults", typeof(RectTransform));
            root.SetActive(false);
            var overlay = root.AddComponent<MatchResultsScreenOverlay>();
            var button = Part<UnityEngine.UI.Button>(root.transform, "returnToMainMenuButton");
            button.onClick.AddListener(overlay.Continue);
            SetField(overlay, "returnToMainMenuButton", button);
            FillPart(overlay, root.GetComponentsInChildren<MonoBehaviour>(true).ToList(), null, PartDepth);
            // A stat's count is shown in its text's own format string; the stats page (closed until the results show it) holds
            // the tap target that moves the results on.
            foreach (var stat in root.GetComponentsInChildren<StatPageEntry>(true))
                GetField<LANNOLIX.Localization.LocText>(stat, "statCountDisplay").startResourceId = "match_results_stat_count";
            var statsPage = GetField<AnimatedSetActive>(GetField<MatchResultsStats>(overlay, "matchStatsScreen"), "visibilityController");
            UnityEventTools.AddPersistentListener(Part<Button>(statsPage.transform, "Tap").onClick, overlay.SetButtonTappedFlag);
            statsPage.gameObject.SetActive(false);
            root.SetActive(true);
            return overlay;
        }

        /// <summary>The bench layouts the scene holds, in their plainest form: for the bench limit of 5, one row of up to five cards.</summary>
        private static void SetBenchLayouts(BenchController bench)
        {
            var layouts = GetField<System.Collections.IDictionary>(bench, "benchParametersPerCap");
            var type = typeof(BenchController).GetNestedType("BenchParameters", BindingFlags.NonPublic);
            var layout = Activator.CreateInstance(type, true);
            type.GetField("countRange", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(layout, new Vector2Int(0, 5));
            type.GetField("numRows").SetValue(layout, 1);
            type.GetField("numColumns").SetValue(layout, 5);
            var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            list.Add(layout);
            layouts[5] = list;
        }

        /// <summary>
        /// What a match scene part's object holds beside it (by the part's type, or by the field that names it), which the
        /// code gets with GetComponent: a localized text's text, the coin flip overlay's own animator, and the show/hide
        /// controller of its counters; an expandable filter group's header button; the hub's nav bar's canvas, which shows and hides it.
        /// </summary>
        private static readonly Dictionary<string, Type[]> PartCompanions = new Dictionary<string, Type[]>
        {
            { nameof(LANNOLIX.Localization.LocText), new[] { typeof(TMPro.TextMeshProUGUI) } },
            { nameof(CoinFlipOverlay), new[] { typeof(Animator) } },
            { nameof(ExpandableFilterGroupParts), new[] { typeof(UnityEngine.UI.Button) } },
            { nameof(MainMenuNavBar), new[] { typeof(Canvas) } },
            { "CoinFlipOverlay.tailsCountAnim", new[] { typeof(AnimatedSetActive) } },
            { "CoinFlipOverlay.headsCountAnim", new[] { typeof(AnimatedSetActive) } },
            { "CoinFlipOverlay.textAnim", new[] { typeof(AnimatedSetActive) } },
            { "HUBDeckCustomizationController.purchaseConfirmDrawer", new[] { typeof(CanvasGroup) } },
            { nameof(LandscapeEditDeckNamePopupGroup), new[] { typeof(AnimatedSetActive) } },
        };

        private static readonly HashSet<Type> Shared = new HashSet<Type>();

        /// <summary>How many levels of a scene part's own parts are built.</summary>
        private const int PartDepth = 4;

        /// <summary>How many levels of the hub's parts are built (its screens' deeper parts are the screens' own prefabs).</summary>
        private const int HubPartDepth = 3;

        /// <summary>
        /// Fills a match scene part as the scene file holds it: a script field points at a part of its type that the scene
        /// already holds and shares (on the part's own side of the board, or the opponent's where the field names the opponent, else
        /// anywhere), unless this part already points at that one; else the field's object (a script, another component or
        /// a plain object; for an abstract script or asset type, the kind named most like the field) is one of its own under this part, a script filled the same way and held by the scene from
        /// then on; a prefab or template is kept apart, as the original of its copies. The rest is filled as
        /// <see cref="FillSerializedFields"/> fills a scene's.
        /// </summary>
        private static void FillPart(Component target, List<MonoBehaviour> scene, PlayerController[] players, int depth)
        {
            var side = target.GetComponentInParent<PlayerController>(true);
            var fields = SerializedFields(target.GetType()).ToList();
            foreach (var field in fields)
            {
                var type = field.FieldType;
                if (field.GetValue(target) as UnityEngine.Object || !typeof(UnityEngine.Object).IsAssignableFrom(type)) continue;
                // Where a menu waits while closed is the place the scene holds it in.
                if (field.Name == "parentWhileClosed") { field.SetValue(target, target.transform.parent); continue; }
                // A part built from a prefab data file (the reveal grid's drawer) is its own copy of it, not another part of its type
                // that the scene holds; a prefab that ships is filled in below, as the start-up scene's are.
                var key = field.DeclaringType.Name + "." + field.Name;
                if (SceneParts.Contains(key))
                {
                    field.SetValue(target, Value(field.Name, type, key, target.transform, new List<MonoBehaviour>(), 0));
                    continue;
                }
                if (ScenePrefabs.ContainsKey(key) || (type = FieldKind(target, field)) == null) continue;
                if (OwnRequired(target, type) is Component own) { field.SetValue(target, own); continue; }
                if (!(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || type.IsAbstract) continue;
                bool script = typeof(MonoBehaviour).IsAssignableFrom(type);
                bool original = IsOriginal(field.Name);
                if (script && !original)
                {
                    var prefer = players == null ? null : field.Name.IndexOf("opp", StringComparison.OrdinalIgnoreCase) >= 0 ? players[1] : side ?? players[0];
                    var candidates = (prefer ? prefer.GetComponentsInChildren<MonoBehaviour>(true) : Enumerable.Empty<MonoBehaviour>()).Concat(scene)
                        .Where(c => type.IsInstanceOfType(c) && scene.Contains(c) && (Shared.Count == 0 || Shared.Contains(c.GetType())));
                    var existing = candidates.FirstOrDefault(c => c != target && !fields.Any(f => ReferenceEquals(f.GetValue(target), c))); // a part never points at itself
                    if (existing) { field.SetValue(target, existing); continue; }
                }
                // A place the part lays out its own parts in is one of its own at any depth, with a rect transform.
                if (depth == 0 && type != typeof(Transform)) continue;
                var part = Part(type, original ? Originals(target) : target.transform, field.Name);
                field.SetValue(target, part);
                if (PartCompanions.TryGetValue(type.Name, out var companions) || PartCompanions.TryGetValue(target.GetType().Name + "." + field.Name, out companions))
                    foreach (var companion in companions) (part is GameObject go ? go : ((Component)part).gameObject).AddComponent(companion);
                if (!script) continue;
                if (!original) scene.Add((MonoBehaviour)part);
                // The part and the scripts its object holds with it.
                foreach (var held in ((Component)part).GetComponents<MonoBehaviour>()) FillPart(held, scene, players, depth - 1);
            }
            FillSerializedFields(target, Shared.Count == 0 ? scene : scene.Where(c => Shared.Contains(c.GetType())).ToList());
            // A row of parts holds its first ones, in the region that lays the row out.
            foreach (var field in fields)
                if (Rows.TryGetValue(target.GetType().Name + "." + field.Name, out var row) && ((System.Collections.ICollection)field.GetValue(target)).Count == 0)
                {
                    var kind = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
                    var parent = row.region == null ? target.transform : (Transform)fields.Single(f => f.Name == row.region).GetValue(target);
                    var parts = Array.CreateInstance(kind, row.count);
                    for (int i = 0; i < row.count; i++) parts.SetValue(Part(kind, parent, field.Name + "_" + i), i);
                    field.SetValue(target, field.FieldType.IsArray ? parts : Activator.CreateInstance(field.FieldType, parts));
                    foreach (var part in parts.OfType<MonoBehaviour>()) FillPart(part, scene, players, Math.Max(depth - 1, 0));
                }
        }

        /// <summary>
        /// The rows of parts a part holds (by the part's type and field): how many, and the region they stand in (none: the
        /// part itself). A row of icons holds its first, which the code copies to show more; the emote wheel holds its slots;
        /// the hub's currency effect one blank particle template for each of its tiers (0 to 2), per currency.
        /// </summary>
        private static readonly Dictionary<string, (int count, string region)> Rows = new Dictionary<string, (int, string)>
        {
            { "WeakResistRetreatBar.weaknessIcons", (1, "weaknessRegion") },
            { "WeakResistRetreatBar.resistIcons", (1, "resistRegion") },
            { "LandscapeEmoteWheel.options", (4, null) },
            { "CurrencyRewardVFX.softCurrencyTierTemplates", (3, null) },
            { "CurrencyRewardVFX.hardCurrencyTierTemplates", (3, null) },
            { "CurrencyRewardVFX.traderCurrencyTierTemplates", (3, null) },
        };

        /// <summary>
        /// Where a scene's prefabs and templates are kept: an inactive object under its root, so that each original is
        /// itself active (as are the copies made of it) but does not run.
        /// </summary>
        private static Transform Originals(Component sceneObject)
        {
            var root = sceneObject.transform.root;
            var holder = root.Find(OriginalsName);
            if (holder) return holder;
            holder = new GameObject(OriginalsName).transform;
            holder.gameObject.SetActive(false);
            holder.SetParent(root, false);
            return holder;
        }

        private const string OriginalsName = "Originals";

        private static T Part<T>(Transform parent, string name) where T : Component => (T)Part(typeof(T), parent, name);

        private static UnityEngine.Object Part(Type type, Transform parent, string name)
        {
            // The scene's parts stand on its canvases, with rect transforms.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            if (type == typeof(GameObject)) return go;
            // A part that requires an abstract component holds one of its kinds: the one named most like the part.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 is Type required && required.IsAbstract && !go.GetComponent(required))
                    go.AddComponent(required.Assembly.GetTypes().Where(t => required.IsAssignableFrom(t) && !t.IsAbstract)
                        .OrderByDescending(t => t.Name.Zip(type.Name, (a, b) => a == b).TakeWhile(same => same).Count()).First());
            var component = go.GetComponent(type) ?? go.AddComponent(type);
            ScrollView(go);
            return component;
        }

        /// <summary>
        /// A scroll view (a part's own or the one it requires, as a scroller does) holds its viewport, as large as the screen
        /// (no layout here sizes it), and, in it, its content.
        /// </summary>
        private static void ScrollView(GameObject go)
        {
            if (go.GetComponent<UnityEngine.UI.ScrollRect>() is UnityEngine.UI.ScrollRect scroll && !scroll.viewport)
            {
                scroll.content = Part<RectTransform>(scroll.viewport = Part<RectTransform>(go.transform, "Viewport"), "Content");
                scroll.viewport.sizeDelta = new Vector2(Screen.width, Screen.height);
            }
        }

    }
}
