/*
 * Fills a header's background, title and optional subtitle, preferring a localization ID over raw
 * text; Reset hides the optional layout-adjust text.
 */
using LANNOLIX.Localization;
using UnityEngine;

public class FancyHeader : MonoBehaviour
{
	[SerializeField]
	private TMPro.TextMeshProUGUI title;
	[SerializeField]
	private TMPro.TextMeshProUGUI subtitle;
	[SerializeField]
	private TMPro.TextMeshProUGUI LZLayoutAdj;
	[SerializeField]
	private PlayerBasedAssetSwap bgAssetSwap;

	/// <summary>
	/// UNKNOWN leaves the background unchanged. Text is written only where the TextMeshPro object
	/// also carries a LocText. The subtitle is shown when either its text or its ID is non-empty.
	/// </summary>
	public void Setup(PlayerID bgType, string titleText, string headerLocID = null, string subtitleText = null, string subtitleLocID = null, bool LZAdj = false)
	{
		if (bgType != PlayerID.UNKNOWN)
			bgAssetSwap.SetAssetForPlayer(bgType);

		var titleLocText = title.gameObject.GetComponent<LocText>();
		if (titleLocText)
		{
			if (string.IsNullOrEmpty(headerLocID))
				titleLocText.SetTextDirect(titleText);
			else
				titleLocText.SetTextByID(headerLocID);
		}

		subtitle.gameObject.SetActive(!string.IsNullOrEmpty(subtitleText) || !string.IsNullOrEmpty(subtitleLocID));

		var subtitleLocText = subtitle.gameObject.GetComponent<LocText>();
		if (subtitleLocText)
		{
			if (string.IsNullOrEmpty(subtitleLocID))
				subtitleLocText.SetTextDirect(subtitleText);
			else
				subtitleLocText.SetTextByID(subtitleLocID);
		}

		if (LZLayoutAdj != null)
			LZLayoutAdj.gameObject.SetActive(LZAdj);
	}

	public void Reset()
	{
		if (LZLayoutAdj != null)
			LZLayoutAdj.gameObject.SetActive(false);
	}
}
