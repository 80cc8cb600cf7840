/*
 * After the base loader finishes, sets the fitter's aspect ratio from the loaded texture, or to a
 * square ratio of 1 if loading fails.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RawImageAspectRatioLoader : RawImageGraphicLoader
{
    [SerializeField] private AspectRatioFitter aspectFitter;

    protected override IEnumerator OnLoadComplete(string loadedAssetName)
    {
        yield return base.OnLoadComplete(loadedAssetName);

        // The float cast avoids integer division: 512×256 gives 2.0, and 256×512 gives 0.5 rather
        // than 0.
        aspectFitter.aspectRatio = (float)cardImage.texture.width / cardImage.texture.height;
        yield break;
    }

    protected override void OnLoadFailure(string failedLoadedBundleName)
    {
        base.OnLoadFailure(failedLoadedBundleName);
        aspectFitter.aspectRatio = 1.0f;
    }
}
