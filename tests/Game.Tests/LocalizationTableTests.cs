/*
 * Checks how LocalizationTableFactory chooses a table provider and how gzip tables merge.
 * WriteTable writes each locale as gzip-compressed JSON under data/<directory>, and Factory writes
 * a manifest config that lists the directories "base" then "patch". The first test merges both
 * tables and keeps the later directory's value for each key. The second test gets the gzip
 * provider only when "gzip" is asked for and a config loader exists.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using _Rainier.Scripts.Localization;
using _Rainier.Scripts.Network;
using LANNOLIX.AssetBundleSystem;
using Newtonsoft.Json;
using SharedLogicUtils.Config;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LocalizationTableTests : EngineTest
    {
        private string root => DataFolder;

        private void WriteTable(string directory, string locale, object table)
        {
            Directory.CreateDirectory(Path.Combine(root, "data", directory));
            using var file = File.Create(Path.Combine(root, "data", directory, locale + ".gzip"));
            // The using declarations are disposed in reverse order, so the gzip stream is flushed
            // and closed before the file.
            using var gzip = new GZipStream(file, CompressionMode.Compress);
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(table));
            gzip.Write(json, 0, json.Length);
        }

        private LocalizationTableFactory Factory(bool withConfig)
        {
            Directory.CreateDirectory(Path.Combine(root, "config"));
            // The directory order in this manifest decides which table wins on a shared key:
            // entries from "patch" replace those from "base".
            File.WriteAllText(Path.Combine(root, "config", "localization-bundle-manifest_0.0.json"),
                "{\"values\":[{\"keyName\":\"manifest\",\"content\":{\"directories\":[\"base\",\"patch\"]}}]}");
            // With no config loader the factory falls back to asset bundles even when "gzip" is
            // requested.
            IConfigLoader config = withConfig ? new LocalConfigLoader(Path.Combine(root, "config"), false) : null;
            IDataProvider<byte[]> data = ByteDataPathProviderFactory.Create("file://" + Path.Combine(root, "data"), null, null);
            return new LocalizationTableFactory(null, null, config, data, Debug.unityLogger);
        }

        [Fact]
        public void GzipTablesOfEveryDirectoryMergeWithLaterDirectoriesWinning()
        {
            var filler = new string('x', 300);
            WriteTable("base", "es_la", new Dictionary<string, string> { ["hello"] = "Hola", ["bye"] = "Adios", ["long"] = filler });
            WriteTable("patch", "es_la", new Dictionary<string, string> { ["bye"] = "Chao" });

            // The locale is passed as "ESLA" while the files are named es_la, and the test expects
            // them to be found.
            ILocalizationTable table = Factory(true).CreateLocalizationTable("gzip", "ESLA");
            var strings = table.GetLocalizationsAsync(CancellationToken.None).Result;

            Assert.Equal("Hola", strings["hello"]);
            Assert.Equal("Chao", strings["bye"]);
            Assert.Equal(filler, strings["long"]);
            // With the data folder deleted, the table must still answer from what it already
            // loaded: 3 keys.
            Directory.Delete(Path.Combine(root, "data"), true);
            Assert.Equal(3, table.GetLocalizationsAsync(CancellationToken.None).Result.Count);
        }

        [Fact]
        public void AssetBundlesAreUsedUnlessGzipIsAskedForAndPossible()
        {
            Assert.IsType<GZipLocalizationTableProvider>(Factory(true).CreateLocalizationTable("gzip", "en"));
            Assert.IsType<AssetBundleLocalizationTableProvider>(Factory(false).CreateLocalizationTable("gzip", "en"));
            Assert.IsType<AssetBundleLocalizationTableProvider>(Factory(true).CreateLocalizationTable("assetbundle", "en"));
        }
    }
}
