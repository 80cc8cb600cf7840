/*
 * Serializable asset bundle endpoint configuration: a wrapper holds an array of entries, and each
 * entry gives an endpoint string for a platform, environment and locale.
 */
using System;
using System.Net.Http.Headers;
using _Rainier.Scripts.Managers.StaticEndpoint;
using Newtonsoft.Json;
using RainierClientSDK;
using UnityEngine;

namespace Rainier.Configurations
{
    [Serializable]
    public struct AssetBundleEndpoints
    {
        /// <summary>
        /// The array type does not prevent duplicate platform, environment and locale combinations.
        /// </summary>
        public AssetBundleEndpoint[] endpoints;
    }

    [Serializable]
    public struct AssetBundleEndpoint
    {
        public string platform;
        public string environment;
        public string locale;
        public string endpoint;
    }
}
