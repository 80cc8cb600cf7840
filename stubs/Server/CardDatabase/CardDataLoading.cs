// Stand-in for the shared logic library's card data loading: reads the card and action tables from
// StreamingAssets/CardDatabase/cards.json (next to the assemblies) and answers queries over them.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardDatabase.DataAccess;
using CardDatabase.DataAccess.Comparers;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.Config;
using SharedLogicUtils.source.Logging;

namespace SharedLogicUtils.source.CardData
{
    public interface ICardDataRowFactory
    {
        CardDataRow Create(DataRow sourceDataRow, string cardSetId);
    }

    public interface IRarityManifest
    {
        RarityDefinition GetRarityFromCode(string rarityCode);
        bool TryGetRarityFromCode(string rarityCode, out RarityDefinition rarityDefinition);
        RarityDefinition GetRarityFromInternalName(string internalName);
        IEnumerable<RarityDefinition> GetRarityDefinitions();
    }

    public class RarityDefinition
    {
        public string RarityCode { get; }
        public string InternalName { get; }
        public int RaritySortValue { get; }
        public int ClientSortOrder => RaritySortValue;
        public string DustRarityCode => RarityCode;

        public RarityDefinition(string rarityCode, string internalName, int raritySortValue)
        {
            RarityCode = rarityCode;
            InternalName = internalName;
            RaritySortValue = raritySortValue;
        }
    }

    public class CardDataTablesConfigSettings
    {
        public string cardDataPath = Path.Combine("StreamingAssets", "CardDatabase", "cards.json");
        public bool batchDownloadConfigs;
    }

    public class ConfigCardDataTablesProvider
    {
        public static CardDataTablesConfigSettings DefaultConfigSettings { get; } = new CardDataTablesConfigSettings();

        private readonly CardDataTablesConfigSettings settings;
        private readonly string languageTag;
        private readonly ILogger logger;

        public DataTable CardTable { get; private set; }
        public JArray ActionRows { get; private set; }

        public ConfigCardDataTablesProvider(CardDataTablesConfigSettings settings, IConfigLoader configLoader, string languageTag, ILogger logger)
        {
            this.settings = settings ?? DefaultConfigSettings;
            this.languageTag = string.IsNullOrEmpty(languageTag) ? "en" : languageTag;
            this.logger = logger;
        }

        public string FilePath => Path.Combine(AppContext.BaseDirectory, settings.cardDataPath);

        public Task<bool> LoadCardDataTablesFromConfig()
        {
            return Task.Run(() =>
            {
                try
                {
                    JObject doc = JObject.Parse(File.ReadAllText(FilePath));
                    CardSetComparer.DefaultSetOrder = doc["sets"]?.ToObject<List<string>>() ?? new List<string>();
                    CardTable = BuildCardTable((JArray)doc["cards"] ?? new JArray());
                    ActionRows = (JArray)doc["actions"] ?? new JArray();
                    return true;
                }
                catch (Exception e)
                {
                    logger?.Log("Card data could not be loaded from " + FilePath + ": " + e.Message, LogFlag.Error);
                    return false;
                }
            });
        }

        private DataTable BuildCardTable(JArray cards)
        {
            DataTable table = new DataTable("cards");
            foreach (string name in cards.OfType<JObject>().SelectMany(c => c.Properties()).Select(p => p.Name).Distinct())
            {
                bool numeric = name == "cardFormat" || name == "cardStage" || cards.OfType<JObject>().All(c => c[name] == null || c[name].Type == JTokenType.Integer);
                table.Columns.Add(name, numeric ? typeof(long) : typeof(string));
            }
            table.Columns.Add(CardDataRow.LocalizedNameColumn, typeof(string));
            foreach (JObject card in cards.OfType<JObject>())
            {
                DataRow row = table.NewRow();
                foreach (JProperty p in card.Properties())
                {
                    if (p.Name == "cardFormat" || p.Name == "cardStage")
                        row[p.Name] = (long)ParseFlags(p.Value);
                    else if (p.Value.Type != JTokenType.Null)
                        row[p.Name] = table.Columns[p.Name].DataType == typeof(long) ? p.Value.Value<long>() : p.Value.ToString();
                }
                string localized = card[languageTag + " Card Name"]?.ToString() ?? card["en Card Name"]?.ToString();
                if (localized != null)
                    row[CardDataRow.LocalizedNameColumn] = localized;
                table.Rows.Add(row);
            }
            return table;
        }

