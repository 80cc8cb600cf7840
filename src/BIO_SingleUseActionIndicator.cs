/*
 * Sidebar token that shows, through named animations, whether a once-per-match style action is
 * still available. Initialize may start loading a localized icon, runs the base setup that caches
 * the RectTransform, and then plays the initial animation. SetActionUsabilityAppearance plays the
 * restore animation when the action is usable and the use animation otherwise. Both methods skip
 * animation when no Animation component is assigned.
 */
using System.Collections;

using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Coroutines;

using UnityEngine;
using UnityEngine.UI;

public class BIO_SingleUseActionIndicator : BIO_OptionalSidebarElement {
    static readonly string initAnimName = "BIO_SingleUseToken_Init";
    static readonly string useAnimName = "BIO_SingleUseToken_UseToken";
    static readonly string restoreAnimName = "BIO_SingleUseToken_RestoreToken";
    
    [SerializeField] Image icon;
    [SerializeField] Animation anim;

    [Header("If non-empty, asset will be pulled from propertybadge loc bundle")]
    [SerializeField] string localizedAssetName;


    public override void Initialize() {
        if (!string.IsNullOrEmpty(localizedAssetName)) {
            AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(LoadAndApplyLocalizedIcon(localizedAssetName));
        }
        
        base.Initialize();
        if (!anim) { return; }
        anim.Play(initAnimName);
    }

    public void SetActionUsabilityAppearance(bool isUsable) {
        if (!anim) { return; }
        anim.Play(isUsable ? restoreAnimName : useAnimName);
    }
    
    /// <summary>
    /// Loads the property badge bundle for the cached language only if it isn't loaded yet, keeping
    /// it loaded, then requests the sprite; the current icon stays if no asset comes back.
    /// </summary>
    IEnumerator LoadAndApplyLocalizedIcon(string iconAssetName) {
        string iconBundleName = Inner3dController.GetPropertyBadgeBundleNameForLoc(MonoSingleton<MatchManager>.instance.CachedSubstitutionLangID_LowerCase);
        if (!AssetBundleManager.instance.IsAssetBundleLoaded(iconBundleName)) {
            yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams { bundleName = iconBundleName, keepAlive = true });
        }

        AssetBundleManager.AssetRequest<Sprite> iconLoadRequest = new AssetBundleManager.AssetRequest<Sprite> {
            assetName = iconAssetName,
            bundleName = iconBundleName
        };
        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(iconLoadRequest);

        if (iconLoadRequest.asset) {
            icon.sprite = iconLoadRequest.asset;
        }
    }
}
