using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class OperationLockTests : EngineTest
    {
        [Fact]
        public void ClientLockCountsAKeyOnceButStacksUnkeyedHolds()
        {
            var opLock = new ClientOperationLock();
            // Keyed holds form a set: two adds of one key are released by a single remove.
            opLock.AddLock("attach");
            opLock.AddLock("attach");
            opLock.RemoveLock("attach");
            Assert.False(opLock.IsLocked());

            // Unkeyed holds stack, one remove per add.
            opLock.AddLock();
            opLock.AddLock();
            opLock.RemoveLock();
            Assert.True(opLock.IsLocked());
            // Removing an unknown key changes nothing.
            opLock.RemoveLock("unknown");
            Assert.True(opLock.IsLocked());
            opLock.RemoveLock();
            Assert.False(opLock.IsLocked());

            opLock.AddLock("a");
            opLock.AddLock();
            // ClearLock drops keyed and unkeyed holds alike.
            opLock.ClearLock();
            Assert.False(opLock.IsLocked());
            opLock.AddLock("a");
            Assert.True(opLock.IsLocked());
        }

        [Fact]
        public void MenuLockCountsEachAddAndIgnoresUnknownIds()
        {
            var navLock = new MainMenuOperationLock();
            // The menu lock counts every add of an id, so "a" needs two removes; unknown ids are
            // ignored.
            navLock.AddMenuLock("a");
            navLock.AddMenuLock("a");
            navLock.RemoveMenuLock("b");
            navLock.RemoveMenuLock("a");
            Assert.True(navLock.IsLocked());
            navLock.RemoveMenuLock("a");
            Assert.False(navLock.IsLocked());
            // A remove at zero does not go negative: one add locks again.
            navLock.RemoveMenuLock("a");
            navLock.AddMenuLock("a");
            Assert.True(navLock.IsLocked());
        }

        [Fact]
        public void MenuLockWatchdogRestartsOnEveryChangeAndStopsWhenReleased()
        {
            var navLock = new MainMenuOperationLock();
            navLock.AddMenuLock("a");
            // The watchdog frees the lock between 8 and 11 steps of 1f after its latest change;
            // adding "b" restarts it.
            Engine.RunFrames(8, 1f);
            navLock.AddMenuLock("b");
            Engine.RunFrames(8, 1f);
            Assert.True(navLock.IsLocked());
            Engine.RunFrames(3, 1f);
            Assert.False(navLock.IsLocked());

            // Releasing "c" stops the watchdog and adding "d" starts it afresh, so 9 steps later
            // the lock still holds.
            navLock.AddMenuLock("c");
            navLock.RemoveMenuLock("c");
            navLock.AddMenuLock("d");
            Engine.RunFrames(9, 1f);
            Assert.True(navLock.IsLocked());
        }
    }
}
