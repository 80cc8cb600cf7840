/*
 * Builds a KeyProvider for a runtime platform, mapping the macOS and Windows editors to their
 * player platform names so editor runs produce the same keys as those builds.
 */
using UnityEngine;
using LANNOLIX.GameSettingsPackage;
using _Rainier.Scripts.Localization;

namespace _Rainier.Scripts.Managers.StaticEndpoint
{
    public class GameSettingsKeyFactory
    {
        public IKeyProvider CreateKeyProvider(RuntimePlatform runtimePlatform, string contentPathSuffix, string platformOverride = null)
        {
            var platform = string.Empty;
            switch (runtimePlatform)
            {
                case RuntimePlatform.OSXEditor:
                    platform = RuntimePlatform.OSXPlayer.ToString();
                    break;
                
                case RuntimePlatform.WindowsEditor:
                    platform = RuntimePlatform.WindowsPlayer.ToString();
                    break;
                
                default:
                    // Other platforms keep their enum name, and KeyProvider then lowercases it, so
                    // WindowsEditor ends up as windowsplayer.
                    platform = runtimePlatform.ToString();
                    break;
            }
            
            return new KeyProvider(platform, contentPathSuffix);
        }
    }
}
