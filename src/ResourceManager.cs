/*
 * Loads and holds the shared visual resources: object pools, texture atlases, energy-type icons
 * and card-back sleeve materials. Unity runs Start as a coroutine. It chooses the
 * orientation-specific prefab, builds the atlas manager and the card info helper, and starts icon
 * loading. It then creates the atlases and the pools, and after staggered waits initialises the
 * three ResourceItem fields. Atlas sprite registration and icon loading run as separate coroutines
 * that Start does not wait for. Their results go into dictionaries that the lookup methods index
 * directly, so those lookups need loading to have finished. Sleeve materials are created lazily on
 * first access and are textured by PreloadSleeves.
 */
using PathologicalGames;
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.CardShaders;
using LANNOLIX.GameSettings;
using UnityEngine;
using UnityEngine.UI;

public class ResourceManager : ManagerSingleton<ResourceManager>
{
    // Defaults
    public Texture2D _defaultItemTexture;
    public Sprite _defaultItemSprite;

    // Set prefab
    public Transform _cardPrefab;
    public Transform _cardBasicPrefab;
    public Transform _cardUIPrefab;
    public Transform _innerCardPrefab;
    public Transform _energyPrefab;
    public Transform _toolPrefab;
    public Transform _damageFXCounterPrefab;
    public Transform _textItemCounterPrefab;
    /// <summary>
    /// Start overwrites this from one of the two fields below through
    /// AssignItemReferencesForOrientation, so any Inspector value is replaced. The
    /// ItemCustomization pool is built from whatever it holds at that moment.
    /// </summary>
    [HideInInspector]
    public CustomizationItem _itemCustomizationPrefab; //needs to be hidden since this is used to assign the Orientation specific customizationprefab
    public CustomizationItem _itemPortraitCustomizationPrefab;
    public CustomizationItem _itemLandscapeCustomizationPrefab;
    /// <summary>
    /// SetupManagedPrefabPools uses only one of this and the landscape variant below, chosen by
    /// GameManager.IsLandscapeAspectRatio when the pools are built.
    /// </summary>
    public Transform _textCustomizationPrefab;
    public Transform _textLandscapeCustomizationPrefab;
    /// <summary>
    /// Each element gets its own prefab pool inside the single Badges pool, and each preloads 15
    /// instances.
    /// </summary>
    public Transform[] _badgesPrefab;
    public Transform _battleIntroLighting;
    public Transform _battleOutroLighting;
    public Transform _profileLighting;
    public Transform _cutsceneLighting;
    public Transform _resultsLighting;
    public Transform _matchLighting;
    public Transform _cardHighlightBigFullPrefab;
    public Transform _cardHighlightSmallFullPrefab;
    
    /// <summary>
    /// Backing fields for the four lazy sleeve properties further down. They stay null until a
    /// property is first read.
    /// </summary>
    private Material _localPlayerSleeveMaterial;
    private Material _localPlayerCondensedSleeveMaterial;
    private Material _opponentPlayerSleeveMaterial;
    private Material _opponentPlayerCondensedSleeveMaterial;

    //PSPs
    public ResourceItem shopLayoutResources;
    public ResourceItem shopProductResources;
    public ResourceItem offeringRatesResources;
    public ModelUiMeshPool uiMeshPool;

    //Energy Icons
    public Dictionary<string, Texture2D> _energyIconMasterList = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Maps a type to its low-resolution key in the master list, for example Fire to "Fire_sm". An
    /// entry is added only when that low-resolution load succeeds.
    /// </summary>
    public Dictionary<EnergyType, string> _energyIconStandardReferenceList = new Dictionary<EnergyType, string>();
    public Dictionary<EnergyType, Texture2D> _energyIconsFullDictList = new Dictionary<EnergyType, Texture2D>();
    /// <summary>
    /// Holds the gray "_sm_empty" textures. It is keyed by type only, and these textures never
    /// enter the master list.
    /// </summary>
    public Dictionary<EnergyType, Texture2D> _energyIconsEmptyDictList = new Dictionary<EnergyType, Texture2D>();

    //Card Data Assets
    public Texture2D CardBack;
    public Material CardBackMaterial;

    //Atlases
    public static readonly string FullArtBackgroundAtlasName = "FullArtBackground";
    public static readonly string StandardArtBackgroundAtlasName = "StandardArtBackground";
    public static readonly string OuterBorderAtlasName = "OuterBorder";
    public AtlasManager.TextureAtlasManager _AtlasManager { get; private set; }
    /// <summary>
    /// Passed with every sprite that IE_AddSpritesToAtlas registers, so it applies to all four
    /// atlases.
    /// </summary>
    public ResourceLoadType _resourceLoadType = ResourceLoadType.Resources;
    
