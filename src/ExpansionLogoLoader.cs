/*
 * Loads an expansion logo through the base loader, using a bundle name built from "expansion_",
 * the id, "_" and the lowercased substitution language for the asset manifest.
 */
using LANNOLIX.Localization;
using UnityEngine;

public class ExpansionLogoLoader : ThumbnailAssetBundleLoader {

    public override void Load(string expansionId, System.Action<bool> onComplete = null) {
        var subsLang = LocalizationManager.Instance.GetSubstitutionLanguage("asset_manifest").ToLower();
        base.Load("expansion_" + expansionId + "_" + subsLang, onComplete);
    }
}
