// Stand-in for the shared logic library: a config loader reading "<id>.json" documents from a folder, cached in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;

namespace SharedLogicUtils.Config
{
    public class LocalConfigLoader : IConfigLoader
    {
        public const int DocumentNotFound = 40400, DocumentUnreadable = 42034, KeyNotFound = 40401;

        private readonly string folder;
        private readonly ConcurrentDictionary<string, ConfigDocument> cache = new ConcurrentDictionary<string, ConfigDocument>();

        public LocalConfigLoader(string folder, bool createFolder)
        {
            this.folder = folder;
            if (createFolder)
            {
                Directory.CreateDirectory(folder);
            }
        }

        private string PathOf(string id) => Path.Combine(folder, id + ".json");

        // Reads the file afresh (so a newer revision is seen) and caches it.
        private ConfigDocument Load(string id, Action<ErrorResponse> onError)
        {
            try
            {
                var doc = JsonConvert.DeserializeObject<ConfigDocument>(File.ReadAllText(PathOf(id)));
                if (doc != null)
                {
                    doc.id ??= id;
                    cache[id] = doc;
                    return doc;
                }
            }
            catch (IOException)
            {
                onError?.Invoke(new ErrorResponse(DocumentNotFound, $"config document '{id}' not found"));
                return new ConfigDocument();
            }
            catch (JsonException e)
            {
                onError?.Invoke(new ErrorResponse(DocumentUnreadable, $"config document '{id}' unreadable: {e.Message}"));
                return new ConfigDocument();
            }
            onError?.Invoke(new ErrorResponse(DocumentUnreadable, $"config document '{id}' is empty"));
            return new ConfigDocument();
        }

        private ConfigDocument Cached(string id, Action<ErrorResponse> onError) =>
            cache.TryGetValue(id, out var doc) ? doc : Load(id, onError);

        private static T ValueOf<T>(ConfigDocument doc, string key, Action<ErrorResponse> onError)
        {
            if (doc.TryGetValue(key, out T value))
            {
                return value;
            }
            if (doc.id != null)
            {
                onError?.Invoke(new ErrorResponse(KeyNotFound, $"key '{key}' not found in config document '{doc.id}'"));
            }
            return default;
        }

        // A server answers later, never within the call: each answer comes after a yield (on the frame loop where there is one).
        public async Task<ConfigDocument> GetDocumentAsync(string id, Action<ErrorResponse> onError)
        {
            await Task.Yield();
            return Load(id, onError);
        }

        public Task<ConfigDocument> GetDocumentAsync(string documentName, string version, Action<ErrorResponse> onError) =>
            GetDocumentAsync(ConfigUtils.GetDocumentID(documentName, version), onError);

        public Task GetDocumentsNonAllocAsync(List<string> ids, List<ConfigDocument> results, Action<ErrorResponse> onError)
        {
            foreach (var id in ids)
            {
                results.Add(Load(id, onError));
            }
            return Task.CompletedTask;
        }

        public ConfigDocument GetCachedDocument(string documentName, string version, Action<ErrorResponse> onError) =>
            Cached(ConfigUtils.GetDocumentID(documentName, version), onError);

        public async Task<T> GetValueAsync<T>(string id, string key, Action<ErrorResponse> onError = null)
        {
            await Task.Yield();
            return GetCachedValue<T>(id, key, onError);
        }

        public Task<T> GetValueAsync<T>(string documentName, string version, string key, Action<ErrorResponse> onError) =>
            GetValueAsync<T>(ConfigUtils.GetDocumentID(documentName, version), key, onError);

        public T GetCachedValue<T>(string id, string key, Action<ErrorResponse> onError) =>
            ValueOf<T>(Cached(id, onError), key, onError);

        public IEnumerable<string> GetCachedConfigList() => cache.Keys.ToList();

        public void ClearCache() => cache.Clear();

        // The document as uploaded: object contents become string-keyed dictionaries.
        public UploadValueDocument GetRawConfigDoc(string id, Action<ErrorResponse> onError)
        {
            var doc = Load(id, onError);
            return new UploadValueDocument
            {
                id = doc.id ?? id,
                values = doc.id == null ? null : doc.values.Select(v => new UploadValueDocumentEntry
                {
                    keyName = v.keyName,
                    content = v.content is JObject o ? o.Properties().ToDictionary(p => p.Name, p => (object)p.Value) : v.content?.ToObject<object>()
                }).ToList()
            };
        }
    }
}
