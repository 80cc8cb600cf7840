/*
 * Base behaviour for a displayed card. Init takes a card id, finds its row in the card database
 * singleton, works out the image bundle name and hands it to the graphic loader. On success the
 * load-complete coroutine runs; if there is no database, no row or a load error, the subclass's
 * text version is shown instead. Either way OnLoadCompleteCallback receives the result. The loaded
 * flag stops Init from starting a second load until Unload or MarkUnloaded clears it. OnDestroy
 * calls Unload, which stops the loader coroutines and can release the bundle.
 */
using System;
using System.Collections;
using CardDatabase.DataAccess;
using UnityEngine;

public abstract class Card : MonoBehaviour
{
	[SerializeField]
	private bool autoUnloadBundle = true;

	public AssetBundleGraphicLoader graphicLoader;

	protected CardBasicGraphicLoader fullCardLoader;

	/// <summary>
	/// Set before the database lookup, so a failed lookup still counts as loaded until Unload or
	/// MarkUnloaded resets it.
	/// </summary>
	private bool loaded;

	public Action<bool> OnLoadCompleteCallback;

	public string AssetBundleName { get; private set; }

	public string CardId { get; private set; }

	public CardDataRow dataRow { get; private set; }

	/// <summary>
	/// A null properties object leaves the block untouched; otherwise all seven shader floats are
	/// written.
	/// </summary>
	public static void ApplyCardMaterialProperties(ref MaterialPropertyBlock propertyBlock, CardMaterialProperties materialProperties)
	{
		if (materialProperties != null)
		{
			propertyBlock.SetFloat("_FoilOnSmoothness", materialProperties.foilOnSmoothness);
			propertyBlock.SetFloat("_Smoothness", materialProperties.smoothness);
			propertyBlock.SetFloat("_Glossiness", materialProperties.glossiness);
			propertyBlock.SetFloat("_Metallic", materialProperties.metallic);
			propertyBlock.SetFloat("_NonFoilsheen", materialProperties.nonFoilsheen);
			propertyBlock.SetFloat("_OverallBrightness", materialProperties.brightness);
			propertyBlock.SetFloat("_ShadowDarknessLimit", materialProperties.shadowDarknessLimit);
		}
	}

	protected virtual void OnDestroy()
	{
		Unload();
	}

	public void MarkUnloaded()
	{
		loaded = false;
	}

	public void SetForcedAssetSuffix(string forcedSuffix)
	{
		graphicLoader.SetForcedAssetSuffix(forcedSuffix);
	}

	public void ClearForcedAssetSuffix()
	{
		graphicLoader.ClearForcedAssetSuffix();
	}

	/// <summary>
	/// Card id, callback and bundle key are refreshed on every call, even when the early return for
	/// an already loaded card skips the load itself.
	/// </summary>
	public virtual void Init(string cardId, int layer = -1, Action<bool> onLoadComplete = null)
	{
		CardId = cardId;
		OnLoadCompleteCallback = onLoadComplete;
		graphicLoader.bundleKey = base.gameObject.GetInstanceID().ToString();
		// The as cast yields null when the loader is not a CardBasicGraphicLoader; the plain
		// StartLoad path is then used, and DisplayAlternateIllustration does nothing.
		fullCardLoader = graphicLoader as CardBasicGraphicLoader;
		if (loaded)
		{
			return;
		}
		loaded = true;
		// The default of -1 keeps the object's current layer.
		if (layer >= 0)
		{
			base.gameObject.SetLayerRecursively(layer);
		}
		if (ManagerSingleton<CardDatabaseManager>.instance == null)
		{
			OnAssetBundleLoadError("No card database");
			return;
		}
		dataRow = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cardId);
		if (dataRow != null)
		{
			LoadAssetBundle();
		}
		else
		{
			OnAssetBundleLoadError("Unable to find card from database: " + cardId);
		}
	}

	public virtual void Unload()
	{
		graphicLoader.EndLoaderCoroutines(true);
		if (loaded)
		{
			ClearForcedAssetSuffix();
			loaded = false;
			if (autoUnloadBundle)
			{
				graphicLoader.UnloadBundle(false, false, true);
			}
		}
	}

	public void DisplayAlternateIllustration(bool showAltIllustration)
	{
		if (fullCardLoader)
		{
			fullCardLoader.DisplayAlternateIllustration(showAltIllustration);
		}
	}

	protected virtual void LoadAssetBundle()
	{
		if (dataRow == null)
		{
			return;
		}
		AssetBundleName = CardDataRowExtensions.GetImageAssetBundleName(dataRow);
		if (fullCardLoader)
		{
			// The alternate illustration is requested when the row is a parallel holo or a
			// subclass forces it.
			fullCardLoader.StartLoad(AssetBundleName, dataRow.IsParallelHolo || ShouldForceRenderAlternateIllustration(), OnLoadComplete, OnAssetBundleLoadError);
		}
		else
		{
			graphicLoader.StartLoad(AssetBundleName, OnLoadComplete, OnAssetBundleLoadError, true);
		}
	}

	public virtual bool ShouldForceRenderAlternateIllustration()
	{
		return false;
	}

	protected virtual IEnumerator OnLoadComplete(string obj)
	{
		OnLoadCompleteCallback?.Invoke(true);
		// Reapplies the root's own layer to every descendant, so all children end up on the root's
		// layer.
		base.gameObject.SetLayerRecursively(base.gameObject.layer);
		yield break;
	}

	/// <summary>
	/// The text version is built before the callback reports false.
	/// </summary>
	private void OnAssetBundleLoadError(string obj)
	{
		LoadTextVersion();
		OnLoadCompleteCallback?.Invoke(false);
	}

	protected abstract void LoadTextVersion();

	public class CardMaterialProperties
	{
		public float foilOnSmoothness;

		public float smoothness;

		public float glossiness;

		/// <summary>
		/// Defaults used when a field is not set: metallic 0.8, brightness and shadow limit 1, the
		/// rest 0.
		/// </summary>
		public float metallic = 0.8f;

		public float nonFoilsheen;

		public float brightness = 1f;

		public float shadowDarknessLimit = 1f;
	}
}
