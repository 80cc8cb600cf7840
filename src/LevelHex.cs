/*
 * Shows a level number and a prestige frame on a hex badge, and plays impact particles on request.
 * The level text is formatted from the label's own starting resource ID. The frame texture loads
 * asynchronously from the prestige frame bundle on the shared coroutine runner.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.AssetBundleSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Localization;
using LANNOLIX.Coroutines;

public class LevelHex : MonoBehaviour
{
    public static readonly string frameBundleName = "prestige_frames";
    
    [SerializeField] private LocText levelDisplayText;
    [SerializeField] private RawImage prestigeHexBorder;
    [SerializeField] private List<ParticleSystem> impactFX;

    // API ////////////////////////////////////////////////////////////////

    public void SetupHex(int level, int prestigeRank)
    {
        // Uses the label's startResourceId as the format ID, with the level as its argument.
        levelDisplayText.SetTextByIDFormat(levelDisplayText.startResourceId, level);
        AnywhereCoroutine.Instance.StartCoroutine(SetupBorder(prestigeRank));
    }

    private IEnumerator SetupBorder(int prestigeRank)
    {
        AssetBundleManager.AssetRequest<Texture> textureAssetReq = new AssetBundleManager.AssetRequest<Texture>()
        {
            bundleName = frameBundleName,
            assetName = "prestige_" + prestigeRank,
            resourcesPath = "PrestigeFrames/"
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(textureAssetReq);

        // The texture is assigned only after the load yields, so the old frame stays visible until
        // then.
        this.prestigeHexBorder.texture = textureAssetReq.asset;
    }

    public void PlayPrestigeUpEffect()
    {
    }

    public void PlayBgShineEffect()
    {
    }

    public void PlayImpactEffect()
    {
        _CoreUtils.PlayParticleSystems(impactFX);
    }
}
