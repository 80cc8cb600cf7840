/*
 * Registers the platform friend helper and the services config loader from ConfigManager. Success
 * depends on Friend.helper being non-null. While it is null, every lookup registers both again and
 * replaces the earlier entries.
 */
using RainierClientSDK.source.Friend;
using SharedLogicUtils.Config;
using SharedLogicUtils.DataTypes;

namespace _Rainier.Scripts.Utils.ReferenceProvider
{
    public class PlatformServiceProvider : ComponentReferenceProvider
    {
        protected override bool Register()
        {
            bool set = false;
            set |= Friend.helper != null;
            RegisterReference<IFriendService>(Friend.helper);

            set |= Friend.helper != null;
            RegisterReference<IConfigLoader>(ConfigManager.instance.GetServicesConfigLoader());           
            
            return set;
        }
    }
}
