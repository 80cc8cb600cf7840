// Stand-in for the platform SDK client: the connection to the game server, answered by the in-process StandInServer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Platform.Sdk.Models;
using Platform.Sdk.Models.Migration;
using Platform.Sdk.Models.WebSocket;
using SharedLogicUtils.DataTypes.Migration;
using StandInServer;

namespace Platform.Sdk
{
    public class Client
    {
        public bool IsConnected { get; private set; }
        public StudioAccessToken StudioAccessToken { get; } = new StudioAccessToken();

        public Task ConnectAsync(Action<Client> onConnected, Action<Client, Models.ErrorResponse> onError)
        {
            IsConnected = true;
            onConnected?.Invoke(this);
            return Task.CompletedTask;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public Task GetTCGOMigrationStatusAsync(ResponseHandler<TCGOMigrationStatusResponse> onSuccess, ErrorHandler onError)
        {
            onSuccess?.Invoke(this, new TCGOMigrationStatusResponse { status = LocalServer.Instance.MigrationStatus });
            return Task.CompletedTask;
        }

        // There is no older account on this machine to migrate from: the migration completes with nothing granted.
        public Task StartTCGOMigrationAsync(bool dryRun, ResponseHandler<TCGOMigrationResponse> onSuccess, ErrorHandler onError)
        {
            if (!dryRun)
            {
                LocalServer.Instance.MigrationStatus = TCGOMigrationStatus.MIGRATION_COMPLETE;
            }
            onSuccess?.Invoke(this, new TCGOMigrationResponse());
            return Task.CompletedTask;
        }
    }

    public class StudioAccessToken
    {
        public AccessTokenFlags Flags { get; } = new AccessTokenFlags();
    }

    public class AccessTokenFlags
    {
        public List<SessionFlag> Roles { get; } = new List<SessionFlag>();
    }

    public interface IClientLogger
    {
        void Log(string message);
        void Error(string message);
    }
}
