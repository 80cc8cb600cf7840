// Replacement for the maker's account sign-in library: login data and stored-token helpers (sign-in accepts a local player).
using System;
using UnityEngine;

namespace LANNOLIX.PTCS
{
    public static class PTCSUtils
    {
        public const string TokenPrefKey = "LANNOLIX.PTCS.Token";

        public static string overrideAuthUrl = "";
        public static string overrideLoginUrl = "";
        public static string overrideAudienceValues = "";

        [Serializable]
        public class ClientData
        {
            public string clientId = "local";
        }

        [Serializable]
        public class UserInfo
        {
            public string screen_name;
            public string consent_age = "over";
        }

        [Serializable]
        public class TokenInfo
        {
            public string access_token;
            public string id_token;
            public string refresh_token;
        }

        public class LoginData
        {
            public UserInfo UserData = new UserInfo();
            public TokenInfo TokenData = new TokenInfo();
            public int playerID;
        }

        /// <summary>Forgets the token stored for the client, so the next start signs in afresh.</summary>
        public static void DeleteToken(ClientData clientData)
        {
            PlayerPrefs.DeleteKey(TokenPrefKey + "." + (clientData?.clientId ?? "local"));
            PlayerPrefs.Save();
        }
    }
}
