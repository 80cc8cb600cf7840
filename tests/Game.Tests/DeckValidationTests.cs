/*
 * Checks the static cache of deck rules that DeckValidationUtils fills from JSON rule documents,
 * which it reads through the ConfigManager's config loader. The test writes three rule documents
 * to a config folder and points a ConfigManager's private loader at that folder. It then checks
 * which formats get cached and how the format-name lookups behave while a format is cached and
 * after the cache is cleared.
 */
using System;
using System.IO;
using System.Reflection;
using Rainier.Deck.DeckValidation;
using SharedLogicUtils.Config;
using SharedLogicUtils.source.DeckValidation;
using SharedSDKUtils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Rules: the deck-rule cache of DeckValidationUtils (rules read through the ConfigManager's service loader).
    public class DeckValidationTests : EngineTest
    {
        private class DocIds : IRulesDocIdProvider
        {
            /// <summary>
            /// Standard maps to "rules-standard_0.0", the name WriteRules gives the "standard"
            /// file. Dev has no document id, so its rules come back null.
            /// </summary>
            public string GetRuleDocId(DeckFormat format) => format == DeckFormat.Dev ? null : "rules-" + format.ToString().ToLowerInvariant() + "_0.0";
        }

        /// <summary>
        /// The file name comes from format, while docFormat is the format the document claims for
        /// itself. This lets a file claim another format. The rules text is spliced raw into the
        /// deckRules array, so an empty string gives an empty rule list.
        /// </summary>
        private void WriteRules(string folder, string format, string docFormat, string rules) =>
            File.WriteAllText(Path.Combine(folder, "rules-" + format + "_0.0.json"),
                "{\"values\":[{\"keyName\":\"rules\",\"content\":{\"format\":\"" + docFormat + "\",\"deckRules\":[" + rules + "]}}]}");

        public override void Dispose()
        {
            // The cache is static, so what one test cached would otherwise still be there in the
            // next test.
            DeckValidationUtils.ClearCache();
            base.Dispose();
        }

        [Fact]
        public void RulesAreCachedOnlyWhenCompleteAndForTheirOwnFormat()
        {
            string folder = Path.Combine(DataFolder, "config");
            Directory.CreateDirectory(folder);
            WriteRules(folder, "standard", "Standard", "{\"ruleLocID\":\"card_count_rule\",\"count\":4},{\"ruleLocID\":\"size_rule\",\"count\":60}");
            WriteRules(folder, "expanded", "Standard", "{\"ruleLocID\":\"size_rule\",\"count\":60}");
            WriteRules(folder, "speed", "Speed", "");
            var config = new GameObject("ConfigManager").AddComponent<ConfigManager>();
            // The loader is a private field, so reflection swaps in one that reads the test's
            // folder.
            typeof(ConfigManager).GetField("serviceConfigLoader", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, new LocalConfigLoader(folder, false));
            // Clears the cache before the queries, so only rules read from these files are
            // counted.
            DeckValidationUtils.ClearCache();
            var ids = new DocIds();

            Assert.Equal(DeckFormat.Standard, DeckValidationUtils.GetRulesAsync(DeckFormat.Standard, ids).Result.format);
            // The expanded file claims Standard and the speed file has no rules. Both come back
            // with the Dev format, and neither stays cached.
            Assert.Equal(DeckFormat.Dev, DeckValidationUtils.GetRulesAsync(DeckFormat.Expanded, ids).Result.format);
            Assert.Equal(DeckFormat.Dev, DeckValidationUtils.GetRulesAsync(DeckFormat.Speed, ids).Result.format);
            Assert.Null(DeckValidationUtils.GetRulesAsync(DeckFormat.Theme, ids).Result);
            Assert.Null(DeckValidationUtils.GetRulesAsync(DeckFormat.Dev, ids).Result);
            // Only Standard is left in the cache, so Expanded gets -1, an invalid result and no
            // error entries.
            Assert.Single(DeckValidationUtils.CachedRules());

            Assert.Equal(60, DeckValidationUtils.GetDeckSizeForFormat("Standard"));
            Assert.Equal(4, DeckValidationUtils.GetMaxNamedCardCount("standard"));
            Assert.Equal(-1, DeckValidationUtils.GetDeckSizeForFormat("expanded"));
            Assert.False(DeckValidationUtils.ValidateDeck(new DeckInfo(), "expanded", out var errors));
            Assert.Null(errors.entries);
            Assert.Throws<ArgumentNullException>(() => DeckValidationUtils.IsCardValidForFormat("standard", null));

            DeckValidationUtils.ClearCache();
            Assert.Equal(-1, DeckValidationUtils.GetDeckSizeForFormat("standard"));
        }
    }
}
