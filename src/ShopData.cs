/*
 * Shop bundle data deserialized from JSON as parallel per-bundle lists, with contents stored as
 * nested lists indexed by bundle and then by item. Bundles combines them into records on first
 * access. CreateDummyShopData serializes five sample bundles into a file under the data path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using UnityEngine;

[Serializable]
public class ShopData
{
	public enum ContentType
	{
		THEME_DECK = 0,
		BOOSTER,
		CURRENCY_HARD,
		CURRENCY_SOFT
	}

	public class BundleContents
	{
		public int itemType;
		public int amount;
		public string icon;
	}

	public class BundleInfo
	{
		public string name;
		public float price;
		public DateTime expiration;
		public List<BundleContents> content;
	}

	[JsonProperty] private List<string> bundleNames;
	[JsonProperty] private List<float> bundlePrices;
	[JsonProperty] private List<double> bundleExpirationDates;
	[JsonProperty] private BundleContentsJson bundleContents;

	[Serializable]
	private class BundleContentsJson
	{
		public List<List<int>> itemTypes;
		public List<List<int>> amounts;
		public List<List<string>> icons;
	}

	/// <summary>
	/// Builds one bundle per name, with one content entry per item type in
	/// bundleContents.itemTypes[i]; the matching amounts and icons lists must be at least as long.
	/// Expirations are stored as OLE Automation dates. The source lists are nulled after the first
	/// build, so later calls return the cached list.
	/// </summary>
	[JsonIgnore] public IEnumerable<BundleInfo> Bundles
	{
		get
		{
			if ( bundles == null )
			{
				bundles = new List<BundleInfo>();

				for ( int i = 0; i < bundleNames.Count; i++)
				{
					var bundleContents = new List<BundleContents>();
					// The local list shadows the field, so the field is reached through this.
					for (int j = 0; j < this.bundleContents.itemTypes[i].Count; j++)
					{
						bundleContents.Add(new BundleContents
						{
							itemType = this.bundleContents.itemTypes[i][j],
							amount = this.bundleContents.amounts[i][j],
							icon = this.bundleContents.icons[i][j]
						});
					}

					bundles.Add(new BundleInfo
					{
						name = bundleNames[i],
						price = bundlePrices[i],
						expiration = DateTime.FromOADate(bundleExpirationDates[i]),
						content = bundleContents
					});
				}

				bundleNames = null;
				bundlePrices = null;
				bundleExpirationDates = null;
				bundleContents = null;
			}
			return bundles;
		}
	}
	private List<BundleInfo> bundles;

	public static void CreateDummyShopData()
	{
		string dummyData = JsonConvert.SerializeObject(new ShopData
		{
			bundleNames = new List<string>
			{
				"Fake Bundle 1",
				"Fake Bundle 2",
				"Fake Bundle 3",
				"Fake Bundle 4",
				"Fake Bundle 5"
			},
			bundlePrices = new List<float>
			{
				45.99f,
				89.99f,
				120.12f,
				499f,
				1234f
			},
			bundleExpirationDates = new List<double>{
				new DateTime(2019, 12, 25).ToOADate(),
				new DateTime(2019, 11, 24).ToOADate(),
				new DateTime(2019, 12, 01).ToOADate(),
				new DateTime(2019, 12, 10).ToOADate(),
				new DateTime(2019, 10, 31).ToOADate()
			},
			bundleContents = new BundleContentsJson
			{
				itemTypes = Enumerable.Repeat(new List<int>
				{
					0, 1, 2
				}, 5).ToList(),
				amounts = Enumerable.Repeat(new List<int>
				{
					1, 5, 250
				}, 5).ToList(),
				icons = Enumerable.Repeat(new List<string>
				{
					"theme_deck_icon",
					"booster_pack_icon",
					"hard_currency_icon"
				}, 5).ToList()
			}
		});

		string path = Path.Combine( Application.dataPath, "shopData.json");
		// An existing file's attributes are reset to Normal so a read-only file can still be
		// overwritten.
		if ( File.Exists( path ) )
		{
			File.SetAttributes( path, FileAttributes.Normal );
		}

		File.WriteAllText(path, dummyData);
	}
}
