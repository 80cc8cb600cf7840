/*
 * Builds one locale's string table by merging gzip-compressed JSON files from every directory
 * listed in the localization bundle manifest config. The manifest is read through the config
 * loader. For each directory, the method fetches "<dir>/<locale>.gzip", decompresses it, parses it
 * as a key-to-text JSON object and writes its pairs into one shared table. When a key repeats, a
 * later directory overwrites an earlier one. Once the table holds any entry, later calls return it
 * without reloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Localization;
using SharedLogicUtils.Config;
using Newtonsoft.Json;
using UnityEngine;

namespace _Rainier.Scripts.Localization
{
    public class GZipLocalizationTableProvider : ILocalizationTable
    {
        private readonly IConfigLoader configLoader;
        private readonly IDataProvider<byte[]> gzipDataProvider;
        private readonly ILogger logger;
        private readonly string locale;
        private readonly Dictionary<string, string> table = new Dictionary<string, string>();

        public GZipLocalizationTableProvider(string locale, IConfigLoader configLoader, IDataProvider<byte[]> gzipDataProvider, ILogger logger)
        {
            this.locale = locale;
            this.configLoader = configLoader;
            this.gzipDataProvider = gzipDataProvider;
            this.logger = logger;
        }

        public async Task<Dictionary<string, string>> GetLocalizationsAsync(CancellationToken cancellationToken)
        {
            // Acts as the cache check: a non-empty table means a previous call already loaded it.
            if (table.Count > 0)
            {
                return table;
            }
            
            table.Clear();

            var bundleManifest = await configLoader.GetValueAsync<Dictionary<string, string[]>>("localization-bundle-manifest_0.0",
                "manifest", response =>
                {
                    logger?.LogError("config", response.ToString());
                });
            // The manifest must contain a "directories" key, because the dictionary indexer throws
            // if the key is missing.
            var directories = bundleManifest["directories"];

            foreach (var directory in directories)
            {
                // For example, directory "core" and locale "es_la" give "core/es_la.gzip".
                var localizationFilePath = directory + "/" + locale + ".gzip";
                try
                {
                    var gzipBytes = await gzipDataProvider.GetDataAsync(localizationFilePath, cancellationToken);
                    using (var memStream = new MemoryStream(gzipBytes))
                    {
                        var gzStream = new GZipStream(memStream, CompressionMode.Decompress);
                        using (var outbuf = new MemoryStream())
                        {
                            await gzStream.CopyToAsync(outbuf);
                            // The decompressed bytes are decoded as UTF-8 and parsed as a flat
                            // JSON object mapping keys to text.
                            var localizations = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(outbuf.GetBuffer()));
                            foreach (var keyValuePair in localizations)
                            {
                                // Uses indexer assignment rather than Add, so a duplicate key does
                                // not throw and the last directory's value wins.
                                table[keyValuePair.Key] = keyValuePair.Value;
                            }
                        }
                    }
                }
                // A directory whose file is missing or unreadable is logged and skipped; the others still load.
                catch (Exception e)
                {
                    logger?.LogError(nameof(GZipLocalizationTableProvider), $"failed to load localization at '{localizationFilePath}'\n" + e);
                }
            }

            return table;
        }
    }
}
