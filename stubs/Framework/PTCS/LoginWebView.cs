// Replacement for the maker's account sign-in library: the login page; here sign-in accepts a local player at once.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

namespace LANNOLIX.PTCS
{
    public class LoginWebView : MonoBehaviour
    {
        [Serializable]
        public class UnityEventString : UnityEvent<string>
        {
        }

        [Serializable]
        public class UnityEventLoginData : UnityEvent<PTCSUtils.LoginData>
        {
        }

        /// <summary>The sign-in service addresses read from ptcs-urls.json.</summary>
        public class PTCSUrls
        {
            public string authUrl;
            public string loginUrl;
            public string tokenUrl;
            public string audienceValues;
        }

        public const string LocalPlayerPrefKey = "LANNOLIX.PTCS.LocalPlayer";

        public UnityEventLoginData OnLoggedIn = new UnityEventLoginData();
        public PTCSUtils.ClientData clientData = new PTCSUtils.ClientData();
        public PTCSUrls ptcsUrlsObject;
        public bool loginFailed;
        public string accessToken;
        public PTCSUtils.UserInfo userData;

        public void Initialize()
        {
            loginFailed = false;
            enabled = true;
        }

        public bool InitializePTCSUrlsObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return false;
            try
            {
                ptcsUrlsObject = JsonConvert.DeserializeObject<PTCSUrls>(json);
            }
            catch (JsonException)
            {
                ptcsUrlsObject = null;
            }
            if (ptcsUrlsObject == null)
                return false;
            if (!string.IsNullOrEmpty(PTCSUtils.overrideAuthUrl)) ptcsUrlsObject.authUrl = PTCSUtils.overrideAuthUrl;
            if (!string.IsNullOrEmpty(PTCSUtils.overrideLoginUrl)) ptcsUrlsObject.loginUrl = PTCSUtils.overrideLoginUrl;
            if (!string.IsNullOrEmpty(PTCSUtils.overrideAudienceValues)) ptcsUrlsObject.audienceValues = PTCSUtils.overrideAudienceValues;
            return true;
        }

        /// <summary>Signs in the local player and reports it through OnLoggedIn.</summary>
        public void LoginEvent(string language)
        {
            PTCSUtils.LoginData data = SignInLocal();
            OnLoggedIn?.Invoke(data);
        }

        public Task<bool> LoginAsync()
        {
            SignInLocal();
            return Task.FromResult(true);
        }

        private PTCSUtils.LoginData SignInLocal()
        {
            string key = PTCSUtils.TokenPrefKey + "." + clientData.clientId;
            string token = PlayerPrefs.GetString(key, "");
            if (string.IsNullOrEmpty(token))
            {
                token = "local-" + Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(key, token);
                PlayerPrefs.Save();
            }
            accessToken = token;
            loginFailed = false;
            var data = new PTCSUtils.LoginData();
            data.UserData.screen_name = PlayerPrefs.GetString(LocalPlayerPrefKey, "LocalPlayer");
            data.TokenData.access_token = token;
            data.TokenData.id_token = token;
            data.TokenData.refresh_token = token;
            userData = data.UserData;
            Debug.Log($"Sign-in stand-in: signed in local player '{data.UserData.screen_name}'");
            return data;
        }

        public void Close()
        {
            enabled = false;
        }

        public void Logout()
        {
            PTCSUtils.DeleteToken(clientData);
            accessToken = null;
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>The account is deleted on the server with all it holds, the stored token goes and the callback runs.</summary>
        public void DeletePTCSAccount(Action onDeleted)
        {
            StandInServer.LocalServer.Instance.DeleteAccount();
            Logout();
            onDeleted?.Invoke();
        }
    }
}