    //Stages
    public Dictionary<CardStage, string> _stageSpriteNamesTypeDictionary = new Dictionary<CardStage, string>();

    //Card Database
    [HideInInspector]
    public CardInfoHelper _cardInfoHelper;

    //Pools
    public SpawnPool _PlayerCardPool { get; private set; }          //Generic card pool
    public SpawnPool _OpponentCardPool { get; private set; }        //Used for opponent cards
    public SpawnPool _InnerCardPool { get; private set; }           //This is for things like from previous evolutions and daldedor tools
    public SpawnPool _EnergyPool { get; private set; }
    /// <summary>
    /// This pool uses the same _energyPrefab as _EnergyPool but preloads only 5 instances.
    /// </summary>
    public SpawnPool _EnergyCachedPlusPool { get; private set; }    //Ran into some efficiency issues so created a new atlas with pre-rendered plus textures. This dictates the pool for the precached versions of this
    public SpawnPool _ToolPool { get; private set; }
    public SpawnPool _CardHighlightPool { get; private set; }       //Used for fading highlight before pressing checkmark to attach cards    
    public SpawnPool _TextObjectPool { get; private set; }          //Used for animated FX
    public SpawnPool _TimelineFXPool { get; private set; }          //Used for animated FX
    public SpawnPool _CardBasicPool { get; private set; }           //This is the new card art
    public SpawnPool _CardUIPool { get; private set; }              //This is the new card art (UI)
    public SpawnPool _CustomizationPool { get; private set; }
    public SpawnPool _AvatarLightingPool { get; private set; }
    public SpawnPool _TextCustomizationPool { get; private set; }
    public SpawnPool _AvatarPool { get; private set; }
    public SpawnPool _BadgesPool { get; private set; }
    public SpawnPool _shopProductLayoutPool { get; private set; }


    /// <summary>
    /// The lazy getters rely on UnityEngine.Object's bool conversion, so a destroyed material is
    /// also replaced. If CreateNewCardBackMaterial returns null, each later read tries again. Each
    /// of the four properties owns a separate material, so a texture set on the local sleeve does
    /// not change the opponent's.
    /// </summary>
    public Material LocalPlayerSleeve { get { return _localPlayerSleeveMaterial ? _localPlayerSleeveMaterial : _localPlayerSleeveMaterial = CreateNewCardBackMaterial(); } }
    public Material OpponentPlayerSleeve { get { return _opponentPlayerSleeveMaterial ? _opponentPlayerSleeveMaterial : _opponentPlayerSleeveMaterial = CreateNewCardBackMaterial(); } }
    public Material LocalPlayerCondensedSleeve { get { return _localPlayerCondensedSleeveMaterial ? _localPlayerCondensedSleeveMaterial : _localPlayerCondensedSleeveMaterial = CreateNewCardBackMaterial(); } }
    public Material OpponentPlayerCondensedSleeve { get { return _opponentPlayerCondensedSleeveMaterial ? _opponentPlayerCondensedSleeveMaterial : _opponentPlayerCondensedSleeveMaterial = CreateNewCardBackMaterial(); } }

    /// <summary>
    /// Builds a new one-element list on every read, naming AssetBundleSetup as the type this
    /// manager depends on.
    /// </summary>
    public override List<Type> Dependencies
    {
        get
        {
            return new List<Type>() {
                typeof(AssetBundleSetup),
            };
        }
    }

    /// <summary>
    /// The order is needed for these reasons. SetupManagedPrefabPools dereferences
    /// _itemCustomizationPrefab.transform, so the orientation pick must run first.
    /// SetupManagedAtlases calls _AtlasManager, so the manager must exist before it. The icon
    /// coroutine and the atlas sprite coroutines are only started here and keep running after Start
    /// ends.
    /// </summary>
    protected System.Collections.IEnumerator Start()
    {
        /// CRITICAL ORDER DEPENDENCY
        /// AssignItemReferencesForOrientation <<< _AtlasManager <<< SetupManagedPrefabPools <<< SetupManagedAtlases

        //Discover the aspect ratio and assign the appropriate references
        AssignItemReferencesForOrientation();

        //Initializes new atlas system
        _AtlasManager = new AtlasManager.TextureAtlasManager();

        // Initialize Card Database Info
        _cardInfoHelper = ScriptableObject.CreateInstance<CardInfoHelper>();
        // Initialize is called straight after CreateInstance, before anything else can reach the
        // helper through _cardInfoHelper.
        _cardInfoHelper.Initialize();

        //Initializes Energy Icon and loads it in.
        StartCoroutine(IE_InitialLoadEnergyIcons());

        //Sets up managed atlases
        SetupManagedAtlases();

        //Sets up managed pool structures
        SetupManagedPrefabPools();

        // The waits add up: shop layout starts about 1 s after Start, shop products at 1.5 s and
        // offering rates at 2 s. Nothing here waits for icons or atlas sprites, so these Init
        // calls may run before those loads finish.
        yield return new WaitForSeconds(1);
        shopLayoutResources.Init();

        yield return new WaitForSeconds(0.5f);
        shopProductResources.Init();

        yield return new WaitForSeconds(0.5f);
        offeringRatesResources.Init();

    }

    

