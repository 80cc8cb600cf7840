// Stand-in for the game server's client SDK: a player's saved collections (decks, outfits) with a local cache synced to the StandInServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharedLogicUtils.DataTypes;
using SharedSDKUtils;
using StandInServer;

namespace RainierClientSDK.source.Inventory
{
    public abstract class InventoryCollection<T> where T : class
    {
        private readonly Dictionary<string, T> cache = new Dictionary<string, T>();
        private readonly HashSet<string> changed = new HashSet<string>();
        private readonly HashSet<string> deleted = new HashSet<string>();

        protected abstract Dictionary<string, T> ServerStore { get; }

        protected abstract string KeyOf(T item);

        // A new item (no id yet) is given one by the server, which the caller's object keeps.
        protected abstract void SetKey(T item, string key);

        // The cache and the server hold their own copies, so local edits reach the server only when saved.
        private static T Copy(T item) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));

        internal void LoadFromServer()
        {
            cache.Clear();
            changed.Clear();
            deleted.Clear();
            foreach (var kvp in ServerStore)
            {
                cache[kvp.Key] = Copy(kvp.Value);
            }
        }

        public void GetCachedCollections(ref Dictionary<string, T> collections)
        {
            if (collections == null)
            {
                collections = new Dictionary<string, T>();
            }
            collections.Clear();
            foreach (var kvp in cache)
            {
                collections[kvp.Key] = kvp.Value;
            }
        }

        public bool TryGetCachedCollection(string id, out T item)
        {
            item = null;
            return id != null && cache.TryGetValue(id, out item);
        }

        public Task<Dictionary<string, T>> GetCollectionsAsync(Dictionary<string, T> collections, Action<ErrorResponse> onError, bool refresh = false)
        {
            if (refresh || cache.Count == 0)
            {
                foreach (var kvp in ServerStore.Where(kvp => !deleted.Contains(kvp.Key) && !changed.Contains(kvp.Key)))
                {
                    cache[kvp.Key] = Copy(kvp.Value);
                }
            }
            collections = collections ?? new Dictionary<string, T>();
            GetCachedCollections(ref collections);
            return Task.FromResult(collections);
        }

        public void UpdateCollection(T item, Action<ErrorResponse> onError)
        {
            if (KeyOf(item) == null)
            {
                SetKey(item, LocalServer.Instance.NewCollectionId());
            }
            string key = KeyOf(item);
            cache[key] = item;
            deleted.Remove(key);
            changed.Add(key);
        }

        public void DeleteCollection(T item, Action<ErrorResponse> onError)
        {
            string key = KeyOf(item);
            cache.Remove(key);
            changed.Remove(key);
            deleted.Add(key);
        }

        public Task<bool> SaveCollectionsAsync(Action<ErrorResponse> onError)
        {
            foreach (var key in deleted)
            {
                ServerStore.Remove(key);
            }
            foreach (var key in changed)
            {
                ServerStore[key] = Copy(cache[key]);
            }
            deleted.Clear();
            changed.Clear();
            return Task.FromResult(true);
        }

        public void ClearCache()
        {
            cache.Clear();
            changed.Clear();
            deleted.Clear();
        }

        // The stand-in keeps unsaved changes in memory only; there is no disk copy to write or remove.
        public void WriteUnsavedCollectionsToDisk(Action<ErrorResponse> onError)
        {
        }

        public void DeleteUnsavedCollectionsOnDisk(Action<ErrorResponse> onError)
        {
        }
    }

    public class OutfitCollection : InventoryCollection<Outfit>
    {
        protected override Dictionary<string, Outfit> ServerStore => LocalServer.Instance.Outfits;

        protected override string KeyOf(Outfit item) => item.id;

        protected override void SetKey(Outfit item, string key)
        {
            item.id = key;
            item.collectionID ??= key;
        }

        public bool TryGetOutfitOfLook(AvatarLookType look, out Outfit outfit)
        {
            var all = new Dictionary<string, Outfit>();
            GetCachedCollections(ref all);
            outfit = all.Values.FirstOrDefault(o => o.look == look);
            return outfit != null;
        }
    }
}

namespace RainierClientSDK.source.Inventory.Deck
{
    public class DeckCollection : RainierClientSDK.source.Inventory.InventoryCollection<DeckInfo>
    {
        protected override Dictionary<string, DeckInfo> ServerStore => LocalServer.Instance.Decks;

        protected override string KeyOf(DeckInfo item) => item.id;

        protected override void SetKey(DeckInfo item, string key)
        {
            item.id = key;
            item.collectionID ??= key;
        }
    }
}
