/*
 * Card with a text fallback and a 3D mesh. When a load completes, cards that are not hover cards
 * switch to the low-resolution "_t" bundle. The text holder is hidden once the bundle exists, and
 * any condensed-illustration request made before the bundle name was known is now carried out.
 * UseHighResIllustration can later swap in the full bundle. Unload increments loadVersion so that
 * bundle loads still in flight drop their results, and it resets the graphic to the unloaded
 * texture.
 */
using System;
using System.Collections;
using CardDatabase.DataAccess;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.CardShaders;
using LANNOLIX.NewRelic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Card3DGraphic : Card
{
	private bool showText = true;

	[Header("Text Version")]
	public GameObject textVersionHolder;

	public CardTextOverlayParts cardTxt;

	public bool isHoverCard;

	[Header("Mesh Version")]
	public GameObject meshHolder;

	[SerializeField]
	private Texture2D unloadedTexture;

	private MeshRenderer condensedRenToLoad;

	private string loadedBundleName;

	private bool forcePH;

	/// <summary>
	/// Incremented on each Unload; UseHighResIllustration saves it before its await and stops if it
	/// has changed.
	/// </summary>
	private int loadVersion;

	protected override IEnumerator OnLoadComplete(string loadedBundleName)
	{
		// The base callback and the layer reset run before any of the steps below.
		yield return base.OnLoadComplete(loadedBundleName);
		this.loadedBundleName = loadedBundleName;
		if (!isHoverCard)
		{
			// Runs on the shared AnywhereCoroutine runner rather than on this component;
			// useHighRes false picks the "_t" bundle with a 5 second timeout.
			LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(UseHighResIllustration(useHighRes: false));
		}
		if (meshHolder)
		{
			meshHolder.SetActive(true);
		}
		// The text stays visible unless the manager reports that the bundle exists.
		if (AssetBundleManager.instance.DoesAssetBundleExist(loadedBundleName) && textVersionHolder)
		{
			textVersionHolder.SetActive(false);
		}
		// Carries out a request made through LoadAndApplyCondensedCardIllustration before any
		// bundle name was known.
		if (condensedRenToLoad != null)
		{
			yield return LoadAndApplyCondensedCardIllustration(condensedRenToLoad);
			condensedRenToLoad = null;
		}
	}

	protected override void LoadTextVersion()
	{
		if (showText)
		{
			if (cardTxt)
			{
				cardTxt.Setup(base.dataRow);
			}
			if (textVersionHolder)
			{
				textVersionHolder.SetActive(true);
			}
		}
	}

	public void LoadBigCard()
	{
		condensedRenToLoad = null;
	}

	public IEnumerator LoadAndApplyCondensedCardIllustration(MeshRenderer illustrationRenderer)
	{
		// With no bundle name yet, the renderer is stored for OnLoadComplete; a later call before
		// loading replaces it, so only the last renderer is served.
		if (string.IsNullOrEmpty(loadedBundleName))
		{
			condensedRenToLoad = illustrationRenderer;
		}
		else
		{
			// For example, bundle "A_B_007" gives asset "A_B_007_c".
			string condensedAssetName = loadedBundleName + "_c";
			AssetBundleManager.AssetRequest<Texture> cardTexture = new AssetBundleManager.AssetRequest<Texture>
			{
				bundleName = loadedBundleName,
				assetName = condensedAssetName
			};
			yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(cardTexture);
			// On a nonzero error code a failure event tagged "condensed" is posted, and the
			// renderer's texture is left as it was.
			if (cardTexture.error != 0)
			{
				ManagerSingleton<NewRelicManager>.instance.api.Post(InsightsEvent.GetSESEvent("FailedCardImageLoad").Add("Location", SceneManager.GetActiveScene().name).Add("CardID", loadedBundleName).Add("CardType", "condensed"));
			}
			else
			{
				Texture asset = cardTexture.asset;
				illustrationRenderer.material.mainTexture = asset;
			}
		}
	}

	public override void Unload()
	{
		base.Unload();
		loadVersion++;
		SetGraphicToAppearUnloaded();
		// An empty name makes the next condensed request wait for a new load.
		loadedBundleName = "";
		if (cardTxt)
		{
			cardTxt.Clear();
		}
		if (textVersionHolder)
		{
			textVersionHolder.SetActive(true);
		}
		condensedRenToLoad = null;
		if (meshHolder)
		{
			meshHolder.SetActive(true);
		}
		showText = true;
	}

	/// <summary>
	/// Clears the text and hides the mesh but leaves the text holder's active state alone.
	/// </summary>
	public void SetToDamageMode()
	{
		if (cardTxt)
		{
			cardTxt.Clear();
		}
		if (meshHolder)
		{
			meshHolder.SetActive(false);
		}
	}

	/// <summary>
	/// While showText is false, LoadTextVersion does nothing until Unload sets it back to true.
	/// </summary>
	public void HideText()
	{
		showText = false;
		if (textVersionHolder)
		{
			textVersionHolder.SetActive(false);
		}
	}

	public void ForceAlternateIllustration(bool forceAlternate)
	{
		forcePH = forceAlternate;
	}

	public override bool ShouldForceRenderAlternateIllustration()
	{
		return forcePH;
	}

	public IEnumerator UseHighResIllustration(bool useHighRes = true)
	{
		// A forced alternate illustration keeps its current texture, and no bundle is loaded.
		if (ShouldForceRenderAlternateIllustration())
		{
			yield break;
		}
		int version = loadVersion;
		// High resolution uses the base bundle with a 10 second timeout; otherwise "_t" with 5
		// seconds.
		string targetBundleName = (useHighRes ? AssetBundleName : (AssetBundleName + "_t"));
		yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams
		{
			bundleName = targetBundleName,
			bundleKey = targetBundleName,
			keepAlive = true,
			timeoutInSeconds = (useHighRes ? 10 : 5)
		});
		// An Unload during the await raised loadVersion, so the result is discarded instead of
		// being applied to a reset card.
		if (version != loadVersion)
		{
			yield break;
		}
		AssetBundle loadedAssetBundle = AssetBundleManager.instance.GetLoadedAssetBundle(targetBundleName);
		MaterialManager.MaterialUpdateRequest materialUpdateRequest = new MaterialManager.MaterialUpdateRequest
		{
			meshRenderer = fullCardLoader.cardFrontMesh,
			cardBundle = loadedAssetBundle
		};
		MaterialManager.ModifyMaterialSettings settings = new MaterialManager.ModifyMaterialSettings
		{
			useHighResColor = useHighRes
		};
		yield return MaterialManager.Instance.ModifyColorTexture(materialUpdateRequest, settings);
		// A nonzero error posts a failure event tagged HighRes or LowRes.
		if (materialUpdateRequest.error != 0)
		{
			ManagerSingleton<NewRelicManager>.instance.api.Post(InsightsEvent.GetSESEvent("FailedCardImageLoad").Add("Location", SceneManager.GetActiveScene().name).Add("CardID", loadedBundleName).Add("CardType", useHighRes ? "HighRes" : "LowRes"));
		}
	}

	public void SetGraphicToAppearUnloaded()
	{
		// Needs both a full-card loader and its front mesh; otherwise nothing changes.
		if (fullCardLoader && fullCardLoader.cardFrontMesh)
		{
			MaterialManager.Instance.ApplyTextureWithNonHoloMaterialToRenderer(fullCardLoader.cardFrontMesh, unloadedTexture);
		}
	}
}