    /// <summary>
    /// Setup Pools Based on Existing Spawn Pools and create defaults
    /// </summary>
    private void SetupManagedPrefabPools()
    {
        //Energy
        _EnergyPool = SetupNewPool("Energy", _energyPrefab, 20);
        // Tool preloads 4 instances, PlayerCard 120, InnerCard 18 and CardUI 50. Most of the
        // others preload 20.
        _EnergyCachedPlusPool = SetupNewPool("EnergyCachedPlus", _energyPrefab, 5);
        
        //Tool
        _ToolPool = SetupNewPool("Tool", _toolPrefab, 4 );

        //Generic Card Pool
        _PlayerCardPool = SetupNewPool("PlayerCard", _cardPrefab, 120);
        _InnerCardPool = SetupNewPool("InnerCard", _innerCardPrefab, 18);
        // The array overload gives each of the two highlight prefabs its own prefab pool, so 20 of
        // each are preloaded, 40 in all.
        _CardHighlightPool = SetupNewPool("Highlight", new Transform[] { _cardHighlightBigFullPrefab, _cardHighlightSmallFullPrefab }, 20);
        _TextObjectPool = SetupNewPool("TextObjects", _textItemCounterPrefab, 20);
        // This pool has no prefab pool, so nothing is preloaded. The same applies to
        // AvatarLighting below.
        _TimelineFXPool = SetupNewPool("TimelineFX");
        // This throws if the prefab chosen by AssignItemReferencesForOrientation is unassigned.
        _CustomizationPool = SetupNewPool("ItemCustomization", _itemCustomizationPrefab.transform, 20);
        _CardBasicPool = SetupNewPool("CardBasic", _cardBasicPrefab, 20);
        _CardUIPool = SetupNewPool("CardUI", _cardUIPrefab, 50);
               
        //Avatar Customization prefabs        
        _AvatarPool = PoolManager.Pools.Create("Avatar");
        if (_AvatarPool)
        {
            // Puts the pool's object on the "Avatar" layer, and matchPoolLayer keeps spawned
            // instances on that layer too.
            _AvatarPool.gameObject.SetLayerOnAll(LayerMask.NameToLayer("Avatar"));
            _AvatarPool.matchPoolLayer = true;
            _AvatarPool.dontDestroyOnLoad = true;
        }
        _AvatarLightingPool = SetupNewPool("AvatarLighting");
        _TextCustomizationPool = SetupNewPool("TextCustomization", GameManager.IsLandscapeAspectRatio() ? _textLandscapeCustomizationPrefab : _textCustomizationPrefab, 30);
        _BadgesPool = SetupNewPool("Badges", _badgesPrefab, 15);
    }

    private void SetupManagedAtlases()
    {
        //Create atlases - Energy
        _AtlasManager.CreateAtlas("Energy", new Vector2(512f, 512f), TextureFormat.RGBA32, new Vector2(64, 64), new Vector2(64, 64), 16);

        //Create atlases - Condensed Cards
        Vector2 atlasNormalSize = new Vector2(1024, 1024);
        // Each of the three condensed atlases is 1024x1024 in 256x256 cells, a 4x4 grid of 16
        // cells. They load from the resource paths given and later register 13, 8 and 11 stored
        // sprites respectively.
        Vector2 atlasCellSize = new Vector2(256, 256);
        _AtlasManager.CreateAtlas(ResourceManager.StandardArtBackgroundAtlasName, atlasNormalSize, atlasCellSize, atlasCellSize, "Condensed/Background/background_atlas", 16);
        _AtlasManager.CreateAtlas(ResourceManager.OuterBorderAtlasName, atlasNormalSize, atlasCellSize, atlasCellSize, "Condensed/OuterBorder/outerborder_atlas", 16);
        _AtlasManager.CreateAtlas(ResourceManager.FullArtBackgroundAtlasName, atlasNormalSize, atlasCellSize, atlasCellSize, "Condensed/Frame/frame_atlas", 16);

        //Store sprites inside atlases
        CreateSpritesForAtlases();
    }

    /// <summary>
    /// Creates a base pool with no prefab pools
    /// </summary>
    /// <param name="poolName">Name of the pool in PoolManager.Pools</param>
    /// <returns>SpawnPool</returns>
    private SpawnPool SetupNewPool(String poolName)
    {
        // Every pool built through any SetupNewPool overload survives scene loads. If Create
        // returns null, that null goes back to the caller.
        SpawnPool pool = PoolManager.Pools.Create(poolName);
        if (pool != null)
        {
            pool.dontDestroyOnLoad = true;
        }

        return pool;
    }

