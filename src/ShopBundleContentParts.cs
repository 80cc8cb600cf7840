/*
 * One row of a shop bundle's contents, showing an icon loaded from the shop icon bundle and a
 * label built from the item type and amount.
 */
using TMPro;
using System.Collections;
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;
using UnityEngine.UI;

public class ShopBundleContentParts : MonoBehaviour
{
	public Image image;
	public TextMeshProUGUI labelText;

	private bool GetIsActive() //A simple check to be used by YieldUntilTrue()
	{
		return gameObject.activeInHierarchy;
	}

	public void Setup(ShopData.BundleContents content)
	{
		// Waits until the object is active in the hierarchy, because a coroutine cannot start on
		// an inactive object. The command then starts the icon load and sets the label.
		AnywhereCoroutine.Instance.YieldUntilTrue(GetIsActive).ThenExecute(Command.Obtain(this, content, delegate(ShopBundleContentParts self, ShopData.BundleContents c) {
			self.StartCoroutine(self.LoadIcon(c.icon));
			self.labelText.text = GetLabelTextByContentType(c);
		}));
	}

	IEnumerator LoadIcon(string icon)
	{
		// The bundle must be loaded before the sprite can be requested from it.
		yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams
		{
			bundleName = "shop_icons",
			bundleKey = "shop"
		});

		AssetBundleManager.AssetRequest<Sprite> iconAsset = new AssetBundleManager.AssetRequest<Sprite>()
		{
			bundleName = "shop_icons",
			assetName = icon,
			resourcesPath = "FrontEndData/"
		};
		yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(iconAsset);
		image.sprite = iconAsset.asset;

		yield return null;
	}

	/// <summary>
	/// Plural wording is used for amounts above 1. Amounts are grouped with the current culture,
	/// for example 1500 boosters give "1,500 Boosters" in English. Types not listed give an empty
	/// string.
	/// </summary>
	private static string GetLabelTextByContentType(ShopData.BundleContents content)
	{
		switch (content.itemType)
		{
			case (int)ShopData.ContentType.THEME_DECK:
			return string.Format("{0:n0} {1}", content.amount, content.amount > 1 ? "Theme Decks" : "Theme Deck");

			case (int)ShopData.ContentType.BOOSTER:
			return string.Format("{0:n0} {1}", content.amount, content.amount > 1 ? "Boosters" : "Booster");

			case (int)ShopData.ContentType.CURRENCY_HARD:
			return string.Format("{0:n0} Hard Currency", content.amount);

			case (int)ShopData.ContentType.CURRENCY_SOFT:
			return string.Format("{0:n0} Soft Currency", content.amount);
		}

		return "";
	}
}
