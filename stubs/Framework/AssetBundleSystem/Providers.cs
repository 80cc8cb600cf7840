// Replacement for the maker's asset-bundle library: data, value and manifest-address providers, and bundles wrapped for async loading.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LANNOLIX.Localization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LANNOLIX.AssetBundleSystem
{
    public interface IDataProvider<T>
    {
        Task<T> GetData(CancellationToken cancellationToken);
        Task<T> GetDataAsync(string relativePath, CancellationToken cancellationToken);
    }

    public interface IValueProvider
    {
        string GetValue(string key);
    }

    public interface IManifestUrlProvider
    {
        string GetManifestUrl();
        string GetManifestName();
    }

    public interface ILocalizationTable
    {
        Task<Dictionary<string, string>> GetLocalizationsAsync(CancellationToken cancellationToken);
    }

    /// <summary>Values of a settings document by key (under its "data" object where it has one); a missing key gives null.</summary>
    public class JsonValueProvider : IValueProvider
    {
        private readonly JObject values;

        public JsonValueProvider(string json)
        {
            var document = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
            values = document["data"] as JObject ?? document;
        }

        public string GetValue(string key)
        {
            return TryGetValue(key, out string value) ? value : null;
        }

        public bool TryGetValue(string key, out string value)
        {
            value = null;
            if (key == null || !values.TryGetValue(key, out JToken token) || token.Type == JTokenType.Null)
                return false;
            value = token.Type == JTokenType.String ? (string)token : token.ToString();
            return true;
        }
    }

    /// <summary>Asset bundles at an address. No asset bundles exist here, so the bundle is always null; WrappedAssetBundle then reads the asset from Resources.</summary>
    public class UnityWebAssetBundleProvider : IDataProvider<AssetBundle>
    {
        public UnityWebAssetBundleProvider(string url)
        {
            this.url = url;
        }

        public UnityWebAssetBundleProvider(string url, Hash128 hash) : this(url)
        {
            this.hash = hash;
        }

        public string url { get; }
        public Hash128 hash { get; }

        public string bundleName => Path.GetFileName((url ?? "").TrimEnd('/'));

        public Task<AssetBundle> GetData(CancellationToken cancellationToken) => Task.FromResult<AssetBundle>(null);

        public Task<AssetBundle> GetDataAsync(string relativePath, CancellationToken cancellationToken) => Task.FromResult<AssetBundle>(null);
    }

    /// <summary>One named asset of a bundle, loaded on request: the asset is read from Resources/&lt;bundle&gt;/&lt;asset&gt;; null when no such file ships.</summary>
    public class WrappedAssetBundle<T> where T : Object
    {
        private readonly IDataProvider<AssetBundle> provider;
        private readonly string assetName;
        private T asset;

        public WrappedAssetBundle(IDataProvider<AssetBundle> provider, string assetName)
        {
            this.provider = provider;
            this.assetName = assetName;
        }

        public async Task<T> LoadAsync()
        {
            if (asset)
                return asset;
            await provider.GetData(CancellationToken.None);
            string bundle = (provider as UnityWebAssetBundleProvider)?.bundleName;
            asset = string.IsNullOrEmpty(bundle) ? null : Resources.Load<T>(bundle + "/" + assetName);
            return asset;
        }

        public void Unload()
        {
            asset = null;
        }
    }
}

namespace LANNOLIX.Localization
{
    using LANNOLIX.AssetBundleSystem;

    public interface IRemoteLocalizationTable
    {
        Task<Dictionary<string, string>> GetLocalizationsAsync(CancellationToken cancellationToken);
    }

    /// <summary>The string table held by a localization data asset.</summary>
    public class RemoteLocalizationTable : IRemoteLocalizationTable
    {
        private readonly WrappedAssetBundle<LocalizationData> data;

        public RemoteLocalizationTable(WrappedAssetBundle<LocalizationData> data)
        {
            this.data = data;
        }

        public async Task<Dictionary<string, string>> GetLocalizationsAsync(CancellationToken cancellationToken)
        {
            LocalizationData loaded = await data.LoadAsync();
            return loaded ? loaded.ToDictionary() : new Dictionary<string, string>();
        }
    }
}
