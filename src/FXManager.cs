/*
 * Preloads visual effect prefabs (board render textures, attack impacts, status, heal, evolve,
 * knockout, hex and authored effects) into one object pool named "FX", then spawns, parents and
 * despawns instances of them on the 3D board. IE_Initialize creates the pool and runs the preload
 * coroutines one after another. Asset bundle loads start a coroutine that hands its result back
 * through the shared _loadingFXItem flag and _loadedFXTransform slot, so only one load may be in
 * flight and callers poll the flag before reading the slot. Loaded prefabs are cached in per-enum
 * dictionaries that the Get methods read, returning null for a missing key. Authored attack
 * effects share a short-lived cache of the attacking card and its targets that is cleared after
 * five seconds.
 */
using PathologicalGames;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Localization.Impl;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using LANNOLIX.Commands;

/// <summary>
/// Singleton manager that owns the "FX" spawn pool and every cached effect prefab used by the board
/// view.
/// </summary>
public class FXManager : ManagerSingleton<FXManager>
{
    // Pooled managers - Add on initialization
    [HideInInspector]
    public Board3dViewController _board3dViewController;
    /// <summary>
    /// Created in IE_Initialize before any CreatePrefabPools call, because every pool registration
    /// and every Spawn or Despawn goes through it. Spawn and Despawn return early while it is null.
    /// </summary>
    public SpawnPool _FXPool { get; private set; }

    // Shadow Effect
    public Transform _shadowFull, _shadowCondensed;

    // FXEvent Container
    public Transform _standardFXEventPrefab;

    // Attack FX sources (Dynamically Loaded)
    [HideInInspector]
    public FXAssetBundleLoader _assetBundleLoader;

    /// <summary>
    /// Used only when SpawnAuthoredAttackFXEvent runs with no tracked attacking card; its attack
    /// card list supplies the targets for that effect.
    /// </summary>
    [HideInInspector]
    public FXAuthoringController _authoringController;

    /// <summary>
    /// When set, Start runs the initialization itself and IE_Initialize builds its own
    /// AssetBundleSetup and FXAssetBundleLoader objects instead of relying on ones supplied from
    /// outside.
    /// </summary>
    [SerializeField]
    private bool _standaloneTesting;

    // Test loader (Statically Assigned)
    [SerializeField]
    private ResourceLoadType _resourceLoadType = ResourceLoadType.AssetBundle;

    /// <summary>
    /// Filled by PreLoadEnergyTypeBasedBoardFX from _boardFXAssetPathsByEnergyType; an energy type
    /// whose load failed has no entry, so its getter returns null.
    /// </summary>
    private Dictionary<EnergyType, Transform> _boardRenderFXTransforms = new Dictionary<EnergyType, Transform>();
    /// <summary>
    /// Reduced variant of the board render textures, loaded from the "_Reduced" paths built in
    /// PopulateBoardAssetDefinitionDictionaries.
    /// </summary>
    private Dictionary<EnergyType, Transform> _boardReducedRenderFXTransforms = new Dictionary<EnergyType, Transform>();

    // Energy Based Board Effect Paths
    private Dictionary<EnergyType, string> _boardFXAssetPathsByEnergyType = new Dictionary<EnergyType, string>();
    /// <summary>
    /// The five path dictionaries are filled together in PopulateBoardAssetDefinitionDictionaries
    /// and are keyed by the same energy types, skipping None and Stadium.
    /// </summary>
    private Dictionary<EnergyType, string> _reducedBoardFXAssetPathsByEnergyType = new Dictionary<EnergyType, string>();
    private Dictionary<EnergyType, string> _boardMaskFXAssetPathsByEnergyType = new Dictionary<EnergyType, string>();
    private Dictionary<EnergyType, string> _boardDissolveFXAssetPathsByEnergyType = new Dictionary<EnergyType, string>();
    private Dictionary<EnergyType, string> _boardPulseFXAssetPathsByEnergyType = new Dictionary<EnergyType, string>();

    // Hex FX (Dynamically Loaded)
    private Dictionary<HexFXType, Transform> _hexFXTransforms = new Dictionary<HexFXType, Transform>();
	/// <summary>
	/// Inspector colors that PopulateHexColorDefinitionDictionary copies into _hexColorDictList
	/// once loading has finished; later edits to these fields do not reach the dictionary.
	/// </summary>
	[SerializeField]
	private Color _touchColor = Color.white, _damageColor = Color.red, _healColor = Color.green, _benchColor = Color.white, _gxColor = Color.white;
	/// <summary>
	/// Looked up by GetHexColor, which falls back to gray for any hex type with no entry.
	/// </summary>
	private Dictionary<HexFXType, Color> _hexColorDictList = new Dictionary<HexFXType, Color>();
    //***************************************************************************//
    #region Custom Board Effect FX
    //***************************************************************************//
    private Dictionary<CustomBoardFXType, Transform> _customBoardEventFXTransformList = new Dictionary<CustomBoardFXType, Transform>();
    /// <summary>
    /// Keyed by board event type and filled with landscape or portrait paths by
    /// PopulateBoardEventFXAssetDefinitionDictionary before the matching transforms are loaded.
    /// </summary>
    private Dictionary<CustomBoardFXType, string> _customBoardEventFXIDList = new Dictionary<CustomBoardFXType, string>();

    private Dictionary<CustomBoardFXType, Transform> _boardCustomEventMaskRenderFXTransforms = new Dictionary<CustomBoardFXType, Transform>();
    /// <summary>
    /// Mask paths for the same board event types, filled by
    /// PopulateBoardRenderMaskFXAssetDefinitionDictionary.
    /// </summary>
    private Dictionary<CustomBoardFXType, string> _customBoardEventMaskFXDictionaryList = new Dictionary<CustomBoardFXType, string>();
    #endregion
    //***************************************************************************//
    #region Energy/States Based Custom FX

    // Energy Based Board Effects (Preloaded)
    private Dictionary<EnergyType, Transform> _boardMaskRenderFXTransforms = new Dictionary<EnergyType, Transform>();
    private Dictionary<EnergyType, Transform> _boardDissolveRenderFXTransforms = new Dictionary<EnergyType, Transform>();
    private Dictionary<EnergyType, Transform> _boardPulseRenderFXTransforms = new Dictionary<EnergyType, Transform>();

    // Attack Effects (Preloaded across multiple variations)
    private Dictionary<EnergyType, Dictionary<AttackSizeType, Transform>> _attackFXTransforms = new Dictionary<EnergyType, Dictionary<AttackSizeType, Transform>>();
    /// <summary>
    /// Holds asset names, meaning the last path segment, e.g. "Attack_Fire_Impact_Medium", not the
    /// full "bundle/asset" path. DoesAttackEffectExist and GetAttackEffectFromID compare against
    /// these names.
    /// </summary>
    private Dictionary<EnergyType, Dictionary<AttackSizeType, string>> _attackFXIDs = new Dictionary<EnergyType, Dictionary<AttackSizeType, string>>();

    // Condensed cards
    private Dictionary<EnergyType, Dictionary<AttackSizeType, Transform>> _attackFXTransformsCondensed = new Dictionary<EnergyType, Dictionary<AttackSizeType, Transform>>();
    /// <summary>
    /// Condensed counterparts of _attackFXTransforms and _attackFXIDs, used when the target card is
    /// not shown in BIG view mode.
    /// </summary>
    private Dictionary<EnergyType, Dictionary<AttackSizeType, string>> _attackFXIDsCondensed = new Dictionary<EnergyType, Dictionary<AttackSizeType, string>>();

    // Status Conditions (Preloaded)
    private Dictionary<MatchLogic.SpecialConditionEffect.EffectTag, string> _statusFXPathsForSpecialConditionType = new Dictionary<MatchLogic.SpecialConditionEffect.EffectTag, string>()
    {
        { MatchLogic.SpecialConditionEffect.EffectTag.Burn, "status_burned/Status_Burned" },
        { MatchLogic.SpecialConditionEffect.EffectTag.Confused, "status_confusion/Status_Confusion" },
        { MatchLogic.SpecialConditionEffect.EffectTag.Paralyzed, "status_paralyze/Status_Paralyze" },
        { MatchLogic.SpecialConditionEffect.EffectTag.Poison, "status_poison/Status_Poison" },
        { MatchLogic.SpecialConditionEffect.EffectTag.Asleep, "status_sleep/Status_Sleep" },

        // NOTE - No FX for KnockedOut or None
    };

    /// <summary>
    /// Builds the intro asset path from the idle one in the same bundle, e.g.
    /// "status_burned/Status_Burned" becomes "status_burned/Status_Burned_Intro".
    /// </summary>
    private string GetStatusFXPathForSpecialConditionIntro(string baseFxPath)
    {
        return baseFxPath + "_Intro";
    }

    // Status Condition Intro Events
    // NOTE - Dictionary type is not reusable here because there are two strings required to represent the path to find the FX.  One for the main fx, and another for the intro fx.
    //        If we end up using this pattern frequently in this file, it would be worthwhile to create a data structure to accomodate this pattern for readability.
    private IEnumerable<KeyValuePair<MatchLogic.SpecialConditionEffect.EffectTag, string>> GetSpecialConditionIntroPaths()
    {
        // The iterator is lazy, so the intro paths are derived only when IE_PreLoadCustomFXObjects
        // enumerates them, and the keys stay identical to the idle dictionary's keys.
        foreach (var kvp in _statusFXPathsForSpecialConditionType)
        {
            yield return new KeyValuePair<MatchLogic.SpecialConditionEffect.EffectTag, string>(kvp.Key, GetStatusFXPathForSpecialConditionIntro(kvp.Value));
        }
    }

