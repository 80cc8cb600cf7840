/*
 * Downloads text over HTTP through a shared HttpClient and caches the body of the base URL.
 * GetData returns the cached body when it is non-empty and otherwise fetches the base URL.
 * GetDataAsync fetches baseURL/relativePath. Both go through GetTextAsync, which polls the request
 * with Task.Delay(1) while honoring cancellation and an optional timeout counted in polling
 * passes.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using LANNOLIX.AssetBundleSystem;

namespace _Rainier.Scripts.Network
{
    // this version of the provider is used to support NR
    // disposing the httpClient would cause a NR leak,
    // so we need to keep it open as long a possible.
    public class HttpClientTextDataProvider : IDataProvider<string>
    {
        private readonly int timeout;
        private readonly HttpClient httpClient;
        /// <summary>
        /// Holds the body of the last successful base URL fetch, and stays null until one succeeds.
        /// </summary>
        private string text;
        private readonly string baseURL;

        private bool HasTimeout
        {
            get { return timeout > -1; }
        }

        public HttpClientTextDataProvider(HttpClient httpClient, string baseURL, IHttpHeaderProvider headerProvider, int timeout = -1)
        {
            this.httpClient = httpClient;
            this.baseURL = baseURL;
            this.timeout = timeout;
            
            // Header keys that are already on the shared client keep their existing values.
            foreach (var header in headerProvider.GetHeaders())
            {
                if (!httpClient.DefaultRequestHeaders.Contains(header.Key))
                {
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }
        }

        public async Task<string> GetData(CancellationToken ctx)
        {
            // An empty cached body counts as missing, so an empty response is fetched again on
            // every call.
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            return await GetTextAsync(baseURL, ctx);
        }

        public async Task<string> GetDataAsync(string relativePath, CancellationToken cancellationToken)
        {
            // A slash is always inserted: baseURL root and path x give root/x, and a root with a
            // trailing slash gives root//x.
            return await GetTextAsync(this.baseURL + "/" + relativePath, cancellationToken);
        }
        
        /// <summary>
        /// Only a successful fetch of the base URL overwrites the cached base text.
        /// </summary>
        private async Task<string> GetTextAsync(string url, CancellationToken ctx)
        {
            int waitTime = 0;
            // No token reaches the request itself, so cancellation only stops the waiting.
            Task<string> stringResponse = httpClient.GetStringAsync(url);
            while (!stringResponse.IsCompleted)
            {
                if (ctx.IsCancellationRequested)
                {
                    ctx.ThrowIfCancellationRequested();
                }

                waitTime += 1;
                if (HasTimeout && waitTime >= timeout)
                {
                    throw new TimeoutException();
                }

                await Task.Delay(1, ctx);
            }

            if (stringResponse.IsFaulted)
            {
                throw stringResponse.Exception;
            }
            // Only GetData passes baseURL unchanged, so only its results are cached.
            if (url == baseURL)
            {
                this.text = stringResponse.Result;
            }
            return stringResponse.Result;
        }
    }
}
