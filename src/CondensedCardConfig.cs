/*
 * Static lookup tables that turn a card's properties, stage, format, energy type and series into
 * asset names for the condensed card view: outer border sprites, tag prefabs and atlases with
 * their sub-asset sprites, ability and trainer plates, and background atlases and sprites. Most
 * lookups are dictionary hits that return null or an empty string when the key is absent.
 * Series-dependent choices go through CondensedAssetStyleRecord, which scans ordered SeriesRange
 * entries and falls back to a default. Sub-asset names are built on demand by SubAssetSpecifier
 * delegates, so GX and ex_Lower variants depend on the other properties in the same list, and
 * stage and trainer names append the current card substitution language.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CardDatabase.DataAccess.Comparers;
using UnityEngine;

public static class CondensedCardConfig
{
    /// <summary>
    /// Holds exactly the seven properties that BackgroundDefinition's spriteNameGetterByProperty
    /// maps, so any property in this set has a full-art background sprite name; keep the two in
    /// step.
    /// </summary>
    public static HashSet<CardProperty> FullArtProperties = new HashSet<CardProperty>() { CardProperty.GX, CardProperty.EX, CardProperty.V, CardProperty.VMAX, CardProperty.VUNION, CardProperty.VSTAR, CardProperty.EX_LOWER };

    #region Nested types

    /// <remarks>
    /// Index order follows layout order from top to bottom.
    /// </remarks>
    public enum AnchorPoint
    {
        Header,
        Footer,
        Stage,
        PrimaryProperty,
        SecondaryProperty,
        /// <summary>
        /// Not an anchor: its value, 5, equals the count of the anchors above it.
        /// </summary>
        NumAnchors
    }

    public static class OuterBorderAssetDefinition
    {
        /// <summary>
        /// Walks properties_primary in the caller's order and returns the sprite of the first
        /// property that has one, so list order, not dictionary order, settles ties; for example
        /// [VSTAR, GX] gives VStar.
        /// </summary>
        public static string GetOuterBorderSpriteName(List<CardProperty> properties_primary, CardFormat format_secondary, string cardSeries)
        {
            foreach (var property in properties_primary)
            {
                if (OuterBorderSpriteNameSettingsByProperty.TryGetValue(property, out var spriteAssetName))
                {
                    return spriteAssetName;
                }
            }

            // Reached only when no property maps: series up to SWSHALT give DefaultYellow, SV
            // onward give DefaultSilver, and a series in neither range also gets DefaultYellow.
            return fallbackOuterBorderAssets.GetAssetIdForSeries(cardSeries);
        }

        /// <summary>
        /// Several properties share a sprite: VMAX reuses V and VUNION reuses GX. EX has no entry,
        /// so an EX card's border comes from its series.
        /// </summary>
        static readonly Dictionary<CardProperty, string> OuterBorderSpriteNameSettingsByProperty = new Dictionary<CardProperty, string>
        {
            { CardProperty.PRISM, "Prism" },
            { CardProperty.GX, "GX" },
            { CardProperty.V, "V" },
            { CardProperty.VMAX, "V" },
            { CardProperty.VUNION, "GX" },
            { CardProperty.VSTAR, "VStar" },
            { CardProperty.EX_LOWER, "ex_Lower" },
        };

        /// <remarks>
        /// For the moment, it seems conventional to allow the first discovered style group to be
        /// what we should use as a fallback. The rest could be adjusted, but it's good to enforce
        /// complete styling.
        /// </remarks>
        static CondensedAssetStyleRecord<string> fallbackOuterBorderAssets = new CondensedAssetStyleRecord<string>(
            new AssetForSeriesRange<string>[]
            {
                new AssetForSeriesRange<string>(SeriesRange.FromBeginningToSeries("SWSHALT"),
                    "DefaultYellow"),
                new AssetForSeriesRange<string>(SeriesRange.FromSeriesOnward("SV"),
                    "DefaultSilver")
            },
            "DefaultYellow"
        );
    }

    /// <summary>
    /// Describes one tag: its name, which builds both the prefab and atlas names, the anchor it
    /// sits at, and an optional delegate that picks a sprite inside the atlas from the card's
    /// properties.
    /// </summary>
    public class TagSettings
    {
        public string TagName { get; private set; }
        public AnchorPoint AnchorPoint { get; private set; }

        public delegate string SubAssetSpecifier(IEnumerable<CardProperty> properties);
        SubAssetSpecifier subAssetSpecifier;

        /// <summary>
        /// With TagName GX this gives Property_GX, and AtlasAssetName gives Property_GX_Atlas.
        /// </summary>
        public string PrefabAssetName { get { return string.Format(prefabAssetNameFormat, TagName); } }
        public string AtlasAssetName { get { return string.Format(atlasAssetNameFormat, TagName); } }
        /// <summary>
        /// Without a specifier a placeholder string comes back rather than null; IsAtlased tells
        /// beforehand whether a real name will be returned.
        /// </summary>
        public string SubassetName(IEnumerable<CardProperty> properties) { return subAssetSpecifier != null ? subAssetSpecifier(properties) : "NO_SUBASSET_SPECIFIER_PROVIDED"; }

        /// <summary>
        /// True exactly when a specifier was given; among the tags below, Stages, GX, ex_Lower and
        /// Trainer are atlased and the others are not.
        /// </summary>
        public bool IsAtlased { get { return subAssetSpecifier != null; } }

        public TagSettings(string tagName, AnchorPoint anchorPoint, SubAssetSpecifier subAssetSpecifier = null)
        {
            TagName = tagName;
            AnchorPoint = anchorPoint;
            this.subAssetSpecifier = subAssetSpecifier;
        }

        static string prefabAssetNameFormat = "Property_{0}";
        static string atlasAssetNameFormat = "Property_{0}_Atlas";
    }

    public static class PropertyTagAssetDefinition
    {
        /// <summary>
        /// Returns null for properties with no tag, such as EX, VMAX, VUNION or VSTAR, so callers
        /// must handle a missing tag.
        /// </summary>
        public static TagSettings GetTagForProperty(CardProperty property)
        {
            if (propertyTagAssetInfoMap.TryGetValue(property, out var tagInfo))
            {
                return tagInfo;
            }

            return null;
        }

        /// <summary>
        /// Picks among four GX sprites from the ULTRABEAST and TAGTEAM flags: both gives
        /// tag_GX_ultrabeasttagteam, only ULTRABEAST gives tag_GX_ultrabeast, only TAGTEAM gives
        /// tag_GX_tagteam, neither gives tag_GX_standard. A null list lands in the last case
        /// because the helper reports both flags false.
        /// </summary>
        static string SubAssetSpecifier_GX(IEnumerable<CardProperty> properties)
        {
            Utils.CheckAdditiveGxProperties(properties, out bool isUltraBeast, out bool isTagTeam);
            
            if (isUltraBeast)
                if (isTagTeam)
                    return "tag_GX_ultrabeasttagteam";
                else
                    return "tag_GX_ultrabeast";

            if (isTagTeam)
                return "tag_GX_tagteam";
            else
                return "tag_GX_standard";
        }

        /// <summary>
        /// The tera variant is chosen whenever TERA appears anywhere in the list.
        /// </summary>
        static string SubAssetSpecifier_ex_Lower(IEnumerable<CardProperty> properties)
        {
            if (!properties.Contains(CardProperty.TERA))
                return "tag_ex_Lower";
            else
                return "tag_ex_Lower_tera";
        }

        /// <summary>
        /// Main tags use the PrimaryProperty anchor, while the strike, ULTRABEAST and TERA tags use
        /// SecondaryProperty, so a card carrying GX and ULTRABEAST resolves one tag at each anchor.
        /// </summary>
        static readonly Dictionary<CardProperty, TagSettings> propertyTagAssetInfoMap = new Dictionary<CardProperty, TagSettings>
        {
            { CardProperty.PRISM, new TagSettings("PrismStar", AnchorPoint.PrimaryProperty) },
            { CardProperty.TAGTEAM, new TagSettings("TagTeam", AnchorPoint.PrimaryProperty) },
            { CardProperty.V, new TagSettings("VStandard", AnchorPoint.PrimaryProperty) },

            { CardProperty.GX, new TagSettings("GX",
                AnchorPoint.PrimaryProperty,
                subAssetSpecifier: SubAssetSpecifier_GX)
            },
            { CardProperty.EX_LOWER, new TagSettings("ex_Lower",
                AnchorPoint.PrimaryProperty,
                subAssetSpecifier: SubAssetSpecifier_ex_Lower)
            },

            { CardProperty.ULTRABEAST, new TagSettings("UltraBeast", AnchorPoint.SecondaryProperty) },
            { CardProperty.SINGLE_STRIKE, new TagSettings("SingleStrike", AnchorPoint.SecondaryProperty) },
            { CardProperty.RAPID_STRIKE, new TagSettings("RapidStrike", AnchorPoint.SecondaryProperty) },
            { CardProperty.FUSION_STRIKE, new TagSettings("FusionStrike", AnchorPoint.SecondaryProperty) },
            { CardProperty.TERA, new TagSettings("Tera", AnchorPoint.SecondaryProperty) },
        };
    }

    public static class StageTagAssetDefinition
    {
        /// <summary>
        /// Returns null for stages without a tag. BASIC, STAGE1 and STAGE2 share the Stages tag and
        /// so one prefab and atlas, differing only in sub-asset name.
        /// </summary>
        public static TagSettings GetTagForStage(CardStage stage)
        {
            if (stageTagAssetInfoMap.TryGetValue(stage, out var tagInfo))
            {
                return tagInfo;
            }

            return null;
        }

        /// <summary>
        /// Builds tag_stage, the indicator, an underscore and the upper-case language ID; indicator
        /// 1 with language EN gives tag_stage1_EN. The ID cached on MatchManager is used when its
        /// instance exists, otherwise the localization manager's substitution language for cards is
        /// read and upper-cased on each call.
        /// </summary>
        static string SubAssetSpecifier_SimpleStage(string stageIndicator)
        {
            return "tag_stage" + stageIndicator + "_" + (MonoSingleton<MatchManager>.instance
                ? MonoSingleton<MatchManager>.instance.CachedSubstitutionLangID_UpperCase
                : LANNOLIX.Localization.LocalizationManager.Instance.GetSubstitutionLanguage("cards").ToUpper());
        }

        /// <summary>
        /// The lambdas ignore their properties argument and each fixes its indicator B, 1 or 2; the
        /// language is resolved only when SubassetName runs, so a language change is picked up
        /// without rebuilding the map.
        /// </summary>
        static readonly Dictionary<CardStage, TagSettings> stageTagAssetInfoMap = new Dictionary<CardStage, TagSettings>
        {
            { CardStage.BASIC, new TagSettings("Stages", AnchorPoint.Stage,
                subAssetSpecifier: (properties) => { return SubAssetSpecifier_SimpleStage("B"); })
            },
            { CardStage.STAGE1, new TagSettings("Stages", AnchorPoint.Stage,
                subAssetSpecifier: (properties) => { return SubAssetSpecifier_SimpleStage("1"); })
            },
            { CardStage.STAGE2, new TagSettings("Stages", AnchorPoint.Stage,
                subAssetSpecifier: (properties) => { return SubAssetSpecifier_SimpleStage("2"); })
            },

            { CardStage.VMAX, new TagSettings("VMax", AnchorPoint.Stage) },
            { CardStage.VUNION, new TagSettings("VUnion", AnchorPoint.Stage) },
            { CardStage.VSTAR, new TagSettings("VStar", AnchorPoint.Stage) },
        };
    }

    public static class AbilityTagAssetDefinition
    {
        /// <summary>
        /// The series passes through SeriesRange.IsInRange, which cuts trailing digits and
        /// upper-cases it before comparing.
        /// </summary>
        public static string GetAbilityTagPrefabNameBySeries(string series)
        {
            return AbilityPlateStyleRecord.GetAssetIdForSeries(series);
        }

        static string BaseAbilityAssetName = "Property_Ability";
        /// <summary>
        /// Ranges are tried in listed order: up to SMALT gives Property_Ability, SWSH through
        /// SWSHALT gives Property_Ability_swsh, SV onward gives Property_Ability_sv, and a series
        /// in none of them gets Property_Ability.
        /// </summary>
        static CondensedAssetStyleRecord<string> AbilityPlateStyleRecord = new CondensedAssetStyleRecord<string>(
            new AssetForSeriesRange<string>[]
            {
                new AssetForSeriesRange<string>(SeriesRange.FromBeginningToSeries("SMALT"),
                    "Property_Ability"),
                new AssetForSeriesRange<string>(new SeriesRange("SWSH", "SWSHALT"),
                    "Property_Ability_swsh"),
                new AssetForSeriesRange<string>(SeriesRange.FromSeriesOnward("SV"), 
                    "Property_Ability_sv")
            },
            "Property_Ability"
        );
    }

    public static class TrainerTagAssetDefinition
    {
        /// <summary>
        /// Takes no card data and always looks up the single rarity key C, which maps to the
        /// Trainer tag at the Header anchor, so the null branch is reached only if that entry is
        /// absent.
        /// </summary>
        public static TagSettings GetTrainerTagForCard()
        {
            if (trainerPlateAssetsByRarity.TryGetValue(OnlySupportedRarityAtTheMoment, out var tagInfo))
            {
                return tagInfo;
            }

            return null;
        }

        /// <summary>
        /// Gives tag_trainer_, the indicator, an underscore and the upper-case language ID,
        /// resolved the same way as the stage tags; with the standard indicator and EN this is
        /// tag_trainer_standard_EN.
        /// </summary>
        static string SubAssetSpecifier_SM_Trainer_ByRarity(string rarityIndicator)
        {
            return "tag_trainer_" + rarityIndicator + "_" + (MonoSingleton<MatchManager>.instance
                ? MonoSingleton<MatchManager>.instance.CachedSubstitutionLangID_UpperCase
                : LANNOLIX.Localization.LocalizationManager.Instance.GetSubstitutionLanguage("cards").ToUpper());
        }

        static readonly string OnlySupportedRarityAtTheMoment = "C";
        static readonly string StandardRarityIdentifier = "standard";
        static readonly Dictionary<string, TagSettings> trainerPlateAssetsByRarity = new Dictionary<string, TagSettings>
        {
            { OnlySupportedRarityAtTheMoment, new TagSettings("Trainer", AnchorPoint.Header,
                subAssetSpecifier: (properties) => { return SubAssetSpecifier_SM_Trainer_ByRarity(StandardRarityIdentifier); }
            )},
        };
    }

    public static class BackgroundDefinition
    {
        public static string GetBackgroundAtlasName(bool isFullArt) { return isFullArt ? ResourceManager.FullArtBackgroundAtlasName : ResourceManager.StandardArtBackgroundAtlasName; }
        /// <summary>
        /// Full art picks from the property getters. Otherwise a real energy type picks the energy
        /// sprite and EMPTY falls through to the format, so an EMPTY-typed SUPPORTER gives Item and
        /// an EMPTY-typed card of an unlisted format gives an empty string.
        /// </summary>
        public static string GetAtlasedSpriteName(bool isFullArt, List<CardProperty> properties, EnergyType cardTyping, CardFormat format) { return isFullArt ? GetFullArtAssetNameByProperty(properties) : GetStandardArtAssetName(cardTyping, format); }

        /// <summary>
        /// Only the secondary properties reach the getter here, so GX with secondaries [TAGTEAM]
        /// gives Gx_TagTeam; an unmapped primary gives an empty string.
        /// </summary>
        public static string GetFullArtSpriteNameByProperty(CardProperty primaryProperty, IEnumerable<CardProperty> secondaryProperties)
        {
            return spriteNameGetterByProperty.TryGetValue(primaryProperty, out var nameSpecifier) ? nameSpecifier(secondaryProperties) : "";
        }

        static string GetStandardArtAssetName(EnergyType cardTyping, CardFormat format) { return cardTyping != EnergyType.EMPTY ? GetStandardSpriteNameByEnergyType(cardTyping) : GetStandardSpriteNameByFormat(format); }

        public static string GetStandardSpriteNameByEnergyType(EnergyType type)
        {
            return EnergyDefinition.GetEnergySpriteNameByType(type);
        }

        public static string GetStandardSpriteNameByFormat(CardFormat format)
        {
            return spriteNameByFormat.TryGetValue(format, out var spriteName) ? spriteName : "";
        }
        
        /// <summary>
        /// Uses the first property in list order that has a getter and hands it the whole list, so
        /// the GX getter sees ULTRABEAST or TAGTEAM in that same list; no match gives an empty
        /// string. The list must not be null, since foreach needs an instance.
        /// </summary>
        static string GetFullArtAssetNameByProperty(List<CardProperty> properties)
        {
            foreach (var property in properties)
            {
                if (spriteNameGetterByProperty.TryGetValue(property, out var nameSpecifier))
                {
                    return nameSpecifier(properties);
                }
            }

            return "";
        }

        /// <summary>
        /// Same flag logic as the GX tag specifier, mapping to Gx_UltraBeast_TagTeam,
        /// Gx_UltraBeast, Gx_TagTeam or Gx.
        /// </summary>
        static string GetGxBgName(IEnumerable<CardProperty> properties)
        {
            Utils.CheckAdditiveGxProperties(properties, out bool isUltraBeast, out bool isTagTeam);
            
            if (isUltraBeast)
                if (isTagTeam)
                    return "Gx_UltraBeast_TagTeam";
                else
                    return "Gx_UltraBeast";

            if (isTagTeam)
                return "Gx_TagTeam";
            else
                return "Gx";
        }

        /// <summary>
        /// A null list is treated like a list without TERA and gives ex_Lower.
        /// </summary>
        static string Get_ex_LowerBgName(IEnumerable<CardProperty> properties)
        {
            if (properties == null || !properties.Contains(CardProperty.TERA))
                return "ex_Lower";
            else
                return "ex_Lower_Tera";
        }

        /// <summary>
        /// Only GX and EX_LOWER look at the other properties; the remaining entries return fixed
        /// names.
        /// </summary>
        static readonly Dictionary<CardProperty, TagSettings.SubAssetSpecifier> spriteNameGetterByProperty = new Dictionary<CardProperty, TagSettings.SubAssetSpecifier>
        {
            { CardProperty.EX, (properties) => { return "Ex"; } },
            { CardProperty.GX, GetGxBgName },
            { CardProperty.V, (properties) => { return "V"; } },
            { CardProperty.VMAX, (properties) => { return "VMax"; } },
            { CardProperty.VUNION, (properties) => { return "VUnion"; } },
            { CardProperty.VSTAR, (properties) => { return "VStar"; } },
            { CardProperty.EX_LOWER, Get_ex_LowerBgName },
        };

        /// <summary>
        /// ITEM and SUPPORTER share the Item sprite; other formats miss and give an empty string.
        /// </summary>
        static readonly Dictionary<CardFormat, string> spriteNameByFormat = new Dictionary<CardFormat, string>
        {
            { CardFormat.ITEM, "Item" },
            { CardFormat.SUPPORTER, "Item" },
            { CardFormat.STADIUM, "Stadium" },
        };
    }

    public static class EnergyDefinition
    {
        /// <summary>
        /// Unlisted types give an empty string.
        /// </summary>
        public static string GetEnergySpriteNameByType(EnergyType type)
        {
            return standardBackgroundSpriteNamesByType.TryGetValue(type, out var spriteName) ? spriteName : "";
        }

        /// <summary>
        /// EMPTY maps to Plus, but GetStandardArtAssetName never sends EMPTY here, so only direct
        /// callers of this method or GetStandardSpriteNameByEnergyType get Plus.
        /// </summary>
        static readonly Dictionary<EnergyType, string> standardBackgroundSpriteNamesByType = new Dictionary<EnergyType, string>
        {
            { EnergyType.COLORLESS, "Colorless" },
            { EnergyType.DARK,      "Dark" },
            { EnergyType.DRAGON,    "Dragon" },
            { EnergyType.FAIRY,     "Fairy" },
            { EnergyType.FIGHTING,  "Fighting" },
            { EnergyType.FIRE,      "Fire" },
            { EnergyType.GRASS,     "Grass" },
            { EnergyType.LIGHTNING, "Lightning" },
            { EnergyType.METAL,     "Metal" },
            { EnergyType.PSYCHIC,   "Psychic" },
            { EnergyType.WATER,     "Water" },

            { EnergyType.EMPTY, "Plus" },
        };
    }

    public static class Utils
    {
        /// <summary>
        /// Both flags start false and can only be set to true, so order and repeats in the list
        /// don't matter; a null list leaves both false.
        /// </summary>
        public static void CheckAdditiveGxProperties(IEnumerable<CardProperty> properties, out bool isUltraBeast, out bool isTagTeam)
        {
            isUltraBeast = false;
            isTagTeam = false;

            if (properties == null)
                return;

            foreach (var property in properties)
            {
                if (property == CardProperty.ULTRABEAST) { isUltraBeast = true; continue; }
                if (property == CardProperty.TAGTEAM) { isTagTeam = true; continue; }
            }
        }

        /// <summary>
        /// Returns the prefix before whichever comes first, the first digit or the first
        /// underscore: SWSH5 gives SWSH, SM_12 gives SM, SV comes back unchanged, and an ID
        /// starting with a digit gives an empty string.
        /// </summary>
        public static string ExtractSeriesNameFromCardIDOrSet(string cardID)
        {
            var indexOfSeries = cardID.FirstIndexWhere(char.IsDigit);
            var indexOfSeriesSplit = cardID.IndexOf('_');
            if (indexOfSeries < 0 && indexOfSeriesSplit < 0)
                return cardID;
            
            if (indexOfSeries < 0 && indexOfSeriesSplit >= 0)
                return cardID.Substring(0, indexOfSeriesSplit);

            // When both exist and the underscore is earlier, cut there; otherwise the digit
            // position stands, which also covers an ID with no underscore.
            if (indexOfSeries > indexOfSeriesSplit && indexOfSeriesSplit >= 0)
                indexOfSeries = indexOfSeriesSplit;
            return cardID.Substring(0, indexOfSeries);
        }
    }

    /// <summary>
    /// An inclusive range of series codes ordered by CardSetComparer; a null or empty bound leaves
    /// that side open.
    /// </summary>
    public class SeriesRange
    {
        public readonly string RangeStart;
        public readonly string RangeEnd;

        bool HasUnboundedStart { get { return RangeStart.IsNullOrEmpty(); } }
        bool HasUnboundedEnd { get { return RangeEnd.IsNullOrEmpty(); } }

        public SeriesRange(string rangeStart, string rangeEnd)
        {
            // Bounds given in reverse are swapped so RangeStart never sorts after RangeEnd; a
            // range with an open side is never swapped.
            if (!rangeStart.IsNullOrEmpty() && !rangeEnd.IsNullOrEmpty())
            {
                if (setComparer.Compare(rangeStart, rangeEnd) > 0)
                {
                    var swap = rangeEnd;
                    rangeEnd = rangeStart;
                    rangeStart = swap;
                }
            }

            RangeStart = rangeStart;
            RangeEnd = rangeEnd;
        }

        public bool IsInRange(string checkSet)
        {
            // Cuts the string just after its last non-digit and upper-cases the rest, so swsh12 is
            // compared as SWSH and passes a range starting at SWSH.
            checkSet = checkSet.SubstringFront(checkSet.FirstIndexFromEndWhereNot(char.IsDigit) + 1).ToUpper();
            var passesStart = HasUnboundedStart || (setComparer.Compare(RangeStart, checkSet) <= 0);
            var passesEnd = HasUnboundedEnd || (setComparer.Compare(RangeEnd, checkSet) >= 0);
            return passesStart && passesEnd;
        }

        public static SeriesRange FromBeginningToSeries(string endSeries) { return new SeriesRange("", endSeries); }
        public static SeriesRange FromSeriesOnward(string startSeries) { return new SeriesRange(startSeries, ""); }

        static readonly CardSetComparer setComparer = new CardSetComparer(null);
    }
    #endregion
    #region Nested helper types

    /// <summary>
    /// Pairs one series range with the asset chosen for it.
    /// </summary>
    class AssetForSeriesRange<T>
    {
        public readonly SeriesRange Range;
        public readonly T AssetID;

        public AssetForSeriesRange(SeriesRange range, T assetId)
        {
            Range = range;
            AssetID = assetId;
        }

        public bool IncludesSeries(string checkSet)
        {
            return Range.IsInRange(checkSet);
        }
    }

    /// <summary>
    /// The input is copied into a list and scanned in the given order, so where ranges overlap the
    /// earlier entry wins; a series in no range gets the fallback.
    /// </summary>
    class CondensedAssetStyleRecord<T>
    {
        List<AssetForSeriesRange<T>> styleRecord;
        T fallbackAssetID;

        public CondensedAssetStyleRecord(IEnumerable<AssetForSeriesRange<T>> styleRecordData, T fallbackAssetId)
        {
            styleRecord = new List<AssetForSeriesRange<T>>(styleRecordData);
            fallbackAssetID = fallbackAssetId;
        }

        public T GetAssetIdForSeries(string series)
        {
            foreach (var serRange in styleRecord)
            {
                if (serRange.IncludesSeries(series))
                {
                    return serRange.AssetID;
                }
            }

            return fallbackAssetID;
        }
    }

    #endregion
}