    /// <summary>
    /// Idle and intro status transforms share the status condition keys; a tag whose load failed is
    /// missing from one or both.
    /// </summary>
    private Dictionary<MatchLogic.SpecialConditionEffect.EffectTag, Transform> _statusIdleFXTransforms = new Dictionary<MatchLogic.SpecialConditionEffect.EffectTag, Transform>();
    private Dictionary<MatchLogic.SpecialConditionEffect.EffectTag, Transform> _statusIntroFXTransforms = new Dictionary<MatchLogic.SpecialConditionEffect.EffectTag, Transform>();
    private Dictionary<StatusApplicationType, string> _statusApplicationFXPathsForType = new Dictionary<StatusApplicationType, string>()
    {
        { StatusApplicationType.Apply, "status_apply/Status_Apply" },
        { StatusApplicationType.Damage, "status_damage/Status_Damage" },
        { StatusApplicationType.Remove, "status_remove/Status_Remove"}
    };
    /// <summary>
    /// Filled from _statusApplicationFXPathsForType; each loaded prefab gets a pool of one
    /// preloaded instance.
    /// </summary>
    private Dictionary<StatusApplicationType, Transform> _statusApplicationFXTransforms = new Dictionary<StatusApplicationType, Transform>();

    // Healing (Preloaded FX)
    private Dictionary<CardViewMode, string> _healFXAssetPathsForViewMode = new Dictionary<CardViewMode, string>()
    {
        { CardViewMode.BIG, "status_heal/Status_Heal" },
        { CardViewMode.SMALL, "status_heal/Status_Heal_C" },
    };
    /// <summary>
    /// Keyed by card view mode so SpawnHealFXEvent can pick the full-size or condensed heal effect
    /// for each target.
    /// </summary>
    private Dictionary<CardViewMode, Transform> _healFXTransforms = new Dictionary<CardViewMode, Transform>();
    #endregion
    //***************************************************************************//
    #region Custom/Dynamic
    // Pooled custom effects

    // Attack Effects IDs/References
    private Dictionary<EnergyType, Dictionary<AttackSizeType, string>> _customAttackFXDictionaryList = new Dictionary<EnergyType, Dictionary<AttackSizeType, string>>();
    /// <summary>
    /// Path tables built by PopulateAttackFXPathDefinitionDictionary; the Normal and Condensed
    /// preload coroutines walk them to fill the transform and ID tables.
    /// </summary>
    private Dictionary<EnergyType, Dictionary<AttackSizeType, string>> _customAttackFXDictionaryListCondensed = new Dictionary<EnergyType, Dictionary<AttackSizeType, string>>();

    // Tracked Attacker card
    private Card3D _currentAttackingCard;

    // Dynamic Authored Cards
    private List<string> _customAuthoredFXList = new List<string>();
    /// <summary>
    /// Keyed by the authored id without the "_fx" suffix, which is the same string
    /// IsCustomAuthoredCard matches against a card's cardSourceID.
    /// </summary>
    private Dictionary<string, Transform> _customAuthoredFXDictionaryList = new Dictionary<string, Transform>();
    /// <summary>
    /// Receives the "authoredfx" text asset from the authored list loaders; the loaders leave it
    /// unchanged if the bundle or asset is missing.
    /// </summary>
    private TextAsset _authoredFXTextAsset;
    /// <summary>
    /// Single slot for the most recently spawned authored effect; IE_DespawnAuthoredAttackFXEvent
    /// despawns whatever object it holds when its timer ends.
    /// </summary>
    private Transform _currentActiveAuthoredObject;

    #endregion
    //***************************************************************************//
    // Dynamic Card Evolve FX
    private Dictionary<CardViewMode, string> _evolveFXDictionaryList = new Dictionary<CardViewMode, string>()
    {
        { CardViewMode.BIG, "cards_evolution/card_evolution" },
        { CardViewMode.SMALL, "cards_evolution/card_evolution_bench" }
    };
    /// <summary>
    /// Filled from _evolveFXDictionaryList during initialization; read by GetEvolutionEffect.
    /// </summary>
    private Dictionary<CardViewMode, Transform> _evolveFXTransforms = new Dictionary<CardViewMode, Transform>();

    // Knockout (Preloaded FX)
    private Dictionary<KnockoutEffectType, string> _knockoutFXDictionary = new Dictionary<KnockoutEffectType, string>()
    {
        { KnockoutEffectType.KO_Idle, "cards_ko/ko_idle" },
        { KnockoutEffectType.KO_Motion, "cards_ko/ko_glow" }
    };
    /// <summary>
    /// Filled from _knockoutFXDictionary; SpawnKnockoutFX returns null for a type that has no entry
    /// here.
    /// </summary>
    private Dictionary<KnockoutEffectType, Transform> _knockoutFxPrefabMap = new Dictionary<KnockoutEffectType, Transform>();

    private Transform _stadiumStandardFXObject;

    /// <summary>
    /// Indexed by the ActionVFX value minus one in GetAttackResponsePrefab, so list order must
    /// follow the enum order starting from value 1.
    /// </summary>
    [SerializeField]
    private List<FXParticleSystem> _attackResponsePrefabs = new List<FXParticleSystem>();
    /// <summary>
    /// Condensed counterparts, indexed the same way, used when the target card is not in BIG view
    /// mode.
    /// </summary>
    [SerializeField]
    private List<FXParticleSystem> _attackResponsePrefabsCondensed = new List<FXParticleSystem>();
        
    /// <summary>
    /// Set false at the start of IE_Initialize and true only after the last preload step, so
    /// readers can poll it to know every cache is filled.
    /// </summary>
    public bool _isDoneLoading {
        get;
        private set;
    }

    /// <summary>
    /// Together with _hasPlayerFirstTurnPlayed, this gates ProcessBoardEffects for every board
    /// event type except Setup.
    /// </summary>
    [HideInInspector]
    public bool _hasOpponentFirstTurnPlayed { get; set; }

    [HideInInspector]
    public bool _hasPlayerFirstTurnPlayed { get; set; }

    // Reusable current list for adding for AoE
    private List<Card3DAttackInfo> _currentCachedCardInfo = new List<Card3DAttackInfo>();

    /// <summary>
    /// Reports AssetBundleSetup as this manager's only dependency; a new list is built on each
    /// read.
    /// </summary>
    public override System.Collections.Generic.List<Type> Dependencies
    {
        get
        {
            var dependencies = new List<Type>();
            dependencies.Add(typeof(AssetBundleSetup));

            return dependencies;
        }
    }

    /// <summary>
    /// Shape of the authored FX JSON, an object holding one "strings" array, which Newtonsoft.Json
    /// deserializes in IE_PreLoadCustomAuthoredFXList.
    /// </summary>
    [Serializable]
    public class JSONStringArray
    {
        public List<string> strings;
    }

    /// <summary>
    /// Standalone testing starts loading on its own. Otherwise loading waits for the Initialize
    /// override.
    /// </summary>
    protected void Start()
    {
        if (_standaloneTesting)
        {
            StartCoroutine(IE_Initialize());
        }
    }

    /// <summary>
    /// Starts the loading coroutine without waiting for it and yields one frame, so Initialize ends
    /// before loading does; _isDoneLoading is the completion signal.
    /// </summary>
    protected override IEnumerator Initialize()
    {
        StartCoroutine(IE_Initialize());

        yield return null;
    }

    // Initalize (Default cards with standard FX)
    protected IEnumerator IE_Initialize()
    {
        // Reset first so a reader cannot see true while this run's caches are still being filled.
        _isDoneLoading = false;
        

        // OBJECT POOL SETUP ---------------------------
        _FXPool = PoolManager.Pools.Create("FX");
        // Only keeps the pool across scene loads if creation returned a pool.
        if (_FXPool)
            _FXPool.dontDestroyOnLoad = true;

        // Shadows get 16 preloaded instances each; the standard FX event container gets 5.
        CreatePrefabPools(_FXPool, _shadowFull, 16, false, false, false);
        CreatePrefabPools(_FXPool, _shadowCondensed, 16, false, false, false);
        CreatePrefabPools(_FXPool, _standardFXEventPrefab, 5, false, false, false);

        // Testing only
        if (_standaloneTesting)
        {
            // Builds a loader object parented under this manager so it shares the manager's
            // lifetime.
            GameObject assetBundleLoaderObj = new GameObject("FXAssetBundleLoader");
            if (assetBundleLoaderObj)
            {
                // Parent to us.
                _CoreUtils.ParentAndClear(this.transform, assetBundleLoaderObj.transform);

                GameObject setupObj = new GameObject("AssetBundleSetup");
                if (setupObj)
                {
                    AssetBundleSetup setup = setupObj.AddComponent<AssetBundleSetup>();
                    if (setup)
                    {
                        // Waits for the setup manager to initialize before any bundle is
                        // requested.
                        yield return setup.InitializeManager();
                    }
                }

                // Delay til next frame to allow Awake() for setup to finish.
                yield return null;

                // The loader component is added only after the setup has initialized and a frame
                // has passed.
                _assetBundleLoader = assetBundleLoaderObj.AddComponent<FXAssetBundleLoader>();
            }
        }

        // PRELOADING
        bool landscape = GameManager.IsLandscapeAspectRatio();
        // The shared bundle loads first and stays alive; each later step waits for the previous
        // one, because they all share the single _loadingFXItem/_loadedFXTransform handoff.
        yield return PreLoadSharedFXObjects();
        yield return PreLoadEnergyTypeBasedBoardFX(landscape);
        yield return PreLoadCustomAttackFXObjects();
        yield return IE_PreLoadCustomStatusFXObjects();
        yield return PreLoadCustomStatusApplicationFXObjects();
        yield return PreLoadCustomAuthoredFXObjects();
        yield return PreLoadCustomBoardEventFXObjects(landscape);
        yield return PreLoadCustomBoardEventRenderMaskFXObjects(landscape);
        yield return IE_PreLoadHealFXObjects();
        yield return IE_PreLoadEvolveFXObjects();
        yield return IE_PreLoadKnockoutFXObjects();
        // Hex effects load synchronously from Resources instead of bundles. They must follow pool
        // creation, since each is registered with _FXPool right away.
        PreLoadHexFXObjects();
        // Runs last, after all loads; it uses Add, so a second initialization on the same instance
        // would throw on the existing keys.
        PopulateHexColorDefinitionDictionary();
        _isDoneLoading = true;
    }

