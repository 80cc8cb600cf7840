/*
 * Loads a card's front graphic onto a mesh renderer from an asset bundle. When loading starts, the
 * mesh shows the loading material. If the "_t" thumbnail bundle is already loaded and a default
 * material is set, the mesh then shows the thumbnail in this card's own copy of the default
 * material. When the base loader reports completion, MaterialManager builds the full material from
 * the bundle's manifest, picking the "_ph" manifest when isPH is set, and applies this card's
 * material properties through a callback. On error it falls back to the thumbnail or the loading
 * material. The properties are read each time a material is built, so they must be set before that
 * happens.
 */
using System;
using System.Collections;
using PathologicalGames;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.CardShaders;
using LANNOLIX.GameSettings;
using LANNOLIX.NetworkSystem;
using LANNOLIX.NewRelic;
using UnityEngine;

public class CardBasicGraphicLoader : AssetBundleGraphicLoader
{
    public override int Timeout => 5;
    /// <summary>
    /// Chooses the manifest in OnLoadComplete: "MaterialManifest_ph" when true, "MaterialManifest"
    /// otherwise.
    /// </summary>
    public bool isPH { get; private set; }

    [SerializeField]
    public MeshRenderer cardFrontMesh;
    [SerializeField] private Material defaultMaterial;
    [SerializeField] private Material loadingMaterial;
    public Material CardFrontMaterial => cardFrontMesh.sharedMaterial;

    /// <summary>
    /// Null until SetMaterialProperties is called; while null, UpdateCardFrontMaterial writes its
    /// own default values.
    /// </summary>
    private Card.CardMaterialProperties materialProperties;

    public void StartLoad(string bundleName, bool isPH, OnLoadCompleteDel onLoadSuccess=null, Action<string> onLoadFail=null)
    {
        // Stored before the base load begins, because OnLoadComplete reads it when the base class
        // calls back.
        this.isPH = isPH;
        base.StartLoad(bundleName, onLoadSuccess, onLoadFail);
    }

    public void SetMaterialProperties(Card.CardMaterialProperties newProperties)
    {
        materialProperties = newProperties;
    }

    /// <summary>
    /// Passed to MaterialManager as the setMaterialProperties callback, so the manager can write
    /// this card's current properties into the renderer's property block.
    /// </summary>
    private void ApplyCardMaterialProperties(ref MaterialPropertyBlock propertyBlock)
    {
        Card.ApplyCardMaterialProperties(ref propertyBlock, materialProperties);
    }
        
    protected override IEnumerator OnLoadStart(string bundleName)
    {
        // Replaces the previous card's picture right away, so it does not stay visible while the
        // new bundle loads.
        OverwriteFrontMaterial(loadingMaterial);

        // The thumbnail lives in a bundle named after the card bundle plus "_t", with an asset of
        // the same name: "sm9_en_001" gives bundle and asset "sm9_en_001_t".
        string lowResBundleName = bundleName + "_t";
        // A thumbnail is used only if its bundle is already loaded. This path does not start
        // loading it, so otherwise the loading material stays.
        if (AssetBundleManager.instance.IsAssetBundleLoaded(lowResBundleName) && defaultMaterial != null)
        {
            var cardThumbnail = new AssetBundleManager.AssetRequest<Texture2D>
            {
                bundleName = lowResBundleName,
                assetName = lowResBundleName
            };

            yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(cardThumbnail);
            // If the thumbnail asset is missing, the failure is reported and the loading material
            // stays in place.
            if (cardThumbnail.asset == null)
            {
                //--- NEWRELIC: FAILED LOADING CARD IMAGE (LOW RES) ---
                ManagerSingleton<NewRelicManager>.instance.api.Post(InsightsEvent.GetSESEvent("FailedCardImageLoad").Add("Location", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name).Add("CardID", loadedBundleName).Add("CardType", "LowRes"));
                yield break;
            }
            OverwriteFrontMaterial(defaultMaterial);
            UpdateCardFrontMaterial(defaultMaterial, cardThumbnail.asset);
        }
    }

    private void OverwriteFrontMaterial(Material newMat)
    {
        // Skips the change when the renderer is unassigned or destroyed.
        if (cardFrontMesh)
        {
            cardFrontMesh.sharedMaterial = newMat;
        }
    }

