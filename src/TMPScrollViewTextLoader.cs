/*
 * Loads a text file from the configured source when enabled, caches it, and passes it to the
 * scroll view blob for display.
 */
using System;
using System.Collections;
using System.IO;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Networking;

public partial class TMPScrollViewTextLoader : MonoBehaviour
{
	[SerializeField] private TMPScrollViewTextLoader.Source source;
	[SerializeField] private String sourcePath;
	private String _loadedText;

	public enum Source
	{
		StreamingAssets,
		AssetBundles,
		Url,
		PersistentDataPath
	}

	[SerializeField] private TMPScrollViewBlob _scrollViewBlob;

	void OnEnable()
	{
		StartCoroutine(LoadAndDisplay());
	}

	private IEnumerator LoadAndDisplay()
	{
		// Loading happens only while no text is cached, so later enables reuse the text. An empty
		// sourcePath ends the coroutine without showing the blob.
		if (String.IsNullOrEmpty(_loadedText))
		{
			if (String.IsNullOrEmpty(sourcePath))
				yield break;

			switch (source)
			{
				case Source.StreamingAssets:
					yield return LoadFromStreamingAssets();
					break;
				case Source.AssetBundles:
					yield return LoadFromAssetBundles();
					break;
				case Source.Url:
					yield return LoadFromUrl();
					break;
				case Source.PersistentDataPath:
					yield return LoadFromPersistentDataPath();
					break;
				default:
					break;
			}
		}

		_scrollViewBlob.Display();
		_scrollViewBlob.PopulateScrollViewWithText(_loadedText);
	}

	private IEnumerator LoadFromStreamingAssets()
	{
		String platformPath = "";
		// The editor reads one platform subfolder and player builds read the other.
		if (Application.isEditor)
		{ 
			platformPath = "StandaloneWindows64";
		} else
		{
			platformPath = "StandaloneOSXUniversal";
		}
		String loadPath = Application.streamingAssetsPath + "/" + platformPath + "/" + sourcePath;

		// A path that carries a URL scheme cannot be read with File, so it is fetched through a
		// web request instead.
		if (loadPath.Contains("://") || loadPath.Contains(":///"))
		{
			UnityWebRequest www = UnityWebRequest.Get(loadPath);
			yield return www.SendWebRequest();
			_loadedText = www.downloadHandler.text;
		}
		else
		{
			_loadedText = File.ReadAllText(loadPath);
		}
	}

	private IEnumerator LoadFromPersistentDataPath()
	{
		// sourcePath is a format string: "terms_{0}.txt" with language tag "en" gives
		// "terms_en.txt".
		var path = string.Format(sourcePath, LocalizationManager.Instance.localizationSettings.GetLanguageTag());
        string persistentPath = Application.persistentDataPath + "/" + path;

		// A missing file leaves the cache empty, so the blob shows a single empty line and the
		// next enable tries again.
		if (!File.Exists(persistentPath))
		{
			_loadedText = "";
			yield break;
		}

		_loadedText = File.ReadAllText(persistentPath);
		yield break;
	}
}
