/*
 * Loads, caches and shows the local player's and the opponent's 3D avatars: asset-bundle models,
 * textures and animator controllers, plus lighting, cameras and emotes. Initialize runs a fixed
 * sequence: shaders, base prefabs, scene instances, config data, outfit randomization, a precache
 * of the worn look, the default items of both looks, then the player avatar. Models load through
 * two pipelines, primary and secondary, each with its own single-slot state (pending id, busy
 * flag, final id) and its own per-slot bundle loaders, so each pipeline must finish one model
 * before starting the next. Results land in dictionaries keyed by model name or item id, which the
 * avatar controllers read through the public getters and Apply methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RainierClientSDK;
using RainierClientSDK.Inventory;
using _Rainier.Scripts.CardDataStructures;
using _Rainier.Scripts.Config.ConfigDocuments.Dressup;
using _Rainier.Scripts.Decorators;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Collections.Reorderable;
using LANNOLIX.Coroutines;
using LANNOLIX.Extensions;
using PathologicalGames;
using LANNOLIX.Commands;
using Newtonsoft.Json;
using RainierCompendium;
using SharedLogicUtils.DataTypes;
using SharedSDKUtils;
using UnityEngine;
using UnityEngine.UI;
using _Rainier._Core.Scripts.Managers;
using _Rainier._Core.Scripts.Utils;
using _Rainier.Scripts;
using _Rainier.Scripts.Database;
using _Rainier.Scripts.Managers;
using _Rainier.Scripts.Managers.Helpers;
using Random = System.Random;

//----------------------------
//	class: AvatarManager
//----------------------------

/// <summary>
/// A class that manages the loading / clean up process of avatar models & images.
/// </summary>
public class AvatarManager : ManagerSingleton<AvatarManager>
{
    /// <summary>
    /// Managers the singleton base must have ready before Initialize runs; initialization reads
    /// config, inventory and resource pools from these.
    /// </summary>
    public override List<Type> Dependencies => new List<Type>{typeof(ResourceManager), typeof(NetworkManager), typeof(ConfigManager), typeof(PlayerInventoryManager)};
    /// <summary>
    /// Set from outside by SetProfileScreenController and null until then, so SetProfileController
    /// and SetGenderLoad check it before use.
    /// </summary>
    public HUBProfileScreenController _hubProfileScreenController { get; private set; } // Profile screen controller in scene
    /// <summary>
    /// Both controllers are components on the instances cloned in InstantiateNecessaryObjects. Most
    /// public methods use the player one without a check, so they need Initialize to have
    /// completed.
    /// </summary>
    private AvatarBaseController _playerAvatarController;
    private AvatarBaseController _opponentAvatarController;

    /// <summary>
    /// Children named LightingHolder inside each avatar instance; the directional lighting clones
    /// and the pooled scene lighting are parented under them.
    /// </summary>
    private Transform _playerLightingHolder;
    private Transform _opponentLightingHolder;
    /// <summary>
    /// Parent of the profile screen's player holder, captured in ParentAvatars(Transform,
    /// Transform) and used by LoadLighting in the Profile case, so that call must come first.
    /// </summary>
    private Transform _lightingProfilePlayerTransform;


    /// <summary>
    /// Set by SetProfileController. IsCurrentGenderMale checks it, but ChangeToMale and
    /// ChangeToFemale call into it directly, so it must be set before either runs.
    /// </summary>
    private HUBProfileController _hubProfileController;
    /// <summary>
    /// Templates loaded from Resources by IE_LoadAvatarGroups; the live copies are made in
    /// InstantiateNecessaryObjects.
    /// </summary>
    private Transform _playerAvatarGroup;
    private Transform _opponentAvatarGroup;

    /// <summary>
    /// Pooled lighting spawned by the last LoadLighting call. It is despawned to the AvatarLighting
    /// pool before the next one spawns, so only one instance is tracked at a time.
    /// </summary>
    private Transform _currentLighting; // Lighting transform in scene

    // Asset bundle / pool parsing & caching global variables

    private Transform _globalPlayerAvatarDirectionalLighting; // Global lighting in scene
    /// <summary>
    /// Lighting prefabs from Resources; InstantiateNecessaryObjects clones each one and parents the
    /// clone under the matching LightingHolder.
    /// </summary>
    private Transform _globalOpponentAvatarDirectionalLighting; // Global lighting in scene

    /// <summary>
    /// Container made at start, placed under the manager and moved to y = 1000.
    /// </summary>
    private Transform _offScreenCustomizationItems;

    // Animation / Catchphrase local variables
    private const string AvatarAssetsConfigId = "avatar-assets_0.0";
    /// <summary>
    /// Config document id and key read by IE_PreloadAvatarAssetData to fill _avatarAssetData.
    /// </summary>
    private const string AvatarAssetsConfigKey = "assets";

    /// <summary>
    /// Group names looked up in the asset data's Customizations map to build the four static lists
    /// below.
    /// </summary>
    private const string IntroCustomizationGroup = "intro";
    private const string OutroCustomizationGroup = "outro";
    private const string CatchphraseIntroCustomizationGroup = "catchphrase_intro";
    private const string CatchphraseVictoryCustomizationGroup = "catchphrase_victory";

    /// <summary>
    /// Static so they can be read without the instance. Assigned in IE_InitializeRequirements, then
    /// used by FillOutfits as dress-up choices and by the random phrase getters.
    /// </summary>
    public static List<string> _catchphraseIntroGlobalList;
    public static List<string> _catchphraseVictoryGlobalList;

    /// <summary>
    /// Data from the avatar-assets config. It stays null if the request faults; group lookups then
    /// return empty lists and texture-set lookups return empty ids.
    /// </summary>
    private AvatarAssetData _avatarAssetData;

    #region textures

    /// <summary>
    /// Loaded in SetupMaterialsAndShaders and exposed so avatar controllers can use the fade lens
    /// material and shader.
    /// </summary>
    public Material _baseFadeLensesMaterial { get; private set; } // Fade lens material for avatars
    public Shader _baseStandardFadeShader { get; private set; } // Fade shader for avatars
    /// <summary>
    /// Textures per item id. Each entry holds a primary set (diffuse, normal, emissive, metallic)
    /// and can later receive a secondary set merged in by IE_LoadModelTexture.
    /// </summary>
    private Dictionary<string, AvatarTextureGroup> _avatarTextureGroupDictionary =
        new Dictionary<string, AvatarTextureGroup>();

    // Animator Streaming Data
    private Dictionary<string, RuntimeAnimatorController> _avatarAnimationControllerDict =
        new Dictionary<string, RuntimeAnimatorController>();

    // Coroutine Handles
    private Coroutine _loadingAnimationCoroutine;
    /// <summary>
    /// Handles for the in-flight animator-controller loads. A handle is non-null only while
    /// IE_LoadAnimationController runs, which lets a new request stop the old one.
    /// </summary>
    private Coroutine _loadingSecondaryAnimationCoroutine;
    /// <summary>
    /// Intro and victory animation ids from the asset data, used for random picks and as dress-up
    /// choices.
    /// </summary>
    public static List<string> _animationsIntroGlobalList;
    public static List<string> _animationsVictoryGlobalList;

    // Avatar Modifier class
    private AvatarViewParts _currentAvatarViewParts;

    /// <summary>
    /// Appended to an item id to form the key of its secondary texture set in the asset data, e.g.
    /// avatar_m_001-001 becomes avatar_m_001-001-s.
    /// </summary>
    const string SecondaryTextureIdPostfix = "-s";
    /// <summary>
    /// Suffixes for ids whose texture bundles are named directly rather than looked up: an id X
    /// yields bundles X-d, X-n, X-e and X-m.
    /// </summary>
    const string DiffuseTexturePostfix = "-d";
    const string NormalTexturePostfix = "-n";
    const string EmissiveTexturePostfix = "-e";
    const string MetallicTexturePostfix = "-m";
    /// <summary>
    /// Three-letter prefixes marking ids whose texture bundle names must be looked up in the asset
    /// data; NeedToLookupTextureId compares them against an id's first three characters.
    /// </summary>
    const string AvatarItemFirst3Char = "ava";
    const string UpperItemFirst3Char = "upp";
    const string LowerItemFirst3Char = "low";
    const string HatItemFirst3Char = "hat";
    const string ShoeItemFirst3Char = "sho";
    /// <summary>
    /// Base materials and shaders. Every texture apply first resets a renderer material to the
    /// opaque shader and copies these properties before setting maps.
    /// </summary>
    private Material _baseMaterial;
    private Material _baseTransparentMaterial;
    private Shader _baseStandardOpaqueShader;
    private Shader _baseStandardTransparentShader;

    // Texture Streaming Data
    private readonly Color _defaultGray = new Color(0.7f, 0.7f, 0.7f, 1.0f);
    /// <summary>
    /// Count of AvatarTextureType names. The coroutine arrays are indexed by (int) texture type, so
    /// the enum values must run from 0 to this count minus one.
    /// </summary>
    private readonly int _avatarTextureTypeLength = Enum.GetNames(typeof(AvatarTextureType)).Length;

    /// <summary>
    /// One slot per texture type for the primary texture load. A slot is non-null while that
    /// texture's bundle loads, and IE_LoadTextures clears it when done.
    /// </summary>
    private Coroutine[] _loadingTextureCoroutines = new Coroutine[Enum.GetNames(typeof(AvatarTextureType)).Length];
    /// <summary>
    /// Outer coroutine of the primary texture load, stopped together with the per-type slots.
    /// </summary>
    private Coroutine _loadingModelTextureCoroutine;

    /// <summary>
    /// Same layout for the secondary pipeline, so loads for the other look do not stop primary
    /// texture work.
    /// </summary>
    private Coroutine[] _loadingSecondaryTextureCoroutines = new Coroutine[Enum.GetNames(typeof(AvatarTextureType)).Length];
    private Coroutine _loadingSecondaryModelTextureCoroutine;

    #endregion

    #region Asset Loading

    /// <summary>
    /// Prefab cloned once per customization slot by GetAssetBundleLoader and
    /// GetAssetBundleSecondaryLoader; both throw if it is not assigned.
    /// </summary>
    [SerializeField, RequiredDecorator("used to instantiate model asset bundle loaders")] AvatarAssetBundleLoader _bundleLoaderPrefab;

    /// <summary>
    /// Per-slot default item ids for each look, set in the inspector. They feed the default
    /// downloads, the load fallbacks, the default lookups and IsDefaultAsset.
    /// </summary>
    [SerializeField, Reorderable(null, null, null, true, true, true, true)] DefaultCustomizationMap defaultAvatarCustomizationsMale;
    [SerializeField, Reorderable(null, null, null, true, true, true, true)] DefaultCustomizationMap defaultAvatarCustomizationsFemale;

    /// <summary>
    /// Lazily created loaders, one per customization slot and pipeline, so different slots can load
    /// bundles at the same time.
    /// </summary>
    private Dictionary<SharedSDKUtils.AvatarCustomizationType, AvatarAssetBundleLoader> _assetBundleLoaders = new Dictionary<SharedSDKUtils.AvatarCustomizationType, AvatarAssetBundleLoader>();
    private Dictionary<SharedSDKUtils.AvatarCustomizationType, AvatarAssetBundleLoader> _assetBundleSecondaryLoaders = new Dictionary<SharedSDKUtils.AvatarCustomizationType, AvatarAssetBundleLoader>();

    // Global dictionary of all the models
    private Dictionary<string, AvatarModelGroup> _avatarModelGroupList = new Dictionary<string, AvatarModelGroup>();

    // Local dictionary for all the current player's inventory
    public Dictionary<SharedSDKUtils.AvatarCustomizationType, string> _playerCustomizationDictionary = new Dictionary<SharedSDKUtils.AvatarCustomizationType, string>();
    /// <summary>
    /// Holds the outfit of the look the player is not wearing, filled for the background precache;
    /// the player's own outfit goes in _playerCustomizationDictionary.
    /// </summary>
    private Dictionary<SharedSDKUtils.AvatarCustomizationType, string> _playerSecondaryCustomizationDictionary = new Dictionary<SharedSDKUtils.AvatarCustomizationType, string>();
    /// <summary>
    /// Rebuilt on every LoadOpponentAvatar call from the colon-separated list, and cleared for NPC
    /// loads.
    /// </summary>
    private Dictionary<SharedSDKUtils.AvatarCustomizationType, string> _opponentCustomizationDictionary = new Dictionary<SharedSDKUtils.AvatarCustomizationType, string>();

    /// <summary>
    /// Set when the male and female default downloads finish; IE_DownloadDefaultAvatarItems polls
    /// both flags.
    /// </summary>
    private bool _defaultMaleBundlesComplete;
    private bool _defaultFemaleBundlesComplete;

    /// <summary>
    /// True from the moment LoadAvatarModelTransform starts until the model is cached, skipped or
    /// abandoned. Callers poll it before starting the next primary load.
    /// </summary>
    [HideInInspector] public bool _loadingBundleModel = false;
    /// <summary>
    /// Whether the last primary load ended on a default asset, either requested as one or reached
    /// through the fallback.
    /// </summary>
    [HideInInspector] public bool _defaultModelWasLoaded = false;
    private bool _loadingSecondaryBundleModel = false;
    private bool _defaultSecondaryModelWasLoaded = false;

    /// <summary>
    /// Set by ForceOpponentDefaults; cleared by ClearForceDefault and by each avatar load.
    /// </summary>
    public bool _forceDefaultModel { get; private set; } = false;

    /// <summary>
    /// Id the primary pipeline is loading. OnLoadModelComplete caches the model under whatever this
    /// holds at that moment, so only one primary load may be pending at a time.
    /// </summary>
    private string _modelListString = null;
    private string _modelSecondaryListString = null;

    /// <summary>
    /// Id actually cached by the last primary load. It is the requested id, a fallback default,
    /// null when a default itself failed, or an empty string when no fallback applies.
    /// </summary>
    public string _finalModelLoaded { get; private set; } = null;
    private string _finalSecondaryModelLoaded = null;

    /// <summary>
    /// Slot of the pending load. OnLoadModelError needs it because the loader callback passes only
    /// the bundle name.
    /// </summary>
    private SharedSDKUtils.AvatarCustomizationType _currentModelType = SharedSDKUtils.AvatarCustomizationType.None;
    private SharedSDKUtils.AvatarCustomizationType _currentSecondaryModelType = SharedSDKUtils.AvatarCustomizationType.None;

    /// <summary>
    /// Set once the startup precache finishes; after that, LoadModel stops creating prefab pools.
    /// </summary>
    private bool _donePreCacheLoad = false;

    #endregion Asset Loading


    /// <summary>
    /// Holds the enum's zero value until SetCurrentGender is called.
    /// </summary>
    SharedSDKUtils.AvatarLookType _currentGender;

    /// <summary>
    /// The steps are awaited in order because each reads what earlier ones set: shaders before any
    /// texture apply, prefabs before cloning, asset data before the group lists, inventory
    /// readiness before outfits are read, and the primary precache before the default downloads and
    /// the player load.
    /// </summary>
    protected override IEnumerator Initialize()
    {
        SetupMaterialsAndShaders();
        yield return AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_LoadAvatarGroups());
        // Runs synchronously between the coroutines because it clones the prefabs just loaded.
        InstantiateNecessaryObjects();
        yield return AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_PreloadAvatarAssetData());
        yield return AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_InitializeRequirements());
        yield return AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_PreCacheAvatarForStart());
        yield return AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_DownloadDefaultAvatarItems());
        yield return AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(LoadPlayerAvatar());
    }

    /// <summary>
    /// Creates the live avatar and lighting objects and parents them under the manager. The
    /// LightingHolder children are found on the fresh avatar instances before the lighting prefabs
    /// are cloned, because those clones are parented under them.
    /// </summary>
    private void InstantiateNecessaryObjects()
    {
        // A GameObject created with new is always live, so the branch below always runs.
        var offScreenItems = new GameObject("OffScreenAvatarItems");
        if (offScreenItems)
        {
            _offScreenCustomizationItems = offScreenItems.transform;
        }

        var avatarInstance = Instantiate(_playerAvatarGroup, Vector3.zero, Quaternion.identity);
        if (avatarInstance)
        {
            _playerLightingHolder = _CoreUtils.FindTransformChildByName(avatarInstance.gameObject, "LightingHolder");
            _playerAvatarController = avatarInstance.GetComponent<AvatarBaseController>();
        }

        avatarInstance = Instantiate(_opponentAvatarGroup, Vector3.zero, Quaternion.identity);
        if (avatarInstance)
        {
            _opponentLightingHolder = _CoreUtils.FindTransformChildByName(avatarInstance.gameObject, "LightingHolder");
            _opponentAvatarController = avatarInstance.GetComponent<AvatarBaseController>();
        }

        // Each directional lighting clone goes under its side's holder found above.
        avatarInstance = Instantiate(_globalPlayerAvatarDirectionalLighting, Vector3.zero, Quaternion.identity);
        if (avatarInstance)
        {
            _CoreUtils.ParentAndClear(_playerLightingHolder, avatarInstance);
        }

        avatarInstance = Instantiate(_globalOpponentAvatarDirectionalLighting, Vector3.zero, Quaternion.identity);
        if (avatarInstance)
        {
            _CoreUtils.ParentAndClear(_opponentLightingHolder, avatarInstance);
        }

        // Parks the item container 1000 units above the origin and keeps both avatars under the
        // manager until a screen reparents them with ParentAvatars.
        _CoreUtils.ParentAndClear(this.transform, _offScreenCustomizationItems.transform);
        _offScreenCustomizationItems.transform.position = new Vector3(0.0f, 1000.0f, 0.0f);
        _CoreUtils.ParentAndClear(this.transform, _playerAvatarController.transform);
        _CoreUtils.ParentAndClear(this.transform, _opponentAvatarController.transform);
    }

    /// <summary>
    /// Starts the precache of the look the player is not wearing and returns at once, so that work
    /// runs in the background after the blocking initialization.
    /// </summary>
    protected override IEnumerator RequiredNonBlockingInitialize()
    {
        StartCoroutine(IE_PreCacheSecondaryAvatarForStart());
        yield break;
    }

    private IEnumerator IE_PreloadAvatarAssetData()
    {
        // The config task is awaited as an enumerator. A faulted task leaves _avatarAssetData
        // null.
        var task = ConfigManager.GetDataFromConfigAsync<AvatarAssetData>(AvatarAssetsConfigId, AvatarAssetsConfigKey, OnServiceError);
        yield return LannoLixUtils.AsIEnumerator(task);

        if (!task.IsFaulted)
        {
            _avatarAssetData = task.Result;
        }
    }

    /// <summary>
    /// Polls once per frame until the inventory service reports Ready and the config manager
    /// exists. Then it builds the animation and catchphrase lists from the asset data and
    /// randomizes outfits if needed.
    /// </summary>
    private IEnumerator IE_InitializeRequirements()
    {
        while (InventoryService.status != InventoryStatus.Ready || !ManagerSingleton<ConfigManager>.instance)
        {
            yield return null;
        }

        _animationsIntroGlobalList = GetAvailableAvatarCustomizationsForGroup(IntroCustomizationGroup);
        _animationsVictoryGlobalList = GetAvailableAvatarCustomizationsForGroup(OutroCustomizationGroup);
        _catchphraseIntroGlobalList = GetAvailableAvatarCustomizationsForGroup(CatchphraseIntroCustomizationGroup);
        _catchphraseVictoryGlobalList = GetAvailableAvatarCustomizationsForGroup(CatchphraseVictoryCustomizationGroup);
        FillOutfits();
    }

    /// <summary>
    /// Gives each look a random starter outfit the first time, or again when clear is true. It
    /// first ensures an outfit exists for the first two AvatarLookType values, creating empty ones
    /// or emptying existing ones when clearing. For each look it then picks one matching
    /// DressUpLook variant and fills the outfit with random picks, and finally records the
    /// randomization on the service without waiting for the result.
    /// </summary>
    private static void FillOutfits(bool clear = false)
    {
        var outfitExists = InventoryService.currentOutfit != null;

        // Skipped when the avatar was already randomized and a current outfit exists; clear forces
        // a fresh roll.
        if (InventoryService.userAvatarSettings.hasRandomizedAvatar && outfitExists && !clear)
        {
            return;
        }
        
        var outfits = new Dictionary<string, SharedLogicUtils.DataTypes.Outfit>();
        InventoryService.outfits.GetCachedCollections(ref outfits);

        var validOutfitItems = new Dictionary<string, int>();
        InventoryService.GetCachedOwnedOutfitItems(ref validOutfitItems);                
        
        SharedLogicUtils.DataTypes.Outfit  outfit;
        
        // Casts 0 and 1 to AvatarLookType, so exactly the first two enum values are covered, here
        // and in the second loop.
        for (var i = 0; i < 2; i++)
        {
            var look = (AvatarLookType) i;
            
            if ( !InventoryService.outfits.TryGetOutfitOfLook(look, out  outfit  ) )
            {
                var newOutfit = new  SharedLogicUtils.DataTypes.Outfit()
                {
                    look = look
                };

                ManagerSingleton<PlayerInventoryManager>.instance.UpdateOutfitInInventory(newOutfit);
            }
            else if (clear)
            {
                // When clearing, the outfit is fetched again and its customizations replaced with
                // an empty dictionary before it is saved.
                InventoryService.outfits.TryGetOutfitOfLook(look, out outfit);
                outfit.customizations = new Dictionary<AvatarCustomizationType, string>();
                ManagerSingleton<PlayerInventoryManager>.instance.UpdateOutfitInInventory(outfit);
            }
        }

        
        // Each look appears twice, giving two variants; one is chosen at random below. An empty
        // validEntries list means the value is drawn from the compendium through
        // GetDebugSelections instead.
        var dressUp = new DressUp
        {
            entries = new List<DressUpLook>
            {
                new DressUpLook
                {
                    // The hair color, frame color and item strings are copied as they are into the
                    // outfit. The animation and catchphrase entries point at the shared static
                    // lists, not at copies.
                    lookType = SharedSDKUtils.AvatarLookType.Female,
                    entries = new List<DressUpEntry>
                    {
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Face,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Hair,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Eyes,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.HairColor,
                            validEntries = new List<string>
                            {
                                // dark hairs
                                "0.5058824-0.5019608-0.5019608-hair_colors_001-001-0.9031242",
                                "0.3098039-0.2862745-0.254902-hair_colors_001-002-0.2295547",
                                "0.09803922-0.09411765-0.07450981-hair_colors_001-002-0.9804023",
                                // medium hairs
                                "0.7843137-0.6352941-0.4470588-hair_colors_001-003-0.1899739",
                                "0.4470588-0.3254902-0.1176471-hair_colors_001-003-1",
                                // light hairs
                                "0.6705883-0.4784314-0.372549-hair_colors_001-004-0.2099573",
                                "0.4745098-0.2392157-0.1529412-hair_colors_001-004-0.8468754",
                                 // very light hairs
                                "0.9764706-0.8156863-0.5529412-hair_colors_001-005-0.09041279",
                                "0.6470588-0.4078431-0.1098039-hair_colors_001-005-0.7684855",
                                // extra light hair
                                "0.945098-0.9254902-0.8117647-hair_colors_001-006-0.2197561",
                                "0.7568628-0.7294118-0.5607843-hair_colors_001-006-0.7332101",
                                // extra lighter hair
                                "0.9921569-0.972549-0.7803922-hair_colors_001-007-0.2354341",
                                "1-0.9372549-0.6-hair_colors_001-007-0.8311974",
                                // red hair
                                "0.8156863-0.5019608-0.4627451-hair_colors_001-008-0.2863876",
                                "0.4509804-0.1215686-0.09019608-hair_colors_001-008-0.8625535"
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Glasses,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.GlassesFrameColor,
                            validEntries = new List<string>()
                            {
                                "0.086-0.047-0.047-1-0.086-0.047-0.047-1-0.22-0.22",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Hat,
                            validEntries = new List<string>()
                            {
                                "hat_f_c_001-009",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Top,
                            validEntries = new List<string>()
                            {
                                "upper_f_018-001",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Bottom,
                            validEntries = new List<string>()
                            {
                                "lower_f_016-004",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Shoes,
                             validEntries = new List<string>()
                            {
                                "shoe_f_010-001",
                            }
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.AnimationIntro,
                            validEntries = _animationsIntroGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.AnimationVictory,
                            validEntries = _animationsVictoryGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro,
                            validEntries = _catchphraseIntroGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory,
                            validEntries = _catchphraseVictoryGlobalList
                        }
                    }
                },
                new DressUpLook
                {
                    lookType = SharedSDKUtils.AvatarLookType.Female,
                    entries = new List<DressUpEntry>
                    {
                        new DressUpEntry
                        {
                            // Second variant of the same look; only its hat, top, bottom and shoe
                            // ids differ from the first.
                            type = SharedSDKUtils.AvatarCustomizationType.Face,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Hair,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Eyes,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.HairColor,
                            validEntries = new List<string>
                            {
                                // dark hairs
                                "0.5058824-0.5019608-0.5019608-hair_colors_001-001-0.9031242",
                                "0.3098039-0.2862745-0.254902-hair_colors_001-002-0.2295547",
                                "0.09803922-0.09411765-0.07450981-hair_colors_001-002-0.9804023",
                                // medium hairs
                                "0.7843137-0.6352941-0.4470588-hair_colors_001-003-0.1899739",
                                "0.4470588-0.3254902-0.1176471-hair_colors_001-003-1",
                                // light hairs
                                "0.6705883-0.4784314-0.372549-hair_colors_001-004-0.2099573",
                                "0.4745098-0.2392157-0.1529412-hair_colors_001-004-0.8468754",
                                 // very light hairs
                                "0.9764706-0.8156863-0.5529412-hair_colors_001-005-0.09041279",
                                "0.6470588-0.4078431-0.1098039-hair_colors_001-005-0.7684855",
                                // extra light hair
                                "0.945098-0.9254902-0.8117647-hair_colors_001-006-0.2197561",
                                "0.7568628-0.7294118-0.5607843-hair_colors_001-006-0.7332101",
                                // extra lighter hair
                                "0.9921569-0.972549-0.7803922-hair_colors_001-007-0.2354341",
                                "1-0.9372549-0.6-hair_colors_001-007-0.8311974",
                                // red hair
                                "0.8156863-0.5019608-0.4627451-hair_colors_001-008-0.2863876",
                                "0.4509804-0.1215686-0.09019608-hair_colors_001-008-0.8625535"
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Glasses,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.GlassesFrameColor,
                            validEntries = new List<string>()
                            {
                                "0.086-0.047-0.047-1-0.086-0.047-0.047-1-0.22-0.22",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Hat,
                            validEntries = new List<string>()
                            {
                                "hat_f_c_001-010",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Top,
                            validEntries = new List<string>()
                            {
                                "upper_f_018-002",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Bottom,
                            validEntries = new List<string>()
                            {
                                "lower_f_016-009",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Shoes,
                             validEntries = new List<string>()
                            {
                                "shoe_f_010-002",
                            }
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.AnimationIntro,
                            validEntries = _animationsIntroGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.AnimationVictory,
                            validEntries = _animationsVictoryGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro,
                            validEntries = _catchphraseIntroGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory,
                            validEntries = _catchphraseVictoryGlobalList
                        }
                    }
                },
                new DressUpLook
                {
                    lookType = SharedSDKUtils.AvatarLookType.Male,
                    entries = new List<DressUpEntry>
                    {
                        new DressUpEntry
                        {
                            // Male variants offer a single hair color string instead of the longer
                            // list used above.
                            type = SharedSDKUtils.AvatarCustomizationType.Face,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Hair,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Eyes,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.HairColor,
                            validEntries = new List<string>
                            {
                                // medium hairs
                                "0.458-0.341-0.137-hair_colors_001-003-0.919",
                            }
                        },

                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Glasses,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.GlassesFrameColor,
                            validEntries = new List<string>()
                            {
                                "0.086-0.047-0.047-1-0.086-0.047-0.047-1-0.22-0.22",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Hat,
                            validEntries = new List<string>()
                            {
                                "hat_m_c_001-009",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Top,
                            validEntries = new List<string>()
                            {
                                "upper_m_016-001",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Bottom,
                            validEntries = new List<string>()
                            {
                                "lower_m_013-004",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Shoes,
                             validEntries = new List<string>()
                            {
                                "shoe_m_004-001",
                            }
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.AnimationIntro,
                            validEntries = _animationsIntroGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.AnimationVictory,
                            validEntries = _animationsVictoryGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro,
                            validEntries = _catchphraseIntroGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory,
                            validEntries = _catchphraseVictoryGlobalList
                        }
                    }
                },
                new DressUpLook
                {
                    lookType = SharedSDKUtils.AvatarLookType.Male,
                    entries = new List<DressUpEntry>
                    {
                        new DressUpEntry
                        {
                            // Second male variant; it differs from the first only in its hat, top,
                            // bottom and shoe ids.
                            type = SharedSDKUtils.AvatarCustomizationType.Face,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Hair,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Eyes,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.HairColor,
                            validEntries = new List<string>
                            {
                                // medium hairs
                                "0.458-0.341-0.137-hair_colors_001-003-0.919",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Glasses,
                            validEntries = new List<string>()
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.GlassesFrameColor,
                            validEntries = new List<string>()
                            {
                                "0.086-0.047-0.047-1-0.086-0.047-0.047-1-0.22-0.22",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Hat,
                            validEntries = new List<string>()
                            {
                                "hat_m_c_001-010",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Top,
                            validEntries = new List<string>()
                            {
                                "upper_m_016-002",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Bottom,
                            validEntries = new List<string>()
                            {
                                "lower_m_013-009",
                            }
                        },
                        new DressUpEntry
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.Shoes,
                             validEntries = new List<string>()
                            {
                                "shoe_m_004-002",
                            }
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.AnimationIntro,
                            validEntries = _animationsIntroGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.AnimationVictory,
                            validEntries = _animationsVictoryGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro,
                            validEntries = _catchphraseIntroGlobalList
                        },
                        new DressUpEntry()
                        {
                            type = SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory,
                            validEntries = _catchphraseVictoryGlobalList
                        }
                    }
                }
            }
        };


        // One generator serves the variant pick and every entry pick, so all choices in a run come
        // from one sequence.
        var seed = new System.Random();

        for (int i = 0; i < 2; i++)
        {
            var look = (AvatarLookType) i;
            // Gathers this look's variants. Next(0, n) returns 0 to n - 1, so with two variants
            // the index is 0 or 1.
            var outfitDressUps = dressUp.entries.Where(x => x.lookType == look).ToArray();
            var dressUpResult = seed.Next(0, outfitDressUps.Length);

            // Fetches the outfit again; the first loop has created or kept one for this look.
            InventoryService.outfits.TryGetOutfitOfLook(look, out  outfit  );
            ApplyDressUpToOutfit(outfitDressUps[dressUpResult], outfit, seed);
        }

        // Fire-and-forget call recording the randomization, so the early return above applies on
        // later runs.
        AsyncWrapper.WrapperAsync(InventoryService.SetHasRandomizedAvatar(true, OnServiceError),
            "SetHasRandomizedAvatar", "FillOutfits");
    }

    /// <summary>
    /// Writes one random value per entry into the outfit and saves it once at the end. Entries with
    /// fixed choices pick among them; empty entries pick among the compendium items for that look
    /// and slot. With allowNone set, "none" is appended to the candidates first. For a configured
    /// list this appends to the list object itself, which for animation and catchphrase entries is
    /// the shared static list.
    /// </summary>
    private static void ApplyDressUpToOutfit(DressUpLook selectedDressUp, SharedLogicUtils.DataTypes.Outfit outfit, System.Random random)
    {
        foreach (var t in selectedDressUp.entries)
        {
            // Starts as "none", which is also the result when there is no candidate.
            string selected = "none";
            var randomResult = 0;
            
            if (t.validEntries.Count == 0)
            {
                //look debug for more
                var debugSelection = GetDebugSelections(selectedDressUp.lookType, t.type);

                if (t.allowNone && !debugSelection.Contains("none"))
                {
                    debugSelection.Add("none");
                }

                // An empty compendium result leaves the slot at "none".
                if (debugSelection.Count == 0)
                {
                    selected = "none";
                }
                else
                {
                    randomResult = random.Next(0, debugSelection.Count);
                    selected = debugSelection[randomResult];
                }
            }
            else
            {
                if (t.allowNone && !t.validEntries.Contains("none"))
                {
                    t.validEntries.Add("none");
                }
                
                randomResult = random.Next(0, t.validEntries.Count);
                selected = t.validEntries[randomResult];
            }

            // Outfits may lack a slot, so a placeholder entry is created before the pick is
            // assigned.
            if (!outfit.customizations.ContainsKey(t.type))
            {
                outfit.customizations.Add(t.type, "none");
            }
            
            outfit.customizations[t.type] = selected;
        }

        ManagerSingleton<PlayerInventoryManager>.instance.UpdateOutfitInInventory(outfit);
    }

    // Initialization Functions

    public void SetAvatarViewParts(AvatarViewParts avp)
    {
        // MoveCameraToPose in profile mode and ResetProfileItemsForClose use these view parts
        // without a check, so this must be called first; SetProfileCamera does check.
        _currentAvatarViewParts = avp;
    }

    /// <summary>
    /// Loads four prefabs from Resources one after another, waiting one frame at a time for each
    /// request. A missing resource leaves its field null.
    /// </summary>
    private IEnumerator IE_LoadAvatarGroups()
    {
        var resourceRequest = Resources.LoadAsync<Transform>("Avatar/BaseObjects/PlayerAvatar");
        while (!resourceRequest.isDone)
        {
            yield return null;
        }

        _playerAvatarGroup = (Transform) resourceRequest.asset;

        resourceRequest = Resources.LoadAsync<Transform>("Avatar/BaseObjects/OpponentAvatar");
        while (!resourceRequest.isDone)
        {
            yield return null;
        }

        _opponentAvatarGroup = (Transform) resourceRequest.asset;

        // LIGHTING LOAD
        resourceRequest = Resources.LoadAsync<Transform>("Avatar/LightingObjects/AvatarLightingPlayer");
        while (!resourceRequest.isDone)
        {
            yield return null;
        }

        _globalPlayerAvatarDirectionalLighting = (Transform) resourceRequest.asset;

        resourceRequest = Resources.LoadAsync<Transform>("Avatar/LightingObjects/AvatarLightingOpponent");
        while (!resourceRequest.isDone)
        {
            yield return null;
        }

        _globalOpponentAvatarDirectionalLighting = (Transform) resourceRequest.asset;
    }

    /// <summary>
    /// Forwards the controller to the screen controller only if that one is already registered.
    /// When both are set, SetProfileScreenController should come first.
    /// </summary>
    public void SetProfileController(HUBProfileController hpc)
    {
        _hubProfileController = hpc;
        if (_hubProfileScreenController)
        {
            _hubProfileScreenController.SetProfileController(_hubProfileController);
        }
    }

    public void SetProfileScreenController(HUBProfileScreenController hpsc)
    {
        _hubProfileScreenController = hpsc;
    }

    #region Public - General

    /// <summary>
    /// Answers true when no profile controller is registered.
    /// </summary>
    public bool IsCurrentGenderMale()
    {
        if (_hubProfileController != null)
        {
            return _hubProfileController.IsCurrentGenderMale();
        }

        return true;
    }


    /// <summary>
    /// Replaces the single tracked scene lighting with the requested preset. The old one is
    /// despawned, and the new one is spawned from the AvatarLighting pool and parented under the
    /// player's or opponent's LightingHolder. For the player the holder itself is then moved: under
    /// the profile transform for Profile, and under the avatar's first child otherwise.
    /// </summary>
    public void LoadLighting(bool isPlayer, AvatarLighting lighting)
    {
        Transform parentLightTrans = null;
        Transform parentLightAnchor = null;

        if (isPlayer)
        {
            parentLightTrans = _playerLightingHolder;
        }
        else
        {
            parentLightTrans = _opponentLightingHolder;
        }

        // Only the last spawned light is tracked, and it is shared by player and opponent calls,
        // so a call for one side despawns the other side's lighting.
        if (_currentLighting != null)
        {
            PoolManager.Pools["AvatarLighting"].Despawn(_currentLighting,
                ManagerSingleton<ResourceManager>.instance._AvatarLightingPool.transform);
        }

        // Lighting values not listed here spawn nothing; the old lighting has still been
        // despawned.
        switch (lighting)
        {
            case AvatarLighting.BattleIntro:
                parentLightAnchor = PoolManager.Pools["AvatarLighting"]
                    .Spawn(ManagerSingleton<ResourceManager>.instance._battleIntroLighting);
                break;
            case AvatarLighting.BattleOutro:
                parentLightAnchor = PoolManager.Pools["AvatarLighting"]
                    .Spawn(ManagerSingleton<ResourceManager>.instance._battleOutroLighting);
                break;
            case AvatarLighting.Cutscene:
                parentLightAnchor =
                    PoolManager.Pools["AvatarLighting"].Spawn(ManagerSingleton<ResourceManager>.instance._cutsceneLighting);
                break;
            case AvatarLighting.Profile:
                parentLightAnchor =
                    PoolManager.Pools["AvatarLighting"].Spawn(ManagerSingleton<ResourceManager>.instance._profileLighting);
                break;
            case AvatarLighting.Match:
                parentLightAnchor = PoolManager.Pools["AvatarLighting"].Spawn(ManagerSingleton<ResourceManager>.instance._matchLighting);
                break;
            case AvatarLighting.Results:
                parentLightAnchor = PoolManager.Pools["AvatarLighting"].Spawn(ManagerSingleton<ResourceManager>.instance._resultsLighting);
                break;
        }

        if (parentLightAnchor)
        {
            _CoreUtils.ParentAndClear(parentLightTrans, parentLightAnchor);
            _currentLighting = parentLightAnchor;
        }

        if (isPlayer)
        {
            // place the player back onto the default lighting, since the lighting they were on could be destroyed.
            if (lighting == AvatarLighting.Profile)
            {
                // Profile lighting attaches the holder to the transform captured in
                // ParentAvatars(Transform, Transform).
                _CoreUtils.ParentAndClear(_lightingProfilePlayerTransform, _playerLightingHolder);
            }
            else
            {
                // GetChild(0) requires the player controller's transform to have at least one
                // child.
                _CoreUtils.ParentAndClear(_playerAvatarController.transform.GetChild(0), _playerLightingHolder);
            }
        }
    }

    /// <summary>
    /// Moves both avatars under the screen's holders, remembers the player holder's parent for
    /// LoadLighting and resets the camera to full body.
    /// </summary>
    public void ParentAvatars(Transform playerHolder, Transform opponentHolder)
    {
        _lightingProfilePlayerTransform = playerHolder.parent.transform;
        _CoreUtils.ParentAndClear(playerHolder, _playerAvatarController.transform);
        _CoreUtils.ParentAndClear(opponentHolder, _opponentAvatarController.transform);
        SetAvatarViewMode(AvatarCameraViewMode.FullBody);
    }
    
    /// <summary>
    /// Male and female models use different local offsets stored on the controller.
    /// </summary>
    public void SetPlatformOffset(bool isMale)
    {
        if (isMale)
        {
            _playerAvatarController.transform.localPosition = _playerAvatarController._avatarMaleOffset;
        }
        else
        {
            _playerAvatarController.transform.localPosition = _playerAvatarController._avatarFemaleOffset;
        }
    }
    
    /// <summary>
    /// Returns both avatars to the manager at x = -250 for the player and x = -500 for the opponent
    /// in its local space.
    /// </summary>
    public void ParentAvatars()
    {
        _CoreUtils.ParentAndClear(this.transform, _playerAvatarController.transform);
        _playerAvatarController.transform.localPosition = new Vector3(-250.0f, 0.0f, 0.0f);

        _CoreUtils.ParentAndClear(this.transform, _opponentAvatarController.transform);
        _opponentAvatarController.transform.localPosition = new Vector3(-500.0f, 0.0f, 0.0f);

    }

    /// <summary>
    /// Same placement as ParentAvatars() for the opponent only; LoadNpcAvatar calls it before
    /// loading an NPC.
    /// </summary>
    private void ParentOpponent()
    {
        if (_opponentAvatarController)
        {
            _CoreUtils.ParentAndClear(this.transform, _opponentAvatarController.transform);
            _opponentAvatarController.transform.localPosition = new Vector3(-500.0f, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Any PlayerID other than LOCAL rotates the opponent.
    /// </summary>
    public void SetAvatarRotation(PlayerID whichPlayer, float rotation)
    {
        if (whichPlayer == PlayerID.LOCAL)
        {
            _playerAvatarController.SetAvatarRootRotation(rotation);
        }
        else
        {
            _opponentAvatarController.SetAvatarRootRotation(rotation);
        }
    }
    #endregion

    #region Public - HUB Profile

    /// <summary>
    /// Forwards to the profile screen only when one is registered.
    /// </summary>
    public void SetGenderLoad(bool isMale)
    {
        if (_hubProfileScreenController)
        {
            _hubProfileScreenController.InitializeGender(isMale);
        }
    }

    /// <summary>
    /// Only stores the look; nothing is reloaded here.
    /// </summary>
    public void SetCurrentGender(bool isMale)
    {
        _currentGender = isMale ? SharedSDKUtils.AvatarLookType.Male : SharedSDKUtils.AvatarLookType.Female;
    }

    public SharedSDKUtils.AvatarLookType GetCurrentGender()
    {
        return _currentGender;
    }

    /// <summary>
    /// Stores the animator's current time, unloads the player avatar and has the profile controller
    /// reload the avatar for its gender; ChangeToFemale runs the same three steps.
    /// </summary>
    public void ChangeToMale()
    {
        if (_playerAvatarController)
        {
            _playerAvatarController.SetCurrentAnimatorTime();
            _playerAvatarController.UnloadAvatar();
        }

        _hubProfileController.LoadAvatarGender();
    }

    public void ChangeToFemale()
    {
        if (_playerAvatarController)
        {
            _playerAvatarController.SetCurrentAnimatorTime();
            _playerAvatarController.UnloadAvatar();
        }
        
        _hubProfileController.LoadAvatarGender();
    }

    private static void OnServiceError(ErrorResponse response)
    {
    }

    /// <summary>
    /// Asks the player controller for the hair id to use once the hat is removed, starting from the
    /// stored Hair value or the default for the current look.
    /// </summary>
    public string GetHairIDForRemovedHat()
    {
        return _playerAvatarController.GetHairIDForRemovedHat(GetPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.Hair));
    }

    /// <summary>
    /// Builds the hat-specific hairstyle id by inserting the hat's third underscore part into the
    /// hair id. With hair hair_m_015-001 and hat hat_m_c_001-009, the hat splits into hat, m, c,
    /// 001-009 and the hair into hair_m_015 and 001, giving hair_m_015_c-001. If either id contains
    /// "none", or either is too short to split, the hair is returned unchanged.
    /// </summary>
    private string GetHairIDForHat(string currentHair, string currentHat)
    {
        if (currentHair.Contains("none") || currentHat.Contains("none"))
            return currentHair;

        var currentHatSplit = currentHat.Split('_');
        var currentHairSplit = currentHair.Split('-');

        // Make sure hair and hat split assets are long enough.
        if (currentHairSplit.Length < 2 || currentHatSplit.Length < 3)
            return currentHair;

        return currentHairSplit[0] + "_" + currentHatSplit[2] + "-" + currentHairSplit[1];
    }

    public void CloseSwapItems()
    {
        if (_hubProfileController)
        {
            _hubProfileController.CloseSwapItems();
        }
    }

    #endregion


    /// <summary>
    /// Uniform pick through _listRandomizer; an empty list gives an empty string. The list is
    /// assigned in IE_InitializeRequirements, so initialization must have reached that step.
    /// </summary>
    public string GetRandomVictoryPhrase()
    {
        if (_catchphraseVictoryGlobalList.Count > 0)
        {
            return _catchphraseVictoryGlobalList[_listRandomizer.Next(0, _catchphraseVictoryGlobalList.Count)];
        }

        return "";
    }

    /// <summary>
    /// Same pick as GetRandomVictoryPhrase, from the intro list.
    /// </summary>
    public string GetRandomIntroPhrase()
    {
        if (_catchphraseIntroGlobalList.Count > 0)
        {
            return _catchphraseIntroGlobalList[_listRandomizer.Next(0, _catchphraseIntroGlobalList.Count)];
        }

        return "";
    }

    /// <summary>
    /// Catchphrase slots are skipped by the precache loops, which load only model and texture
    /// assets.
    /// </summary>
    public bool IsPhraseCategory(SharedSDKUtils.AvatarCustomizationType category) =>
        category == SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro ||
        category == SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory;

    /// <summary>
    /// Returns a new empty list when the data, the map or the group is missing. Otherwise it
    /// returns the stored list itself, so a caller's changes show up in the asset data.
    /// </summary>
    public List<string> GetAvailableAvatarCustomizationsForGroup(string groupName)
    {
        if (_avatarAssetData == null)
        {
            return new List<string>();
        }

        if (_avatarAssetData.Customizations == null)
        {
            return new List<string>();
        }

        if (!_avatarAssetData.Customizations.ContainsKey(groupName))
        {
            return new List<string>();
        }

        return _avatarAssetData.Customizations[groupName];
    }

    #region Public - Animator

    /// <summary>
    /// Sets the forced-default flag and stops work in flight. If texture loads were running, or
    /// else an animation load, the opponent reverts with ForceDefaults(false). Only when neither
    /// was running are non-default bundle loaders stopped, with ForceDefaults(true) if any was.
    /// Because || short-circuits, a running animation load is left alone whenever texture
    /// coroutines were stopped.
    /// </summary>
    public void ForceOpponentDefaults()
    {
        if (_opponentAvatarController)
        {
            _forceDefaultModel = true;

            if (TryStopLoadingTextureCoroutines() || TryStopLoadingAnimationCoroutine())
            {
                _opponentAvatarController.ForceDefaults(false);
            }
            else
            {
                bool stoppedLoader = TryStopAssetBundleLoaders();
                if (stoppedLoader)
                {
                    _opponentAvatarController.ForceDefaults(true);
                }

            }
        }
    }

    public void ClearForceDefault()
    {
        _forceDefaultModel = false;
    }

    /// <summary>
    /// Resets both rotations, switches the camera to head view and unloads only the opponent.
    /// </summary>
    public void CleanUpAvatarsForReturnToMainMenu()
    {
        SetAvatarRotation(PlayerID.LOCAL, 0.0f);
        SetAvatarRotation(PlayerID.OPPONENT, 0.0f);
        SetAvatarViewMode(AvatarCameraViewMode.Head);
        UnloadAvatar(false);
    }

    /// <summary>
    /// Cancels any pending primary animation load, then returns at once if the controller is
    /// already cached; otherwise it runs IE_LoadAnimationController and waits for it.
    /// </summary>
    public IEnumerator LoadAnimationController(string id)
    {
        TryStopLoadingAnimationCoroutine();
        if (DoesAvatarAnimationExist(id))
        {
            yield break;
        }

        // The handle is stored while the inner coroutine runs and cleared by it, so
        // TryStopLoadingAnimationCoroutine can cancel it.
        yield return _loadingAnimationCoroutine = StartCoroutine(IE_LoadAnimationController(id));
    }

    /// <summary>
    /// Secondary counterpart with its own handle, so it never cancels a primary animation load.
    /// </summary>
    private IEnumerator LoadSecondaryAnimationController(string id)
    {
        TryStopLoadingSecondaryAnimationCoroutine();
        if (DoesAvatarAnimationExist(id))
        {
            yield break;
        }

        yield return _loadingSecondaryAnimationCoroutine = StartCoroutine(IE_LoadAnimationController(id, true));
    }

    /// <summary>
    /// Loads the bundle named by GetAnimationID with keepAlive set, and caches the
    /// RuntimeAnimatorController asset of the same name under that key. A missing bundle or asset
    /// leaves the cache unchanged. The matching pipeline's handle is cleared whenever the coroutine
    /// reaches its end.
    /// </summary>
    private IEnumerator IE_LoadAnimationController(string id, bool secondary = false)
    {
        var newID = GetAnimationID(id);
        yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams
        {
            bundleKey = newID,
            bundleName = newID,
            keepAlive = true
        });
        AssetBundle currentAsset = AssetBundleManager.instance.GetLoadedAssetBundle(newID);

        if (currentAsset != null)
        {
            RuntimeAnimatorController animationClip = currentAsset.LoadAsset<RuntimeAnimatorController>(newID);
            if (animationClip)
            {
                _avatarAnimationControllerDict[newID] = animationClip;
            }
        }
        
        if (secondary)
        {
            _loadingSecondaryAnimationCoroutine = null;
            yield break;
        }

        _loadingAnimationCoroutine = null;

    }

    /// <summary>
    /// Animation bundles are named by model part plus -a, e.g. avatar_m_001-001 becomes
    /// avatar_m_001-a, so every variant of a model shares one controller.
    /// </summary>
    private string GetAnimationID(string id)
    {
        return GetModelNameFromID(id) + "-a";
    }

    #endregion

    /// <summary>
    /// Returns null until the controller for this id's model has been cached.
    /// </summary>
    public RuntimeAnimatorController GetAnimationController(string id)
    {
        if (!_avatarAnimationControllerDict.TryGetValue( GetAnimationID(id), out var value))
        {
            return null;
        }

        return value;
    }

    /// <summary>
    /// Middleman method to send the camera focus to the correct controller
    /// </summary>
    /// <param name="inProfile">Call the inProfile animation if they are in the profile screen</param>
    /// <param name="isPlayer">Check if call is for the player, othwerwise we are calling opponent</param>
    ///        
    /// <param name="timeToReset">How much time until the camera is unfrozen and moving again</param>
    public void MoveCameraToPose(bool inProfile, bool isPlayer = true, float timeToReset = 5f, bool snap = false)
    {
        Transform focusNode = null;
        // Profile view moves the shared profile camera with 0.2, other views move the controller's
        // own camera with 0.1, and that camera may be null. The opponent always uses its own
        // controller camera.
        if (isPlayer)
        {
            focusNode = _playerAvatarController.GetAttachmentAnimationNode();
            
            if (inProfile)
            {
                _currentAvatarViewParts.avatarCameraController.TranslateToNode(focusNode, 0.2f, timeToReset, snap);
            }
            else
            {
                _playerAvatarController.GetControllerCamera()?.TranslateToNode(focusNode, 0.1f, timeToReset, snap);
            }

            return;
        }

        focusNode = _opponentAvatarController.GetAttachmentAnimationNode();
        _opponentAvatarController.GetControllerCamera()?.TranslateToNode(focusNode, 0.1f, timeToReset, snap);
    }

    /// <summary>
    /// Set the camera state for the local avatar.
    /// </summary>
    /// <param name="setOn">Camera state, true will enable camera, false will disable it.</param>
    public void SetProfileCamera(bool setOn)
    {
        if (_currentAvatarViewParts)
        {
            _currentAvatarViewParts.avatarCameraController.SetCamera(setOn, 0f);
        }
    }

    public void SetAvatarCamera(bool isPlayer, bool setOn)
    {
        if (isPlayer)
        {
            _playerAvatarController.SetCamera(setOn);
        }
        else
        {
            _opponentAvatarController.SetCamera(setOn);
        }
    }

    /// <summary>
    /// NPC opponents keep their own camera mode; only non-NPC opponents follow the player's.
    /// </summary>
    public void SetAvatarViewMode(AvatarCameraViewMode cMode)
    {
        _playerAvatarController.SetCameraViewMode(cMode);

        if (!_opponentAvatarController._isNPC)
        {
            _opponentAvatarController.SetCameraViewMode(cMode);
        }
    }

    public void SetOpponentViewMode(AvatarCameraViewMode cMode)
    {
        if (_opponentAvatarController)
        {
            _opponentAvatarController.SetCameraViewMode(cMode);
        }
    }

    public Transform GetPlayerRootRotationalTransform()
    {
        return _playerAvatarController.GetAvatarRootTransform();
    }

    #region Public - Camera Paused

    public void PauseAvatarCameras()
    {
        _playerAvatarController?.PauseAvatarCamera(0f);
        _opponentAvatarController?.PauseAvatarCamera(0f);
    }

    private void PauseOpponentCamera(float delay = 0f)
    {
        if (_opponentAvatarController)
        {
            _opponentAvatarController.PauseAvatarCamera(delay);
        }
    }

    /// <summary>
    /// Only the opponent can resume with a delay; the player always resumes at once.
    /// </summary>
    public void ResumeAvatarCameras(bool delayOpponent = false)
    {
        _playerAvatarController?.ResumeAvatarCamera(false);
        _opponentAvatarController?.ResumeAvatarCamera(delayOpponent);
    }

    public void ResumeOpponentCamera()
    {
        if (_opponentAvatarController)
        {
            _opponentAvatarController.ResumeAvatarCamera(false);
        }
    }

    #endregion

    #region Public - Animations

    const string IDLE_ANIM = "idle";
    /// <summary>
    /// Seconds after a sent emote during which SendEmote sends nothing more to the match.
    /// </summary>
    const float emoteCooldown = 3.5f; // Disable until this value has passed since call of play emote
    float nextValidEmoteTimestamp = 0.0f; // Part of emoteCooldown. Used to determine time till execute
    [Range(0f, 1f)] public float idleAnimationDelay = 0.1f;

    /// <summary>
    /// Call to tell player avatar controller to play emote, and will call opponent to show the animation update.
    /// </summary>
    /// <param name="emoteName">Name of the emote</param>
    public void PlayEmote(string emoteName, bool isPlayer)
    {
        // Emote names are lower-cased before they are played and sent.
        emoteName = emoteName.ToLower();

        // Handed to the controller together with the emote; its callback tells the match HUD that
        // the local player's emote finished.
        var commandObj = Command.Obtain<BIO_HUD_AvatarDisplay, PlayerID>(MonoSingleton<MatchManager>.instance.AvatarDisplay,
            PlayerID.LOCAL, delegate(BIO_HUD_AvatarDisplay avatarDisplay, PlayerID playerID)
            {
                avatarDisplay.EmoteFinished(playerID);
            });

        _playerAvatarController.PlayEmote(emoteName, commandObj);
        SendEmote(emoteName);
    }

    /// <summary>
    /// Sends the emote to the match, at most once per emote cooldown
    /// </summary>
    /// <param name="emoteName"></param>
    private void SendEmote(string emoteName)
    {
        // Throttle: if an emote was sent at realtimeSinceStartup 10, the next send is allowed from
        // 13.5, and a call at 12 returns here. The local animation has already played either way.
        if (Time.realtimeSinceStartup < nextValidEmoteTimestamp)
        {
            return;
        }

        MatchUserOperations.SendEmote(emoteName, "");

        nextValidEmoteTimestamp = Time.realtimeSinceStartup + emoteCooldown;
    }


    /// <summary>
    /// Used to tell the OpponentAvatarController what emote to play
    /// </summary>
    /// <param name="emoteName">Name of the emote</param>
    public void PlayEmote(string emoteName)
    {
        // Plays an emote for the opponent's avatar only; nothing is sent to the match.
        _opponentAvatarController.PlayEmote(emoteName.ToLower());
    }

    public void PlayNpcEmote(string emoteName)
    {
        if (_opponentAvatarController)
        {
            _opponentAvatarController.PlayEmoteNpc(emoteName.ToLower());
        }
    }

    public void FreezePoseAnimation(string animName, bool isPlayer, Action onComplete, bool animateCamera = false)
    {
        if (isPlayer)
        {
            if (_playerAvatarController)
            {
                _playerAvatarController.FreezePoseAnimation(animName, isPlayer, onComplete, animateCamera);
            }
        }
        else
        {
            if (_opponentAvatarController)
            {
                _opponentAvatarController.FreezePoseAnimation(animName, isPlayer, onComplete, animateCamera);
            }
        }
    }

    /// <summary>
    /// Runs the controller's pose coroutine on this manager. The player call passes true and the
    /// opponent call false as the third argument.
    /// </summary>
    public void PlayPoseAnimation(string animName, bool animateCamera, bool isPlayer, Action onComplete, bool inProfile = true)
    {
        if (isPlayer)
        {
            if (_playerAvatarController)
            {
                StartCoroutine(_playerAvatarController.PlayPoseAnimation(animName, animateCamera, true, false, onComplete, inProfile));
            }
        }
        else
        {
            if (_opponentAvatarController)
            {
                StartCoroutine(_opponentAvatarController.PlayPoseAnimation(animName, animateCamera, false, false, onComplete, inProfile));
            }
        }
    }

    /// <summary>
    /// Resets profile animations when the screen is exited
    /// </summary>
    public void ResetProfileItemsForClose()
    {
        // Stops the player's pose coroutine and resets the profile camera, which needs the view
        // parts set through SetAvatarViewParts.
        if(_playerAvatarController)
        {
            _playerAvatarController.StopCurrentPoseAnimationCoroutine();
            _currentAvatarViewParts.avatarCameraController.ResetFromClose();
        }
    }

    #endregion

    // Does the model group currently have an animation stored?
    private bool DoesAvatarAnimationExist(string id)
    {
        string animID = GetAnimationID(id);
        return _avatarAnimationControllerDict.ContainsKey(animID);
    }

    public AvatarViewParts GetAvatarViewParts()
    {
        return _currentAvatarViewParts;
    }

    // Fetch a Victory Anim
    public string GetRandomVictoryAnimation()
    {
        // Falls back to the idle animation id when the list is empty.
        if (_animationsVictoryGlobalList.Count > 0)
        {
            return _animationsVictoryGlobalList[_listRandomizer.Next(0, _animationsVictoryGlobalList.Count)];
        }

        return IDLE_ANIM;
    }

    // Fetch a Intro Anim
    public string GetRandomIntroAnimation()
    {
        if (_animationsIntroGlobalList.Count > 0)
        {
            return _animationsIntroGlobalList[_listRandomizer.Next(0, _animationsIntroGlobalList.Count)];
        }

        return IDLE_ANIM;
    }

    // Helper to determine what Customization is part of the slot animation categories
    private bool IsSlotAnimation(SharedSDKUtils.AvatarCustomizationType aType)
    {
        if (aType == SharedSDKUtils.AvatarCustomizationType.AnimationIntro ||
            aType == SharedSDKUtils.AvatarCustomizationType.AnimationVictory)
        {
            return true;
        }

        return false;
    }

    // Stop coroutine check for Animation clip finder
    private bool TryStopLoadingAnimationCoroutine()
    {
        // Clears the handle so the next request starts fresh. The result tells
        // ForceOpponentDefaults whether anything was cancelled.
        if (_loadingAnimationCoroutine != null)
        {
            StopCoroutine(_loadingAnimationCoroutine);
            _loadingAnimationCoroutine = null;
            return true;
        }

        return false;
    }

    // Stop coroutine check for Animation clip finder
    private bool TryStopLoadingSecondaryAnimationCoroutine()
    {
        if (_loadingSecondaryAnimationCoroutine != null)
        {
            StopCoroutine(_loadingSecondaryAnimationCoroutine);
            _loadingSecondaryAnimationCoroutine = null;
            return true;
        }

        return false;
    }

    #region Public - Textures

    /// <summary>
    /// Loads the three base materials from Resources and keeps their shaders. Initialize runs it
    /// first because every texture apply relies on them.
    /// </summary>
    private void SetupMaterialsAndShaders()
    {
        _baseMaterial = Resources.Load<Material>("Avatar/BaseObjects/BaseAvatar");
        _baseTransparentMaterial = Resources.Load<Material>("Avatar/BaseObjects/BaseTransparentMaterial");
        _baseFadeLensesMaterial = Resources.Load<Material>("Avatar/BaseObjects/BaseFadeLensesMaterial");
        _baseStandardOpaqueShader = _baseMaterial.shader;
        _baseStandardTransparentShader = _baseTransparentMaterial.shader;
        _baseStandardFadeShader = _baseFadeLensesMaterial.shader;
    }

    // If the avatar was empty (stripped player) we need to apply textures.
    public bool ApplyModelTexture(Renderer ren, string id)
    {
        // Resets the material to the base opaque shader and properties. The cached textures for id
        // are applied only when both diffuse and normal are present; emissive and metallic are set
        // even when null. Otherwise every map is cleared and the color set to the default gray.
        // Returns whether the textures were applied.
        if (!ren.material) return false;

        ren.material.shader = _baseStandardOpaqueShader;
        ren.material.CopyPropertiesFromMaterial(_baseMaterial);

        if (_avatarTextureGroupDictionary.TryGetValue(id, out var textures) && textures.HasDiffuseAndNormal)
        {
            ren.material.SetTexture("_MainTex", textures._diffuse);
            ren.material.SetTexture("_BumpMap", textures._normal);
            ren.material.SetTexture("_EmissionMap", textures._emissive);
            ren.material.SetTexture("_MetallicGlossMap", textures._metallic);
            ren.material.SetColor("_Color", Color.white);
            // applys default texture so we dont have just white outline
            return true;
        }
        else
        {
            ren.material.SetTexture("_MainTex", null);
            ren.material.SetTexture("_BumpMap", null);
            ren.material.SetTexture("_EmissionMap", null);
            ren.material.SetTexture("_MetallicGlossMap", null);
            ren.material.SetColor("_Color", _defaultGray);
            // fallback to not applying the default because it broke before and the avatar was white
        }
        
        return false;
    }

    /// <summary>
    /// Clears the override flags but leaves the stored color values in place.
    /// </summary>
    public void ResetColorOverrides()
    {
        _overriddenHairColor = false;
        _overriddenFrameColor = false;
        _overriddenLenseColor = false;
    }

    public bool _overriddenHairColor { get; private set; } = false;
    public bool _overriddenFrameColor { get; private set; } = false;
    public bool _overriddenLenseColor { get; private set; } = false;

    public Color _overriddenHairColorValue { get; private set; } = new Color();
    public Color _overriddenFrameColorValue { get; private set; } = new Color();
    public Color _overriddenLenseColorValue { get; private set; } = new Color();

    /// <summary>
    /// Records the override so it can be read back later, then applies it to the player avatar.
    /// </summary>
    public void ApplyHairColor(Color col)
    {
        _overriddenHairColor = true;
        _overriddenHairColorValue = col;
        _playerAvatarController.ApplyHairColor(col);
    }
    
    public void ApplyGlassesFrameColor(Color col)
    {
        _overriddenFrameColor = true;
        _overriddenFrameColorValue = col;
        _playerAvatarController.ApplyGlassesFrameColor(col);
    }
    
    public void ApplyGlassesLenseColor(Color col)
    {
        _overriddenLenseColor = true;
        _overriddenLenseColorValue = col;
        _playerAvatarController.ApplyGlassesLenseColor(col);
    }

    /*
       There will be only be 2 Materials per Avatar a
       ren.materials[0] = Skin serialized mesh
       ren.materials[1] = Outfit/Hair serialized mesh
       Anything Applied will need to be in fitting Material Index group
    */
    public void ApplyPrimaryAndSecondaryModelTexture(Renderer ren, string id)
    {
        // Materials 0 and 1 are handled separately. Each gets the base shader and properties, then
        // its own set (primary for 0, secondary for 1) if that set has diffuse and normal, or
        // cleared maps and gray otherwise. A renderer with neither material is left untouched.
        bool canApplyPrimaryMaterial =  ren.materials != null && ren.materials.Length > 0 && ren.materials[0];
        bool canApplySecondaryMaterial = ren.materials != null && ren.materials.Length > 1 && ren.materials[1];

        if (!canApplyPrimaryMaterial && !canApplySecondaryMaterial)
        {
            return;
        }
            
        if (canApplyPrimaryMaterial)
        {
            ren.materials[0].shader = _baseStandardOpaqueShader;
            ren.materials[0].CopyPropertiesFromMaterial(_baseMaterial);
        }

        if (canApplySecondaryMaterial)
        {
            ren.materials[1].shader = _baseStandardOpaqueShader;
            ren.materials[1].CopyPropertiesFromMaterial(_baseMaterial);
        }
        
        var hasPrimaryMaterialOverride = false;
        var hasSecondaryMaterialOverride = false;
        
        if (_avatarTextureGroupDictionary.TryGetValue(id, out var textures))
        {
            if (canApplyPrimaryMaterial && textures.HasDiffuseAndNormal)
            {
                ren.materials[0].SetTexture("_MainTex", textures._diffuse);
                ren.materials[0].SetTexture("_BumpMap", textures._normal);
                ren.materials[0].SetTexture("_EmissionMap", textures._emissive);
                ren.materials[0].SetTexture("_MetallicGlossMap", textures._metallic);
                ren.materials[0].SetColor("_Color", Color.white);
                // applys default texture so we dont have just white outline
                hasPrimaryMaterialOverride = true;
            }
            
            if (canApplySecondaryMaterial && textures.HasSecondaryDiffuseAndNormal)
            {
                ren.materials[1].SetTexture("_MainTex", textures._secondaryDiffuse);
                ren.materials[1].SetTexture("_BumpMap", textures._secondaryNormal);
                ren.materials[1].SetTexture("_EmissionMap", textures._secondaryEmissive);
                ren.materials[1].SetTexture("_MetallicGlossMap", textures._secondaryMetallic);
                ren.materials[1].SetColor("_Color", Color.white);
                // applys default texture so we dont have just white outline
                hasSecondaryMaterialOverride = true;
            }
        }

        if (canApplyPrimaryMaterial && !hasPrimaryMaterialOverride)
        {
            ren.materials[0].SetTexture("_MainTex", null);
            ren.materials[0].SetTexture("_BumpMap", null);
            ren.materials[0].SetTexture("_EmissionMap", null);
            ren.materials[0].SetTexture("_MetallicGlossMap", null);
            ren.materials[0].SetColor("_Color", _defaultGray);
        }
        
        if (canApplySecondaryMaterial && !hasSecondaryMaterialOverride)
        {
            ren.materials[1].SetTexture("_MainTex", null);
            ren.materials[1].SetTexture("_BumpMap", null);
            ren.materials[1].SetTexture("_EmissionMap", null);
            ren.materials[1].SetTexture("_MetallicGlossMap", null);
            ren.materials[1].SetColor("_Color", _defaultGray);
        }
    }

    /// <summary>
    /// Same as ApplyModelTexture for one material slot. It returns without changes if the index is
    /// out of range or the slot is empty, and reports nothing.
    /// </summary>
    public void ApplyModelTextureToMaterialIndex(Renderer ren, string id, int index)
    {
        if (ren.materials == null || ren.materials.Length <= index || !ren.materials[index])
        {
            return;
        }

        ren.materials[index].shader = _baseStandardOpaqueShader;
        ren.materials[index].CopyPropertiesFromMaterial(_baseMaterial);

        if (_avatarTextureGroupDictionary.TryGetValue(id, out var textures) && textures.HasDiffuseAndNormal)
        {
            ren.materials[index].SetTexture("_MainTex", textures._diffuse);
            ren.materials[index].SetTexture("_BumpMap", textures._normal);
            ren.materials[index].SetTexture("_EmissionMap", textures._emissive);
            ren.materials[index].SetTexture("_MetallicGlossMap", textures._metallic);
            ren.materials[index].SetColor("_Color", Color.white);
            // applys default texture so we dont have just white outline
        }
        else
        {
            ren.materials[index].SetTexture("_MainTex", null);
            ren.materials[index].SetTexture("_BumpMap", null);
            ren.materials[index].SetTexture("_EmissionMap", null);
            ren.materials[index].SetTexture("_MetallicGlossMap", null);
            ren.materials[index].SetColor("_Color", _defaultGray);
            // fallback to not applying the default because it broke before and the avatar was white
        }
    }

    /// <summary>
    /// Returns at once if the wanted set (primary, or secondary when loadSecondaries) already has
    /// diffuse and normal. Otherwise it stops any primary texture load still running and starts a
    /// new one, so callers must await each call before the next; starting two would cancel the
    /// first.
    /// </summary>
    public IEnumerator LoadModelTexture(string id, bool loadSecondaries = false)
    {
        if ((!loadSecondaries && DoesTextureExist(id)) || (loadSecondaries && DoesSecondaryTextureExist(id)))
            yield break;

        TryStopLoadingTextureCoroutines();

        // The field's current array is passed in, so the per-type loads report into the same array
        // that TryStopLoadingTextureCoroutines inspects.
        _loadingModelTextureCoroutine = StartCoroutine(IE_LoadModelTexture(id, _loadingTextureCoroutines, loadSecondaries));
        yield return _loadingModelTextureCoroutine;
        _loadingModelTextureCoroutine = null;
    }

    /// <summary>
    /// Secondary counterpart; it stops only secondary texture work.
    /// </summary>
    private IEnumerator LoadSecondaryModelTexture(string id, bool loadSecondaries = false)
    {
        if ((!loadSecondaries && DoesTextureExist(id)) || (loadSecondaries && DoesSecondaryTextureExist(id)))
            yield break;

        ForceStopLoadingSecondaryTextures();


        _loadingSecondaryModelTextureCoroutine = StartCoroutine(IE_LoadModelTexture(id, _loadingSecondaryTextureCoroutines, loadSecondaries));
        yield return _loadingSecondaryModelTextureCoroutine;
        _loadingSecondaryModelTextureCoroutine = null;
    }

    /// <summary>
    /// Stops the outer load and every per-type load, then swaps in a fresh slot array so stale
    /// entries cannot keep TexturesLoading true. Returns true if any coroutine was stopped.
    /// </summary>
    private bool TryStopLoadingTextureCoroutines()
    {
        var anyTexturesAvailable = false;

        if (_loadingModelTextureCoroutine != null)
        {
            StopCoroutine(_loadingModelTextureCoroutine);
            _loadingModelTextureCoroutine = null;
            anyTexturesAvailable = true;
        }

        if (_loadingTextureCoroutines != null)
        {
            foreach (var t in _loadingTextureCoroutines)
            {
                if (t != null)
                {
                    StopCoroutine(t);
                    anyTexturesAvailable = true;
                }
            }
        }

        _loadingTextureCoroutines = new Coroutine[_avatarTextureTypeLength];
        return anyTexturesAvailable;

    }

    private void ForceStopLoadingSecondaryTextures()
    {
        if (_loadingSecondaryModelTextureCoroutine != null)
        {
            StopCoroutine(_loadingSecondaryModelTextureCoroutine);
            _loadingSecondaryModelTextureCoroutine = null;
        }

        if (_loadingSecondaryTextureCoroutines != null)
        {
            foreach (var t in _loadingSecondaryTextureCoroutines)
            {
                if (t != null)
                {
                    StopCoroutine(t);
                }
            }
        }

        _loadingSecondaryTextureCoroutines = new Coroutine[_avatarTextureTypeLength];
    }

    /// <summary>
    /// Loads one texture bundle, then the texture asset of the same name into the matching field of
    /// the group. The slot in loadingCoroutines is cleared at the end whether or not anything
    /// loaded, which lets the waiting loop in IE_LoadModelTexture finish.
    /// </summary>
    private IEnumerator IE_LoadTextures(string id, AvatarTextureType tType, AvatarTextureGroup textureGroup, Coroutine[] loadingCoroutines, bool kAlive = false)
    {
        // Attempt to load asset bundle
        yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams { bundleKey = id, bundleName = id, keepAlive = kAlive });


        // LOAD ASSET
        var validDiff = AssetBundleManager.instance.GetLoadedAssetBundle(id);
        if (validDiff != null)
        {

            var assetTexture = new AssetBundleManager.AssetRequest<Texture> { bundleName = id, assetName = id };
            yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(assetTexture);

            if (assetTexture.asset)
            {
                // add it to the dictionary
                switch (tType)
                {
                    case AvatarTextureType.Diffuse:
                        textureGroup._diffuse = assetTexture.asset;
                        break;
                    case AvatarTextureType.Emissive:
                        textureGroup._emissive = assetTexture.asset;
                        break;
                    case AvatarTextureType.Normal:
                        textureGroup._normal = assetTexture.asset;
                        break;
                    case AvatarTextureType.Metallic:
                        textureGroup._metallic = assetTexture.asset;
                        break;
                }
            }

        }

        loadingCoroutines[(int) tType] = null;
    }

    /// <summary>
    /// Works out four texture bundle names and starts one IE_LoadTextures per existing bundle, so
    /// they load in parallel, then waits until all slots are clear. Prefixed ids take their names
    /// from the asset data, using id-s for the secondary set; other ids get the -d, -n, -e and -m
    /// suffixes. The result replaces the primary entry, or is merged into the existing entry as
    /// secondaries.
    /// </summary>
    private IEnumerator IE_LoadModelTexture(string id, Coroutine[] loadingTextureCoroutines, bool loadSecondary = false)
    {
        string diffID;
        string normID;
        string emmID;
        string metID;

        if (NeedToLookupTextureId(id))
        {
            var nID = loadSecondary ? id + SecondaryTextureIdPostfix : id;
            diffID = GetAvatarAssetTextureID(nID, AvatarTextureType.Diffuse);
            normID = GetAvatarAssetTextureID(nID, AvatarTextureType.Normal);
            emmID = GetAvatarAssetTextureID(nID, AvatarTextureType.Emissive);
            metID = GetAvatarAssetTextureID(nID, AvatarTextureType.Metallic);

        }
        else
        {
            diffID = id + DiffuseTexturePostfix;
            normID = id + NormalTexturePostfix;
            emmID = id + EmissiveTexturePostfix;
            metID = id + MetallicTexturePostfix;
        }

        // This group collects whichever set is being loaded, primary or secondary.
        var currentSecondaryAvatarTextureGroup = new AvatarTextureGroup();

        // Empty names, where the asset data has no set, and bundles that do not exist are skipped,
        // leaving that texture null.
        if (diffID.IsNotNullOrEmpty() && AssetBundleManager.instance.DoesAssetBundleExist(diffID))
        {
            loadingTextureCoroutines[(int)AvatarTextureType.Diffuse] = StartCoroutine(IE_LoadTextures(diffID, AvatarTextureType.Diffuse, currentSecondaryAvatarTextureGroup, loadingTextureCoroutines));
        }

        if (normID.IsNotNullOrEmpty() && AssetBundleManager.instance.DoesAssetBundleExist(normID))
        {
            loadingTextureCoroutines[(int)AvatarTextureType.Normal] = StartCoroutine(IE_LoadTextures(normID, AvatarTextureType.Normal, currentSecondaryAvatarTextureGroup, loadingTextureCoroutines));
        }

        if (emmID.IsNotNullOrEmpty() && AssetBundleManager.instance.DoesAssetBundleExist(emmID))
        {
            loadingTextureCoroutines[(int)AvatarTextureType.Emissive] = StartCoroutine(IE_LoadTextures(emmID, AvatarTextureType.Emissive, currentSecondaryAvatarTextureGroup, loadingTextureCoroutines));
        }

        if (metID.IsNotNullOrEmpty() && AssetBundleManager.instance.DoesAssetBundleExist(metID))
        {
            loadingTextureCoroutines[(int)AvatarTextureType.Metallic] = StartCoroutine(IE_LoadTextures(metID, AvatarTextureType.Metallic, currentSecondaryAvatarTextureGroup, loadingTextureCoroutines));
        }

        // Polled once per frame; each per-type load clears its own slot.
        while (TexturesLoading(loadingTextureCoroutines))
        {
            yield return null;
        }

        if (loadSecondary)
        {
            // The indexer throws if no primary group exists for id, so the primary set must be
            // loaded first; IE_LoadAndCacheAvatarItem follows that order for Face items.
            _avatarTextureGroupDictionary[id].SetSecondaries(currentSecondaryAvatarTextureGroup);
            currentSecondaryAvatarTextureGroup.Cleanup();
        }
        else
        {
            _avatarTextureGroupDictionary[id] = currentSecondaryAvatarTextureGroup;
        }
    }


    /// <summary>
    /// True for ids whose first three characters are ava, upp, low, hat or sho, e.g.
    /// upper_m_016-001. Shorter ids and other prefixes use suffix naming.
    /// </summary>
    public bool NeedToLookupTextureId(string id)
    {
        if (id.Length >= 3)
        {
            var checkPrefix = id.Substring(0, 3);
                       
            if (checkPrefix == AvatarItemFirst3Char || checkPrefix == UpperItemFirst3Char || checkPrefix == LowerItemFirst3Char || checkPrefix == HatItemFirst3Char || checkPrefix == ShoeItemFirst3Char)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the configured bundle name for this texture type. With no asset data or no set for
    /// id it returns an empty string, which makes IE_LoadModelTexture skip that texture.
    /// </summary>
    private string GetAvatarAssetTextureID(string id, AvatarTextureType tType)
    {
        if (_avatarAssetData != null && _avatarAssetData.TextureSets.ContainsKey(id))
        {
            switch (tType)
            {
                case AvatarTextureType.Diffuse:
                    return _avatarAssetData.TextureSets[id].Diffuse;
                case AvatarTextureType.Normal:
                    return _avatarAssetData.TextureSets[id].Normal;
                case AvatarTextureType.Metallic:
                    return _avatarAssetData.TextureSets[id].Metallic;
                case AvatarTextureType.Emissive:
                    return _avatarAssetData.TextureSets[id].Emission;
            }
        }

        return "";
    }

    /// <summary>
    /// Get a hold of the texture as long as the texture has been successfully cached via ApplyModelTexture();
    /// </summary>
    /// <param name="id"></param>
    /// <param name="eType">Which of the 4 textures in the group to return</param>
    /// <returns></returns>
    public Texture GetModelTexture(string id, AvatarTextureType eType)
    {
        // Unknown texture types fall back to diffuse; an id with no group returns null.
        if (_avatarTextureGroupDictionary.TryGetValue(id, out var retID))
        {
            switch (eType)
            {
                case AvatarTextureType.Diffuse:
                    return retID._diffuse;
                case AvatarTextureType.Emissive:
                    return retID._emissive;
                case AvatarTextureType.Normal:
                    return retID._normal;
                case AvatarTextureType.Metallic:
                    return retID._metallic;
                default:
                    return retID._diffuse;
            }
        }

        return null;
    }
    
    public Texture GetModelSecondaryTexture(string id, AvatarTextureType eType)
    {
        if (_avatarTextureGroupDictionary.TryGetValue(id, out var retID))
        {
            switch (eType)
            {
                case AvatarTextureType.Diffuse:
                    return retID._secondaryDiffuse;
                case AvatarTextureType.Emissive:
                    return retID._secondaryEmissive;
                case AvatarTextureType.Normal:
                    return retID._secondaryNormal;
                case AvatarTextureType.Metallic:
                    return retID._secondaryMetallic;
                default:
                    return retID._secondaryDiffuse;
            }
        }

        return null;
    }

    /// <summary>
    /// A group counts as loaded only with both diffuse and normal, so a partial group causes a
    /// reload.
    /// </summary>
    public bool DoesTextureExist(string id)
    {
        if (_avatarTextureGroupDictionary.TryGetValue(id, out var retID))
        {
            if (retID.HasDiffuseAndNormal)
                return true;

            return false;
        }

        return false;
    }
    
    private bool DoesSecondaryTextureExist(string id)
    {
        if (_avatarTextureGroupDictionary.TryGetValue(id, out var retID))
        {
            if (retID.HasSecondaryDiffuseAndNormal)
                return true;

            return false;
        }

        return false;
    }

    // Check if textures are still loading in
    private bool TexturesLoading(Coroutine[] textureCoroutines)
    {
        for (var i = 0; i < textureCoroutines.Length; i++)
        {
            if (textureCoroutines[i] != null)
                return true;
        }

        return false;
    }

    #endregion

    #region Asset Loading

    /// <summary>
    /// Copies the chosen look's outfit into the player dictionary, overwriting matching slots.
    /// Slots absent from the outfit keep their previous values, and a missing outfit leaves the
    /// dictionary unchanged.
    /// </summary>
    private void PopulateOutfitStructure(bool loadMale)
    {
        SharedLogicUtils.DataTypes.Outfit currentOutfit = null;

        if (loadMale)
        {
            InventoryService.outfits.TryGetOutfitOfLook(SharedSDKUtils.AvatarLookType.Male, out currentOutfit);
        }
        else
        {
            InventoryService.outfits.TryGetOutfitOfLook(SharedSDKUtils.AvatarLookType.Female, out currentOutfit);
        }

        if (currentOutfit == null)
            return;

        foreach (var kvp in currentOutfit.customizations)
        {
            _playerCustomizationDictionary[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// Same copy into the secondary dictionary, used to precache the other look.
    /// </summary>
    private void PopulateSecondaryOutfitStructure(bool loadMale)
    {
        SharedLogicUtils.DataTypes.Outfit currentOutfit = null;

        if (loadMale)
        {
            InventoryService.outfits.TryGetOutfitOfLook(SharedSDKUtils.AvatarLookType.Male, out currentOutfit);
        }
        else
        {
            InventoryService.outfits.TryGetOutfitOfLook(SharedSDKUtils.AvatarLookType.Female, out currentOutfit);
        }

        if (currentOutfit == null)
            return;

        foreach (var kvp in currentOutfit.customizations)
        {
            _playerSecondaryCustomizationDictionary[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// Starts both default downloads on the shared coroutine runner so they run at the same time,
    /// male through the primary pipeline and female through the secondary one, then polls each
    /// frame until both flags are set.
    /// </summary>
    private IEnumerator IE_DownloadDefaultAvatarItems()
    { 
        AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_DownloadDefaultMaleAvatarItems());
        AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_DownloadDefaultFemaleAvatarItems());

        while (!_defaultMaleBundlesComplete ||  !_defaultFemaleBundlesComplete)
        {
            yield return null;
        }
    }
    
    /// <summary>
    /// Walks the male defaults one at a time. Ids containing none are skipped, Eyes load only a
    /// texture, Hair becomes its hat variant when a default hat exists, and every other item loads
    /// model and textures through IE_LoadAndCacheAvatarItem. Each step is awaited because the
    /// primary pipeline holds one load at a time.
    /// </summary>
    private IEnumerator IE_DownloadDefaultMaleAvatarItems()
    {
        _defaultMaleBundlesComplete = false;

        foreach (var kvp in defaultAvatarCustomizationsMale)
        {
            if (kvp.Value.Contains("none"))
                continue;

            if (kvp.Key == SharedSDKUtils.AvatarCustomizationType.Eyes)
            {
                // Eyes have no model to load, only a texture.
                yield return LoadModelTexture(kvp.Value);
                continue;
            }

            var customizationAssetName = kvp.Value;

            // Grab the hat customization and modify hairstyle accordingly.
            if (kvp.Key == SharedSDKUtils.AvatarCustomizationType.Hair)
            {
                if (defaultAvatarCustomizationsMale.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Hat, out var hatCustomization))
                {
                    customizationAssetName = GetHairIDForHat(kvp.Value, hatCustomization);
                }
            }
                
            
            yield return IE_LoadAndCacheAvatarItem(customizationAssetName, kvp.Key);
        }

        _defaultMaleBundlesComplete = true;
    }
    
    /// <summary>
    /// Female counterpart, running on the secondary pipeline.
    /// </summary>
    private IEnumerator IE_DownloadDefaultFemaleAvatarItems()
    {
        _defaultFemaleBundlesComplete = false;
        foreach (var kvp in defaultAvatarCustomizationsFemale)
        {
            if (kvp.Value.Contains("none"))
                continue;

            if (kvp.Key == SharedSDKUtils.AvatarCustomizationType.Eyes)
            {
                yield return LoadSecondaryModelTexture(kvp.Value);
                continue;
            }

            var customizationAssetName = kvp.Value;

            // Grab the hat customization and modify hairstyle accordingly.
            if (kvp.Key == SharedSDKUtils.AvatarCustomizationType.Hair)
            {
                if (defaultAvatarCustomizationsFemale.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Hat, out var hatCustomization))
                {
                    customizationAssetName = GetHairIDForHat(kvp.Value, hatCustomization);
                }
            }
            
            yield return IE_LoadAndCacheSecondaryAvatarItem(customizationAssetName, kvp.Key);
        }
        
        _defaultFemaleBundlesComplete = true;
    }

    /// <summary>
    /// Precaches the items of the outfit the player currently wears, then marks the startup
    /// precache done, which stops LoadModel creating pools afterwards.
    /// </summary>
    private IEnumerator IE_PreCacheAvatarForStart()
    {
        bool isMaleDefault = InventoryService.currentOutfit.look == SharedSDKUtils.AvatarLookType.Male;
        PopulateOutfitStructure(isMaleDefault);
        yield return StartCoroutine(IE_PreCacheAvatarItems());
        _donePreCacheLoad = true;
    }
    
    /// <summary>
    /// Fills the secondary dictionary with the outfit of the look the player is not wearing, then
    /// precaches it.
    /// </summary>
    private IEnumerator IE_PreCacheSecondaryAvatarForStart()
    {
        bool isMaleDefault = InventoryService.currentOutfit.look == SharedSDKUtils.AvatarLookType.Male;
        PopulateSecondaryOutfitStructure(!isMaleDefault);
        yield return StartCoroutine(IE_PreCacheSecondaryAvatarItems());
    }

    /// <summary>
    /// Loads the model if it is not cached and waits for the primary pipeline to go idle, then
    /// loads its primary textures. Face items also load their secondary texture set, the eyebrow
    /// texture whose id replaces avatar with eyebrows (avatar_m_001-001 gives eyebrows_m_001-001)
    /// and the animator controller.
    /// </summary>
    private IEnumerator IE_LoadAndCacheAvatarItem(string itemList, AvatarCustomizationType avatarCustomizationIndex)
    {
        if (!DoesAvatarModelExist(itemList))
        {
            LoadAvatarModelTransform(itemList, avatarCustomizationIndex);
            // LoadAvatarModelTransform can finish synchronously, for example on a none or fallback
            // path, and this loop then exits at once.
            while (_loadingBundleModel)
            {
                yield return null;
            }
        }
        yield return LoadModelTexture(itemList);

        if (avatarCustomizationIndex == AvatarCustomizationType.Face)
        {
            yield return LoadModelTexture(itemList, true);
            var eyeBrowTexID = itemList.Replace("avatar", "eyebrows");
            yield return LoadModelTexture(eyeBrowTexID);
            yield return LoadAnimationController(itemList);
        }
    }
    
    /// <summary>
    /// Secondary counterpart, waiting on the secondary busy flag and checking each texture before
    /// requesting it.
    /// </summary>
    private IEnumerator IE_LoadAndCacheSecondaryAvatarItem(string itemList, AvatarCustomizationType avatarCustomizationIndex)
    {
        if (!DoesAvatarModelExist(itemList))
        {
            LoadAvatarSecondaryModelTransform(itemList, avatarCustomizationIndex);
            while (_loadingSecondaryBundleModel)
            {
                yield return null;
            }
        }
        
        if (!DoesTextureExist(itemList))
        {
            yield return LoadSecondaryModelTexture(itemList);
        }

        if (avatarCustomizationIndex == AvatarCustomizationType.Face)
        {
            if (!DoesSecondaryTextureExist(itemList))
            {
                yield return LoadSecondaryModelTexture(itemList, true);
            }
            
            var eyeBrowTexID = itemList.Replace("avatar", "eyebrows");
            if (!DoesTextureExist(eyeBrowTexID))
            {
                yield return LoadSecondaryModelTexture(eyeBrowTexID);
            }

            yield return LoadSecondaryAnimationController(itemList);
        }
    }

    /// <summary>
    /// Loads each core item of the player dictionary in turn, skipping phrases and non-core slots.
    /// As in the default downloads, Eyes need only a texture and Hair maps to its hat variant.
    /// </summary>
    private IEnumerator IE_PreCacheAvatarItems()
    {
        foreach (var kvp in _playerCustomizationDictionary)
        {
            if (IsPhraseCategory(kvp.Key) || !IsCoreCustomizableItem(kvp.Key))
                continue;

            if (kvp.Key == SharedSDKUtils.AvatarCustomizationType.Eyes)
            {
                yield return LoadModelTexture(kvp.Value);
                continue;
            }

            var customizationAssetName = kvp.Value;

            // Grab the hat customization and modify hairstyle accordingly.
            if (kvp.Key == SharedSDKUtils.AvatarCustomizationType.Hair)
            {
                // The hat is read from the same dictionary, so the hair id matches the hat that
                // will be worn.
                if (_playerCustomizationDictionary.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Hat, out var hatCustomization))
                {
                    customizationAssetName = GetHairIDForHat(kvp.Value, hatCustomization);
                }
            }
                
            yield return StartCoroutine(IE_LoadAndCacheAvatarItem(customizationAssetName, kvp.Key));
        }
    }
    
    private IEnumerator IE_PreCacheSecondaryAvatarItems()
    {
        foreach (var kvp in _playerSecondaryCustomizationDictionary)
        {
            if (IsPhraseCategory(kvp.Key) || !IsCoreCustomizableItem(kvp.Key))
                continue;
            if (kvp.Key == SharedSDKUtils.AvatarCustomizationType.Eyes)
            {
                yield return LoadSecondaryModelTexture(kvp.Value);
                continue;
            }

            var customizationAssetName = kvp.Value;

            // Grab the hat customization and modify hairstyle accordingly.
            if (kvp.Key == SharedSDKUtils.AvatarCustomizationType.Hair)
            {
                if (_playerSecondaryCustomizationDictionary.TryGetValue(SharedSDKUtils.AvatarCustomizationType.Hat,
                    out var hatCustomization))
                {
                    customizationAssetName = GetHairIDForHat(kvp.Value, hatCustomization);
                }
            }
            
            yield return StartCoroutine(IE_LoadAndCacheSecondaryAvatarItem(customizationAssetName, kvp.Key));
        }
    }

    /// <summary>
    /// Refreshes the player dictionary from the current outfit and passes it to the controller;
    /// does nothing if the controller was never created.
    /// </summary>
    public IEnumerator LoadPlayerAvatar()
    {
        if (_playerAvatarController)
        {
            _forceDefaultModel = false;
            bool isMaleDefault = InventoryService.currentOutfit.look == SharedSDKUtils.AvatarLookType.Male;
            PopulateOutfitStructure(isMaleDefault);
            yield return _playerAvatarController.LoadAvatar(_playerCustomizationDictionary);
        }
    }

    /// <summary>
    /// Builds the opponent's slot dictionary from a colon-separated list, where part i becomes
    /// AvatarCustomizationType i, and loads it on the opponent controller. Slots 0 to 19 are always
    /// filled: with 8 parts, slots 0 to 7 take them and 8 to 19 get "none", and parts past 20 are
    /// ignored. The callback receives whether the controller reports a loaded avatar.
    /// </summary>
    public IEnumerator LoadOpponentAvatar(string custList, Action<bool> onCompleteOpponentLoad)
    {
        if (_opponentAvatarController)
        {
            _forceDefaultModel = false;

            // Load the default equipment for outfit
            if (string.IsNullOrEmpty(custList))
            {
                // An empty or null list is replaced by a fixed default list.
                custList = "avatar_m_001-001:none:hair_m_015-001:none:upper_m_001-001:lower_m_001-001:shoe_m_004-001:none";
            }

            _opponentCustomizationDictionary.Clear();

            var cusSplit = custList.Split(':');

            // Fill every customization slot, missing ones with none
            for (int i = 0; i < 20; ++i)
            {
                if (i < cusSplit.Length)
                {
                    _opponentCustomizationDictionary.Add((AvatarCustomizationType) i, cusSplit[i]);
                    continue;
                }

                _opponentCustomizationDictionary.Add((AvatarCustomizationType) i, "none");
            }

            yield return _opponentAvatarController.LoadAvatar(_opponentCustomizationDictionary);
        }
        
        // Reports true only if the controller exists and says it has loaded.
        onCompleteOpponentLoad?.Invoke(_opponentAvatarController && _opponentAvatarController.IsLoaded);
    }

    /// <summary>
    /// Pauses the opponent camera, returns the opponent to the manager, applies the opponent
    /// lighting and clears the opponent slots before the controller loads the NPC by name.
    /// </summary>
    public IEnumerator LoadNpcAvatar(string npc, AvatarLighting lighting, Action<bool> onCompleteOpponentLoad)
    {
        if (_opponentAvatarController)
        {
            _forceDefaultModel = false;
            PauseOpponentCamera();
            ParentOpponent();
            LoadLighting(false, lighting);

            _opponentCustomizationDictionary.Clear();

            yield return _opponentAvatarController.LoadNpcAvatar(npc);
        }
        
        onCompleteOpponentLoad?.Invoke(_opponentAvatarController && _opponentAvatarController.IsLoaded);

    }

    public void UnloadNPCAvatar()
    {
        if (_opponentAvatarController)
        {
            _opponentAvatarController.UnloadNpc();
        }
    }

    public void UnloadAvatar(bool isPlayer)
    {
        // Plain unload of either side; NPCs are unloaded through UnloadNPCAvatar.
        if (isPlayer)
        {
            if (_playerAvatarController)
            {
                _playerAvatarController.UnloadAvatar();
            }
        }
        else
        {
            if (_opponentAvatarController)
            {
                _opponentAvatarController.UnloadAvatar();
            }
        }
    }

    /// <summary>
    /// Applies one slot change to the live player avatar. For a known slot, animation slots play
    /// the pose, an id with the same model part before '-' only swaps the texture (upper_m_016-001
    /// to upper_m_016-002), and anything else swaps both model and texture. Only a missing slot is
    /// written to the dictionary; known slots keep their stored value here.
    /// </summary>
    public void LoadPlayerAvatarItem(AvatarCustomizationType slot, string assetName)
    {
        _forceDefaultModel = false;
        if (_playerCustomizationDictionary.TryGetValue(slot, out string customizationDict))
        {
            var customMainSplit = customizationDict.Split('-');
            var invAssetMainSplit = assetName.Split('-');

            // Animation slot flow
            if (IsSlotAnimation(slot))
            {
                StartCoroutine(_playerAvatarController.PlayPoseAnimation(assetName, false, true, true));
                return;
            }

            // Set Color Category
            if (customMainSplit[0] == invAssetMainSplit[0])
            {
                StartCoroutine(_playerAvatarController.SwapAvatarTexture(slot, assetName));
                return;
            }

            // Any other Change other than color
            // Have to account for if the Hair is equipped with a Hat
           
            if( assetName.Contains("avatar"))
                assetName = invAssetMainSplit[0] + "-" + customMainSplit[1];

            // Face ids, those containing avatar, keep the stored texture variant: with stored
            // avatar_m_001-003 and new avatar_m_002-001, the id becomes avatar_m_002-003.
            StartCoroutine(_playerAvatarController.SwapAvatarModelAndTexture(slot, assetName));
            return;
        }

        _playerCustomizationDictionary.Add(slot, assetName);

        // Animation slot flow
        if (IsSlotAnimation(slot))
        {
            StartCoroutine(_playerAvatarController.PlayPoseAnimation(assetName, false, true, true));
            return;
        }

        StartCoroutine(_playerAvatarController.SwapAvatarModelAndTexture(slot, assetName));
    }

    // Check cache for model and load if we dont
    public void LoadAvatarModelTransform(string id, AvatarCustomizationType avatarCustomizationIndex, bool isDefault = false)
    {
        // Starts the primary load of one model and records id, slot and busy state for the
        // callbacks. Optional slots whose model is none finish at once with the id. An unknown
        // bundle, or none in a required slot, goes to the fallback unless this is already a
        // default load, which then ends with a null result, so a missing default cannot loop.
        _defaultModelWasLoaded = isDefault;
        _loadingBundleModel = true;

        // Bundles are named by model part, e.g. hair_m_015-001 loads the bundle hair_m_015.
        var assetBundleName = GetModelNameFromID(id);

        _modelListString = id;
        _currentModelType = avatarCustomizationIndex;

        bool modelIsNone = assetBundleName.Contains("none");

        if (CanItemBeNone(avatarCustomizationIndex) && modelIsNone)
        {
            _loadingBundleModel = false;
            _finalModelLoaded = _modelListString;
            return;
        }

        // Check if this is a valid asset bundle or not
        if (modelIsNone || !AssetBundleManager.instance.DoesAssetBundleExist(assetBundleName))
        {
            if (isDefault)
            {
                _loadingBundleModel = false;
                _finalModelLoaded = null;
                return;
            }

            AttemptFallbackAsset(assetBundleName, avatarCustomizationIndex);
            return;
        }

        // The loader later calls OnLoadModelComplete or OnLoadModelError with the bundle name.
        GetAssetBundleLoader(avatarCustomizationIndex)
            .StartLoad(assetBundleName, OnLoadModelComplete, OnLoadModelError);
    }
    
    /// <summary>
    /// Secondary counterpart with its own state fields, loaders and callbacks.
    /// </summary>
    private void LoadAvatarSecondaryModelTransform(string id, AvatarCustomizationType avatarCustomizationIndex, bool isDefault = false)
    {
        _defaultSecondaryModelWasLoaded = isDefault;
        _loadingSecondaryBundleModel = true;

        var assetBundleName = GetModelNameFromID(id);

        _modelSecondaryListString = id;
        _currentSecondaryModelType = avatarCustomizationIndex;

        bool modelIsNone = assetBundleName.Contains("none");

        if (CanItemBeNone(avatarCustomizationIndex) && modelIsNone)
        {
            _loadingSecondaryBundleModel = false;
            _finalSecondaryModelLoaded = _modelSecondaryListString;
            return;
        }

        // Check if this is a valid asset bundle or not
        if (modelIsNone || !AssetBundleManager.instance.DoesAssetBundleExist(assetBundleName))
        {
            if (isDefault)
            {
                _loadingSecondaryBundleModel = false;
                _finalSecondaryModelLoaded = null;
                return;
            }

            AttemptFallbackAssetForSecondary(assetBundleName, avatarCustomizationIndex);
            return;
        }

        GetAssetBundleSecondaryLoader(avatarCustomizationIndex)
            .StartLoad(assetBundleName, OnLoadSecondaryModelComplete, OnLoadSecondaryModelError);
    }

    /// <summary>
    /// Caches the loaded prefab under its model name once. A prefab pool with one preloaded
    /// instance is added only during the startup precache.
    /// </summary>
    private void LoadModel(string modelID, GameObject refObject)
    {

        if (!DoesAvatarModelExist(modelID))
        {
            AddAvatarModelToGroupList(modelID, new AvatarModelGroup(refObject));
            if (!_donePreCacheLoad)
            {
                CreatePrefabPools(ManagerSingleton<ResourceManager>.instance._AvatarPool, refObject.transform, 1, false,
                    false,
                    false);
            }
        }
    }

    /// <summary>
    /// The secondary version adds the pool whenever the model is new.
    /// </summary>
    private void LoadSecondaryModel(string modelID, GameObject refObject)
    {

        if (!DoesAvatarModelExist(modelID))
        {
            AddAvatarModelToGroupList(modelID, new AvatarModelGroup(refObject));
            CreatePrefabPools(ManagerSingleton<ResourceManager>.instance._AvatarPool, refObject.transform, 1, false,
                false,
                false);
        }
    }

    /// <summary>
    /// Loads the GameObject asset named like its bundle, caches it under the pending id, and marks
    /// the primary pipeline idle with that id as the final one.
    /// </summary>
    private IEnumerator OnLoadModelComplete(string bundleName)
    {
        var modelAsset = new AssetBundleManager.AssetRequest<GameObject>
        {
            bundleName = bundleName,
            assetName = bundleName
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(modelAsset);

        LoadModel(_modelListString, modelAsset.asset);

        _loadingBundleModel = false;
        _finalModelLoaded = _modelListString;
    }
    
    private IEnumerator OnLoadSecondaryModelComplete(string bundleName)
    {
        var modelAsset = new AssetBundleManager.AssetRequest<GameObject>
        {
            bundleName = bundleName,
            assetName = bundleName
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(modelAsset);

        LoadSecondaryModel(_modelSecondaryListString, modelAsset.asset);

        _loadingSecondaryBundleModel = false;
        _finalSecondaryModelLoaded = _modelSecondaryListString;
    }

    /// <summary>
    /// Errors carry only the bundle name, so the slot comes from the pending state.
    /// </summary>
    private void OnLoadModelError(string bundleName)
    {
        AttemptFallbackAsset(bundleName, _currentModelType);
    }
    
    private void OnLoadSecondaryModelError(string bundleName)
    {
        AttemptFallbackAssetForSecondary(bundleName, _currentSecondaryModelType);
    }

    //  Get the Customization Group of the Asset requested, and see if it's in the fallback dictionary
    // If it range if fallback to FEM, otherwise MALE
    private void AttemptFallbackAsset(string assetName, SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex)
    {
        // Picks the defaults map by the look the asset name maps to and loads that look's default
        // for the slot as a default load. If the default's model name equals the failing name, or
        // the slot has no default, the pipeline goes idle with an empty final id. A default that
        // is already cached is used directly.
        if ((SharedLogicUtils.DataTypes.Outfit.ItemToAvatarLookType(assetName) ==
             SharedSDKUtils.AvatarLookType.Male
                 ? defaultAvatarCustomizationsMale
                 : defaultAvatarCustomizationsFemale)
            .TryGetValue(avatarCustomizationIndex, out string fallbackCusDefault))
        {
            // if they do not match
            if (GetModelNameFromID(fallbackCusDefault) != assetName)
            {
                if (!DoesAvatarModelExist(fallbackCusDefault))
                {
                    LoadAvatarModelTransform(fallbackCusDefault, avatarCustomizationIndex, true);
                }
                else
                {
                    _defaultModelWasLoaded = true;
                    _loadingBundleModel = false;
                    _finalModelLoaded = fallbackCusDefault;
                }
            }
            else
            {
                _loadingBundleModel = false;
                _finalModelLoaded = "";
            }
        }
        else
        {
            _loadingBundleModel = false;
            _finalModelLoaded = "";
        }
    }
    
    //  Get the Customization Group of the Asset requested, and see if it's in the fallback dictionary
    // If it range if fallback to FEM, otherwise MALE
    private void AttemptFallbackAssetForSecondary(string assetName, SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex)
    {
        // Fallback for the secondary pipeline: a Male asset picks the female defaults and any
        // other look the male ones, and the default id is compared whole with the failing name
        // before loading.
        if ((SharedLogicUtils.DataTypes.Outfit.ItemToAvatarLookType(assetName) ==
             SharedSDKUtils.AvatarLookType.Male
                 ? defaultAvatarCustomizationsFemale
                 : defaultAvatarCustomizationsMale)
            .TryGetValue(avatarCustomizationIndex, out string fallbackCusDefault))
        {
            // if they do not match
            if (fallbackCusDefault != assetName)
            {
                if (!DoesAvatarModelExist(fallbackCusDefault))
                {
                    LoadAvatarSecondaryModelTransform(fallbackCusDefault, avatarCustomizationIndex, true);
                }
                else
                {
                    _defaultSecondaryModelWasLoaded = true;
                    _loadingSecondaryBundleModel = false;
                    _finalSecondaryModelLoaded = fallbackCusDefault;
                }
            }
            else
            {
                _loadingSecondaryBundleModel = false;
                _finalSecondaryModelLoaded = "";
            }
        }
        else
        {
            _loadingSecondaryBundleModel = false;
            _finalSecondaryModelLoaded = "";
        }
    }
    
    /// <summary>
    /// Walks only the primary loaders, skipping those with no bundle name and stopping any whose
    /// bundle is not a default asset. Returns whether any loader was stopped.
    /// </summary>
    private bool TryStopAssetBundleLoaders()
    {
        var anyStopped = false;

        // Cancel any loaders
        foreach (var loader in _assetBundleLoaders)
        {
            if (string.IsNullOrEmpty(loader.Value.LoadedBundleName))
            {
                continue;
            }

            if (!IsDefaultAsset(loader.Key, loader.Value.LoadedBundleName))
            {
                loader.Value.StopLoad();
                anyStopped = true;
            }
        }

        return anyStopped;
    }

    /// <summary>
    /// Return the customization combo id for the specified category of the default player model gender and equipment.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public string GetPlayerCustomization(SharedSDKUtils.AvatarCustomizationType key)
    {
        // Falls back to the default for the current outfit's look when the slot is not in the
        // player dictionary.
        if (_playerCustomizationDictionary.TryGetValue(key, out var value))
        {
            return value;
        }
        
        return GetDefaultPlayerCustomization(key, InventoryService.currentOutfit.look);
    }
    
    /// <summary>
    /// Return the customization combo id for the specified category of the default player model gender and equipment.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public string GetDefaultPlayerCustomization(SharedSDKUtils.AvatarCustomizationType key, string itemList)
    {
        // A null item id defaults to the female look.
        return GetDefaultPlayerCustomization(key, itemList != null ? SharedLogicUtils.DataTypes.Outfit.ItemToAvatarLookType(itemList) : SharedSDKUtils.AvatarLookType.Female);
    }

    private string GetDefaultPlayerCustomization(SharedSDKUtils.AvatarCustomizationType key, SharedSDKUtils.AvatarLookType lookType)
    {

        if (lookType == SharedSDKUtils.AvatarLookType.Male)
        {
            if (defaultAvatarCustomizationsMale.TryGetValue(key, out var value))
            {
                return value;
            }
        }
        else
        {
            if (defaultAvatarCustomizationsFemale.TryGetValue(key, out var value))
            {
                return value;
            }
        }

        // Slots without a default yield "none".
        return "none";
    }

    /// <summary>
    /// Registers a prefab pool unless the pool already has one for this prefab, so repeated loads
    /// of the same model add nothing.
    /// </summary>
    private void CreatePrefabPools(SpawnPool pool, Transform pb, int pAmount, bool cDespawned, bool lInstances,
        bool lFifo)
    {
        // if the pool is already set up, dont do this.
        if (pool.GetPrefabPool(pb) != null)
        {
            return;
        }

        var poolData = new PrefabPool(pb)
        {
            preloadAmount = pAmount,
            cullDespawned = cDespawned,
            limitInstances = lInstances,
            limitFIFO = lFifo
        };

        pool.CreatePrefabPool(poolData);
    }

    /// <summary>
    /// Creates at most one loader per slot, names it after the slot, parents it under the manager
    /// and reuses it afterwards.
    /// </summary>
    private AvatarAssetBundleLoader GetAssetBundleLoader(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex)
    {
        if (!_assetBundleLoaders.TryGetValue(avatarCustomizationIndex, out var loader))
        {
            if (!_bundleLoaderPrefab)
                throw new Exception("Asset bundle loader prefab does not exist!");

            loader = Instantiate(_bundleLoaderPrefab);
            loader.name = "AvatarPrimaryAssetBundleLoader" + avatarCustomizationIndex.ToString();
            _CoreUtils.ParentAndClear(transform, loader.transform);
            _assetBundleLoaders.Add(avatarCustomizationIndex, loader);
        }

        return loader;
    }
    
    private AvatarAssetBundleLoader GetAssetBundleSecondaryLoader(SharedSDKUtils.AvatarCustomizationType avatarCustomizationIndex)
    {
        if (!_assetBundleSecondaryLoaders.TryGetValue(avatarCustomizationIndex, out var loader))
        {
            if (!_bundleLoaderPrefab)
                throw new Exception("Asset bundle loader prefab does not exist!");

            loader = Instantiate(_bundleLoaderPrefab);
            loader.name = "AvatarSecondaryAssetBundleLoader" + avatarCustomizationIndex.ToString();
            _CoreUtils.ParentAndClear(transform, loader.transform);
            _assetBundleSecondaryLoaders.Add(avatarCustomizationIndex, loader);
        }

        return loader;
    }

    // Helps determine what parts of the customizable dictionary are keepables and have to be used
    public bool IsCoreCustomizableItem(SharedSDKUtils.AvatarCustomizationType aType)
    {
        // Eight slots count as core; all others, such as colors, poses, emotes, animations and
        // phrases, are skipped by the precache loops.
        switch (aType)
        {
            case SharedSDKUtils.AvatarCustomizationType.Face:
            case SharedSDKUtils.AvatarCustomizationType.Eyes:
            case SharedSDKUtils.AvatarCustomizationType.Hair:
            case SharedSDKUtils.AvatarCustomizationType.Top:
            case SharedSDKUtils.AvatarCustomizationType.Bottom:
            case SharedSDKUtils.AvatarCustomizationType.Shoes:
            case SharedSDKUtils.AvatarCustomizationType.Hat:
            case SharedSDKUtils.AvatarCustomizationType.Glasses:
                return true;
            default:
                return false;
        }
    }

    // If a customization is absent, dont replace it with a default
    private bool CanItemBeNone(SharedSDKUtils.AvatarCustomizationType aType)
    {
        // Hat, Hair and Glasses may stay empty, so a none model in these slots is accepted instead
        // of being replaced by a default.
        switch (aType)
        {
            case SharedSDKUtils.AvatarCustomizationType.Hat:
            case SharedSDKUtils.AvatarCustomizationType.Hair:
            case SharedSDKUtils.AvatarCustomizationType.Glasses:
                return true;
            default:
                return false;
        }
    }

    #endregion Asset Loading

    public string GetPlayerAvatarEquippedItem(SharedSDKUtils.AvatarCustomizationType slot)
    {
        // Reads the inventory manager's current outfit, not the local dictionary, so changes made
        // only through LoadPlayerAvatarItem or SetPlayerAvatarColorEquippedItem do not show here.
        if (ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations._currentOutfit.customizations
            .ContainsKey(slot))
        {
            return
                ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations._currentOutfit.customizations[
                    slot];
        }

        return "none";
    }

    public void SetPlayerAvatarEquippedItem(SharedSDKUtils.AvatarCustomizationType slot, string assetName)
    {
        // Any id containing none is stored as plain "none", both locally and in the inventory,
        // which takes the slot as an int.
        if (assetName.Contains("none"))
        {
            assetName = "none";
        }

        // apply the ID to the local copy of this Customization Dictionary 
        _playerCustomizationDictionary[slot] = assetName;

        // apply the ID to the system inventory array to make SURE it gets added into the right array group
        ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations.AddToInventory((int) slot, assetName);
    }

    // Same as above, but this instead before we push this version, we apply it to the template instead of the copy of the array
    public void SetPlayerAvatarColorEquippedItem(SharedSDKUtils.AvatarCustomizationType slot, string assetName)
    {
        // apply the ID to the local copy of this Customization Dictionary 
        _playerCustomizationDictionary[slot] = assetName;
    }

    #region Public - Transforms

    /// <summary>
    /// This Method is for when we want to replace a prefab with a new in game model that has already been loaded into game
    /// </summary>
    /// <param name="id">Pass what category we want to replace (eg. "Hat". "Customization")</param>
    public Transform GetAvatarModelTransform(string id)
    {
        // Looks up by model name, so every variant of a cached model returns the same prefab
        // transform; null when the model is not cached or its object is gone.
        if(_avatarModelGroupList.TryGetValue(GetModelNameFromID(id), out var retID) && GroupHasTransform(retID))
        {
            return retID._avatarModel.transform;
        }

        return null;
    }
    
    private bool GroupHasTransform(AvatarModelGroup group)
    {
        return group != null && group._avatarModel && group._avatarModel.transform;
    }

    // Checks if we have the mesh preloaded
    public bool DoesAvatarModelExist(string id)
    {
        // Keyed by model name, so upper_m_016-001 and upper_m_016-002 count as the same model.
        return _avatarModelGroupList.ContainsKey(GetModelNameFromID(id));
    }

    // Adds a Model prefab to the list to reference where needed
    private void AddAvatarModelToGroupList(string id, AvatarModelGroup modelGroup)
    {
        var newID = GetModelNameFromID(id);

        // Dictionary.Add throws on a duplicate key, so callers check DoesAvatarModelExist first.
        _avatarModelGroupList.Add(newID, modelGroup);
    }

    // Some things need this if equipping on the run
    private string GetModelNameFromID(string id)
    {
        // Cuts at the first '-': shoe_m_004-001 gives shoe_m_004. Ids without '-' are returned
        // whole.
        var charPos = id.IndexOf('-');

        if (charPos > -1)
            return id.Substring(0, charPos);

        return id;
    }

    /// <summary>
    /// This Method is if we need to double check  that the string we are attempting to equip is the default or not
    /// </summary>
    /// <param name="customizationType">The CustomizationCategory we are equipping</param>
    /// <param name="assetName">The string we believe is the default</param>
    /// <returns></returns>
    private bool IsDefaultAsset(SharedSDKUtils.AvatarCustomizationType customizationType, string assetName)
    {
        // True when a male or female default for the slot starts with assetName, so a bare model
        // name such as upper_m_016 matches a default of upper_m_016-001. An empty name never
        // matches.
        if (string.IsNullOrEmpty(assetName))
        {
            return false;
        }

        bool isFem = defaultAvatarCustomizationsFemale.TryGetValue(customizationType, out var cusFem) &&
                     !string.IsNullOrEmpty(cusFem) && cusFem.StartsWith(assetName);

        bool isMale = defaultAvatarCustomizationsMale.TryGetValue(customizationType, out var cusMale) &&
                      !string.IsNullOrEmpty(cusMale) && cusMale.StartsWith(assetName);

        return isFem || isMale;
    }

    #endregion

    #region Debug Dressup

    /// <summary>
    /// Shared generator for the random phrase and animation getters.
    /// </summary>
    System.Random _listRandomizer = new System.Random();

    /// <summary>
    /// Initializes items in Debug screen
    /// </summary>
    private IEnumerator IE_InitializeDebugCommands()
    {
        // Waits a frame at a time for the debug overlay to exist, then builds the entries for the
        // current outfit.
        while (!MonoSingleton<DebugLayover>.instance)
        {
            yield return null;
        }

        PopulateDebugDropdowns();
    }

    /// <summary>
    /// Adds dropdowns for the asset slots and text entries for the three color slots of the current
    /// outfit.
    /// </summary>
    private static void PopulateDebugDropdowns()
    {
        var currentOutfit = InventoryService.currentOutfit;

        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Face", "AvaFace", currentOutfit,
            AvatarCustomizationType.Face);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Eyes", "AvaEyes", currentOutfit,
            AvatarCustomizationType.Eyes);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Hair", "AvaHair", currentOutfit,
            AvatarCustomizationType.Hair);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Hats", "AvaHat", currentOutfit, AvatarCustomizationType.Hat);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Glasses", "AvaGlasses", currentOutfit,
            AvatarCustomizationType.Glasses);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Tops", "AvaTop", currentOutfit,
            AvatarCustomizationType.Top);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Bottoms", "AvaBottom", currentOutfit,
            AvatarCustomizationType.Bottom);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Shoes", "AvaShoes", currentOutfit,
            AvatarCustomizationType.Shoes);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Catchphrase Intro", "AvaIntroPhrase", currentOutfit,
            AvatarCustomizationType.CatchphraseIntro);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Catchphrase Victory", "AvaVictoryPhrase", currentOutfit,
            AvatarCustomizationType.CatchphraseVictory);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Anim Intro", "AvaIntroAnim", currentOutfit,
            AvatarCustomizationType.AnimationIntro);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Anim Victory", "AvaVictoryAnim", currentOutfit,
            AvatarCustomizationType.AnimationVictory);
        AddDebugAvatarDropdown("Inventory/Outfits/Customize/Pose", "AvaPose", currentOutfit,
            AvatarCustomizationType.Pose);


        AddDebugAvatarTextEntry("Inventory/Outfits/Customize/Hair Color", "AvaHairColor", currentOutfit,
            AvatarCustomizationType.HairColor);
        AddDebugAvatarTextEntry("Inventory/Outfits/Customize/Glasses Frame Color", "AvaFrameColor", currentOutfit,
            AvatarCustomizationType.GlassesFrameColor);
        AddDebugAvatarTextEntry("Inventory/Outfits/Customize/Glasses Lens Color", "AvaLensColor", currentOutfit,
            AvatarCustomizationType.GlassesLensColor);
    }
    
    // Dropdown adder for the debug screen
    private static void AddDebugAvatarDropdown(string path, string paramName, SharedLogicUtils.DataTypes.Outfit outfit,
        AvatarCustomizationType type)
    {
        // Candidates for this look and slot, the current value or "none", and that value's index
        // among the candidates, which is -1 when it is not one of them.
        var debugSelections = GetDebugSelections(outfit.look, type);
        var currentItemStr = outfit.customizations.ContainsKey(type) ? outfit.customizations[type] : "none";
        var currentDefaultIndex = debugSelections.IndexOf(currentItemStr);
    }

    private static void AddDebugAvatarTextEntry(string path, string paramName, SharedLogicUtils.DataTypes.Outfit outfit,
        AvatarCustomizationType type)
    {
        if (outfit.customizations.ContainsKey(type))
        {
            var currentItemStr = outfit.customizations[type];
        }
    }

    /// <summary>
    /// Lists the avatar compendium's items whose parsed slot and look both match, preceded by
    /// "none" for slots that may be empty. Without a compendium only that optional "none" is
    /// returned. A new list is built on every call, so callers can add to it.
    /// </summary>
    private static List<string> GetDebugSelections(SharedSDKUtils.AvatarLookType look,
        AvatarCustomizationType type)
    {
        InventoryService.compendiumLoader.TryGetCompendium("avatar-compendium_0.0",
            out var compendium);

        var items = new List<string>();

        switch (type)
        {
            case AvatarCustomizationType.Hat:
            case AvatarCustomizationType.Hair:
            case AvatarCustomizationType.Pose:
            case AvatarCustomizationType.CatchphraseIntro:
            case AvatarCustomizationType.CatchphraseVictory:
            case AvatarCustomizationType.AnimationIntro:
            case AvatarCustomizationType.AnimationVictory:
            case AvatarCustomizationType.Emote1:
            case AvatarCustomizationType.Emote2:
            case AvatarCustomizationType.Emote3:
            case AvatarCustomizationType.Glasses:
                items.Add("none");
                break;
        }

        if (compendium == null)
        {
            return items;
        }

        foreach (var keyVal in compendium.ToClientServiceDictionary())
        {
            var currentCustomizationType = SharedLogicUtils.DataTypes.Outfit.ItemToCustomizationType(keyVal.Key);
            var currentLookType = SharedLogicUtils.DataTypes.Outfit.ItemToAvatarLookType(keyVal.Key);

            if (currentCustomizationType == type && currentLookType == look)
            {
                items.Add(keyVal.Key);
            }
        }

        return items;
    }

    /// <summary>
    /// Collects the model names of all defaults, e.g. shoe_m_004-001 gives shoe_m_004, and passes
    /// them with the _m_ and _f_ markers to the bundle manager's debug clear.
    /// </summary>
    private void Debug_ClearAvatarBundlesExceptDefaults()
    {
        var defaultModels = new HashSet<string>();

        foreach (var kvp in defaultAvatarCustomizationsFemale)
        {
            defaultModels.Add(kvp.Value.Split('-')[0]);
        }

        foreach (var kvp in defaultAvatarCustomizationsMale)
        {
            defaultModels.Add(kvp.Value.Split('-')[0]);
        }

        var modelSuffixNeeded = new List<string>
        {
            "_m_",
            "_f_"
        };

        AssetBundleManager.instance.Debug_ClearAvailableBundlesWithMods(modelSuffixNeeded, defaultModels);
    }

    /// <summary>
    /// Settings that route errors to HandleDeserializationError, write type names only where the
    /// runtime type differs from the declared one, indent the output, omit nulls and allow
    /// non-public default constructors.
    /// </summary>
    private static JsonSerializerSettings GetSerializerSettings()
    {
        return new JsonSerializerSettings
        {
            Error = HandleDeserializationError,
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };
    }

    /// <summary>
    /// Marks every error as handled, so serialization continues past it.
    /// </summary>
    private static void HandleDeserializationError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
    {
        if (e.ErrorContext.Error.Data != null)
        {
            IDictionaryEnumerator enumerator = e.ErrorContext.Error.Data.GetEnumerator();
            while (enumerator.MoveNext())
            {
            }
        }

        e.ErrorContext.Handled = true;
    }

    #endregion DEBUG EVERYTHING
}
