/*
 * Loads the asset bundle manifests, the shader bundle and the active language with its fonts
 * during manager start-up. Initialize first makes sure an AssetBundleManager exists. It then asks
 * the config service for dated manifest directories through GetDatedAssetManifests and loads one
 * manifest per directory, building each path with GetDateBucketedManifestName and
 * PickOverrideManifestName. If no directories come back, it loads one undated manifest and throws
 * if that load fails too. After any manifest loads, the shader bundle goes to ShaderManager, and
 * localization loads last, optionally from a CSV file next to the player build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LANNOLIX;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.CardShaders;
using LANNOLIX.Localization;
using LANNOLIX.Parsing;
using _Rainier.Scripts.Network;
using _Rainier.Scripts.Localization;
using UnityEngine;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;
using ErrorResponse = SharedLogicUtils.DataTypes.ErrorResponse;

public class AssetBundleSetup : ManagerBase {
	public override List<Type> Dependencies {
		get { return new List<Type> { typeof(LocalizationConfigManager), typeof(GameSettingsEndpoint), typeof(LoginManager), typeof(ConfigManager), typeof(NetworkManager) }; }
	}

	/// <summary>
	/// When set, this replaces the "contentpath" setting as the base path for both the undated and
	/// the dated manifests.
	/// </summary>
	[SerializeField] public string manifestPathOverride = "";
	[SerializeField] public string fontsOptionsResourcesPath = "";    // Optional path from which to search Resources for the Font Bundle

	[Header("Debug Options")]
	[SerializeField] private bool forceClearCache = false;
	

	private static string _manifestSearchString;

	protected override IEnumerator Initialize() {
		if (AssetBundleManager.instance == null) {
			//Launch AssetBundle System object here
			GameObject manager = new GameObject("AssetBundleManager", typeof(AssetBundleManager));
			// The new manager object is parented under this one.
			manager.transform.SetParent(transform);
		}
		// Yields one frame at a time until the singleton reports an instance.
		while (AssetBundleManager.instance == null) {
			yield return null;
		}


		// Set the headers for when we get the manifests

		AssetBundleManager.instance.Headers = HttpHeaderProviderFactory.GetProvider(NetworkManager.GetRoles()).GetHeaders();

		// The language tag comes from the "asset_manifest" substitution, so it can differ from the
		// UI language.
		string LocaleForManifest = LocalizationManager.Instance.localizationSettings.GetSubstitutionLanguageTag("asset_manifest");
		var endPoint = ManagerSingleton<GameSettingsEndpoint>.instance.GetValue("contentpath", "");
		// The base is joined with no separator, so "content/" and locale "en" give
		// "content/manifest_en".
		string FinalManifestPath = string.IsNullOrEmpty(manifestPathOverride) 
			? endPoint + "manifest_" + LocaleForManifest : manifestPathOverride + "manifest_" + LocaleForManifest;

		bool didLoad = false;

		// HTTP get the Asset Bundle Manifests
		Task<string[]> task = GetDatedAssetManifests(onError: response => {
		});
		yield return LannoLixUtils.AsIEnumerator(task);
		// IsFaulted is tested first because reading Result on a faulted task would throw.
		// GetDatedAssetManifests returns an empty array on a missing key or bad JSON, so those
		// cases also take this fallback.
		if (task.IsFaulted || task.Result == null || task.Result.Length == 0) {
			// If the server wont return us valid response for manifests.
			//   Attempt to load the raw manifest file
			yield return AssetBundleManager.instance.LoadAssetManifest(FinalManifestPath);

			// The task's own exception is rethrown when it has one; otherwise a generic failure is
			// raised, which stops Initialize.
			if (AssetBundleManager.instance.HasRemoteManifestError()) {
				// WebService Failure!!!
				if (task.Exception != null)
					throw task.Exception;
				else
					throw new Exception("Failed to get dated manifests.\nCannot load asset bundles.");
			}
			didLoad = true;
		} else {
			// Attempt to Load ALL the asset bundles
			foreach (var bucket in task.Result) {
				// With base "content", locale "en" and bucket "b1", this loads
				// "content/b1/manifest_en_b1".
				var bucketedManifest = GetDateBucketedManifestName(endPoint, LocaleForManifest, dateBucket: bucket, pathOverride: manifestPathOverride);
				yield return AssetBundleManager.instance.LoadAssetManifest(bucketedManifest);
				// One good bucket is enough to go on; later failures do not clear the flag. The
				// fallback branch sets the flag once its manifest loads.
				didLoad |= !AssetBundleManager.instance.HasRemoteManifestError();
			}
		}

		if (didLoad) {
			string shaderbundleName = "shadersbundle";
			// This runs only after a manifest has loaded. keepAlive keeps the bundle loaded for
			// the shaders that ShaderManager takes from it.
			yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams {
				bundleKey = shaderbundleName,
				bundleName = shaderbundleName,
				priority = 0,
				progressDelegate = null,
				keepAlive = true
			});

			// If the manifest does not list the bundle, ShaderManager is left uninitialized.
			if (AssetBundleManager.instance.DoesAssetBundleExist(shaderbundleName)) {
				var shaderBundle = AssetBundleManager.instance.GetLoadedAssetBundle(shaderbundleName
					, ParamCommand.Obtain(this, (AssetBundleSetup self, string bundleName) => {
						ShaderManager.Instance.UnloadShaders();
					}));
				ShaderManager.Instance.Initialize(shaderBundle, out var _);
			}
		}


		// Fonts are looked up by the "fonts" substitution language.
		FontDict fontDict = null;
		if (LocalizationManager.Instance.fontMap) {
			var fontMap = LocalizationManager.Instance.fontMap;
			var languageTag = LocalizationManager.Instance.GetSubstitutionLanguage("fonts");
			fontMap.fontTable.TryGetValue(languageTag, out fontDict);
		}
		
		// A missing font map or a missing language entry leaves an empty FontDict, not null.
		fontDict ??= new FontDict();
		// Override Language data to load localizations from resources
		
		var loadLangOptions = new LoadLanguageOptions {
			resourcesPath = "Localization/",
		};
		
		// Check for dynamically loaded localization from the filesystem
		string extPath = Application.dataPath;
		// On macOS, dataPath is the app's Contents folder and on Windows it is the _Data folder,
		// so both branches point to a loc_extensions folder beside the application.
		if (Application.platform == RuntimePlatform.OSXPlayer)
			extPath += "/../../loc_extensions/";
		else if (Application.platform == RuntimePlatform.WindowsPlayer)
			extPath += "/../loc_extensions/";

		// The file is named by the current language tag, for example
		// "compiled_localization_en.csv". If it exists, its rows replace the localization data
		// that would otherwise be loaded from Resources.
		if (File.Exists(extPath + $"compiled_localization_{LocalizationManager.Instance.localizationSettings.GetLanguageTag()}.csv")) {
			var locCsvText = File.ReadAllText(extPath + $"compiled_localization_{LocalizationManager.Instance.localizationSettings.GetLanguageTag()}.csv");
			var locData = CSVParser.LoadFromString(locCsvText);

			LocalizationData newLocalizedData = ScriptableObject.CreateInstance<LocalizationData>();
			newLocalizedData.languageID = LocalizationManager.Instance.localizationSettings.GetLanguageTag();
			newLocalizedData.LoadValues(locData);

			loadLangOptions.overridelocalizationData = newLocalizedData;
		}
		yield return LocalizationManager.Instance.LoadLanguage(loadLangOptions, new LoadFontsOptions {
			resourcesPath = fontsOptionsResourcesPath,
			fontBundleNamesForFontIDs = fontDict
		});
	}

	/// <summary>
	/// Each missing key or JSON error reports code 44002 or 42034 through onError and returns an
	/// empty array. An exception from the document fetch faults the returned task instead.
	/// </summary>
	async Task<string[]> GetDatedAssetManifests(Action<ErrorResponse> onError) {
		ConfigDocument doc = await ConfigManager.GetDocumentAsync(id: "asset-bundle-manifest_0.0", onError: onError);

		// Open the "manifest" key
		if (!doc.keys.TryGetValue("manifest", out ConfigData manifest)) {
			onError?.Invoke(new ErrorResponse(44002, $"failed to find key manifest in document asset-bundle-manifest_0.0"));
			return Array.Empty<String>();
		}

		// Parse the contents of the "manifest" key as a JSON blob.
		try {
			// The content is expected to be a JSON object of string arrays, for example
			// {"directories":["b1","b2"]}.
			var data = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(manifest.contentString);
			// Retireive the "directories" array
			if (!data.TryGetValue("directories", out string[] dirs)) {
				onError?.Invoke(new ErrorResponse(44002, $"failed to find key directories in document asset-bundle-manifest_0.0 key manifest"));
				return Array.Empty<String>();
			}

			return dirs;
		} catch (JsonException e) {
			onError?.Invoke(new ErrorResponse(42034, $"failed to parse {"asset-bundle-manifest_0.0"} document data : {e}"));
			return Array.Empty<String>();
		}
	}

	#region Static Helper Methods
	private static string GetDateBucketedManifestName(string endPoint, string locale, string dateBucket = "", string pathOverride = "") {
		// A null or empty bucket adds no underscore, so the name becomes just "manifest_" plus the
		// locale.
		var separator = string.IsNullOrEmpty(dateBucket) ? "" : "_";
		if (string.IsNullOrEmpty(dateBucket))
			dateBucket = "";
		var manifestName = "manifest_" + locale + separator + dateBucket;

		return PickOverrideManifestName(endPoint, dateBucket, pathOverride, manifestName);
	}

	private static string PickOverrideManifestName(string endPoint, string dateBucket, string pathOverride, string manifestName) {
		var separator = '/';
		var filepath = string.IsNullOrEmpty(pathOverride) ? endPoint : pathOverride;
		// Throws when both the endpoint and the override are null or empty.
		if (string.IsNullOrEmpty(filepath)) throw new ArgumentException($"Both {nameof(endPoint)} and {nameof(pathOverride)} provided to {nameof(AssetBundleSetup)}.{nameof(PickOverrideManifestName)} are null or empty, so we can't build a valid path to the Manifest Name.");
		// A trailing '/' is added only when it is missing, so "content" and "content/" build the
		// same path.
		if (filepath[filepath.Length - 1] != separator) filepath += separator;
		return filepath + dateBucket + "/" + manifestName;
	}
	#endregion

	// Unused method
	void SaveManifestCopyLocally(object o) {
		File.WriteAllText((string)o + "/manifest.txt", AssetBundleManager.instance.GetManifestText());
	}
}
