// Replacement for the maker's localization library: static string lookup and the formatter that fills a string's {placeholders} from match context.
using System;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;

namespace LANNOLIX.Localization
{
    public interface IStaticStringProvider
    {
        bool TryGetString(string resourceId, out string result);
        bool HasString(string resourceId);
    }

    public interface IDynamicStringProvider
    {
        string UpdateSelectionLocStrings(string locId, IContextData contextData);
        string UpdateStatusEffectLocStrings(string locId, IEffectContextData contextData, IGetEffectActionParam getEffectActionParam);
    }

    /// <summary>Looks the id up, then replaces each {name} with the context parameter of that name; an unknown id stays as it is.</summary>
    public class DynamicStringProvider : IDynamicStringProvider
    {
        private readonly IStaticStringProvider strings;
        private readonly IDynamicStringLogger logger;

        public DynamicStringProvider(IStaticStringProvider strings, IDynamicStringLogger logger)
        {
            this.strings = strings;
            this.logger = logger;
        }

        public string UpdateSelectionLocStrings(string locId, IContextData contextData)
        {
            var values = new Dictionary<string, string>();
            if (contextData != null)
            {
                values["cardName"] = contextData.cardName;
                values["actionName"] = contextData.actionName;
                AddParams(values, contextData.locParams);
            }
            return Fill(locId, values);
        }

        public string UpdateStatusEffectLocStrings(string locId, IEffectContextData contextData, IGetEffectActionParam getEffectActionParam)
        {
            var values = new Dictionary<string, string>();
            if (contextData != null)
            {
                values["value"] = contextData.intVal.ToString();
                values["effect"] = contextData.effectStringVal;
                AddParams(values, contextData.locParams);
            }
            if (getEffectActionParam != null && getEffectActionParam.hasAction)
                values["actionName"] = getEffectActionParam.actionName;
            return Fill(locId, values);
        }

        private static void AddParams(Dictionary<string, string> values, IList<Tuple<string, string>> locParams)
        {
            if (locParams == null)
                return;
            foreach (Tuple<string, string> p in locParams)
            {
                if (p?.Item1 != null)
                    values[p.Item1] = p.Item2;
            }
        }

        private string Fill(string locId, Dictionary<string, string> values)
        {
            if (string.IsNullOrEmpty(locId))
                return "";
            if (strings == null || !strings.TryGetString(locId, out string text))
            {
                logger?.Log("No string for " + locId);
                return locId;
            }
            foreach (KeyValuePair<string, string> pair in values)
            {
                if (pair.Value == null)
                    continue;
                string value = strings.TryGetString(pair.Value, out string localized) ? localized : pair.Value;
                text = text.Replace("{" + pair.Key + "}", value);
            }
            return text;
        }
    }
}
