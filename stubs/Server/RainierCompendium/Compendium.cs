// Stand-in for the compendium library: the map from client ids to service guids.
using System.Collections.Generic;

namespace RainierCompendium
{
    public class Compendium
    {
        [Newtonsoft.Json.JsonProperty]
        private readonly Dictionary<string, string> clientToService = new Dictionary<string, string>();

        public void SetPair(string clientId, string serviceId)
        {
            clientToService[clientId] = serviceId;
        }

        public bool TryGetGuid(string clientId, out string guid) => clientToService.TryGetValue(clientId, out guid);

        public IReadOnlyDictionary<string, string> ToClientServiceDictionary() => clientToService;
    }
}
