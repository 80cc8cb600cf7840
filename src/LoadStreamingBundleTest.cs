/*
 * On start, waits for the asset bundle manager to load a streaming bundle under one key and
 * fetches the loaded bundle. It then shows the bundle's asset named "image" in a RawImage, trying
 * Texture and then Texture2D. If neither load returns an asset, the image is left untouched.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Bundles;
using UnityEngine;
using UnityEngine.UI;

public class LoadStreamingBundleTest : MonoBehaviour
{
    [SerializeField]
    private RawImage testImage;
    
    private IEnumerator Start()
    {
        yield return AssetBundleManager.instance.Testing_LoadStreamingAssetBundle(new AssetBundleManager.LoadParams()
        {
            bundleKey = "meowth",
            bundleName = "meowth",
            keepAlive = true,
        }, "");

        AssetBundle bundle = AssetBundleManager.instance.GetLoadedAssetBundle("meowth", null);

        Texture image = bundle.LoadAsset<Texture>("image");

        // Couldn't find it as a texture, now, try as a texture2d
        if (!image)
        {
            image = bundle.LoadAsset<Texture2D>("image");
        }

        if (image)
        {
            testImage.texture = image;
        }
    }

    private void Update()
    {

    }
}
