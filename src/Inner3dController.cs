/*
 * Builds the condensed card visuals. It picks the full-art or standard art group from the card's
 * properties, hides every optional frame object, sets atlas UVs for the background and outer
 * border, and enables the frame objects keyed by property. It then spawns tag and plate prefabs
 * from a language-specific asset bundle under named anchors. The spawning runs as coroutines on
 * AnywhereCoroutine rather than on this component. Each coroutine captures _attachmentGeneration
 * when it starts, so a later despawn or re-setup makes loads still in flight drop their result
 * instead of attaching stale tags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Plugins;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Collections.Reorderable;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.U2D;

public class Inner3dController : MonoBehaviour
{
	[Serializable]
	public class CondensedFrameDict : ReorderableDictionary<CardProperty,GameObject,CondensedFrameDict.Kvp>
	{
		[Serializable]
		public class Kvp : BKvp {}

		/// <summary>
		/// Offers the enum value one above a duplicate key as the replacement key.
		/// </summary>
		public override CardProperty GetUniqueKey(CardProperty duplicateKey)
		{
			return duplicateKey + 1;
		}
	}

	[Serializable]
	public class AnchorMap : ReorderableDictionary<CondensedCardConfig.AnchorPoint,Transform,AnchorMap.Kvp>
	{
		[Serializable]
		public class Kvp : BKvp {}

		public override CondensedCardConfig.AnchorPoint GetUniqueKey(CondensedCardConfig.AnchorPoint duplicateKey)
		{
			return duplicateKey + 1;
		}
	}

	[SerializeField]
	UnityEngine.MeshRenderer _persistentOuterFrameMesh = null;

	[SerializeField]
	UnityEngine.MeshRenderer _cardBackRenderer = null;

	public MeshRenderer CardBackRenderer => this._cardBackRenderer;

	public GameObject InnerCardRootObject => base.gameObject;

	// Monolithic class to encapsulate the three bundle assets for full/standard art
	[Serializable]
	public class CondensedArtGroup
	{
		public Transform GroupRoot;
		public MeshRenderer Background;
		public MeshRenderer Illustration;

		/// <summary>
		/// Frame objects keyed by card property. Setup enables the entry for every matching
		/// property.
		/// </summary>
		[Header("Any inner frame mapped to NONE serves as fallback if no other properties have associated frames.")]
		public CondensedFrameDict InnerFrameOptions;
		public CondensedFrameDict OuterFrameOptions;

		public void SetGroupEnabled(bool isEnabled)
		{
			this.GroupRoot.gameObject.SetActive(isEnabled);
		}

		public void DisableAllFrameOptions()
		{
			foreach(var frameOption in this.InnerFrameOptions)
			{
				if(frameOption.Value)
				{
					if(frameOption.Value.activeSelf)
					{
						frameOption.Value.SetActive(false);
					}
				}
			}

			foreach(var frameOption in this.OuterFrameOptions)
			{
				if(frameOption.Value)
				{
					if(frameOption.Value.activeSelf)
					{
						frameOption.Value.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Unity maps data serialized under the name anchorsByCastedEnum onto this field.
	/// </summary>
	[FormerlySerializedAs("anchorsByCastedEnum"), SerializeField]
	AnchorMap anchorsByType = new AnchorMap();

	/// <summary>
	/// Every tag instantiated since the last despawn, destroyed together by
	/// DespawnCondensedFrameElements.
	/// </summary>
	List<GameObject> spawnedElements = new List<GameObject>();

	/// <summary>
	/// Bumped on each despawn. Example: setup runs twice before bundles load; the first coroutines
	/// hold 0, see 1 after loading, and exit without instantiating.
	/// </summary>
	int _attachmentGeneration;

	[SerializeField]
	CondensedArtGroup fullArtGroup;

	[SerializeField]
	CondensedArtGroup standardArtGroup;

	/// <summary>
	/// Null until SetupCondensedFrameElements first runs.
	/// </summary>
	CondensedArtGroup _activeArtGroup;

	Transform GetAnchor(CondensedCardConfig.AnchorPoint anchorPoint) => this.anchorsByType[anchorPoint];

	public void SetupCondensedFrameElements(CardFormat cardFormat, List<CardProperty> cardProperties, EnergyType energyType, CardStage cardStage, bool hasAbility, string cardOrSetID, CardFormat cardSourceFormat)
	{
		// One full-art property anywhere in the list switches the whole card to the full-art
		// group.
		bool isFullArt = cardProperties.Any(prop => CondensedCardConfig.FullArtProperties.Contains(prop));

		string cardSeries = CondensedCardConfig.Utils.ExtractSeriesNameFromCardIDOrSet(cardOrSetID);

		// Runs first because SetupBackground, SetupOuterFrame and SetupInnerFrame all read
		// _activeArtGroup.
		this.SetupAppropriateArtGroup(isFullArt);

		// Clears both groups before the frame steps enable their matches, so objects left from a
		// previous card don't stay active.
		this.DisableAllOptionalFrameElements();

		this.SetupBackground(isFullArt, cardProperties, energyType, cardFormat);

		this.SetupOuterFrame(cardProperties, cardFormat, cardSeries);

		this.SetupInnerFrame(cardProperties);

		this.SpawnPropertyAttachments(cardProperties, cardStage, cardFormat, hasAbility, cardSeries);
	}

	public void DespawnCondensedFrameElements()
	{
		// Incremented before destroying, so coroutines still loading can't add to the list after
		// it is cleared.
		this._attachmentGeneration++;
		foreach(var propertyAttachment in this.spawnedElements)
		{
			this.DespawnPropertyTag(propertyAttachment);
		}
		this.spawnedElements.Clear();
	}

	void SpawnPropertyAttachments(IEnumerable<CardProperty> cardProperties, CardStage cardStage, CardFormat format, bool hasAbility, string series)
	{
		// Clears earlier attachments and invalidates pending loads before new coroutines capture
		// the new generation.
		DespawnCondensedFrameElements();

		this.AttachCardStageTag(cardProperties, cardStage);
		this.AttachCardPropertyTags(cardProperties);

		this.AttachHeaderPlates(format, cardProperties, series);
		this.AttachFooterPlates(hasAbility, series);
	}

	void SetupAppropriateArtGroup(bool isFullArt)
	{
		this._activeArtGroup = isFullArt ? this.fullArtGroup : this.standardArtGroup;

		this.fullArtGroup.SetGroupEnabled(isFullArt);
		this.standardArtGroup.SetGroupEnabled(!isFullArt);
	}

	void SetupOuterFrame(List<CardProperty> cardProperties, CardFormat cardFormat, string cardSeries)
	{

		// Set the Atlasable frame
		var baseFrameSpriteName = CondensedCardConfig.OuterBorderAssetDefinition.GetOuterBorderSpriteName(cardProperties, cardFormat, cardSeries);

		// The outer border is a UV window on a shared atlas material, selected by properties,
		// format and series.
		ManagerSingleton<ResourceManager>.instance._AtlasManager.SetUVOnMaterial(this._persistentOuterFrameMesh, ResourceManager.OuterBorderAtlasName, ManagerSingleton<ResourceManager>.instance._AtlasManager.GetSpriteUVCoordinates(ResourceManager.OuterBorderAtlasName, baseFrameSpriteName));

		//Enable any non-atlasable elements
		foreach(var property in cardProperties)
		{
			if(this._activeArtGroup.OuterFrameOptions.TryGetValue(property, out var outerFrameGameObj))
			{
				outerFrameGameObj.SetActive(true);
			}
		}
	}

	void SetupInnerFrame(List<CardProperty> cardProperties)
	{
		// Set by any matched property, including NONE if the list contains it. The NONE frame is
		// the fallback only when nothing matched.
		bool foundNonNone = false;
		foreach(var property in cardProperties)
		{
			if(this._activeArtGroup.InnerFrameOptions.TryGetValue(property, out var innerFrameGameObj))
			{
				innerFrameGameObj.SetActive(true);
				foundNonNone = true;
			}
		}

		if(!foundNonNone)
		{
			// enable NONE frame
			if(this._activeArtGroup.InnerFrameOptions.TryGetValue(CardProperty.NONE, out var noneFrameObj))
			{
				noneFrameObj.SetActive(true);
			}
		}
	}

	void DisableAllOptionalFrameElements()
	{
		this.fullArtGroup.DisableAllFrameOptions();
		this.standardArtGroup.DisableAllFrameOptions();
	}

	void AttachCardStageTag(IEnumerable<CardProperty> properties, CardStage stage)
	{
		// Cards with stage NONE, or a stage with no tag settings, get no stage tag.
		if(stage == CardStage.NONE)
		{
			return;
		}

		var tagSettings = CondensedCardConfig.StageTagAssetDefinition.GetTagForStage(stage);
		if(tagSettings == null)
		{
			return;
		}
		AnywhereCoroutine.Instance.unmanaged.StartCoroutine(this.SpawnPropertyTag(tagSettings, properties));
	}

	void AttachCardPropertyTags(IEnumerable<CardProperty> properties)
	{
		// declare any standard property tags
		foreach(var property in properties)
		{
			var tagSettings = CondensedCardConfig.PropertyTagAssetDefinition.GetTagForProperty(property);
			if(tagSettings != null)
			{
				// One coroutine per property that has tag settings. The full list is passed so
				// SubassetName can pick a sprite from all the properties.
				AnywhereCoroutine.Instance.unmanaged.StartCoroutine(this.SpawnPropertyTag(tagSettings, properties));
			}
		}
	}

	void SetupBackground(bool isFullArt, List<CardProperty> properties, EnergyType cardTyping, CardFormat format)
	{
		var bgAtlasAssetName = CondensedCardConfig.BackgroundDefinition.GetBackgroundAtlasName(isFullArt);
		var targetBackgroundAtlasedIndex = CondensedCardConfig.BackgroundDefinition.GetAtlasedSpriteName(isFullArt, properties, cardTyping, format);

		ManagerSingleton<ResourceManager>.instance._AtlasManager.SetUVOnMaterial(this._activeArtGroup.Background, bgAtlasAssetName, ManagerSingleton<ResourceManager>.instance._AtlasManager.GetSpriteUVCoordinates(bgAtlasAssetName, targetBackgroundAtlasedIndex));
	}

	void AttachHeaderPlates(CardFormat format, IEnumerable<CardProperty> cardProperties, string cardID)
	{
	}

	static bool IsTrainer(CardFormat format)
	{
		return format == CardFormat.Item
			|| format == CardFormat.Support
			|| format == CardFormat.Stadium
			|| format == CardFormat.Tool
			|| format == CardFormat.SupportEvolution
			|| format == CardFormat.ToolEvolution;
	}

	void AttachFooterPlates(bool hasAbility, string series)
	{
		// declare localized ability name or shared rules directive
		if(hasAbility)
		{
			AnywhereCoroutine.Instance.unmanaged.StartCoroutine(this.SpawnLocalizedAbilityPlateForSeries(series));
		}
		else
		{
			var footerAnchor = this.GetAnchor(CondensedCardConfig.AnchorPoint.Footer);

			// find and destroy ability tag if one exists
			var tagToDespawnIndex = this.spawnedElements.FindIndex(spawnedTag => spawnedTag.transform.parent == footerAnchor);
			if(tagToDespawnIndex >= 0)
			{
				this.DespawnPropertyTag(this.spawnedElements[tagToDespawnIndex]);
				this.spawnedElements.RemoveAt(tagToDespawnIndex);
			}
		}
	}

	IEnumerator SpawnLocalizedAbilityPlateForSeries(string series)
	{
		var abilityPrefabForSeries = CondensedCardConfig.AbilityTagAssetDefinition.GetAbilityTagPrefabNameBySeries(series);

		yield return this.SpawnCondensedAttachment(BundleName, abilityPrefabForSeries, CondensedCardConfig.AnchorPoint.Footer);
	}

	public static string GetPropertyBadgeBundleNameForLoc(string locID)
	{
		// Example: locID "en" gives "propertybadge_en".
		return "propertybadge_" + locID;
	}

	/// <summary>
	/// Prefers the language id cached by a live MatchManager, and otherwise asks
	/// LocalizationManager for the substitution language of "cards".
	/// </summary>
	static string BundleName => MonoSingleton<MatchManager>.instance ? GetPropertyBadgeBundleNameForLoc(MonoSingleton<MatchManager>.instance.CachedSubstitutionLangID_LowerCase) : GetPropertyBadgeBundleNameForLoc(LocalizationManager.Instance.GetSubstitutionLanguage("cards"));

	IEnumerator SpawnPropertyTag(CondensedCardConfig.TagSettings tagSettings, IEnumerable<CardProperty> properties)
	{
		yield return this.SpawnCondensedAttachment(BundleName, tagSettings.PrefabAssetName, tagSettings.AnchorPoint, tagSettings.IsAtlased, tagSettings.AtlasAssetName, tagSettings.SubassetName(properties));
	}

	IEnumerator SpawnCondensedAttachment(string tagBundleName, string prefabAssetName, CondensedCardConfig.AnchorPoint tagAnchor, bool isAtlased = false, string atlasAssetName = null, string atlasedSpriteAssetName = null)
	{
		int generation = this._attachmentGeneration;
		var prefabRequest = new AssetBundleManager.AssetRequest<GameObject>
		{
			bundleName = tagBundleName,
			assetName = prefabAssetName
		};

		// Load the tag bundle if not already loaded
		if(!AssetBundleManager.instance.IsAssetBundleLoaded(tagBundleName))
		{
			// If another overlapping request is in process just wait on it
			if(AssetBundleManager.instance.IsAssetBundleCurrentlyLoading(tagBundleName))
			{
				while(!AssetBundleManager.instance.IsAssetBundleLoaded(tagBundleName))
				{
					yield return null;
				}
			}

			// Otherwise start the load ourselevs
			else
			{
				yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams
				{
					bundleKey = "PropertyTag",
					bundleName = tagBundleName,
					keepAlive = true,
				});
			}
		}

		yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(prefabRequest);

		// The generation check comes after both awaits, since the prefab load can span frames
		// during which a despawn may happen.
		if(generation != this._attachmentGeneration)
		{
			yield break;
		}

		var anchorForTag = this.GetAnchor(tagAnchor);
		var spawnedTag = UnityEngine.Object.Instantiate(prefabRequest.asset, anchorForTag);
		// Matches the anchor's layer so the tag renders with the rest of the card.
		spawnedTag.SetLayerRecursively(anchorForTag.gameObject.layer);
		this.spawnedElements.Add(spawnedTag);

		if(isAtlased)
		{
			// The atlas texture loads in its own coroutine, so the tag can appear before its
			// sprite is applied.
			AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadTagTexureFromAtlas(spawnedTag.GetComponentInChildren<MeshRenderer>(), atlasAssetName, atlasedSpriteAssetName));
		}
	}

	void DespawnPropertyTag(GameObject tagToDespawn)
	{
		UnityEngine.Object.Destroy(tagToDespawn);
	}

	IEnumerator SetTagTextureFromAtlas(MeshRenderer renderer, CondensedCardConfig.TagSettings tagSettings, IEnumerable<CardProperty> properties)
	{
		yield return LoadTagTexureFromAtlas(renderer, tagSettings.AtlasAssetName, tagSettings.SubassetName(properties));
	}

	static IEnumerator LoadTagTexureFromAtlas(MeshRenderer renderer, string atlasAssetName, string subassetName)
	{
		var atlasRequest = new AssetBundleManager.AssetRequest<SpriteAtlas>
		{
			bundleName = BundleName,
			assetName = atlasAssetName
		};

		yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(atlasRequest);

		var atlas = atlasRequest.asset;

		renderer.ApplyMainTextureFromAtlas(atlas, subassetName);
	}

	public MeshRenderer GetActiveCondensedArtRenderer()
	{
		// Null before any setup has chosen a group.
		return this._activeArtGroup?.Illustration;
	}
}
