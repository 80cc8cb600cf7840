/*
 * Downloads bytes over HTTP through a shared HttpClient, either from the base URL or from the base
 * URL plus a relative path. Both public methods go through GetBytesAsync. That method starts the
 * request and checks it repeatedly, awaiting Task.Delay(1) between checks, while honoring
 * cancellation and an optional timeout.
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
    public class HttpClientByteDataProvider : IDataProvider<byte[]>
    {
        /// <summary>
        /// The timeout counts polling passes, not milliseconds, and the default of -1 disables it.
        /// </summary>
        private readonly int timeout;
        private readonly HttpClient httpClient;
        private readonly string baseUrl;

        private bool HasTimeout
        {
            get
            {
                return timeout > -1;
            }
        }

        public HttpClientByteDataProvider(HttpClient httpClient, string baseUrl, IHttpHeaderProvider headerProvider, int timeout = -1)
        {
            this.httpClient = httpClient;
            this.baseUrl = baseUrl;
            this.timeout = timeout;
            // Headers are set on the shared client, so they reach every request it sends; a key
            // that is already present keeps its existing value.
            foreach (var header in headerProvider.GetHeaders())
            {
                if (!httpClient.DefaultRequestHeaders.Contains(header.Key))
                {
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }
        }

        public async Task<byte[]> GetData(CancellationToken ctx)
        {
            return await GetBytesAsync(baseUrl, ctx);
        }

        public async Task<byte[]> GetDataAsync(string relativePath, CancellationToken cancellationToken)
        {
            // The two parts are joined with no separator, so baseUrl must end where relativePath
            // begins.
            return await GetBytesAsync(baseUrl + relativePath, cancellationToken);
        }
        
        private async Task<byte[]> GetBytesAsync(string url, CancellationToken cancellationToken)
        {
            int waitTime = 0;
            // This overload takes no token, so cancelling ends the wait but not the request
            // itself.
            Task<byte[]> bytesResponse = httpClient.GetByteArrayAsync(url);
            while (!bytesResponse.IsCompleted)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                   cancellationToken.ThrowIfCancellationRequested(); 
                }

                waitTime += 1;
                // waitTime is 1 on the first pass, so a timeout of 0 throws unless the request has
                // already finished.
                if (HasTimeout && waitTime >= timeout)
                {
                    throw new TimeoutException();
                }

                await Task.Delay(1, cancellationToken);
            }

            if (bytesResponse.IsFaulted)
            {
                // Task.Exception is an AggregateException that wraps the HTTP error.
                throw bytesResponse.Exception;
            }

            return bytesResponse.Result;
        }
    }
}
