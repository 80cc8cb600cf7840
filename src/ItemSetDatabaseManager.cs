/*
 * Loads item set definitions from several config documents into one dictionary and serves lookups
 * from it. Initialize runs RequestItemSetDatabase, which wraps FetchItemSetDatabaseConfig in a
 * time-gated request built once and reused on later calls. The fetch fills a fresh dictionary from
 * three fixed documents, then from one document per name in the set manifest, and only then
 * replaces _itemSets. Readers therefore see either the previous map or the complete new one, never
 * a half-filled one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedLogicUtils;
using SharedLogicUtils.Config;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;

public class ItemSetDatabaseManager : ManagerSingleton<ItemSetDatabaseManager>
{
	#region Service Variables
	private const string ITEM_SET_DATABASE_DOC_NAME = "item-set-database";
	private const string ITEM_SET_DATABASE_DOC_VERSION = "0.0";
	private const string ITEM_SET_DATABASE_AVATAR_DOC_NAME = "item-set-database-avatar";
	private const string ITEM_SET_DATABASE_AVATAR_DOC_VERSION = "0.0";
	private const string ITEM_SET_DATABASE_DECK_CUSTOMIZATION_DOC_NAME = "item-set-database-deck-customization";
	private const string ITEM_SET_DATABASE_DECK_CUSTOMIZATION_DOC_VERSION = "0.0";

	private const string CARD_ITEM_VERSION = "0.0";

	private const string ITEM_SET_DATABASE_DOC_KEY = "itemsets";

	/// <summary>
	/// Created on the first call to RequestItemSetDatabase and kept, so later calls go through the
	/// same gate and its blocking results.
	/// </summary>
	private ProfileServiceManager.TimeGatedRequest itemSetConfigDocRequest;

	#region Dependencies
	public override List<Type> Dependencies
	{
		get
		{
			return new List<Type>() { typeof(ConfigManager) };
		}
	}


	#endregion
	#endregion

	#region Public Variables
	/// <summary>
	/// Null until the first fetch completes; TryGetItemSet checks for that.
	/// </summary>
	public Dictionary<string, ItemSet> ItemSets { get { return _itemSets; } }
	#endregion

	#region Private Variables
	Dictionary<string, ItemSet> _itemSets;
	#endregion

	#region Public Function
	/// <summary>
	/// The id is lowercased before lookup, so only keys stored in lowercase can match: "Base1"
	/// looks up "base1". A null id throws on ToLower.
	/// </summary>
	public static bool TryGetItemSet(string id, out ItemSet itemSet)
	{
		// The out parameter must be assigned before the early return, so callers get a fresh
		// ItemSet when the manager or its map is missing; on a lookup miss TryGetValue overwrites
		// it with the type's default.
		itemSet = new ItemSet();
		if (instance == null || instance.ItemSets == null)
		{
			return false;
		}
		return instance.ItemSets.TryGetValue(id.ToLower(), out itemSet);
	}

	/// <summary>
	/// Merges one config document's "itemsets" entry into the shared dictionary passed by the
	/// caller. Dictionary.Add throws if an id already came from an earlier document.
	/// </summary>
	async Task AddedConfigToItemSets(string docId, Dictionary<string, ItemSet> itemSets)
	{
		var configTask = ConfigManager.GetValueAsync<Dictionary<string, ItemSet>>(docId, ITEM_SET_DATABASE_DOC_KEY, (ErrorResponse response) =>
		 {
			 
		 });

		await configTask;
		// Only results of a task that did not fault are merged.
		if (configTask.IsFaulted == false)
		{
			foreach (KeyValuePair<string, ItemSet> itemSetConfig in configTask.Result)
			{
				itemSets.Add(itemSetConfig.Key, itemSetConfig.Value);
			}
		}
	}

	#endregion

	#region Protected Function
	protected override System.Collections.IEnumerator Initialize()
	{
		yield return RequestItemSetDatabase();
	}
	#endregion

	#region Private Functions
	public System.Collections.IEnumerator RequestItemSetDatabase()
	{
		// initialize the request on the first load
		if (itemSetConfigDocRequest == null)
		{
			itemSetConfigDocRequest = new ProfileServiceManager.TimeGatedRequest(FetchItemSetDatabaseConfig, 2f);
		}

		yield return itemSetConfigDocRequest.DoRequest();

		switch (itemSetConfigDocRequest.GetResult())
		{
			case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_TIME_GATE:
				break;
			case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_BLOCKED_ALREADY_REQUESTING:
				break;
			case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_FAILED:
				break;
			case ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_SUCCESS:
				break;
		}
	}

	/// <summary>
	/// Documents are awaited one after another, so their merge order is fixed: main, avatar, deck
	/// customization, then manifest sets in manifest order.
	/// </summary>
	private async Task<bool> FetchItemSetDatabaseConfig()
	{
		Dictionary<string, ItemSet> itemSets = new Dictionary<string, ItemSet>();

		await AddedConfigToItemSets(ConfigUtils.GetDocumentID(ITEM_SET_DATABASE_DOC_NAME, ITEM_SET_DATABASE_DOC_VERSION), itemSets);
		await AddedConfigToItemSets(ConfigUtils.GetDocumentID(ITEM_SET_DATABASE_AVATAR_DOC_NAME, ITEM_SET_DATABASE_AVATAR_DOC_VERSION), itemSets);
		await AddedConfigToItemSets(ConfigUtils.GetDocumentID(ITEM_SET_DATABASE_DECK_CUSTOMIZATION_DOC_NAME, ITEM_SET_DATABASE_DECK_CUSTOMIZATION_DOC_VERSION), itemSets);

		// The manifest must contain a "sets" key; indexing a missing key throws before _itemSets
		// is replaced.
		Dictionary<string, string[]> manifest = await ConfigManager.GetDataFromConfigAsync<Dictionary<string, string[]>>(ConfigManager.ConfigDocumentType.set_manifest, "manifest");
		foreach (string docName in manifest["sets"])
		{
			// Each set name becomes a suffixed document name: a manifest entry "foo" gives
			// GetDocumentID("item-set-database-foo", "0.0").
			await AddedConfigToItemSets(ConfigUtils.GetDocumentID($"{ ITEM_SET_DATABASE_DOC_NAME}-{docName}", ITEM_SET_DATABASE_DOC_VERSION), itemSets);
		}

		// Assigned only after every document is merged.
		_itemSets = itemSets;
		return true;
	}
	#endregion
}
