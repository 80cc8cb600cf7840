// Replacement for the maker's network library: connectivity checks (this machine's network state) and queued REST workers.
using System.Collections;
using System.Net.NetworkInformation;

namespace LANNOLIX.NetworkSystem
{
    public class NetworkHandler
    {
        private static NetworkHandler _instance;
        private bool connected;

        public static NetworkHandler instance => _instance ?? (_instance = new NetworkHandler());

        /// <summary>Every address the game uses points at this machine, so the check asks the machine whether a network is
        /// up (an interface other than loopback); with none, there is no connection.</summary>
        public IEnumerator CheckInternetConnection()
        {
            connected = NetworkInterface.GetIsNetworkAvailable();
            yield break;
        }

        public bool IsConnectedToInternet() => connected;
    }

    public class RestProgress
    {
        public float CurrentProgress { get; set; }
    }

    /// <summary>One REST call run by RestHandler: Send does the call, Handle takes the result.</summary>
    public abstract class RestWorkerBase
    {
        public int priority;
        public readonly RestProgress progress = new RestProgress();

        public bool isCancelled { get; private set; }
        public bool reportsProgress { get; private set; }

        public abstract IEnumerator Send();

        public virtual void Handle()
        {
        }

        public void SendProgressUpdates()
        {
            reportsProgress = true;
        }

        public virtual void Cancel()
        {
            isCancelled = true;
        }

        public virtual void Clear()
        {
            progress.CurrentProgress = 0f;
        }
    }
}
