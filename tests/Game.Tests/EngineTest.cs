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
            Engine.Reset();
            StandInServer.LocalServer.Reset();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
