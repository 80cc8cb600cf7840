/*
 * Holds the string keys naming each purpose a localization substitution can serve; the values are
 * plain lowercase identifiers.
 */
using UnityEngine;

public class LocalizationSubstitutionPurposes
{
    // Exhaustive list of Localization substitution purposes.

    public const string ASSET_MANIFEST = "asset_manifest";
    public const string CARDS = "cards";
    public const string WEB_ENDPOINT = "web_endpoint";
    public const string FONTS = "fonts";
    public const string VUNION = "vunion";
    public const string VSTAR = "vstar";
}
