using System.Net.Http;
using LANNOLIX.AssetBundleSystem;

namespace _Rainier.Scripts.Network
{
    /// <summary>
    /// Same prefix rule as the byte factory, for text content.
    /// </summary>
    public static class TextDataProviderFactory
    {
        public static IDataProvider<string> Create(string path, IHttpHeaderProvider headerProvider, HttpClient httpClient)
        {
            if (path.StartsWith("file://"))
            {
                return new FileTextDataProvider(path.Substring("file://".Length));
            }

            return new HttpClientTextDataProvider(httpClient, path, headerProvider);
        }
    }    
}