    private void PopulateHexColorDefinitionDictionary()
    {
        _hexColorDictList.Add(HexFXType.Touch, _touchColor);
        _hexColorDictList.Add(HexFXType.Damage, _damageColor);
        _hexColorDictList.Add(HexFXType.Heal, _healColor);
        _hexColorDictList.Add(HexFXType.Bench, _benchColor);
        _hexColorDictList.Add(HexFXType.GX, _gxColor);
    }

    // STATIC STRUCTURE DEFINITIONS
    //***************************************************************************//

    private void PopulateBoardAssetDefinitionDictionaries(bool landscape)
    {
        // Distinct guards against enum members that share a value, which would otherwise make Add
        // throw on a duplicate key. None and Stadium are skipped because they get no energy board
        // paths.
        foreach (EnergyType eType in Enum.GetValues(typeof(EnergyType)).Cast<EnergyType>().Distinct())
        {
            switch (eType)
            {
                case EnergyType.None:
                    continue;
                case EnergyType.Stadium:
                    continue;
            }

            // Example for Fire in landscape: bundle "board_fire", main path
            // "board_fire/RenderTexture_Fire_L", reduced
            // "board_fire/RenderTexture_Fire_L_Reduced", dissolve
            // "board_fire/RenderTexture_Fire_Mask_Dissolve_L".
            string energyTypeName = GetEnergyTypeName(eType);
            string bundleName = "board_" + energyTypeName.ToLower();

            // The "_L" landscape suffix sits before "_Reduced" but after "_Mask_Dissolve",
            // "_Pulse" and "_Mask", so each pair of names is written out in full.
            _boardFXAssetPathsByEnergyType.Add(eType, landscape ? bundleName + "/RenderTexture_" + energyTypeName + "_L" : bundleName + "/RenderTexture_" + energyTypeName);
            _reducedBoardFXAssetPathsByEnergyType.Add(eType, landscape ? bundleName + "/RenderTexture_" + energyTypeName + "_L_Reduced" : bundleName + "/RenderTexture_" + energyTypeName + "_Reduced");
            _boardDissolveFXAssetPathsByEnergyType.Add(eType, landscape ? bundleName + "/RenderTexture_" + energyTypeName + "_Mask_Dissolve_L" : bundleName + "/RenderTexture_" + energyTypeName + "_Mask_Dissolve");
            _boardPulseFXAssetPathsByEnergyType.Add(eType, landscape ? bundleName + "/RenderTexture_" + energyTypeName + "_Pulse_L" : bundleName + "/RenderTexture_" + energyTypeName + "_Pulse");
            _boardMaskFXAssetPathsByEnergyType.Add(eType, landscape ? bundleName + "/RenderTexture_" + energyTypeName + "_Mask_L" : bundleName + "/RenderTexture_" + energyTypeName + "_Mask");
        }
    }