    /// <summary>
    /// Creates a base pool and configures the prefab pool
    /// </summary>
    /// <param name="poolName">Name of the pool in PoolManager.Pools</param>
    /// <param name="poolPrefab">The prefab used to configure the prefab</param>
    /// <param name="initalSpawnCount">The amount of spawns pre-cached on first creation</param>
    /// <returns></returns>
    private SpawnPool SetupNewPool(String poolName, Transform poolPrefab, int initalSpawnCount)
    {
        // A null prefab, tested with Unity's bool conversion, still yields a pool, just with no
        // prefab pool in it. For example, an unassigned _toolPrefab gives an empty Tool pool.
        SpawnPool pool = SetupNewPool(poolName);
        if (poolPrefab)
        {
            CreatePrefabPools(pool, poolPrefab, initalSpawnCount, false, false, false);
        }

        return pool;
    }

    /// <summary>
    /// Creates a base pool and configures a number of prefab pools
    /// This is useful if youre in a rush so you don't have to make a million pools or invoke some monstrous save/load file method
    /// </summary>
    /// <param name="poolName"></param>
    /// <param name="poolPrefabs"></param>
    /// <param name="initialSpawnCount"></param>
    /// <returns></returns>
    private SpawnPool SetupNewPool(String poolName, IEnumerable<Transform> poolPrefabs, int initialSpawnCount)
    {
        // Every prefab in the sequence gets its own prefab pool inside the one pool, each with the
        // same preload count.
        SpawnPool pool = SetupNewPool(poolName);
        foreach (Transform poolPrefab in poolPrefabs)
        {
            CreatePrefabPools(pool, poolPrefab, initialSpawnCount, false, false, false);
        }

        return pool;
    }

    /// <summary>
    /// Cycle through and assign prefab references for specific items that are orientation specific
    /// </summary>
    private void AssignItemReferencesForOrientation()
    {
        // Read once during Start. A later change of orientation does not reselect the prefab.
        bool isLandscape = GameManager.IsLandscapeAspectRatio();

        this._itemCustomizationPrefab = isLandscape ? this._itemLandscapeCustomizationPrefab : this._itemPortraitCustomizationPrefab;
    }

    private void CreateSpritesForAtlases()
    {
        // The four atlases fill at the same time, each coroutine waiting only for its own atlas.
        StartCoroutine(IE_CreateSpritesForAtlases("Energy", SpriteAtlasTypes.Energy));
        StartCoroutine(IE_CreateSpritesForAtlases(OuterBorderAtlasName, SpriteAtlasTypes.OuterBorder));
        StartCoroutine(IE_CreateSpritesForAtlases(StandardArtBackgroundAtlasName, SpriteAtlasTypes.CondensedCardStandardArtBackground));
        StartCoroutine(IE_CreateSpritesForAtlases(FullArtBackgroundAtlasName, SpriteAtlasTypes.CondensedCardFullArtBackground));
    }

    /// <summary>
    /// Polls once per frame until the named atlas reports ready, then hands off to
    /// IE_AddSpritesToAtlas.
    /// </summary>
    private System.Collections.IEnumerator IE_CreateSpritesForAtlases(string atlasName, SpriteAtlasTypes sat)
    {
        //Specifically allow the atlases to be made and loaded before we process sprites
        while (!_AtlasManager.storedAtlases[atlasName]._isAtlasReady) yield return null;

        // Started as a separate coroutine instead of yielded, so this one ends at once while
        // registration goes on.
        StartCoroutine(IE_AddSpritesToAtlas(sat));
    }

    /// <summary>
    /// Just Creates a prefab entry into a pool.
    /// </summary>
    /// <param name="pool"></param>
    /// <param name="pb"></param>
    /// <param name="pAmount"></param>
    /// <param name="cDespawned"></param>
    /// <param name="lInstances"></param>
    /// <param name="lFifo"></param>
    private void CreatePrefabPools(SpawnPool pool, Transform pb, int pAmount, bool cDespawned, bool lInstances, bool lFifo)
    {
        //Create prefab pool and populate parameters
        var prefabPool = new PrefabPool(pb)
        {
            preloadAmount = pAmount,
            cullDespawned = cDespawned,
            limitInstances = lInstances,
            limitFIFO = lFifo,
            preloadTime = pAmount > 0,
            preloadFrames = Mathf.Max(pAmount, 1)
        };

        //Add prefab pool to pool
        pool.CreatePrefabPool(prefabPool);
    }  

