/*
 * Loads card data tables and the card action table from the config service when this manager
 * singleton initializes, then answers card, query and action lookups against them. Initialize runs
 * as a coroutine that polls each task once per frame. The card tables load first and the queryable
 * repository is built from them; only then does the action table load, because its provider takes
 * that repository. Rows are built by ConfigServiceCardDataRowFactory, which passes every row the
 * CardRarityManifest singleton; that singleton loads its own rarity list from config and indexes
 * it by code and by internal name. The DTO classes shape the rarity JSON.
 */
using System.Collections.Generic;
using System.Collections;
using CardDatabase.DataAccess;
using System.Threading.Tasks;
using SharedLogicUtils.source.CardData;
using SharedLogicUtils.source.Logging.Implementations;
using System;
using System.Linq;

public class CardDatabaseManager : ManagerSingleton<CardDatabaseManager> {
    /// <summary>
    /// CardRarityManifest appears here since rows built by ConfigServiceCardDataRowFactory are
    /// handed CardRarityManifest.instance.
    /// </summary>
    public override List<Type> Dependencies { get { return new List<Type>() { typeof(_Rainier.Scripts.Localization.LocalizationConfigManager), typeof(DebugManager), typeof(ConfigManager), typeof(CardRarityManifest)}; } }
    public bool cardDatabaseInitialized { get; private set; } = false;
    public bool cardActionTableInitialized { get; private set; } = false;
    /// <summary>
    /// Null until the card tables load; Select, SelectAsync and TryGetCardFromDatabase throw
    /// InvalidOperationException while it is null.
    /// </summary>
    public CardDatabase.DataAccess.IQueryableCardDatabase cardDatabase { get; private set; } = null;
    /// <summary>
    /// Stays null if the action table load fails, in which case TryGetActionFromDatabase returns
    /// null.
    /// </summary>
    private CardActionTable cardActionTable;

    /// <summary>
    /// Load data from the config service.
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator Initialize() {
        
        SharedLogicUtils.source.Logging.ILogger nullLogger = new NullLogger();
        var configSettings = ConfigCardDataTablesProvider.DefaultConfigSettings;
        configSettings.batchDownloadConfigs = true;
        var provider = new ConfigCardDataTablesProvider(configSettings, ManagerSingleton<ConfigManager>.instance.GetServicesConfigLoader(), LANNOLIX.Localization.LocalizationManager.Instance.localizationSettings.GetSubstitutionLanguageTag("cards"), nullLogger);
        Task<bool> handle = provider.LoadCardDataTablesFromConfig();
        // Polling once per frame keeps the coroutine from blocking on the task.
        while (!handle.IsCompleted) {
            yield return null;
        }

        // IsFaulted is tested first, so Result, which would rethrow the fault, is read only on a
        // task that did not fault. On failure hasError is set and the coroutine ends, leaving
        // cardDatabase null and the action table unloaded.
        if (handle.IsFaulted || handle.Result == false) {
            hasError = true;
            yield break;
        }
        cardDbConfigDocs = provider.GetAllRequiredConfigs().ToList();
        cardDatabaseInitialized = true;
        cardDatabase = new QueryableCardDataTablesRepository(provider, new ConfigServiceCardDataRowFactory());

        // Takes the repository built just above, so this step cannot run before it.
        var actionTableProvider = new ConfigCardActionTableProvider(ManagerSingleton<ConfigManager>.instance.GetServicesConfigLoader(), cardDatabase, LANNOLIX.Localization.LocalizationManager.Instance.localizationSettings.GetSubstitutionLanguageTag("cards"));
        handle = actionTableProvider.LoadCardActionTableFromConfig();
        while (!handle.IsCompleted) {
            yield return null;
        }

        // A failure here still leaves the card database usable; only cardActionTable stays null.
        if (handle.IsFaulted || handle.Result == false) {
            hasError = true;
            yield break;
        }

        cardActionTable = actionTableProvider.GetCardActionTable();
        cardActionTableInitialized = true;
    }

    /// <summary>
    /// Returns cards from the database matching the query string
    /// </summary>
    /// <param name="query"></param>
    /// <param name="cacheResults"></param>
    /// <returns></returns>
    public IEnumerable<CardDataRow> Select(string query, bool cacheResults = false) {
        if (cardDatabase == null) {
            throw new System.InvalidOperationException("cardDatabase is null. Has CardDatabaseManager been initialized?");
        }
        return cardDatabase.QueryCardData(query, cacheResults);
    }
    public async Task<IEnumerable<CardDataRow>> SelectAsync(string query, bool cacheResults = false) {
        if (cardDatabase == null) {
            throw new System.InvalidOperationException("cardDatabase is null. Has CardDatabaseManager been initialized?");
        }
        return await cardDatabase.QueryCardDataAsync(query, cacheResults);
    }

    public CardDataRow TryGetCardFromDatabase(string cardID) {
        if (cardDatabase == null) {
            throw new System.InvalidOperationException("cardDatabase is null. Has CardDatabaseManager been initialized?");
        }
        return cardDatabase.GetCardById(cardID);
    }

