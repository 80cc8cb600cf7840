using System.Collections;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;
using UnityEngine.Networking;

public partial class TMPScrollViewTextLoader
{
	/// <summary>
	/// sourcePath names both the bundle and the text asset in it. A missing asset gives empty text.
	/// </summary>
	private IEnumerator LoadFromAssetBundles()
	{
		yield return AssetBundleManager.instance.LoadAssetBundle(sourcePath, nameof(TMPScrollViewTextLoader));
		TextAsset textAsset = AssetBundleManager.instance.LoadAssetFromAssetBundle<TextAsset>(sourcePath, sourcePath);
		_loadedText = textAsset ? textAsset.text : "";
		AssetBundleManager.instance.UnloadAssetBundle(sourcePath, nameof(TMPScrollViewTextLoader));
	}

	/// <summary>
	/// sourcePath is the address of the text; a failed request gives empty text.
	/// </summary>
	private IEnumerator LoadFromUrl()
	{
		UnityWebRequest www = UnityWebRequest.Get(sourcePath);
		yield return www.SendWebRequest();
		_loadedText = www.result == UnityWebRequest.Result.Success ? www.downloadHandler.text : "";
	}
}