    /// <summary>
    /// For showing card stages
    /// </summary>
    /// <param name="stage"></param>
    /// <returns></returns>
    public bool HasStageSprite(CardStage stage)
    {
        //Returns true if the stage has a sprite;
        //Stages without sprites like TBD and Unspecified will return false
        if (stage == CardStage.Unspecified) return false;

        // Unspecified is rejected before the lookup, so it counts as having no sprite even if it
        // appears in the dictionary.
        return _stageSpriteNamesTypeDictionary.ContainsKey(stage);
    }

    public string GetStageSpriteName(CardStage cardStage)
    {
        // Return the name of the sprite associated with the specified CardStage
        if (_stageSpriteNamesTypeDictionary != null && _stageSpriteNamesTypeDictionary.ContainsKey(cardStage))
        {
            // An unknown stage, or a null dictionary, falls through to the empty name below
            // instead of throwing.
            return _stageSpriteNamesTypeDictionary[cardStage];
        }

        return "";
    }

    public System.Collections.IEnumerator IE_AddSpritesToAtlasInternal(string atlasName, String id, String path, ResourceLoadType lType)
    {
        // The last argument to AddSpriteToAtlas is always false from this method.
        _AtlasManager.AddSpriteToAtlas(atlasName, id, path, lType, false);

        //Ensures we start processing the next one after a wait - cheap fix for memory issue
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// The atlas already holds the pixels. This call only registers the named sprite's information
    /// and then yields a single frame.
    /// </summary>
    public System.Collections.IEnumerator IE_PopulateSpritesInformationFromPrebuiltAtlases(string atlasName, String id, ResourceLoadType lType)
    {
        _AtlasManager.AddStoredSpriteToAtlas(atlasName, id, lType);

        //don't need to wait since we're re-using previously assigned atlases
        yield return null;
    }

    private System.Collections.IEnumerator IE_AddSpritesToAtlas(SpriteAtlasTypes sat)
    {
        // Within each case, every registration is yielded in turn, so sprites are added one at a
        // time. Because each energy add waits 0.5 s, the 12 energy sprites take about 6 s in
        // total.
        switch (sat)
        {
            #region Energy
            case SpriteAtlasTypes.Energy:
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Dark", "Energy/Type/type_dark", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Dragon", "Energy/Type/type_dragon", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Fairy", "Energy/Type/type_fairy", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Fighting", "Energy/Type/type_fighting", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Fire", "Energy/Type/type_fire", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Grass", "Energy/Type/type_grass", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Lightning", "Energy/Type/type_lightning", this._resourceLoadType));
                // Colorless is registered under the id "Colorless" but loaded from the type_normal
                // path.
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Colorless", "Energy/Type/type_normal", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Psychic", "Energy/Type/type_psychic", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Metal", "Energy/Type/type_steel", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Water", "Energy/Type/type_water", this._resourceLoadType));
                yield return StartCoroutine(IE_AddSpritesToAtlasInternal("Energy", "Plus", "Energy/Type/type_plus", this._resourceLoadType));
                break;
            #endregion

            #region OuterBorder

            case SpriteAtlasTypes.OuterBorder:
                // Add sorted types
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.OuterBorderAtlasName, "DefaultYellow", this._resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.OuterBorderAtlasName, "GX", this._resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.OuterBorderAtlasName, "Prism", this._resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.OuterBorderAtlasName, "Stadium", this._resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.OuterBorderAtlasName, "VStar", this._resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.OuterBorderAtlasName, "V", this._resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.OuterBorderAtlasName, "ex_Lower", this._resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.OuterBorderAtlasName, "DefaultSilver", this._resourceLoadType));
                break;
            #endregion

            #region CondensedCards
            case SpriteAtlasTypes.CondensedCardStandardArtBackground:
                // Use localized variables and cache complex methods
                Func<EnergyType, string> NameForEnergy = CondensedCardConfig.BackgroundDefinition.GetStandardSpriteNameByEnergyType;
                Func<CardFormat, string> NameForFormat = CondensedCardConfig.BackgroundDefinition.GetStandardSpriteNameByFormat;

                // Add sorted types                
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Dark), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Dragon), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Fairy), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Fighting), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Fire), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Grass), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Lightning), _resourceLoadType));
                // This is the Trainer card format, not an energy type. Stadium is added below in
                // the same way.
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForFormat(CardFormat.Trainer), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Colorless), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Psychic), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Metal), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForEnergy(EnergyType.Water), _resourceLoadType));

                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.StandardArtBackgroundAtlasName, NameForFormat(CardFormat.Stadium), _resourceLoadType));

                break;
            case SpriteAtlasTypes.CondensedCardFullArtBackground:
                // Passing null means no extra properties. The VMax and Supporter entries add
                // arrays of modifiers to pick their variant sprites.
                Func<CardProperty, IEnumerable<CardProperty>, string> NameFor = CondensedCardConfig.BackgroundDefinition.GetFullArtSpriteNameByProperty;

                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.V, null), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.VMax, null), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.VMax, new CardProperty[] { CardProperty.RainbowHover }), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.VMax, new CardProperty[] { CardProperty.Radiant }), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.VMax, new CardProperty[] { CardProperty.Radiant, CardProperty.RainbowHover }), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.VStar, null), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.GX, null), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.Prism, null), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.Stadium, null), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.Supporter, null), _resourceLoadType));
                yield return StartCoroutine(IE_PopulateSpritesInformationFromPrebuiltAtlases(ResourceManager.FullArtBackgroundAtlasName, NameFor(CardProperty.Supporter, new CardProperty[] { CardProperty.Gold }), _resourceLoadType));
                break;
                #endregion


        }


    }
    
    /// <summary>
    /// The UV coordinates are cast to ints and used as a pixel offset into the atlas. One
    /// cell-sized block is copied to the destination's origin. For example, a 256x256 cell at
    /// (512,256) in a 1024 atlas fills (0,0)-(256,256) of ri.texture. Graphics.CopyTexture needs
    /// ri.texture to exist, be large enough, and have a compatible format.
    /// </summary>
    public void AssignTextureFromAtlasToUISingleSprite(string atlasName, string cellName, RawImage ri)
    {
        //Using the atlas to get a single piece of it to place in a UI
        Vector2 cellSize = this._AtlasManager.storedAtlases[atlasName].atlasCellSize;
        Vector2 cellRefCoords = this._AtlasManager.GetSpriteUVCoordinates(atlasName, cellName);
        Graphics.CopyTexture(this._AtlasManager.storedAtlases[atlasName].atlasTexture, 0, 0, (int)cellRefCoords.x, (int)cellRefCoords.y, (int)cellSize.x, (int)cellSize.y, ri.texture, 0, 0, 0, 0);
    }

    /// <summary>
    /// Copies the full atlas, so the destination texture must be at least as large as the atlas.
    /// </summary>
    public void AssignTextureFromAtlasToUI(string atlasName, string cellName, RawImage ri)
    {
        //Assigns the whole atlas to the UI element
        Graphics.CopyTexture(this._AtlasManager.storedAtlases[atlasName].atlasTexture, 0, 0, 0, 0,
            this._AtlasManager.storedAtlases[atlasName].atlasTexture.width, this._AtlasManager.storedAtlases[atlasName].atlasTexture.height,
            ri.texture, 0, 0, 0, 0);
    }

    /// <summary>
    /// Waits for the AssetBundleManager instance and loads the "energyicons_t" bundle if needed,
    /// keeping it alive. It then makes three passes over EnergyType, skipping Empty, followed by
    /// three loads for Plus. A failed load is skipped without an entry, and the direct-index
    /// lookups below then cannot find that key.
    /// </summary>
    public System.Collections.IEnumerator IE_InitialLoadEnergyIcons()
    {
        var assetName = "";
        while (!AssetBundleManager.instance) yield return null;

        string bundleName = "energyicons_t";
        if (!AssetBundleManager.instance.IsAssetBundleLoaded(bundleName))
        {
            yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams { bundleKey = bundleName, bundleName = bundleName, keepAlive = true });
        }

        //Active Colored Icons

        ////Active Colored Icons - Normal
        foreach (EnergyType eType in Enum.GetValues(typeof(EnergyType)).Cast<EnergyType>().Distinct())
        {
            if (eType != EnergyType.Empty)
            {
                // The key is the name from GetEnergyIconID, for example Prism gives "Rainbow".
                assetName = GetEnergyIconID(eType);
                var textureAssetReq = new AssetBundleManager.AssetRequest<Texture2D>()
                {
                    bundleName = bundleName,
                    assetName = assetName,
                };
                yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(textureAssetReq);

                //Thumbnails
                if (textureAssetReq.error == AssetBundleManager.ErrorType.None)
                {
                    this._energyIconMasterList.Add(assetName, textureAssetReq.asset);
                }
            }
        }

        ////Active Colored Icons - Low Res
        foreach (EnergyType etype in Enum.GetValues(typeof(EnergyType)).Cast<EnergyType>().Distinct())
        {
            if (etype != EnergyType.Empty)
            {
                // For example, Fire gives "Fire_sm". It is stored in the master list, and the type
                // also records that key in the standard reference list.
                assetName = GetEnergyIconID(etype) + "_sm";

                var textureAssetReq = new AssetBundleManager.AssetRequest<Texture2D>()
                {
                    bundleName = bundleName,
                    assetName = assetName,
                };
                yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(textureAssetReq);

                //Thumbnails
                if (textureAssetReq.error == AssetBundleManager.ErrorType.None)
                {
                    this._energyIconStandardReferenceList.Add(etype, assetName);
                    this._energyIconMasterList.Add(assetName, textureAssetReq.asset);
                }
            }
        }

        ////Inactive Gray Icons - Low Res
        foreach (EnergyType etype in Enum.GetValues(typeof(EnergyType)).Cast<EnergyType>().Distinct())
        {
            if (etype != EnergyType.Empty)
            {
                // For example, Fire gives "Fire_sm_empty". It goes only into the empty dictionary,
                // keyed by type.
                assetName = GetEnergyIconID(etype) + "_sm_empty";

                var textureAssetReq = new AssetBundleManager.AssetRequest<Texture2D>()
                {
                    bundleName = bundleName,
                    assetName = assetName,
                };
                yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(textureAssetReq);

                //Thumbnails
                if (textureAssetReq.error == AssetBundleManager.ErrorType.None)
                {
                    this._energyIconsEmptyDictList.Add(etype, textureAssetReq.asset);
                }
            }
        }

        //energy plus
        assetName = "Plus";
        var plusTextureAssetReq = new AssetBundleManager.AssetRequest<Texture2D>()
        {
            bundleName = bundleName,
            assetName = assetName,
        };
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(plusTextureAssetReq);

        //Thumbnails
        if (plusTextureAssetReq.error == AssetBundleManager.ErrorType.None)
        {
            this._energyIconMasterList.Add(assetName, plusTextureAssetReq.asset);
        }

        //energy plus - low
        assetName = "Plus_sm";
        var plusLowTextureAssetReq = new AssetBundleManager.AssetRequest<Texture2D>()
        {
            bundleName = bundleName,
            assetName = assetName,
        };
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(plusLowTextureAssetReq);

        //Thumbnails
        if (plusLowTextureAssetReq.error == AssetBundleManager.ErrorType.None)
        {
            this._energyIconMasterList.Add(assetName, plusLowTextureAssetReq.asset);
        }

        // plus - low - empty
        assetName = "Plus_sm_empty";
        var plusLowEmptyTextureAssetReq = new AssetBundleManager.AssetRequest<Texture2D>()
        {
            bundleName = bundleName,
            assetName = assetName,
        };
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(plusLowEmptyTextureAssetReq);

        //Thumbnails
        if (plusLowEmptyTextureAssetReq.error == AssetBundleManager.ErrorType.None)
        {
            this._energyIconMasterList.Add(assetName, plusLowEmptyTextureAssetReq.asset);
        }
    }

    /// <summary>
    /// Prism maps to "Rainbow" rather than its own name. Empty and any other unlisted value fall to
    /// the default branch.
    /// </summary>
    public string GetEnergyIconID(EnergyType eType)
    {
        switch (eType)
        {
            case EnergyType.Colorless: return "Colorless";
            case EnergyType.Dark: return "Dark";
            case EnergyType.Dragon: return "Dragon";
            case EnergyType.Fairy: return "Fairy";
            case EnergyType.Fighting: return "Fighting";
            case EnergyType.Fire: return "Fire";
            case EnergyType.Grass: return "Grass";
            case EnergyType.Lightning: return "Lightning";
            case EnergyType.Metal: return "Metal";
            case EnergyType.Psychic: return "Psychic";
            case EnergyType.Prism: return "Rainbow";
            case EnergyType.Water: return "Water";
            default: return "";
        }        
    }

    public bool DoesEnergyIconExist(string id)
    {
        // This also returns true for a placeholder null that IE_LoadEnergyIcon has registered but
        // not yet filled.
        return _energyIconMasterList.ContainsKey(id);
    }

    public System.Collections.IEnumerator IE_LoadEnergyIcon(string assetName)
    {
        // Only the first request for a name loads anything. Later requests for the same name
        // return at once, even while the first is still loading.
        if (!_energyIconMasterList.ContainsKey(assetName))
        {
            //Register empty object to avoid multiple separate calls
            _energyIconMasterList.Add(assetName, null);

            string bundleName = "energyicons_t";
            // Unlike IE_InitialLoadEnergyIcons, this does not wait for AssetBundleManager.instance
            // to exist.
            if (!AssetBundleManager.instance.IsAssetBundleLoaded(bundleName))
            {
                yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams { bundleKey = bundleName, bundleName = bundleName, keepAlive = true });
            }

            var textureAssetReq = new AssetBundleManager.AssetRequest<Texture2D>()
            {
                bundleName = bundleName,
                assetName = assetName
            };
            yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(textureAssetReq);

            if (textureAssetReq.asset != null)
            {
                _energyIconMasterList[assetName] = textureAssetReq.asset;
            }
            else
            {
                //Load default for now
                _energyIconMasterList[assetName] = _energyIconMasterList[_energyIconStandardReferenceList[EnergyType.Colorless]];
            }
        }
    }

    /// <summary>
    /// This accepts a graphic type and automatically assigns the energy icon
    /// </summary>
    /// <param name="graphic"></param>
    public void AssignEnergyIcon(Graphic graphic, EnergyType type, bool isFilled = true, bool useOverchargePlus = false)
    {
        // Any Graphic that is not a RawImage is left untouched.
        if (graphic as RawImage is RawImage ri)
        {
            if (useOverchargePlus)
            {
                
                // The Plus variant ignores type and always uses the low-resolution Plus textures.
                ri.texture = isFilled ? _energyIconMasterList["Plus_sm"] : _energyIconMasterList["Plus_sm_empty"];
                return;
            }

            // A filled icon goes through the standard reference, giving the "_sm" texture. An
            // empty icon comes from the gray dictionary.
            ri.texture = isFilled ? _energyIconMasterList[_energyIconStandardReferenceList[type]] : _energyIconsEmptyDictList[type];
        }
    }

    public Texture2D GetEnergyIcon(EnergyType eType)
    {
        // This returns the low-resolution texture. It reaches the same key as
        // GetEnergyIconLowRes(EnergyType) but also needs a standard reference entry for the type.
        return eType == EnergyType.Empty ? null : _energyIconMasterList[_energyIconStandardReferenceList[eType]];
    }

    public Texture2D GetEnergyIconHiRes(EnergyType eType)
    {
        // The key without a suffix is the high-resolution texture, for example "Fire".
        return eType == EnergyType.Empty ? null : GetEnergyIcon(GetEnergyIconID(eType));        
    }

    public Texture2D GetEnergyIconLowRes(EnergyType eType)
    {
        return eType == EnergyType.Empty ? null : GetEnergyIcon(GetEnergyIconID(eType) + "_sm");        
    }

    /// <summary>
    /// Adds the suffix to a raw name, for example "Plus" becomes "Plus_sm".
    /// </summary>
    public Texture2D GetEnergyIconLowRes(string id)
    {
        return GetEnergyIcon(id + "_sm");        
    }

    public Texture2D GetEnergyIcon(string id)
    {
        // Indexes directly, so an unknown id throws. A name still loading through
        // IE_LoadEnergyIcon returns null.
        return _energyIconMasterList[id];        
    }

    public System.Collections.IEnumerator PreloadSleeves(AssetBundleManager.LoadParams loadParams, bool isLocalPlayer)
    {
        yield return AssetBundleManager.instance.LoadAssetBundle(loadParams);
        // Within the sleeve bundle, the large texture is named after the bundle itself and the
        // condensed one is the bundle name plus "-c".
        AssetBundleManager.AssetRequest<Texture> largeSleeve = new AssetBundleManager.AssetRequest<Texture> { bundleName = loadParams.bundleName, assetName = loadParams.bundleName };
        AssetBundleManager.AssetRequest<Texture> condensedSleeve = new AssetBundleManager.AssetRequest<Texture> { bundleName = loadParams.bundleName, assetName = loadParams.bundleName + "-c" };

        // The large and condensed textures load one after the other. Each is applied only if it
        // loaded, leaving the other material as it was.
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(largeSleeve);
        if (largeSleeve.asset)
        {
            if (isLocalPlayer)
            {
                // Reading the property creates the material on first use, so the texture lands on
                // the shared material that card backs use.
                LocalPlayerSleeve.SetTexture("_CardColorDiffuse", largeSleeve.asset);
            }
            else
            {
                OpponentPlayerSleeve.SetTexture("_CardColorDiffuse", largeSleeve.asset);
            }
        }

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(condensedSleeve);
        if (condensedSleeve.asset)
        {
            if (isLocalPlayer)
            {
                LocalPlayerCondensedSleeve.SetTexture("_CardColorDiffuse", condensedSleeve.asset);
            }
            else
            {
                OpponentPlayerCondensedSleeve.SetTexture("_CardColorDiffuse", condensedSleeve.asset);
            }
        }
    }

    private Material CreateNewCardBackMaterial()
    {
        Material mat = null;
        Shader shader = null;

        //Attempt to get shader from the shader manager
        if (ShaderManager.Instance != null)
        {
            // Shader lookup order: the named shader from ShaderManager first, then Shader.Find as
            // a fallback. If both fail, the method returns null.
            ShaderManager.Instance.TryGetShader("Cards/Standard/Standard_NonFoil_J", out shader);
        }

        if (!shader)
        {
            shader = Shader.Find("LannoLix/Unlit/Texture");
        }

        //Create material
        if (shader)
        {
            mat = new Material(shader);
            // Instancing is enabled so the many card backs sharing this material can be drawn with
            // GPU instancing.
            mat.enableInstancing = true;
        }

        return mat;
    }
}