    /// <summary>
    /// Unlike the card lookups, this returns null instead of throwing when the action table never
    /// loaded.
    /// </summary>
    public CardActionDataRow TryGetActionFromDatabase(int actionID) {
        if (cardActionTable == null) {
            return null;
        }
        return this.cardActionTable.GetActionFromTableById(actionID);
    }

    public List<string> TryGetCardsFromDatabaseByKeyword(string currentSearch) {
        // With no database loaded this falls back to an empty list, so the method returns an empty
        // result instead of throwing.
        var allDbCards = cardDatabase?.QueryCardData("") ?? new List<CardDataRow>();
        var filteredList = new List<string>();
        var strArray = new string[] { currentSearch };
        // A comma splits the search into trimmed terms, and a card matches only if its
        // CondensedCardNotes contains every term, ignoring case. For example, "fire, draw" keeps
        // notes holding both "fire" and "draw". An empty term, as from a trailing comma, matches
        // every card because IndexOf returns 0 for an empty string.
        if (currentSearch.Contains(","))
            strArray =
                currentSearch.Split(',').Select(x => x.Trim()).ToArray();
        foreach (var card in allDbCards) {
            var allContain = strArray.All((x) => {
                return card.CondensedCardNotes.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0;
            });

            if (allContain) {
                // The notes text itself is collected, not the card ID.
                filteredList.Add(card.CondensedCardNotes);
            }
        }

        return filteredList;
    }

    /// <summary>
    /// Names of the config documents the card tables required; assigned only after a successful
    /// card table load.
    /// </summary>
    public IReadOnlyCollection<string> cardDbConfigDocs;
}

/// <summary>
/// Simple singleton that creates a rarity manifest which will be used when importing data directly from config service.
/// </summary>
public class CardRarityManifest : ManagerSingleton<CardRarityManifest>, IRarityManifest {
    public override System.Collections.Generic.List<System.Type> Dependencies => new List<Type>() { typeof(ConfigManager) };

    private IEnumerable<RarityDefinition> _rarityDefinitions;
    private Dictionary<string, RarityDefinition> _rarityCodeToRarityDefinitionMap;
    private Dictionary<string, RarityDefinition> _internalNameToRarityDefinitionMap;

    protected override IEnumerator Initialize() {
        Task<RarityDefinitionsDto> task = ConfigManager.GetDataFromConfigAsync<RarityDefinitionsDto>(ConfigManager.ConfigDocumentType.rarity_manifest, "rarities");

        while (!task.IsCompleted) {
            yield return null;
        }

        // A faulted task rethrows its AggregateException here, ending the coroutine before any map
        // is built.
        if (task.IsFaulted && task.Exception != null) {
            throw task.Exception;
        }

        var rarityDefinitionsDto = task.Result;
        // ToArray materializes the definitions once, so both maps and GetRarityDefinitions share
        // the same instances instead of re-running the Select.
        _rarityDefinitions = rarityDefinitionsDto.RarityDefinitions.Select(dto => new RarityDefinition(dto.RarityCode, dto.InternalRarityName, dto.RaritySortValue)).ToArray();
        // ToDictionary throws on a duplicate key, so rarity codes and internal names must each be
        // unique in the config.
        _rarityCodeToRarityDefinitionMap = _rarityDefinitions.ToDictionary(rd => rd.RarityCode);
        _internalNameToRarityDefinitionMap = _rarityDefinitions.ToDictionary(rd => rd.InternalName);
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown code; TryGetRarityFromCode returns false instead.
    /// </summary>
    public RarityDefinition GetRarityFromCode(string rarityCode) {
        return _rarityCodeToRarityDefinitionMap[rarityCode];
    }

    public bool TryGetRarityFromCode(string rarityCode, out RarityDefinition rarityDefinition) {
        return _rarityCodeToRarityDefinitionMap.TryGetValue(rarityCode, out rarityDefinition);
    }

    public RarityDefinition GetRarityFromInternalName(string internalName) {
        return _internalNameToRarityDefinitionMap[internalName];
    }

    public IEnumerable<RarityDefinition> GetRarityDefinitions() {
        return _rarityDefinitions;
    }
}

/// <summary>
/// Simple factory subclass which will construct data rows using <see cref="CardRarityManifest.instance"/>.
/// </summary>
public class ConfigServiceCardDataRowFactory : ICardDataRowFactory {
    public CardDataRow Create(System.Data.DataRow sourceDataRow, string cardSetId) {
        return new CardDataRow(sourceDataRow, cardSetId, CardRarityManifest.instance);
    }
}

//*************************************************
// DTO Classes for annotating json deserialization
//*************************************************

public class RarityDefinitionDto {
    public string RarityCode { get; set; }
    public string InternalRarityName { get; set; }
    public int RaritySortValue { get; set; }
}
public class RarityDefinitionsDto {
    /// <summary>
    /// Binds the hyphenated JSON key; the properties of RarityDefinitionDto carry no attribute and
    /// rely on Newtonsoft's default name matching.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("rarity-definitions")]
    public RarityDefinitionDto[] RarityDefinitions { get; set; }
}
