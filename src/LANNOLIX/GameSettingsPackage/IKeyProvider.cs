/*
 * Supplies a content path and a localization load method, both as strings.
 */
using Newtonsoft.Json;

namespace LANNOLIX.GameSettingsPackage
{
    public interface IKeyProvider
    {
        public string GetContentPath();
        public string GetLocalizationLoadMethod();
    }
}