    protected override IEnumerator OnLoadComplete(string loadedAssetName)
    {
        // Unity's bool check on the component: the coroutine stops doing work if this loader was
        // destroyed before completion.
        if (this)
        {
            AssetBundle bundle = AssetBundleManager.instance.GetLoadedAssetBundle(loadedAssetName);
            var materialUpdateRequest = new MaterialManager.MaterialUpdateRequest
            {
                meshRenderer = cardFrontMesh, cardBundle = bundle, optManifestName = isPH ? "MaterialManifest_ph" : "MaterialManifest",
                setMaterialProperties = (ref MaterialPropertyBlock block) => ApplyCardMaterialProperties(ref block)
            };
            yield return MaterialManager.Instance.UpdateMaterialCo(materialUpdateRequest);
            // Any nonzero error code counts as a failed full-resolution build and starts the
            // fallback below.
            if (materialUpdateRequest.error != 0)
            {
                //--- NEWRELIC: FAILED LOADING CARD IMAGE (HIGH RES) ---
                ManagerSingleton<NewRelicManager>.instance.api.Post(InsightsEvent.GetSESEvent("FailedCardImageLoad").Add("Location", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name).Add("CardID", loadedBundleName).Add("CardType", "HighRes"));

                // Same thumbnail lookup as in OnLoadStart, derived here from the loaded asset
                // name.
                string lowResBundleName = loadedAssetName + "_t";
                if (AssetBundleManager.instance.IsAssetBundleLoaded(lowResBundleName) &&
                    defaultMaterial != null)
                {
                    var cardThumbnail = new AssetBundleManager.AssetRequest<Texture2D>
                    {
                        bundleName = lowResBundleName,
                        assetName = lowResBundleName
                    };

                    yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(cardThumbnail);
                    OverwriteFrontMaterial(defaultMaterial);
                    UpdateCardFrontMaterial(defaultMaterial, cardThumbnail.asset);
                }
                else
                {
                    // With no thumbnail available, the card goes back to the loading material.
                    OverwriteFrontMaterial(loadingMaterial);
                }
            }
        }
    }

    /// <summary>
    /// Updates the current card loader to display either the standard or the alternate (PH) illustration.
    /// </summary>
    public void DisplayAlternateIllustration(bool showAlternate)
    {
        // The material is rebuilt from the already loaded bundle under the current
        // loadedBundleName. Nothing is reloaded; only the manifest choice changes.
        isPH = showAlternate;
        StartCoroutine(OnLoadComplete(loadedBundleName));
    }

    protected override void OnLoadFailure(string failedLoadedBundleName)
    {
        OverwriteFrontMaterial(loadingMaterial);
    }

    /// <summary>
    /// Used by the thumbnail paths: passing a texture makes the later overload work on a copy, not
    /// on defaultMaterial itself.
    /// </summary>
    private void UpdateCardFrontMaterial(Material cardMat, Texture2D thumbnailTex)
    {
        UpdateCardFrontMaterial(cardMat, thumbnailTex, "default");
    }

    private void UpdateCardFrontMaterial(Material cardMat, string label)
    {
        UpdateCardFrontMaterial(cardMat, null, label);
    }

    /// <summary>
    /// Copies the card's material properties onto the material, or onto this card's own copy of it
    /// when a texture is given. Without properties the
    /// defaults are 0, with metallic 0.8 and brightness and shadow limit 1.
    /// </summary>
    private void UpdateCardFrontMaterial(Material cardMat, Texture2D optTexture=null, string label="default")
    {
        // Stops if the component was destroyed, since this can run after a coroutine yield.
        if (!this) return;

        if (cardMat && cardMat.shader && cardFrontMesh)
        {
            // Without a texture the material is shared by every renderer that uses it, so these
            // values change all cards drawn with it; with a texture this card gets its own copy.
            cardMat.enableInstancing = true;
            if (optTexture)
            {
                cardMat = new Material(cardMat);
                cardMat.SetTexture("_MainTex", optTexture);
            }

            //Apply card material properties from the Card to this loaded material.
            cardMat.SetFloat("_FoilOnSmoothness", materialProperties?.foilOnSmoothness ?? 0);
            cardMat.SetFloat("_Smoothness", materialProperties?.smoothness ?? 0);
            cardMat.SetFloat("_Glossiness", materialProperties?.glossiness ?? 0);
            cardMat.SetFloat("_Metallic", materialProperties?.metallic ?? 0.8f);
            cardMat.SetFloat("_NonFoilsheen", materialProperties?.nonFoilsheen ?? 0);
            
            cardMat.SetFloat("_OverallBrightness", materialProperties?.brightness ?? 1);
            cardMat.SetFloat("_ShadowDarknessLimit", materialProperties?.shadowDarknessLimit ?? 1);

            // Whichever material was prepared, the original or the per-card copy, becomes the
            // renderer's shared material.
            cardFrontMesh.sharedMaterial = cardMat;
        }
    }

    protected override void CleanUpGraphic(string unloadedBundleName)
    {
        //Replace the material with a default material to prevent previous info from appearing in gameplay.
        if (cardFrontMesh)
        {
            // Each cleanup creates a new material with the shader found by the name "Diffuse",
            // with instancing enabled, so the old card texture is no longer drawn.
            cardFrontMesh.sharedMaterial = new Material (Shader.Find("Diffuse"));
            cardFrontMesh.sharedMaterial.enableInstancing = true;
        }
    }
}
