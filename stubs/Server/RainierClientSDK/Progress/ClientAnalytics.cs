// Stand-in for the game server's client SDK: client analytics events, accepted and logged.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace RainierClientSDK.source.ClientAnalytics
{
    public static class ClientAnalytics
    {
        public static Task<bool> SendFTUEAnalyticsAsync(string eventName, string eventType, int timeSpent, Dictionary<string, object> data)
        {
            Debug.Log("analytics " + eventName + "/" + eventType + " time=" + timeSpent + " " + string.Join(",", (data ?? new Dictionary<string, object>()).Select(kv => kv.Key + "=" + kv.Value)));
            return Task.FromResult(true);
        }
    }
}
