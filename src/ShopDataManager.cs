/*
 * Loads the shop's page layout and page contents from config documents at startup. Initialize
 * first fetches the manifest document and deserializes its "manifest" key, then fetches each live
 * page it lists, one at a time and in manifest order. Each page document's "pageData" key is
 * merged with the collection keys it names into one JSON object. That object is deserialized into
 * a page class chosen by its "typeKey" value. Results go into static properties; a failed fetch,
 * missing key or unknown type leaves that page out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using SharedLogicUtils;
using SharedLogicUtils.Utilities.Extensions;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;

public class ShopDataManager : ManagerSingleton<ShopDataManager>
{
    /// <summary>
    /// Stores the static data for the shop pages, including layout
    /// </summary>
    public static ShopPagesManifestData shopPagesManifest { get; private set; }
    /// <summary>
    /// The consolidated page data that is loaded from the config world, in the order specified by the shopPagesManifest
    /// </summary>
    public static List<ShopPageData> liveShopPages { get; private set; }

    public const string pageManifestName = "shop-pages-manifest";
    public const string pageManifestVersion = "0.0";

    private const string manifestConfigKey = "manifest";
    private const string pageDataConfigKey = "pageData";
    private const string collectionsConfigKey = "collections";
    private const string keyNameConfigKey = "keyName";
    private const string typeKeyConfigKey = "typeKey";

    private static WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

    /// <summary>
    /// Lists ConfigManager as the dependency, since every load here goes through
    /// ConfigManager.GetDocumentAsync.
    /// </summary>
    public override List<System.Type> Dependencies
    {
        get
        {
            return new List<System.Type>
            {
                typeof(ConfigManager)
            };
        }
    }

    protected override IEnumerator Initialize()
    {
        // Load the layout file
        yield return LoadShopManifestData();

        // Load the pages
        liveShopPages = new List<ShopPageData>();
        // The list is created before this check, so it is empty rather than null when no manifest
        // loaded.
        if (shopPagesManifest != null)
        {
            foreach (var currentPage in shopPagesManifest.livePages)
            {
                // Each page finishes loading before the next starts, so liveShopPages keeps
                // manifest order, minus pages that failed.
                yield return LoadPageData(currentPage.configName, currentPage.configVersion);
            }
        }

        // The base initialization runs only after the manifest and every page load have finished
        // or been abandoned.
        yield return base.Initialize();
    }

    private IEnumerator LoadShopManifestData()
    {
        Task<ConfigDocument> pagesManifestAsync = ConfigManager.GetDocumentAsync(pageManifestName, pageManifestVersion, response =>
        {
            // if we don't get a file, it doesn't matter, because no pages will load.
        });
        // Polls once per frame instead of blocking, so the main thread keeps running while the
        // task completes.
        while (!pagesManifestAsync.IsCompleted)
        {
            yield return wfeof;
        }
        // Reading Result on a faulted task would rethrow, so the coroutine stops here and
        // shopPagesManifest is not set.
        if (pagesManifestAsync.Exception != null)
        {
            yield break;
        }
        ConfigDocument config = pagesManifestAsync.Result;

        LoadManifestDataFromConfig(config);
    }

    private void LoadManifestDataFromConfig(ConfigDocument config)
    {
        // With no "manifest" key, shopPagesManifest stays unset and Initialize loads no pages.
        if (config.keys == null || !config.keys.ContainsKey(manifestConfigKey))
        {
            return;
        }

        shopPagesManifest = JsonConvert.DeserializeObject<ShopPagesManifestData>(config.keys[manifestConfigKey].contentString, new ShopPageManifestSerialization());
    }

    private IEnumerator LoadPageData(string pageName, string pageVersion)
    {
        Task<ConfigDocument> pagesAsync = ConfigManager.GetDocumentAsync(pageName, pageVersion, response =>
        {
            // if we don't get a file, it doesn't matter, because no pages will load.
        });
        while (!pagesAsync.IsCompleted)
        {
            yield return wfeof;
        }
        if (pagesAsync.Exception != null)
        {
            yield break;
        }
        ConfigDocument pageConfigDocument = pagesAsync.Result;
        JObject wholePageJSON = LoadPageDataIntoJObject(pageConfigDocument);
        if (wholePageJSON == null)
        {
            yield break;
        }

        ShopPageData newPageData = DeserializePageByType(wholePageJSON);

        if (newPageData != null)
        {
            liveShopPages.Add(newPageData);
        }
    }

    private JObject LoadPageDataIntoJObject(ConfigDocument pageConfigDocument)
    {
        if (pageConfigDocument.keys == null || !pageConfigDocument.keys.ContainsKey(pageDataConfigKey))
        {
            return null;
        }
        // Builds an object shaped like {"pageData": {...}, "<keyName>": {...}} so a single
        // converter sees the page and its collections together.
        JObject wholePageJSON = new JObject();
        JObject pageDataJSON = JObject.Parse(pageConfigDocument.keys[pageDataConfigKey].contentString);


        if (pageDataJSON == null)
        {
            return null;
        }
        wholePageJSON.Add(pageDataConfigKey, pageDataJSON);

        // Without a "collections" array the empty JArray stands in and the loop does nothing.
        foreach (var collectionJSON in ((IEnumerable<JToken>)pageDataJSON[collectionsConfigKey] ?? new JArray()).ToArray().ToList())
        {
            string collectionName = collectionJSON.Value<string>(keyNameConfigKey);
            // A collection whose keyName has no matching key in the document is skipped; a keyName
            // repeated in the array would make the second Add throw.
            if (pageConfigDocument.keys.ContainsKey(collectionName))
            {
                JObject itemJSON = JObject.Parse(pageConfigDocument.keys[collectionName].contentString);
                if (itemJSON != null)
                {
                    wholePageJSON.Add(collectionName, itemJSON);
                }
            }
        }
        return wholePageJSON;
    }

    private ShopPageData DeserializePageByType(JObject wholePageJson)
    {
        // The page type string comes from pageData.typeKey, e.g. "currency" selects
        // ShopPageCurrencyData with ShopPageSerialization_Currency.
        string type = ((JToken)wholePageJson[pageDataConfigKey][typeKeyConfigKey]).ToString();
        ShopPageData output = null;
        // An unmatched type leaves output null, which LoadPageData treats as a page to drop.
        switch (type)
        {
            case "bundles":
                output = JsonConvert.DeserializeObject<ShopPageBundlesData>(wholePageJson.ToString(), new ShopPageSerialization_Bundles());
                break;
            case "redemption":
                // Redemption pages use the generic ShopPageSerialization converter rather than a
                // type-specific one.
                output = JsonConvert.DeserializeObject<ShopPageCodeRedemptionData>(wholePageJson.ToString(), new ShopPageSerialization<ShopPageCodeRedemptionData>());
                break;
            case "currency":
                output = JsonConvert.DeserializeObject<ShopPageCurrencyData>(wholePageJson.ToString(), new ShopPageSerialization_Currency());
                break;
            case "featured":
                output = JsonConvert.DeserializeObject<ShopPageFeaturedData>(wholePageJson.ToString(), new ShopPageSerialization_Featured());
                break;
            case "expansion":
                output = JsonConvert.DeserializeObject<ShopPageExpansionData>(wholePageJson.ToString(), new ShopPageSerialization_Expansion());
                break;
        }

        return output;
    }
}