    private void PopulateBoardRenderMaskFXAssetDefinitionDictionary(bool landscape)
    {
        // Uses Add, so it must run once per instance; the landscape choice made at initialization
        // fixes the mask assets for the rest of the session.
        if (landscape)
        {
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Ko, "board_board_ko/Board_Ko_Mask_L");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Loss, "board_board_loss/Board_Loss_Mask_L");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.OpponentTurnStart, "board_board_OStart/Board_OStart_Mask_L");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.PlayerTurnStart, "board_board_PStart/Board_PStart_Mask_L");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Setup, "board_board_setup/Board_Setup_Mask_L");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Victory, "board_board_victory/Board_Victory_Mask_L");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Stadium, "board_stadium/RenderTexture_Stadium_Mask_L");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Trainer, "board_trainer/RenderTexture_Trainer_Mask_L");
        }
        else
        {
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Ko, "board_board_ko/Board_Ko_Mask");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Loss, "board_board_loss/Board_Loss_Mask");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.OpponentTurnStart, "board_board_OStart/Board_OStart_Mask");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.PlayerTurnStart, "board_board_PStart/Board_PStart_Mask");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Setup, "board_board_setup/Board_Setup_Mask");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Victory, "board_board_victory/Board_Victory_Mask");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Stadium, "board_stadium/RenderTexture_Stadium_Mask");
            _customBoardEventMaskFXDictionaryList.Add(CustomBoardFXType.Trainer, "board_trainer/RenderTexture_Trainer_Mask");
        }
    }

    private void PopulateBoardEventFXAssetDefinitionDictionary(bool landscape)
    {
        // Same keys as the mask table above; stadium and trainer entries point at their own
        // bundles rather than board_board_* bundles.
        if (landscape)
        {
            _customBoardEventFXIDList.Add(CustomBoardFXType.Ko, "board_board_ko/Board_Ko_L");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Loss, "board_board_loss/Board_Loss_L");
            _customBoardEventFXIDList.Add(CustomBoardFXType.OpponentTurnStart, "board_board_OStart/Board_OStart_L");
            _customBoardEventFXIDList.Add(CustomBoardFXType.PlayerTurnStart, "board_board_PStart/Board_PStart_L");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Setup, "board_board_setup/Board_Setup_L");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Victory, "board_board_victory/Board_Victory_L");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Stadium, "board_stadium/RenderTexture_Stadium_L");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Trainer, "board_trainer/RenderTexture_Trainer_L");
        }
        else
        {
            _customBoardEventFXIDList.Add(CustomBoardFXType.Ko, "board_board_ko/Board_Ko");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Loss, "board_board_loss/Board_Loss");
            _customBoardEventFXIDList.Add(CustomBoardFXType.OpponentTurnStart, "board_board_OStart/Board_OStart");
            _customBoardEventFXIDList.Add(CustomBoardFXType.PlayerTurnStart, "board_board_PStart/Board_PStart");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Setup, "board_board_setup/Board_Setup");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Victory, "board_board_victory/Board_Victory");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Stadium, "board_stadium/RenderTexture_Stadium");
            _customBoardEventFXIDList.Add(CustomBoardFXType.Trainer, "board_trainer/RenderTexture_Trainer");
        }
    }

    /// <summary>
    /// Resets all three inner dictionaries for one energy type. It must run before
    /// PopulateAttackFXPathDefinitionDictionary, which indexes the inner path dictionary and would
    /// throw KeyNotFoundException without it.
    /// </summary>
    private void CreateAttackListStructure(EnergyType eType,
                                           Dictionary<EnergyType, Dictionary<AttackSizeType, string>> pathDefinitions,
                                           Dictionary<EnergyType, Dictionary<AttackSizeType, Transform>> cachedPrefabLookup,
                                           Dictionary<EnergyType, Dictionary<AttackSizeType, string>> idDict)
    {
        pathDefinitions[eType] = new Dictionary<AttackSizeType, string>();
        cachedPrefabLookup[eType] = new Dictionary<AttackSizeType, Transform>();
        idDict[eType] = new Dictionary<AttackSizeType, string>();
    }

    private void PopulateAttackFXPathDefinitionDictionary(EnergyType eType, string baseString)
    {
        // Example: baseString "attack_fire/Attack_Fire_Impact" gives
        // "attack_fire/Attack_Fire_Impact_Small", "_Medium" and "_Large", plus "_Small_C",
        // "_Medium_C" and "_Large_C" in the condensed table.
        _customAttackFXDictionaryList[eType][AttackSizeType.Small] = baseString + "_Small";
        _customAttackFXDictionaryList[eType][AttackSizeType.Medium] = baseString + "_Medium";
        _customAttackFXDictionaryList[eType][AttackSizeType.Large] = baseString + "_Large";

        // Condensed Versions
        _customAttackFXDictionaryListCondensed[eType][AttackSizeType.Small] = baseString + "_Small_C";
        _customAttackFXDictionaryListCondensed[eType][AttackSizeType.Medium] = baseString + "_Medium_C";
        _customAttackFXDictionaryListCondensed[eType][AttackSizeType.Large] = baseString + "_Large_C";
    }
   
    //*************************************************************************************//
    // LOADER CODE
    //*************************************************************************************//
    // DATA_DRIVEN : id = assetBundleName + "/" + assetName
    private bool _loadingFXItem = false;
    /// <summary>
    /// Result slot shared by every loader coroutine; it is meaningful only once _loadingFXItem has
    /// returned to false.
    /// </summary>
    private Transform _loadedFXTransform = null;

    /// <summary>
    /// Expects "bundle/asset"; an id with no '/' makes ids[1] throw. The flag and slot are set
    /// before StartCoroutine because a coroutine whose bundle is already loaded may finish and
    /// clear the flag before this method returns.
    /// </summary>
    private void LoadFX(string id)
    {
        string[] ids = id.Split('/');
        _loadingFXItem = true;
        _loadedFXTransform = null;

        // Bundle mode with a known bundle name loads through the asset bundle manager. Anything
        // else, including the Resources load type, falls back to the streaming bundle loader.
        if (_resourceLoadType == ResourceLoadType.AssetBundle && LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.DoesAssetBundleExist(ids[0]))
        {
            bool assetBundleAlreadyLoaded = LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.IsAssetBundleLoaded(ids[0]);
            StartCoroutine(IE_LoadFXAssetFromBundle(ids[0], ids[1], assetBundleAlreadyLoaded));
        }
        else
        {
            StartCoroutine(IE_LoadFXFromStreaming(ids[0], ids[1]));
        }
    }

    /// <summary>
    /// Loads a GameObject by Resources path using the same flag and slot handoff as LoadFX.
    /// </summary>
    private void LoadFXFromResources(string id)
    {
        _loadingFXItem = true;
        _loadedFXTransform = null;
        StartCoroutine(IE_LoadFXFromResources(id));
    }

    /// <summary>
    /// Does not clear _loadedFXTransform because its result arrives in _authoredFXTextAsset
    /// instead.
    /// </summary>
    private void LoadAuthoredFXList(string id)
    {
        _loadingFXItem = true;

        if (_resourceLoadType == ResourceLoadType.AssetBundle && LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.DoesAssetBundleExist(id))
        {
            if (LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.IsAssetBundleLoaded(id))
                StartCoroutine(IE_LoadFXAuthoredListFromBundle(id, true));
            else
                StartCoroutine(IE_LoadFXAuthoredListFromBundle(id, false));
        }
        else
        {
            StartCoroutine(IE_LoadFXAuthoredListFromStreaming(id));
        }
    }

    /// <summary>
    /// Authored effects use the same string as bundle name and asset name, e.g. id "abc_12_fx"
    /// loads asset "abc_12_fx" from bundle "abc_12_fx".
    /// </summary>
    private void LoadAuthoredFXAsset(string id)
    {
        _loadingFXItem = true;
        _loadedFXTransform = null;

        if (_resourceLoadType == ResourceLoadType.AssetBundle && LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.DoesAssetBundleExist(id))
        {
            if (LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.IsAssetBundleLoaded(id))
                StartCoroutine(IE_LoadFXAuthoredAssetFromBundle(id, true));
            else
                StartCoroutine(IE_LoadFXAuthoredAssetFromBundle(id, false));
        }
        else
        {
            StartCoroutine(IE_LoadFXAuthoredAssetFromStreaming(id));
        }
    }

    private IEnumerator IE_LoadFXFromResources(string id)
    {
        // Polls the asynchronous request once per frame; the slot stays null if no GameObject
        // exists at that path, but the flag is still cleared.
        ResourceRequest resourceRequest = Resources.LoadAsync<GameObject>(id);

        while (!resourceRequest.isDone)
        {
            yield return null;
        }

        UnityEngine.Object resource = resourceRequest.asset;
        if (resource)
        {
            _loadedFXTransform = ((GameObject)resource).transform;
        }

        _loadingFXItem = false;
    }

    private IEnumerator IE_LoadFXFromStreaming(string assetBundleName, string assetName)
    {
        // Loads the streaming bundle only when it is not already loaded, and keepAlive keeps it
        // loaded for later effects from the same bundle.
        if (!LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.IsAssetBundleLoaded(assetBundleName))
        {
            yield return LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.Testing_LoadStreamingAssetBundle(new AssetBundleManager.LoadParams() { bundleKey = assetBundleName, bundleName = assetBundleName, keepAlive = true });
        }

        AssetBundle assetBundle = LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.GetLoadedAssetBundle(assetBundleName);
        // A missing bundle or asset leaves _loadedFXTransform null. The flag is cleared either
        // way, so waiters resume and must check the slot.
        if (assetBundle != null)
        {
            var loadedObject = assetBundle.LoadAsset<GameObject>(assetName);
            if (loadedObject)
            {
                _loadedFXTransform = loadedObject.transform;
            }
        }

        _loadingFXItem = false;
    }

    private IEnumerator IE_LoadFXAuthoredListFromStreaming(string id)
    {
        if (!LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.IsAssetBundleLoaded(id))
        {
            yield return LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.Testing_LoadStreamingAssetBundle(new AssetBundleManager.LoadParams() { bundleKey = id, bundleName = id, keepAlive = true });
        }

        AssetBundle assetBundle = LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.GetLoadedAssetBundle(id);
        if (assetBundle != null)
        {
            // The list asset is always named "authoredfx" inside the bundle, whatever the bundle
            // id.
            var loadedObject = assetBundle.LoadAsset<TextAsset>("authoredfx");
            if (loadedObject)
            {
                _authoredFXTextAsset = loadedObject;
            }
        }

        _loadingFXItem = false;
    }

    private IEnumerator IE_LoadFXAuthoredAssetFromStreaming(string id)
    {
        if (!LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.IsAssetBundleLoaded(id))
        {
            yield return LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.Testing_LoadStreamingAssetBundle(new AssetBundleManager.LoadParams() { bundleKey = id, bundleName = id, keepAlive = true });
        }

        AssetBundle assetBundle = LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.GetLoadedAssetBundle(id);
        if (assetBundle != null)
        {
            var loadedObject = assetBundle.LoadAsset<GameObject>(id);
            if (loadedObject)
            {
                _loadedFXTransform = loadedObject.transform;
            }
        }

        _loadingFXItem = false;
    }

    private IEnumerator IE_LoadFXAssetFromBundle(string assetBundleName, string assetName, bool bundleLoaded)
    {
        // bundleLoaded is sampled by the caller when the coroutine starts; when true, the
        // coroutine reaches the asset lookup without yielding.
        if (!bundleLoaded)
        {
            yield return LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams() { bundleKey = assetBundleName, bundleName = assetBundleName, keepAlive = true });
        }

        AssetBundle assetBundle = LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.GetLoadedAssetBundle(assetBundleName);
        if (assetBundle != null)
        {
            var loadedObject = assetBundle.LoadAsset<GameObject>(assetName);
            if (loadedObject)
            {
                _loadedFXTransform = loadedObject.transform;
            }
        }

        _loadingFXItem = false;
    }

    /// <summary>
    /// Bundle-mode counterpart of IE_LoadFXAuthoredListFromStreaming; it writes the same text asset
    /// field.
    /// </summary>
    private IEnumerator IE_LoadFXAuthoredListFromBundle(string id, bool bundleLoaded)
    {
        if (!bundleLoaded)
        {
            yield return LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams() { bundleKey = id, bundleName = id, keepAlive = true });
        }

        AssetBundle assetBundle = LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.GetLoadedAssetBundle(id);
        if (assetBundle != null)
        {
            var loadedObject = assetBundle.LoadAsset<TextAsset>("authoredfx");
            if (loadedObject)
            {
                _authoredFXTextAsset = loadedObject;
            }
        }

        _loadingFXItem = false;
    }

    /// <summary>
    /// Bundle-mode counterpart of IE_LoadFXAuthoredAssetFromStreaming; bundle and asset share the
    /// id.
    /// </summary>
    private IEnumerator IE_LoadFXAuthoredAssetFromBundle(string id, bool bundleLoaded)
    {
        if (!bundleLoaded)
        {
            yield return LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams() { bundleKey = id, bundleName = id, keepAlive = true });
        }

        AssetBundle assetBundle = LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.GetLoadedAssetBundle(id);
        if (assetBundle != null)
        {
            var loadedObject = assetBundle.LoadAsset<GameObject>(id);
            if (loadedObject)
            {
                _loadedFXTransform = loadedObject.transform;
            }
        }

        _loadingFXItem = false;
    }

    //*************************************************************************************//
    // Get Methods
    //*************************************************************************************//
    public Transform GetCustomBoardRenderFXForType(EnergyType eType)
    {
        Transform renderAssetTransform;
        if (_boardRenderFXTransforms.TryGetValue(eType, out renderAssetTransform))
        {
            return renderAssetTransform;
        }

        return null;
    }

    public Transform GetCustomBoardReducedRenderFXForType(EnergyType eType)
    {
        Transform renderAssetTransform;
        if (_boardReducedRenderFXTransforms.TryGetValue(eType, out renderAssetTransform))
        {
            return renderAssetTransform;
        }

        return null;
    }

    public Transform GetBoardMaskRenderFXForType(EnergyType eType)
    {
        Transform renderAssetTransform;
        if (_boardMaskRenderFXTransforms.TryGetValue(eType, out renderAssetTransform))
        {
            return renderAssetTransform;
        }

        return null;
    }

    public Transform GetDissolveBoardRenderFXForType(EnergyType eType)
    {
        Transform renderAssetTransform;
        if (_boardDissolveRenderFXTransforms.TryGetValue(eType, out renderAssetTransform))
        {
            return renderAssetTransform;
        }

        return null;
    }

    public Transform GetPulseBoardRenderFXForType(EnergyType eType)
    {
        Transform renderAssetTransform;
        if (_boardPulseRenderFXTransforms.TryGetValue(eType, out renderAssetTransform))
        {
            return renderAssetTransform;
        }

        return null;
    }

    /// <summary>
    /// Overload keyed by board event type rather than energy type; it reads the board event
    /// transforms.
    /// </summary>
    public Transform GetCustomBoardRenderFXForType(CustomBoardFXType bType)
    {
        Transform renderAssetTransform;
        if (_customBoardEventFXTransformList.TryGetValue(bType, out renderAssetTransform))
        {
            return renderAssetTransform;
        }

        return null;
    }

    public Transform GetBoardMaskRenderFXForType(CustomBoardFXType bType)
    {
        Transform renderAssetTransform;
        if (_boardCustomEventMaskRenderFXTransforms.TryGetValue(bType, out renderAssetTransform))
        {
            return renderAssetTransform;
        }

        return null;
    }

    /// <summary>
    /// Only BIG and SMALL view modes have shadow prefabs; any other mode yields null.
    /// </summary>
    public Transform GetShadowPrefabForViewMode(CardViewMode viewMode)
    {
        switch (viewMode)
        {
            case CardViewMode.BIG:
                return _shadowFull;
            case CardViewMode.SMALL:
                return _shadowCondensed;
            default:
                return null;
        }
    }

    [Obsolete("Obsolete - Keeping for Reference")]
    public Transform GetStandardStaduimFXObject()
    {
        return _stadiumStandardFXObject;
    }

    /// <summary>
    /// Maps the enum value to a list position by subtracting one, e.g. value 1 reads index 0. A
    /// value of 0 or one past the list end makes the indexer throw.
    /// </summary>
    private FXParticleSystem GetAttackResponsePrefab(MatchLogic.ActionVFX responseType, bool condensed)
    {
        int attackResponseIndex = (int)responseType - 1;
        return (condensed ? _attackResponsePrefabsCondensed : _attackResponsePrefabs)[attackResponseIndex];
    }

    private Transform GetHexEffect(HexFXType hexFXType)
    {
        Transform hexTransform;
        if (_hexFXTransforms.TryGetValue(hexFXType, out hexTransform))
        {
            return hexTransform;
        }

        return null;
    }

    private Transform GetEvolutionEffect(CardViewMode viewMode)
    {
        Transform evolveTransform;
        if (_evolveFXTransforms.TryGetValue(viewMode, out evolveTransform))
        {
            return evolveTransform;
        }

        return null;
    }

    private Transform GetHealEffect(CardViewMode viewMode)
    {
        Transform healTransform;
        if (_healFXTransforms.TryGetValue(viewMode, out healTransform))
        {
            return healTransform;
        }

        return null;
    }

    private Transform GetKnockoutEffectPrefab(KnockoutEffectType koType)
    {
        Transform koTransform;
        if (_knockoutFxPrefabMap.TryGetValue(koType, out koTransform))
        {
            return koTransform;
        }

        return null;
    }

    //***************************************************************************//
    private Transform GetAttackEffect(Card3D attackingCard, Card3D targetCard, int damage)
    {
        // Size comes from damage thresholds and energy from the attacker's first card type; First
        // throws if the card has no typing.
        AttackSizeType attackVariation = GetAttackVariationFromDamage(damage);
        EnergyType attackingEType = attackingCard.cardInfo.cardTyping.First();

        // BIG targets read the full-size table and every other view mode reads the condensed one.
        if (targetCard.view.cardViewMode == CardViewMode.BIG)
        {
            Dictionary<AttackSizeType, Transform> attackSizeTable;
            Transform attackTransform;
            if (_attackFXTransforms.TryGetValue(attackingEType, out attackSizeTable))
            {
                if (attackSizeTable.TryGetValue(attackVariation, out attackTransform))
                {
                    return attackTransform;
                }
            }
        }
        else
        {
			Dictionary<AttackSizeType, Transform> attackSizeTable;
			Transform attackTransform;
			if (_attackFXTransformsCondensed.TryGetValue(attackingEType, out attackSizeTable))
			{
                if (attackSizeTable.TryGetValue(attackVariation, out attackTransform))
				{
					return attackTransform;
				}
			}        
        }

        return null;
    }

	/// <summary>
	/// Finds the energy type whose stored asset name contains attackID. The break leaves only the
	/// inner loop, so a later energy type that also matches overwrites the result.
	/// </summary>
	private Transform GetAttackEffect(string attackID)
	{
        EnergyType energyType = EnergyType.None;
        foreach (var eType in _attackFXIDs)
        {
            foreach (var sizeAndID in eType.Value)
            {
                if (sizeAndID.Value.Contains(attackID))
                {
                    energyType = eType.Key;
                    break;
                }
            }
        }

        // The last '_' token of the last path segment must parse as an integer, which is cast
        // straight to AttackSizeType. If no energy type matched, None is used, which has no entry,
        // and the indexer throws.
        var pathSegments = attackID.Split('/');
        var nameParts = pathSegments[pathSegments.Length - 1].Split('_');
        int attackIDInt = int.Parse(nameParts[nameParts.Length - 1]);

		AttackSizeType attackType = (AttackSizeType)attackIDInt;
		return _attackFXTransforms[energyType][attackType];
	}

    /// <summary>
    /// Exact match against stored asset names; returns the first matching transform or null.
    /// </summary>
    private Transform GetAttackEffectFromID(string id)
    {
        foreach (var eType in _attackFXIDs)
        {
            foreach (var sizeAndID in eType.Value)
            {
                if (sizeAndID.Value == id)
                {
                    return _attackFXTransforms[eType.Key][sizeAndID.Key];
                }
            }
        }

        return null;
    }

	public Transform GetStatusConditionIdleFX(MatchLogic.SpecialConditionEffect.EffectTag key)
	{
		Transform statusTransform;
		if (_statusIdleFXTransforms.TryGetValue(key, out statusTransform))
		{
			return statusTransform;
		}

		return null;
	}

    public Transform GetStatusConditionIntroFX(MatchLogic.SpecialConditionEffect.EffectTag key)
    {
        Transform statusTransform;
        if (_statusIntroFXTransforms.TryGetValue(key, out statusTransform))
        {
            return statusTransform;
        }

        return null;
    }

	public Transform GetStatusApplicationEffect(StatusApplicationType key)
	{
		Transform statusTransform;
		if (_statusApplicationFXTransforms.TryGetValue(key, out statusTransform))
		{
			return statusTransform;
		}

		return null;
	}
	//***************************************************************************//
	// CUSTOM FX LOADING
	//***************************************************************************//
    // Shared FX loading
    private IEnumerator PreLoadSharedFXObjects()
    {
        // Loads the "_shared" bundle and keeps it alive without taking an asset out of it.
        yield return IE_PreLoadSharedFXObjects("_shared");
    }
	// Custom FX loading
	//***************************************************************************//

	private IEnumerator PreLoadEnergyTypeBasedBoardFX(bool landscape)
    {
        // EnergyType Board FX
        PopulateBoardAssetDefinitionDictionaries(landscape);
        // Path tables must be filled first, since each preload walks them; the five loads run one
        // after another through the shared handoff.
        yield return IE_PreLoadCustomFXObjects(_boardFXAssetPathsByEnergyType, _boardRenderFXTransforms);
        yield return IE_PreLoadCustomFXObjects(_reducedBoardFXAssetPathsByEnergyType, _boardReducedRenderFXTransforms);
        yield return IE_PreLoadCustomFXObjects(_boardDissolveFXAssetPathsByEnergyType, _boardDissolveRenderFXTransforms);
        yield return IE_PreLoadCustomFXObjects(_boardPulseFXAssetPathsByEnergyType,_boardPulseRenderFXTransforms);
        yield return IE_PreLoadCustomFXObjects(_boardMaskFXAssetPathsByEnergyType, _boardMaskRenderFXTransforms);
    }

    private void PreLoadHexFXObjects()
    {
        // Synchronous Resources loads; a missing prefab is stored as null, while the pool calls
        // that follow index these entries directly.
        _hexFXTransforms.Add(HexFXType.Bench, (Transform) Resources.Load("Board/Hex/Interactions/Prefabs/BoardInteraction_Bench_Basic", typeof(Transform)));
        _hexFXTransforms.Add(HexFXType.Damage, (Transform) Resources.Load("Board/Hex/Interactions/Prefabs/BoardInteraction_Damage", typeof(Transform)));
        _hexFXTransforms.Add(HexFXType.Heal, (Transform) Resources.Load("Board/Hex/Interactions/Prefabs/BoardInteraction_Heal", typeof(Transform)));
        _hexFXTransforms.Add(HexFXType.GX, (Transform) Resources.Load("Board/Hex/Interactions/Prefabs/BoardInteraction_GX", typeof(Transform)));
        _hexFXTransforms.Add(HexFXType.Touch, (Transform) Resources.Load("Board/Hex/Interactions/Prefabs/BoardInteraction_Touch_Basic", typeof(Transform)));

        // Touch gets 5 preloaded instances and Bench 2; the other hex effects get 1.
        CreatePrefabPools(_FXPool, _hexFXTransforms[HexFXType.Bench], 2, false, false, false);
        CreatePrefabPools(_FXPool, _hexFXTransforms[HexFXType.Damage], 1, false, false, false);
        CreatePrefabPools(_FXPool, _hexFXTransforms[HexFXType.Heal], 1, false, false, false);
        CreatePrefabPools(_FXPool, _hexFXTransforms[HexFXType.GX], 1, false, false, false);
        CreatePrefabPools(_FXPool, _hexFXTransforms[HexFXType.Touch], 5, false, false, false);
    }

	// SPECIFIC - Board/Match Event Repeating FX
	// Custom Board FX
    private IEnumerator PreLoadCustomBoardEventRenderMaskFXObjects(bool landscape)
    {
        // Board Event Effects
        PopulateBoardRenderMaskFXAssetDefinitionDictionary(landscape);
        // Mask paths are populated right before loading so the landscape flag decides which assets
        // are fetched.
        yield return IE_PreLoadCustomBoardEventRenderMaskFXObjects();
    }

    // Custom Attack FX
    private IEnumerator PreLoadCustomAttackFXObjects()
    {
        // EnergyType Attack FX
        foreach (EnergyType eType in Enum.GetValues(typeof(EnergyType)))
        {
            // Stadium is not skipped here, unlike the board paths, so it gets empty inner tables;
            // any energy type not filled below keeps empty tables, and the load loops add nothing
            // for it.
            if (eType == EnergyType.None)
                continue;

			CreateAttackListStructure(eType, _customAttackFXDictionaryList, _attackFXTransforms, _attackFXIDs);
			CreateAttackListStructure(eType, _customAttackFXDictionaryListCondensed, _attackFXTransformsCondensed, _attackFXIDsCondensed);
        }

        // Only these eleven energy types get impact effect paths, each with three sizes in both
        // normal and condensed forms.
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Lightning, "attack_lightning/Attack_Lightning_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Metal, "attack_metal/Attack_Metal_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Colorless, "attack_colorless/Attack_Colorless_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Water, "attack_water/Attack_Water_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Grass, "attack_grass/Attack_Grass_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Psychic, "attack_psychic/Attack_Psychic_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Dark, "attack_dark/Attack_Dark_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Dragon, "attack_dragon/Attack_Dragon_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Fairy, "attack_fairy/Attack_Fairy_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Fighting, "attack_fighting/Attack_Fighting_Impact");
        PopulateAttackFXPathDefinitionDictionary(EnergyType.Fire, "attack_fire/Attack_Fire_Impact");

        // The path tables must be complete before this runs, because the loaders enumerate them.
        yield return IE_PreLoadCustomAttackFXObjects();
    }

    // Custom Board FX
    private IEnumerator PreLoadCustomBoardEventFXObjects(bool landscape)
    {
        // Board Event Effects
        PopulateBoardEventFXAssetDefinitionDictionary(landscape);

        // Board event transforms that fail to load are left out, so GetCustomBoardRenderFXForType
        // returns null for them.
        yield return IE_PreLoadCustomFXObjects(_customBoardEventFXIDList, _customBoardEventFXTransformList);
    }

	/// <summary>
	/// Public entry that fills _customAuthoredFXList. The initialization sequence does not call it,
	/// so it must have run before PreLoadCustomAuthoredFXObjects for any authored effect to
	/// preload.
	/// </summary>
	public IEnumerator PreLoadCustomAuthoredFXList()
    {
        yield return IE_PreLoadCustomAuthoredFXList();
    }

    private IEnumerator PreLoadCustomAuthoredFXObjects()
    {
        yield return IE_PreLoadCustomAuthoredFXObjects();
    }

    private IEnumerator IE_PreLoadSharedFXObjects(string id)
    {
        // Bundle mode with an existing "_shared" bundle uses the regular loader; anything else
        // uses the streaming loader.
        if (_resourceLoadType == ResourceLoadType.AssetBundle && LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.DoesAssetBundleExist(id))
        {
            yield return LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams() { bundleKey = id, bundleName = id, keepAlive = true });
        }
        else
        {
            yield return LANNOLIX.AssetBundleSystem.AssetBundleManager.instance.Testing_LoadStreamingAssetBundle(new AssetBundleManager.LoadParams() { bundleKey = id, bundleName = id, keepAlive = true });
        }
    }


    private IEnumerator IE_PreLoadHealFXObjects()
    {
        yield return IE_PreLoadCustomFXObjects(_healFXAssetPathsForViewMode, _healFXTransforms);
    }

    private IEnumerator IE_PreLoadEvolveFXObjects()
    {
        yield return IE_PreLoadCustomFXObjects(_evolveFXDictionaryList, _evolveFXTransforms);
    }

    private IEnumerator PreLoadCustomStatusApplicationFXObjects()
    {
        yield return IE_PreLoadCustomFXObjects(_statusApplicationFXPathsForType, _statusApplicationFXTransforms);
    }

    private IEnumerator IE_PreLoadKnockoutFXObjects()
    {
        yield return IE_PreLoadCustomFXObjects(_knockoutFXDictionary, _knockoutFxPrefabMap);
    }

	private IEnumerator IE_PreLoadCustomBoardEventRenderMaskFXObjects()
	{
		yield return IE_PreLoadCustomFXObjects(_customBoardEventMaskFXDictionaryList, _boardCustomEventMaskRenderFXTransforms);
	}

	private IEnumerator IE_PreLoadCustomAttackFXObjects()
    {
        // Normal sizes finish loading before condensed ones start, since both loops use the single
        // load slot.
        yield return StartCoroutine(IE_PreLoadCustomAttackFXObjectsNormal());
        yield return StartCoroutine(IE_PreLoadCustomAttackFXObjectsCondensed());
    }

	/// <summary>
	/// Checks "Small" before "Medium", with anything else counted as Large; e.g.
	/// "Attack_Fire_Impact_Medium_C" gives Medium, since the "_C" suffix matches none of the size
	/// words.
	/// </summary>
	private AttackSizeType GetAttackIndexID(string id)
	{
        if (id.Contains("Small"))
        {
            return AttackSizeType.Small;
        }
        else if (id.Contains("Medium"))
        {
            return AttackSizeType.Medium;
        }
        else
        {
            return AttackSizeType.Large;
        }
	}

	private IEnumerator IE_PreLoadCustomAttackFXObjectsNormal()
	{
        foreach (var attackFXInfoList in _customAttackFXDictionaryList)
        {
			foreach (var attackFXInfo in attackFXInfoList.Value)
			{
                // The path is split once to recover the asset name used as the ID after the load
                // finishes.
                string[] splitArray = attackFXInfo.Value.Split('/');
				LoadFX(attackFXInfo.Value);
				// Waits a frame at a time until the loader coroutine clears the flag, so
				// _loadedFXTransform holds this item's result.
				while (_loadingFXItem)
				{
					yield return null;
				}

                var id = splitArray[splitArray.Length - 1];
                var idEnum = GetAttackIndexID(id);
				// Uses Add, so each size may appear once per energy type; the ID stored is the
				// asset name alone, e.g. "Attack_Fire_Impact_Small".
				_attackFXIDs[attackFXInfoList.Key].Add(idEnum, id);
				_attackFXTransforms[attackFXInfoList.Key].Add(idEnum, _loadedFXTransform);
				// Each attack prefab gets a single preloaded pooled instance.
				CreatePrefabPools(_FXPool, _attackFXTransforms[attackFXInfoList.Key][idEnum], 1, false, false, false);
			}
        }
	}

	private IEnumerator IE_PreLoadCustomAttackFXObjectsCondensed()
	{
		foreach (var attackFXInfoListCondensed in _customAttackFXDictionaryListCondensed)
		{
			foreach (var attackFXInfo in attackFXInfoListCondensed.Value)
			{
                string[] splitArray = attackFXInfo.Value.Split('/');
				LoadFX(attackFXInfo.Value);
				while (_loadingFXItem)
				{
					yield return null;
				}

                var id = splitArray[splitArray.Length - 1];
                var idEnum = GetAttackIndexID(id);
				// Condensed IDs keep their "_C" suffix, e.g. "Attack_Fire_Impact_Large_C", but are
				// filed under the same size key as the normal ones.
				_attackFXIDsCondensed[attackFXInfoListCondensed.Key].Add(idEnum, id);
                _attackFXTransformsCondensed[attackFXInfoListCondensed.Key].Add(idEnum, _loadedFXTransform);
                CreatePrefabPools(_FXPool, _attackFXTransformsCondensed[attackFXInfoListCondensed.Key][idEnum], 1, false, false, false);
			}
		}
	}

    private IEnumerator IE_PreLoadCustomStatusFXObjects()
    {
        // NOTE - In the future we may want to add a bool to SpecialCondition to determine if we want to overwrite the idle FX with FX matching the special condition tag.
        //        Something like: specialCondition.DisplaySpecialConditionTagFX();
        //        Right now all special conditions will play the FX per tag.
        yield return IE_PreLoadCustomFXObjects(_statusFXPathsForSpecialConditionType, _statusIdleFXTransforms);
        // Intro paths are derived from the same idle path table, so both tables are keyed by the
        // same status tags.
        yield return IE_PreLoadCustomFXObjects(GetSpecialConditionIntroPaths(), _statusIntroFXTransforms);
    }
    
    // NOTE - Reusable code
	//        Allows you to preload all FX from your IEnumerable that pairs a name string with the path for the fx on a card asset bundle.
	private IEnumerator IE_PreLoadCustomFXObjects<TEnum>(IEnumerable<KeyValuePair<TEnum, string>> assetPathsByEnum, Dictionary<TEnum, Transform> cachedPrefabLookupTable, int poolAmount = 1) where TEnum : Enum
	{
		// Loads each path in turn, waiting on the shared flag after each one, since a second
		// LoadFX before the first finishes would reuse the same slot.
		foreach (KeyValuePair<TEnum, string> fxInfo in assetPathsByEnum)
		{
			LoadFX(fxInfo.Value);

			while (_loadingFXItem)
			{
				yield return null;
			}

			// Failed loads are skipped, so a missing key in the lookup table means the asset could
			// not be found. Add throws if the table already holds that key.
			if (_loadedFXTransform)
			{
				cachedPrefabLookupTable.Add(fxInfo.Key, _loadedFXTransform);
                CreatePrefabPools(_FXPool, cachedPrefabLookupTable[fxInfo.Key], poolAmount, false, false, false);
			}
		}
	}

	// Authored FX list
	private IEnumerator IE_PreLoadCustomAuthoredFXList()
    {
        // The list bundle id is fixed; its text asset is parsed below only if one was found.
        LoadAuthoredFXList("authoredfxjson");
        while (_loadingFXItem)
        {
            yield return null;
        }

        if (_authoredFXTextAsset)
        {
            // Expects JSON of the form {"strings": [...]}.
            var authoredFXData = JsonConvert.DeserializeObject<JSONStringArray>( _authoredFXTextAsset.text );
            foreach (var icard in authoredFXData.strings)
            {
                // Keeps the first two '_' tokens of each entry, e.g. "abc_12_anything" becomes
                // "abc_12". Entries with no '_' are dropped.
                string[] stringarray = icard.Split('_');

                if (stringarray.Length > 1)
                {
                    _customAuthoredFXList.Add(stringarray[0] + "_" + stringarray[1]);
                }
            }
        }
    }

    private IEnumerator IE_PreLoadCustomAuthoredFXObjects()
    {
        foreach (string id in _customAuthoredFXList)
        {
            // Each authored effect lives in its own bundle named after the id plus "_fx".
            LoadAuthoredFXAsset(id + "_fx");
            while (_loadingFXItem)
            {
                yield return null;
            }

            // Stores the slot even if the load failed, and Add throws if the list held the same id
            // twice.
            _customAuthoredFXDictionaryList.Add(id, _loadedFXTransform);
            CreatePrefabPools(_FXPool, _customAuthoredFXDictionaryList[id], 1, false, false, false);
        }
    }
    //***************************************************************************//
    private void CreatePrefabPools(SpawnPool pool, Transform pb, int pAmount, bool cDespawned, bool lInstances, bool lFifo)
    {
        PrefabPool prefabPool = new PrefabPool(pb);
        prefabPool.preloadAmount = pAmount;
        prefabPool.cullDespawned = cDespawned;
        prefabPool.limitInstances = lInstances;
        prefabPool.limitFIFO = lFifo;
        // Timed preload is enabled only when there is something to preload, and preloadFrames is
        // at least 1, e.g. 16 instances gives 16 frames and 0 instances gives 1.
        prefabPool.preloadTime = pAmount > 0;
        prefabPool.preloadFrames = Mathf.Max(pAmount, 1);
        pool.CreatePrefabPool(prefabPool);
    }

    public void SpawnAttackFXEvent(Card3D attackingCard, float delay, float duration, float curveHeight, FXCurveType curveType, FXBoardType boardType, List<Card3DAttackInfo> attackCardInfo, FXEventMovementType movementType = FXEventMovementType.Melee, Action onAttackFxComplete = null)
    {

        // Authored cards skip the standard per-target impact effects. The attacker and targets are
        // cached so later SpawnAuthoredAttackFXEvent and ProcessBoardEffects calls can use them
        // until the five-second clear.
        if (IsCustomAuthoredCard(attackingCard))
        {
            _currentAttackingCard = attackingCard;
            foreach (var cardInfo in attackCardInfo)
                _currentCachedCardInfo.Add(cardInfo);
            LoadAuthoredAttackFXEvent(attackingCard, onAttackFxComplete);
            return;
        }

        // Each target gets its own effect chosen from its damage and view mode, launched from the
        // attacker's position; targets with no matching prefab are skipped.
        for (int i = 0; i < attackCardInfo.Count; i++)
        {
            Transform attackFXTransform = GetAttackEffect(attackingCard, attackCardInfo[i]._card, attackCardInfo[i]._attackAmount);

            if (attackFXTransform)
            {
                Vector3 spawnerPosition = attackingCard.transform.position;
                _board3dViewController.AttackFX.CreateFXEvent(attackFXTransform, delay, duration, curveHeight, curveType, boardType, attackCardInfo[i]._card.transform.position, spawnerPosition, movementType, attackCardInfo[i]._card.transform, attackCardInfo[i], onAttackFxComplete);
            }
        }
    }
    /// <summary>
    /// Heal effects start at the world origin and pick the full-size or condensed heal prefab for
    /// each target's view mode.
    /// </summary>
    public void SpawnHealFXEvent(float delay, float duration, float curveHeight, FXCurveType curveType, FXBoardType boardType, List<Card3DAttackInfo> attackCardInfo, FXEventMovementType movementType = FXEventMovementType.Melee, Action onHealFxComplete = null)
    {
        for (int i = 0; i < attackCardInfo.Count; i++)
        {
            Transform healFXTransform = GetHealEffect(attackCardInfo[i]._card.view.cardViewMode);
            if (healFXTransform)
            {
                Vector3 spawnerPosition = Vector3.zero;
                _board3dViewController.AttackFX.CreateFXEvent(healFXTransform, delay, duration, curveHeight, curveType, boardType, attackCardInfo[i]._card.transform.position, spawnerPosition, movementType, attackCardInfo[i]._card.transform, attackCardInfo[i], onHealFxComplete);
            }
        }
    }

    public void SpawnAttackFXEvent(string attackID,
								   float delay, 
								   float duration, 
								   float curveHeight, 
								   FXCurveType curveType, 
								   FXBoardType boardType, 
								   List<Card3DAttackInfo> attackCardInfo, 
								   FXEventMovementType movementType = FXEventMovementType.Melee)
    {
		// Looks up the prefab once and reuses it for every target, with no completion callback.
		Transform attackFXTransform = GetAttackEffect(attackID);

        if (attackFXTransform)
        {
            Vector3 spawnerPosition = Vector3.zero;

            for (int i = 0; i < attackCardInfo.Count; i++)
            {
                _board3dViewController.AttackFX.CreateFXEvent(attackFXTransform, delay, duration, curveHeight, curveType, boardType, attackCardInfo[i]._card.transform.position, spawnerPosition, movementType, attackCardInfo[i]._card.transform, attackCardInfo[i], null);
            }
        }

        return;
    }

    // Dynamically Loaded FX
    public void SpawnAuthoredAttackFXEvent(string id)
    {
        // With a tracked attacker, an effect already preloaded is reused; otherwise LoadFX starts
        // loading it and IE_SpawnAuthoredAttackFXEvent waits for the flag.
        if (_currentAttackingCard != null)
        {
            if (!DoesAttackEffectExist(id))
            {
                LoadFX(id);
            }
            else
            {
                _loadedFXTransform = GetAttackEffectFromID(id);
            }
        }
        else
        {
            // With no tracked attacker the targets come from the authoring controller, and a
            // five-second timer clears the cached targets afterwards.
            if (_authoringController != null)
            {
                foreach (var cardInfo in _authoringController.GetAttackCardList())
                    _currentCachedCardInfo.Add(cardInfo);
            }

            _loadedFXTransform = GetAttackEffect(id);
            StartCoroutine(IE_ClearAuthoredAttackFXEvent());
        }

        StartCoroutine(IE_SpawnAuthoredAttackFXEvent(id));
    }

    private IEnumerator IE_SpawnAuthoredAttackFXEvent(string id)
    {
        // Returns at once when no load is in progress; otherwise it waits until the slot holds the
        // loaded prefab.
        while (_loadingFXItem)
        {
            yield return null;
        }

        Transform attackFXTransform = _loadedFXTransform;

        // Effects start at the origin unless an attacking card is still tracked.
        Vector3 spawnerPosition = Vector3.zero;
        if (_currentAttackingCard != null)
        {
            spawnerPosition = _currentAttackingCard.transform.position;
        }

        for (int i = 0; i < _currentCachedCardInfo.Count; i++)
        {
            // Authored spawns use fixed timing: no delay, 4 seconds, curve height 5, linear curve
            // on the main board.
            _board3dViewController.AttackFX.CreateFXEvent(attackFXTransform, 0f, 4f, 5f, FXCurveType.Linear, FXBoardType.Main, _currentCachedCardInfo[i]._card.transform.position, spawnerPosition, FXEventMovementType.Melee, _currentCachedCardInfo[i]._card.transform, _currentCachedCardInfo[i], null);
        }
    }

    private void LoadAuthoredAttackFXEvent(Card3D authoredAttackingCard, Action onFxComplete)
    {
        // SPAWN AND DESPAWN
        onFxComplete?.Invoke();

        // cardSourceID must be a preloaded authored id, or the indexer throws
        // KeyNotFoundException.
        _currentActiveAuthoredObject = Spawn(_customAuthoredFXDictionaryList[authoredAttackingCard.cardSourceID]);
        if (_currentActiveAuthoredObject)
        {
            // Adds the events controller only if the prefab instance lacks one, so a pooled
            // instance that is reused is not given a duplicate component.
            if (!_currentActiveAuthoredObject.gameObject.GetComponent<CustomFXEventsController>())
            {
                _currentActiveAuthoredObject.gameObject.AddComponent<CustomFXEventsController>();
            }
        }
        StartCoroutine(IE_DespawnAuthoredAttackFXEvent());
    }

    public void LoadAuthoredAttackFXEvent(string authoredID, List<Card3DAttackInfo> attackCardInfo)
    {
        // Targets are appended to the shared cache, which IE_DespawnAuthoredAttackFXEvent clears
        // five seconds later.
        foreach (var cardInfo in attackCardInfo)
            _currentCachedCardInfo.Add(cardInfo);

        _currentActiveAuthoredObject = Spawn(_customAuthoredFXDictionaryList[authoredID]);
        if (_currentActiveAuthoredObject)
        {
            if (!_currentActiveAuthoredObject.gameObject.GetComponent<CustomFXEventsController>())
            {
                _currentActiveAuthoredObject.gameObject.AddComponent<CustomFXEventsController>();
            }
        }
        StartCoroutine(IE_DespawnAuthoredAttackFXEvent());
    }

    private IEnumerator IE_DespawnAuthoredAttackFXEvent()
    {
        // After five seconds this clears the tracked attacker and cached targets, then returns the
        // current authored object to the pool under this manager.
        yield return new WaitForSeconds(5.0f);
        _currentAttackingCard = null;
        _currentCachedCardInfo.Clear();
        Despawn(_currentActiveAuthoredObject, this.transform);
    }

    public FXParticleSystem SpawnAttackResponseFX(MatchLogic.ActionVFX attackResponseType, Card3D targetCard, Action onFXComplete)
    {
        // Any view mode other than BIG uses the condensed response prefabs.
        bool condensed = targetCard.view.cardViewMode != CardViewMode.BIG;
        FXParticleSystem prefabToSpawn = GetAttackResponsePrefab(attackResponseType, condensed);
        // Parented to the target card with local position, scale and rotation reset, so the effect
        // sits on the card whatever state the pooled instance was left in.
        var instance = Spawn(prefabToSpawn.transform, targetCard.transform);
        instance.localPosition = Vector3.zero;
        instance.localScale = Vector3.one;
        instance.localRotation = Quaternion.identity;
        GameObject slashGameObject = instance.gameObject;
        slashGameObject.SetActive(true);

        FXParticleSystem result = slashGameObject.GetComponent<FXParticleSystem>();
        // Appending to the caller's delegate runs the caller's callback before the despawn; with a
        // null callback the despawn is the only action.
        onFXComplete += LANNOLIX.Commands.Command.Obtain(this, result, (self, fxInstance) => self.DespawnAttackResponseFX(fxInstance)).Execute;
        result.SetSystemCompleteCallback(onFXComplete);
        return result;
    }

    private void DespawnAttackResponseFX(FXParticleSystem particleSystem)
    {
        // Clean-up runs before the instance goes back to the pool, which reparents it under this
        // manager.
        particleSystem.CleanupOnRepool();
        Despawn(particleSystem.transform, this.transform);
    }

    private IEnumerator IE_ClearAuthoredAttackFXEvent()
    {
        // Five-second clear for the no-attacker path; unlike the despawn version it leaves the
        // active authored object alone.
        yield return new WaitForSeconds(5.0f);
        _currentAttackingCard = null;
        _currentCachedCardInfo.Clear();
    }

    //*************************************************************************************//
    // Board Specific FX
    //*************************************************************************************//    
    public void SpawnBoardFXEvent(Transform fxObject, float delay, float duration, float curveHeight, FXCurveType curveType, FXBoardType boardType, List<Vector3> positionList, Vector3 spawnerPosition, FXEventMovementType movementType = FXEventMovementType.Melee)
    {
        // One board FX event per position, all sharing the same spawner position and timing.
        for (int i = 0; i < positionList.Count; i++)
        {
            _board3dViewController.BoardFX.CreateFXEvent(fxObject, delay, duration, curveHeight, curveType, boardType, positionList[i], spawnerPosition, movementType);
        }
    }

    public void SpawnHexFXEvent(HexFXType hType, Vector3 spawnPos, Card3D card, Card3D attackingCard = null, bool useBench = false, bool usePlayerBench = false)
    {
		// The main hex plane is used unless useBench is set, in which case usePlayerBench picks
		// the player or opponent bench.
		FXBoardHexRenderType hexPlane = FXBoardHexRenderType.JumboTron;
        if (useBench)
        {
            if (usePlayerBench)
            {
                hexPlane = FXBoardHexRenderType.BenchPlayer;
            }
            else
            {
                hexPlane = FXBoardHexRenderType.BenchOpponent;
            }
        }

		try
		{
			Vector3 offsetSpawnPos = spawnPos;
            if (card != null)
            {
				// When a card is given, the board controller maps its world position to a spawn
				// point and spawnPos is ignored.
				offsetSpawnPos = _board3dViewController.GetBoardPositionForFXSpawnFromCard(card.transform.position);
            }
	
			// Spawn returns null if the hex prefab was not loaded, and then no color or anchoring
			// is applied.
			Transform fxObject = Spawn(GetHexEffect(hType), offsetSpawnPos, Quaternion.identity);
			if (fxObject)
			{
				_board3dViewController.SetHexColorScheme(hexPlane, GetHexColor(hType));
				_board3dViewController.AnchorHexFX(fxObject.transform, useBench, usePlayerBench);

				HexController hController = fxObject.GetComponent<HexController>();
				if (hController)
				{
					hController.Activate(card);
				}
			}
		}
		catch (Exception)
		{
			throw;
		}
	}

    public Transform SpawnEvolveFXEvent(float duration, Transform localParent, CardViewMode viewMode)
    {
        // Parented under localParent and handed a timer that despawns it after duration; returns
        // null if no evolve prefab exists for the view mode.
        Transform evolveTransform = Spawn(GetEvolutionEffect(viewMode));
        if(evolveTransform)
        {
            _CoreUtils.ParentAndClear(localParent, evolveTransform);
            SpawnTimedDespawnEvent(duration, evolveTransform);
        }

        return evolveTransform;
    }

    public void SpawnStatusApplicationFXEvent(StatusApplicationType sType, float duration, Transform localParent)
    {
        Transform statusTransform = Spawn(GetStatusApplicationEffect(sType));
        if(statusTransform)
        {
            _CoreUtils.ParentAndClear(localParent, statusTransform);
            SpawnTimedDespawnEvent(duration, statusTransform);
        }
    }

    public void SpawnTimedDespawnEvent(float duration, Transform eventObject)
    {
        // Reuses a timer already on the pooled instance, so repeated spawns do not stack
        // TimedFXDespawn components.
        TimedFXDespawn timedFX = eventObject.GetComponent<TimedFXDespawn>();
        if(timedFX)
        {
            timedFX.Activate(duration);
        }
        else
        {
            TimedFXDespawn timer = eventObject.gameObject.AddComponent<TimedFXDespawn>();
            if(timer)
            {
                timer.Activate(duration);
            }
        }
    }

    public Transform SpawnKnockoutFX(KnockoutEffectType koType)
    {
        Transform koBurstGlow = GetKnockoutEffectPrefab(koType);
        if(!koBurstGlow)
            return null;

        return Spawn(koBurstGlow);
    }

    public void DespawnKnockoutFX(Transform t) {
        if (!t) {
            return;
        }
        // Knockout effects are returned under the pool's own transform.
        Despawn(t, _FXPool.transform);
    }

    public void DeSpawnAttackFXEvent(FXEvent evt)
    {
        _board3dViewController.AttackFX.RemoveFXEvent(evt);
    }
    
    public void DeSpawnBoardFXEvent(FXEvent evt)
    {
        _board3dViewController.BoardFX.RemoveFXEvent(evt);
    }

    [SerializeField]
    private CardParticleGraphicLoader deckEffectPrefab;
    
    public CardParticleGraphicLoader SpawnDeckEffect()
    {
        // Creates a plain instance outside the pool, so it is not tracked or despawned by this
        // manager.
        return Instantiate(deckEffectPrefab);
    }
    
    //*************************************************************************************//
    // General FX
    //*************************************************************************************//	
    public void Despawn(Transform fxToDespawn)
    {
        Despawn(fxToDespawn, _FXPool.transform);
    }

    public void Despawn(Transform fxToDespawn, Transform despawnParent)
    {
        // A missing pool or transform makes this a no-op.
        if (!_FXPool || !fxToDespawn) {
            return;
        }
        _FXPool.Despawn(fxToDespawn, despawnParent);
    }

    public Transform Spawn(Transform fxToSpawn)
    {
        return Spawn(fxToSpawn, Vector3.zero, Quaternion.identity);
    }

    public Transform Spawn(Transform fxToSpawn, Vector3 pos, Quaternion rot)
    {
        // Returns null if either the pool or the prefab is missing.
        if (!_FXPool || !fxToSpawn) {
            return null;
        }
        return _FXPool.Spawn(fxToSpawn, pos, rot);
    }

    public Transform Spawn(Transform fxToSpawn, Transform spawnParent)
    {
        // The parented overload also returns null without a parent.
        if (!_FXPool || !fxToSpawn || !spawnParent) {
            return null;
        }
        return _FXPool.Spawn(fxToSpawn, spawnParent);
    }


    //*************************************************************************************//
    // Other Methods
    //*************************************************************************************//
    public void ProcessBoardEffects(Card3D card, bool localPlayer)
    {
        _board3dViewController.ProcessBoardEffects(card, localPlayer);
    }

    public void ProcessBoardEffects(CustomBoardFXType bType, bool localPlayer)
    {
        // Setup plays at any time. Other board events play only after both the opponent and the
        // player have had a first turn.
        if (bType == CustomBoardFXType.Setup)
        {
            _board3dViewController.PlayCenterBoardEffect(bType, localPlayer);
            return;
        }

        if (!_hasOpponentFirstTurnPlayed || !_hasPlayerFirstTurnPlayed)
        {
            return;
        }

        _board3dViewController.PlayCenterBoardEffect(bType, localPlayer);
    }

    public void ProcessBoardEffects(bool localPlayer, string boardID)
    {
        // While an authored attacker is tracked, its card drives the board effect; otherwise the
        // board id does.
        if (_currentAttackingCard == null)
        {
            _board3dViewController.ProcessBoardEffects(boardID, localPlayer);
        }
        else
        {
            _board3dViewController.ProcessBoardEffects(_currentAttackingCard, localPlayer);
        }
    }

    public void ProcessKoEffect(Card3D card)
    {
        _board3dViewController.PlayKoBoardEffect(card);
    }

    public List<string> GetAuthoredFXList()
    {
        // Returns the live list rather than a copy, so changes by a caller affect
        // IsCustomAuthoredCard.
        return _customAuthoredFXList;
    }

    public Dictionary<EnergyType, Dictionary<AttackSizeType, string>> GetAttackFXDictionary()
    {
        return _customAttackFXDictionaryList;
    }

    public Dictionary<EnergyType, string> GetBoardFXDictionary()
    {
        return _boardFXAssetPathsByEnergyType;
    }

	private string GetEnergyTypeName(EnergyType energyType)
	{
        // The enum name is used as-is in asset names and lower-cased in bundle names, e.g. Fire
        // gives "board_fire/RenderTexture_Fire".
        if (energyType == EnergyType.Dark)
        {
            return "Dark";
        }

        return energyType.ToString();
	}

    private Color GetHexColor(HexFXType fxType)
    {
        Color hexColor;
        if (_hexColorDictList.TryGetValue(fxType, out hexColor))
        {
            return hexColor;
        }

        return Color.gray;
    }

	public AttackSizeType GetAttackVariationFromDamage(int damage)
	{
		// Thresholds: 49 gives Small, 50 and 150 give Medium, 151 gives Large.
		if (damage > 150)
		{
			return AttackSizeType.Large;
		}
		else if (damage >= 50)
		{
			return AttackSizeType.Medium;
		}
		else
		{
			return AttackSizeType.Small;
		}
	}

	/// <summary>
	/// Exact match against stored asset names, not full "bundle/asset" paths.
	/// </summary>
	private bool DoesAttackEffectExist(string id)
	{
		foreach (var eType in _attackFXIDs)
		{
			foreach (var sizeAndID in eType.Value)
			{
				if (sizeAndID.Value == id)
                {
                    return true;
                }
			}
		}

		return false;
	}

    public EnergyType GetBoardAttackEnergyType(string boardID)
    {
		// Returns the first energy type whose board path contains boardID, falling back to
		// Lightning when none does.
		foreach( var eType in _boardFXAssetPathsByEnergyType)
		{
            if (eType.Value.Contains(boardID))
            {
                return eType.Key;
            }
		}

        return EnergyType.Lightning;
    }

    public bool IsCustomAuthoredCard(Card3D card)
    {
        // Matches the card's source id against the authored list, which holds "first_second" ids
        // built from the JSON entries.
        return _customAuthoredFXList.Contains(card.cardSourceID);
    }

    public string GetEvolutionEffectPath()
    {
        return "Effects/Cards/VFX_Evolution";
    }
}
