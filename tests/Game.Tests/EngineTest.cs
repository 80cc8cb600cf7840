using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test gets a fresh engine, a fresh in-process server and its own persistent-data folder
    /// (PlayerPrefs and cached files), all cleared again when it ends.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataFolder;

        protected EngineTest()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", DataFolder);
            Engine.Reset();
            StandInServer.LocalServer.Reset();
        }

        private static readonly Lazy<ProfileServiceManager.TimeGatedRequest[]> TimeGatedRequests = new Lazy<ProfileServiceManager.TimeGatedRequest[]>(() =>
            System.Linq.Enumerable.ToArray(System.Linq.Enumerable.SelectMany(typeof(ProfileServiceManager).Assembly.GetTypes(), type => System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Where(type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic), f => f.FieldType == typeof(ProfileServiceManager.TimeGatedRequest) && !type.ContainsGenericParameters),
                f => (ProfileServiceManager.TimeGatedRequest)f.GetValue(null)))));

        public virtual void Dispose()
        {
            // The match's operation queue and the main-thread dispatcher's queue are static: what one test left in them
            // is not run in the next.
            MatchNetworkParser.ResetCachedStaticElements();
            ((System.Collections.Generic.Queue<Action>)typeof(UnityMainThreadDispatcher).GetField("_queue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
            // So is the matchmaking's match-created callback (a tutorial's or versus screen's would start the next test's match).
            typeof(NetworkMatchController).GetField("onMatchCreated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // And the collection drawers' pending query (a query of one test's drawer would run in the next's, with no deck).
            typeof(PopulateCollectionDrawer).GetField("queryNeedsUpdate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            // So are the hub's time-gated config fetches (gifts, season): the next test's hub fetches its own server's documents.
            foreach (var request in TimeGatedRequests.Value)
                foreach (var (field, value) in new (string, object)[] { ("requestStopwatch", null), ("requestHandle", null), ("resultCode", ProfileServiceManager.TimeGatedRequest.ResultCode.REQUEST_IDLE) })
                    typeof(ProfileServiceManager.TimeGatedRequest).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(request, value);
            Engine.Reset();
            StandInServer.LocalServer.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
