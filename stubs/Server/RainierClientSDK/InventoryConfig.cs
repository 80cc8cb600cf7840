// Stand-in for the game server's client SDK: how the inventory syncs decks and outfits (recorded; the stand-in keeps them in memory).
namespace RainierClientSDK.Inventory.Models
{
    public class InventoryConfig
    {
        public bool deckAutoImport;
        public bool deckAutoExport;
        public bool deckAutoLoadFromDisk;
        public bool deckAutoSaveToDisk;
        public bool deckAutoLoadFromService;
        public bool deckAutoSaveToService;
        public bool outfitAutoLoadFromDisk;
        public bool outfitAutoSaveToDisk;
        public bool outfitAutoLoadFromService;
        public bool outfitAutoSaveToService;
        public bool cardsAutoLoadFromService;
        public bool itemsAutoLoadFromService;
    }
}