        private static FormatFlags ParseFlags(JToken value)
        {
            FormatFlags flags = 0;
            IEnumerable<string> names = value.Type == JTokenType.Array ? value.Values<string>() : value.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
            foreach (string name in names)
                flags |= (FormatFlags)Enum.Parse(typeof(FormatFlags), name.Trim());
            return flags;
        }

        public IEnumerable<string> GetAllRequiredConfigs()
        {
            return new[] { settings.cardDataPath };
        }
    }

    public class QueryableCardDataTablesRepository : IQueryableCardDatabase
    {
        private readonly DataTable table;
        private readonly Dictionary<DataRow, CardDataRow> rows = new Dictionary<DataRow, CardDataRow>();
        private readonly Dictionary<string, CardDataRow> byId = new Dictionary<string, CardDataRow>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<CardDataRow>> cache = new Dictionary<string, List<CardDataRow>>();

        public QueryableCardDataTablesRepository(ConfigCardDataTablesProvider provider, ICardDataRowFactory factory)
        {
            table = provider.CardTable ?? new DataTable("cards");
            foreach (DataRow source in table.Rows)
            {
                string setId = table.Columns.Contains("cardSetId") ? source["cardSetId"] as string : null;
                CardDataRow row = factory.Create(source, setId);
                rows[source] = row;
                byId[row.CardID] = row;
            }
        }

        public IEnumerable<CardDataRow> QueryCardData(string query, bool cacheResults = false)
        {
            string key = query ?? "";
            if (cache.TryGetValue(key, out List<CardDataRow> cached))
                return cached;
            List<CardDataRow> result = (key.Trim().Length == 0 ? table.Select() : table.Select(key)).Select(r => rows[r]).ToList();
            if (cacheResults)
                cache[key] = result;
            return result;
        }

        public Task<IEnumerable<CardDataRow>> QueryCardDataAsync(string query, bool cacheResults = false)
        {
            return Task.FromResult(QueryCardData(query, cacheResults));
        }

        public CardDataRow GetCardById(string cardId)
        {
            return cardId != null && byId.TryGetValue(cardId, out CardDataRow row) ? row : null;
        }
    }

    public class CardActionTable
    {
        private readonly Dictionary<int, CardActionDataRow> actions;

        public CardActionTable(IEnumerable<CardActionDataRow> actions)
        {
            this.actions = actions.ToDictionary(a => a.ActionId);
        }

        public CardActionDataRow GetActionFromTableById(int actionId)
        {
            return actions.TryGetValue(actionId, out CardActionDataRow action) ? action : null;
        }
    }

    public class ConfigCardActionTableProvider
    {
        private readonly IQueryableCardDatabase cardDatabase;
        private readonly string languageTag;
        private CardActionTable table;

        public ConfigCardActionTableProvider(IConfigLoader configLoader, IQueryableCardDatabase cardDatabase, string languageTag)
        {
            this.cardDatabase = cardDatabase;
            this.languageTag = string.IsNullOrEmpty(languageTag) ? "en" : languageTag;
        }

        public Task<bool> LoadCardActionTableFromConfig()
        {
            return Task.Run(() =>
            {
                try
                {
                    string path = Path.Combine(AppContext.BaseDirectory, ConfigCardDataTablesProvider.DefaultConfigSettings.cardDataPath);
                    JArray actions = (JArray)JObject.Parse(File.ReadAllText(path))["actions"] ?? new JArray();
                    table = new CardActionTable(actions.OfType<JObject>().Select(a => new CardActionDataRow(
                        (int)a["actionId"],
                        (string)(a[languageTag + " name"] ?? a["name"]) ?? "",
                        (string)(a[languageTag + " text"] ?? a["text"]) ?? "",
                        (string)a["cost"] ?? "",
                        (string)a["damage"] ?? "",
                        cardDatabase.GetCardById((string)a["cardId"]))));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        public CardActionTable GetCardActionTable() => table;
    }
}
