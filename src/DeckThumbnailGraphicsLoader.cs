using System;
using System.Collections.Generic;

using RainierClientSDK.Inventory;
using SharedLogicUtils.source.DataTypes;

/// <summary>
/// Builds a deck thumbnail from an item set of the deck's featured card, coin, sleeve and deck box.
/// </summary>
public class DeckThumbnailGraphicsLoader : ItemGraphicsLoader {
    public override void Load(ItemData itemData, Action<bool> onComplete = null) {
        Load(itemData.clientId, onComplete);
    }

    /// <summary>
    /// The callback is stored before loading because LoadDeckLayout reports the result through it.
    /// </summary>
    public override void Load(string assetId, Action<bool> onComplete = null) {
        onLoadCompleteCallback = onComplete;

        LoadDeckLayout(assetId);
    }

    /// <summary>
    /// Loads a deck thumbnail layout based on the given Deck ID.
    /// </summary>
    private void LoadDeckLayout(string deckId) {
        DeckData deckItemData = GetDeckItemData(deckId);
        if (deckItemData != null) {
            ItemSet itemSetData = new ItemSet();
            itemSetData.itemSet = deckItemData.itemList;
            // The spawned loader is parented under this transform. Success is reported as soon as
            // it is spawned, not when its images finish loading.
            ItemSetGraphicTemplates.instance.SpawnItemSetGraphicLoader(itemSetData, transform).Initialize(itemSetData);
            onLoadCompleteCallback?.Invoke(true);
        }
        else {
            onLoadCompleteCallback?.Invoke(false);
        }
    }

	/// <summary>
	/// Returns null when the deck ID is not in InventoryService.deckDefinitions.
	/// </summary>
	public static DeckData GetDeckItemData(string deckId) {
		DeckRecipe definition;

		if ( InventoryService.deckDefinitions.TryGetValue( deckId, out definition ) ) {
			return GetDeckItemData(definition);
		}

		return null;
	}

	/// <summary>
	/// Always yields exactly four items in the order card, coin, sleeve, deck box. Template
	/// selection counts these types.
	/// </summary>
	public static DeckData GetDeckItemData( DeckRecipe definition ) {
		// Create a list of ItemData that we need to load for the deck thumbnail
		List<ItemData> itemList = new List<ItemData>();

		// Load the Item for the featured card and add it to the list of ItemData
		ItemData cardData = new ItemData();
		cardData.itemType = ItemData.ItemType.VanguardCard;
		cardData.clientId = definition.featuredCardId;
		itemList.Add(cardData);

		// Load the Item for the coin and add it to the list of ItemData
		ItemData coinData = new ItemData();
		coinData.itemType = ItemData.ItemType.Coin;
		coinData.clientId = definition.coinId;
		itemList.Add(coinData);
        
		// Load the Item for the sleeve and add it to the list of ItemData
		ItemData sleeveData = new ItemData();
		sleeveData.itemType = ItemData.ItemType.Sleeve;
		sleeveData.clientId = definition.sleeveId;
		itemList.Add(sleeveData);

		// Load the Item for the deckbox and add it to the list of ItemData
		ItemData deckBoxData = new ItemData();
		deckBoxData.itemType = ItemData.ItemType.DeckBox;
		deckBoxData.clientId = definition.deckBoxId;
		itemList.Add(deckBoxData);

		// Return the list of ItemData
		return new DeckData(definition, itemList);
	}

	public class DeckData {
		public DeckRecipe deckRecipe;
		public List<ItemData> itemList;

		public DeckData( DeckRecipe deckRecipe, List<ItemData> itemList ) {
			this.deckRecipe = deckRecipe;
			this.itemList = itemList;
		}
	}
}
