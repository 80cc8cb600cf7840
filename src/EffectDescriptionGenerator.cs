/*
 * Turns applied status effects into description entries for the card description UI.
 * GetEntriesForEffects skips effects hidden from the client, then either appends a line to an
 * earlier entry from the same entity and action source or starts a new entry titled from the card
 * that applied the effect, the action name or the loc ID. Each line's text comes from
 * GetEffectDescription, which picks a loc key and formats it through a dynamic string provider
 * created on first use.
 */
using System.Collections.Generic;
using System.Linq;
using CardDatabase.DataAccess;
using MatchLogic;
using LANNOLIX.Extensions;
using LANNOLIX.Localization;
using static CardDescriptionModalOption;

/// <summary>
/// Generate the primary effect description strings from Status Effect data.
/// Needed for Card Descriptions, but also used elsewhere in the Client
/// </summary>
public static class EffectDescriptionGenerator
{
    static IRainierDynamicStringProvider _dynamicStringProvider;

    public static IRainierDynamicStringProvider dynamicStringProvider
    {
        get
        {
            if (_dynamicStringProvider == null)
            {
                // Built once on first access from the localization, card database and game
                // settings singletons, so those must already exist when the first description is
                // generated.
                _dynamicStringProvider = DynamicStringProviderFactory.CreateDynamicStringProvider(
                    LANNOLIX.Localization.LocalizationManager.Instance,
                    ManagerSingleton<CardDatabaseManager>.instance,
                    ManagerSingleton<GameSettingsEndpoint>.instance);
            }

            return _dynamicStringProvider;
        }
    }

    // Generate a list of Entries from a collection of AppliedStatusEffects, combining effects from the same entity/card
    public static List<CardDescriptionSetupData> GetEntriesForEffects(bool isPositive,
                                                                      IEnumerable<AppliedStatusEffect> effects,
                                                                      bool isPlayer1,
                                                                      bool isGlobal = false,
                                                                      bool hideDrawerOnInspect = false)
    {
        var entries = new List<CardDescriptionSetupData>();
        // find all effects applied by the same card/entity
        foreach (AppliedStatusEffect effect in effects)
        {
            if (!effect.statusEffect.hideVisualsFromClient)
            {
                // Passive effects always get their own entry; other effects merge into the first
                // earlier entry whose optionType is not "SpecialCondition" and that has the same
                // entity and action source. Example: two non-passive effects applied by one entity
                // through action source "7" become a single entry with two "- " lines.
                if (effect.statusEffect.statusEffectApplicationType != StatusEffectApplicationType.Passive &&
                    entries.Any(x => x.optionType != "SpecialCondition" && x.fromEntityID == effect.appliedByEntityID && x.actionSourceID == effect.actionSourceID))
                {
                    CardDescriptionSetupData entry = entries.First(x => x.optionType != "SpecialCondition" && x.fromEntityID == effect.appliedByEntityID && x.actionSourceID == effect.actionSourceID);
                    entry.descriptionText = entry.descriptionText + "\n- " + GetEffectDescription(effect, isPlayer1, isGlobal);;
                }
                else
                {
                    var (cardFound, daldedorName, cardID, isDaldedor) = GetInfoForCardEntityThatAppliedStatus(effect.appliedByEntityID);
                    // A non-numeric actionSourceID leaves cardActionId at 0, which below means no
                    // action name.
                    _ = int.TryParse(effect.actionSourceID, out int cardActionId);

                    CardActionDataRow cardAction = ManagerSingleton<CardDatabaseManager>.instance.TryGetActionFromDatabase(cardActionId);
                    string cardActionName = cardActionId == 0 ? "" : ManagerSingleton<CardDatabaseManager>.instance
                        .TryGetActionFromDatabase(cardActionId)?.Name ?? "";

                    string optionName = effect.statusEffect.statusEffectType.ToString();
                    // A resolved card supplies the title; otherwise the action name is used, or
                    // the effect's locID when that is empty.
                    if (cardFound)
                    {
                        // The action name is added only for Daldedor cards that have a named
                        // action, e.g. "Name - Action".
                        optionName = isDaldedor && cardActionName.IsNotNullOrEmpty() ? $"{daldedorName} - {cardAction.Name}" : $"{daldedorName}";
                    }
                    else
                    {
                        optionName = cardActionName.IsNotNullOrEmpty() ? cardActionName : effect.statusEffect.locID;
                    }

                    string description = "- " + GetEffectDescription(effect, isPlayer1, isGlobal);
                    string effectType = effect.statusEffect.statusEffectType.ToString();

                    entries.Add(new CardDescriptionSetupData(isPositive, effect.appliedByEntityID, cardID, effect.actionSourceID, optionName, description, effectType, hideDrawerOnInspect));
                }
            }
        }

        return entries;
    }

    /// <summary>
    /// Returns (found, localized name, card ID, isDaldedor), and (false, "", "", false) when no card
    /// can be resolved.
    /// </summary>
    private static (bool, string, string, bool) GetInfoForCardEntityThatAppliedStatus(string entityID)
    {
        // Maps the entity to the ID of its source card through MatchManager; an empty ID and a
        // card missing from the database both yield the not-found tuple.
        string sourceCardID = MonoSingleton<MatchManager>.instance.GetSourceCardIdForEntity(entityID);

        CardDataRow cardFromDatabase = null;
        if (sourceCardID.IsNotNullOrEmpty())
        {
            cardFromDatabase = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(sourceCardID);
        }

        if (cardFromDatabase == null)
        {
            return (false, "", "", false);
        }

        string localizedName = RichTextReplacementHelper.GetRichTextAttackName(cardFromDatabase.LocalizedCardName);
        bool isDaldedor = cardFromDatabase.GetCardCategory() == CardCategory.Daldedor;
        return (true, localizedName, sourceCardID, isDaldedor);
    }

    // Build the Description string for an Effect from the Loc data and Loc parameters
    public static string GetEffectDescription(AppliedStatusEffect effect, bool isPlayer1, bool isGlobal)
    {
        // With isGlobal set and no locID on the status effect, "_global" is appended, so "abc"
        // becomes "abc_global"; because the suffix is added even to an empty key, that case still
        // reaches the provider as "_global".
        string key = effect.GetLocId();
        if (isGlobal && string.IsNullOrEmpty(effect.statusEffect.locID))
        {
            key += "_global";
        }
        if (!string.IsNullOrEmpty(key))
        {
            var locParams = effect.GetLocParams();
            return dynamicStringProvider.UpdateStatusEffectLocStrings(key, effect, isPlayer1, locParams);
        }

        // Placeholder returned when no loc key could be built.
        return "(MISSING) LOC ID";
    }
}
