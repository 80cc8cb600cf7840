/*
 * Supplies settings keys. The content path is the lowercased platform name followed by a suffix,
 * and the localization load method key is one fixed string for every platform.
 */
using System;

namespace _Rainier.Scripts.Managers.StaticEndpoint
{
    public class KeyProvider : LANNOLIX.GameSettingsPackage.IKeyProvider
    {
        private readonly string platform;
        private readonly string contentPathSuffix;
        private const string LocalizationLoadMethod = "localization-load-method";

        public KeyProvider(string platform, string contentPathSuffix = "_contentpath")
        {
            this.platform = platform.ToLower();
            this.contentPathSuffix = contentPathSuffix;
        }
        
        public string GetContentPath()
        {
            // With the default suffix, OSXPlayer gives osxplayer_contentpath.
            return platform + contentPathSuffix;
        }

        public string GetLocalizationLoadMethod()
        {
            return LocalizationLoadMethod;
        }
    }
}
