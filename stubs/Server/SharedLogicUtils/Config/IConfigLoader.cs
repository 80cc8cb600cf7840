// Stand-in for the shared logic library: the config document loader the client reads settings and data through.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedLogicUtils.Config.Models;
using SharedLogicUtils.DataTypes;

namespace SharedLogicUtils.Config
{
    public interface IConfigLoader
    {
        // A document that cannot be had comes back empty (null id) after onError is called.
        Task<ConfigDocument> GetDocumentAsync(string id, Action<ErrorResponse> onError);
        Task<ConfigDocument> GetDocumentAsync(string documentName, string version, Action<ErrorResponse> onError);
        Task GetDocumentsNonAllocAsync(List<string> ids, List<ConfigDocument> results, Action<ErrorResponse> onError);
        ConfigDocument GetCachedDocument(string documentName, string version, Action<ErrorResponse> onError);
        Task<T> GetValueAsync<T>(string id, string key, Action<ErrorResponse> onError = null);
        Task<T> GetValueAsync<T>(string documentName, string version, string key, Action<ErrorResponse> onError);
        T GetCachedValue<T>(string id, string key, Action<ErrorResponse> onError);
        IEnumerable<string> GetCachedConfigList();
        void ClearCache();
    }
}
