// Stand-in for the shared logic library: where the deck-rule document of each format is found.
using System.Collections.Generic;
using System.Linq;
using SharedLogicUtils.Config;
using SharedLogicUtils.source.Logging;
using SharedSDKUtils;

namespace SharedLogicUtils.source.DeckValidation
{
    public interface IRulesDocIdProvider
    {
        string GetRuleDocId(DeckFormat format);
    }

    // Reads the cached rules manifest ("manifest" key: format -> rule document ids, latest last).
    public class RulesManifestIdProvider : IRulesDocIdProvider
    {
        public const string ManifestDocId = "deck-rules-manifest_0.0";

        private readonly IConfigLoader configLoader;
        private readonly ILogger logger;

        public RulesManifestIdProvider(IConfigLoader configLoader, ILogger logger)
        {
            this.configLoader = configLoader;
            this.logger = logger;
        }

        public string GetRuleDocId(DeckFormat format)
        {
            var manifest = configLoader.GetCachedValue<Dictionary<DeckFormat, List<string>>>(ManifestDocId, "manifest",
                error => logger?.Log(error.ToString(), LogFlag.Error));
            if (manifest == null || !manifest.TryGetValue(format, out var ids))
            {
                return null;
            }
            return ids?.LastOrDefault();
        }
    }
}
