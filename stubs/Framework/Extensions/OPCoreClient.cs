// Replacement for the maker's account profile client: answers the profile of the signed-in local player.
using System;

namespace LANNOLIXExtensions
{
    [Serializable]
    public class OPCoreClient
    {
        public class OPPlayerData
        {
            public string screen_name;
            public string[] legacy_aliases;
        }

        /// <summary>The local player's profile; its one legacy alias is the numeric player id.</summary>
        public string localPlayerId = "1";

        public void GetOPProfileData(string accessToken, Action<OPPlayerData> onReceived)
        {
            onReceived?.Invoke(new OPPlayerData { legacy_aliases = new[] { localPlayerId } });
        }
    }
}
