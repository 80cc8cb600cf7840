using System.Collections.ObjectModel;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.source.DataTypes;
using StandInServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HubTests : EngineTest
    {
        // Job 11, at MainMenuOperationLock (MainMenuController's navLock; the controller is not in the build):
        // navigation stays blocked while a screen holds its lock, and a lock left behind is force-cleared after 10 s.
        [Fact]
        public void MenuLockBlocksUntilReleasedAndAStaleLockIsClearedByTheWatchdog()
        {
            var navLock = new MainMenuOperationLock();
            navLock.AddMenuLock("shop");
            Assert.True(navLock.IsLocked());
            navLock.RemoveMenuLock("shop");
            Assert.False(navLock.IsLocked());

            navLock.AddMenuLock("decks");
            Engine.RunFrames(9, 1f);
            Assert.True(navLock.IsLocked());
            Engine.RunFrames(2, 1f);
            Assert.False(navLock.IsLocked());
        }

        // Job 21: on start the invoker claims the pending match currency from the server and refreshes the balances.
        [Fact]
        public void CurrencyGrantInvokerClaimsPendingCurrencyAndRefreshesBalances()
        {
            var server = LocalServer.Instance;
            server.PendingMatchSoftCurrency = 150;
            long before = server.Currencies[CurrencyType.Soft];
            long refreshed = -1;
            System.Action<ReadOnlyDictionary<CurrencyType, long>> onUpdate = c => refreshed = c[CurrencyType.Soft];
            Commerce.OnCurrencyUpdated += onUpdate;
            try
            {
                new GameObject("Hub").AddComponent<PlayerStatsCurrencyGrantInvoker>();
                Engine.RunFrames(5);
            }
            finally
            {
                Commerce.OnCurrencyUpdated -= onUpdate;
            }

            Assert.Equal(0, server.PendingMatchSoftCurrency);
            Assert.Equal(before + 150, server.Currencies[CurrencyType.Soft]);
            Assert.Equal(before + 150, refreshed);
        }
    }
}
