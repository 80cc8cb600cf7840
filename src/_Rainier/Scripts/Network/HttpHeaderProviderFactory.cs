/*
 * Supplies HTTP headers for data providers. For any role set the factory returns the release
 * provider, which hands back a new, empty header dictionary on each call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Rainier.Scripts.Network
{
    public static class HttpHeaderProviderFactory
    {
        public static IHttpHeaderProvider GetProvider(HashSet<string> roles)
        {
            return new HttpHeaderReleaseProvider();
        }
    }

    public class HttpHeaderReleaseProvider : IHttpHeaderProvider
    {
        public Dictionary<string, string> GetHeaders()
        {
            return new Dictionary<string, string>();
        }
    }
}
