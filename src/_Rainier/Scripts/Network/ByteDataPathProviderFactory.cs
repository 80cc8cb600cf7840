using System;
using System.Net.Http;
using System.Net.Http.Headers;
using _Rainier.Scripts.Misc;
using LANNOLIX.AssetBundleSystem;

namespace _Rainier.Scripts.Network
{
    public static class ByteDataPathProviderFactory
    {
        public static IDataProvider<byte[]> Create(string path, IHttpHeaderProvider headerProvider,HttpClient httpClient)
        {
            if (path.StartsWith("file://"))
            {
               return new FileBytePathDataProvider(path.Substring("file://".Length));
            }

            return new HttpClientByteDataProvider(httpClient, path, headerProvider);
        }
    }
}
