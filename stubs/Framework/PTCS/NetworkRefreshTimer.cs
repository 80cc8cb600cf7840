// Replacement for the maker's account sign-in library: the timer that refreshes the access token before it runs out.
using UnityEngine;
using UnityEngine.Events;

namespace LANNOLIX.PTCS
{
    public class NetworkRefreshTimer : MonoBehaviour
    {
        public static NetworkRefreshTimer instance { get; private set; }

        public string tokenUrl;
        public float refreshIntervalSeconds = 3000f;
        public LoginWebView.UnityEventString RefreshTokenSuccess = new LoginWebView.UnityEventString();
        public UnityEvent RefreshTokenFailure = new UnityEvent();

        private float elapsed;

        private void Awake()
        {
            if (!instance)
                instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        /// <summary>The local sign-in keeps its token; each refresh hands the stored token on again.</summary>
        private void Update()
        {
            elapsed += Time.deltaTime;
            if (elapsed < refreshIntervalSeconds)
                return;
            elapsed = 0f;
            string token = PlayerPrefs.GetString(PTCSUtils.TokenPrefKey + ".local", "");
            if (string.IsNullOrEmpty(token))
                RefreshTokenFailure?.Invoke();
            else
                RefreshTokenSuccess?.Invoke(token);
        }
    }
}
