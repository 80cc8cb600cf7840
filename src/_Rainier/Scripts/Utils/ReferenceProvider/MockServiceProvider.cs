/*
 * Registers a mock friend service and a local config loader rooted at the system temp folder. It
 * then reports success, so registration runs only once.
 */
using System.IO;
using RainierClientSDK.source.Friend;
using RainierClientSDK.source.Friend.Implementations;
using SharedLogicUtils.Config;
using RainierClientSDK.Config;

namespace _Rainier.Scripts.Utils.ReferenceProvider
{
    public class MockServiceProvider : ComponentReferenceProvider
    {
        protected override bool Register()
        {
            RegisterReference<IFriendService>(new MockFriendsQuery());

            RegisterReference<IConfigLoader>(new LocalConfigLoader(Path.GetTempPath(), false));

            return true;
        }
    }
}
