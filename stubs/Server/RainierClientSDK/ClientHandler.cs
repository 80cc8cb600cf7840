// Stand-in for the game server's client SDK: the client handler that signs the local player in to the in-process StandInServer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Platform.Sdk;
using Platform.Sdk.Models.WebSocket;
using RainierClientSDK.Inventory;
using RainierClientSDK.Inventory.Models;
using RainierClientSDK.source.Matchmaking;
using SharedLogicUtils.Config;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.Logging;
using StandInServer;

namespace RainierClientSDK
{
    public delegate void ClientMessageHandler(Client client, GlobalMessage message);

    public class ClientSetupContext
    {
    }

    public class ClientHandler
    {
        public enum ClientStatus
        {
            Unknown,
            Initial,
            Connecting,
            Loading,
            Retrying,
            Ready
        }

        public static ClientHandler instance { get; private set; }

        public ClientStatus status { get; private set; } = ClientStatus.Initial;
        public Client PlatformClient { get; private set; }
        public object MockClient { get; private set; }
        public IConfigLoader ConfigLoader => LocalServer.Instance.ConfigLoader;
        public string accountID => LocalServer.Instance.AccountId;
        public bool useOffline { get; private set; }

        private Action<bool, string> onConnect;
        private Action<NetworkStatus> onNetworkChange;
        private ClientMessageHandler globalMessageHandler;

        public ClientHandler()
        {
            instance = this;
        }

        public Task Setup(bool useMockMatches, string installId, string accessToken,
            Action<bool, string> onConnect, Action<NetworkStatus> onNetworkChange, Action<string> log,
            ClientMessageHandler globalMessageHandler, ClientSetupContext context, Stage stage, string region,
            string persistentDataPath, InventoryConfig inventoryConfig, string deviceId, string webEndpointLanguage,
            int playerId, string appIdentifier, string deviceIdentifier, string deviceType, string osPlatform,
            string sessionId, MatchMakerTimerSettings timerSettings, ILogger logger, IClientLogger clientLogger,
            Action<ErrorResponse> onError)
        {
            this.onConnect = onConnect;
            this.onNetworkChange = onNetworkChange;
            this.globalMessageHandler = globalMessageHandler;
            status = ClientStatus.Connecting;
            var server = LocalServer.Instance;
            server.GlobalMessageSent -= OnGlobalMessage;
            server.ConnectionDropped -= OnConnectionDropped;
            server.GlobalMessageSent += OnGlobalMessage;
            server.ConnectionDropped += OnConnectionDropped;
            server.ServerAddress = stage?.Name;
            server.SignIn(accessToken, persistentDataPath);
            PlatformClient = new Client();
            PlatformClient.ConnectAsync(null, null);
            status = ClientStatus.Loading;
            InventoryService.status = InventoryStatus.Ready;
            status = ClientStatus.Ready;
            UnityEngine.Debug.Log($"Server stand-in: connected account {server.AccountId} (in-process; stage {server.ServerAddress ?? "none"} recorded, nothing opened)");
            onConnect?.Invoke(true, null);
            onNetworkChange?.Invoke(NetworkStatus.Online);
            return Task.CompletedTask;
        }

        public Task<bool> SwitchOfflineWithFeatures(bool offline, MatchMakerTimerSettings timerSettings, Dictionary<int, bool> featureFlags)
        {
            useOffline = offline;
            OfflineAdapter.EnabledFeatures = featureFlags;
            return Task.FromResult(true);
        }

        public void RefreshAccessToken(string accessToken, Action<ErrorResponse> onError)
        {
            LocalServer.Instance.AccessToken = accessToken;
        }

        private void OnGlobalMessage(GlobalMessage message)
        {
            if (PlatformClient != null && PlatformClient.IsConnected)
            {
                globalMessageHandler?.Invoke(PlatformClient, message);
            }
        }

        // The server dropped the connection: the client is offline without having asked to be.
        private void OnConnectionDropped()
        {
            if (PlatformClient != null && PlatformClient.IsConnected)
            {
                PlatformClient.Disconnect();
                onNetworkChange?.Invoke(NetworkStatus.OfflineUnexpected);
            }
        }

        public void Disconnect()
        {
            var server = LocalServer.Instance;
            server.GlobalMessageSent -= OnGlobalMessage;
            server.ConnectionDropped -= OnConnectionDropped;
            PlatformClient?.Disconnect();
            status = ClientStatus.Initial;
            onNetworkChange?.Invoke(NetworkStatus.OfflineExpected);
        }
    }
}
