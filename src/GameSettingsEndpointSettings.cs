/*
 * Settings asset, loaded from Resources, that builds the URL of the game settings JSON from the
 * server content path and a version.
 */
using LANNOLIX.Build;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "GameSettingsEndpointSettings", menuName = "GameSettingsEndpointSettings", order = 1)]
public class GameSettingsEndpointSettings : ScriptableObject
{
    protected static GameSettingsEndpointSettings _instance;

    public PlatformOverride platformOverride = PlatformOverride.NONE;
    public string versionOverride; //Use this for gateway testing.
    public string configPathOverride; //Used for local testings

    public static GameSettingsEndpointSettings instance
    {
        get
        {
            // Loaded on first access and cached; when no asset is found an error is logged, null
            // is returned and the next access tries again.
            if (_instance == null)
            {
                _instance = Resources.Load<GameSettingsEndpointSettings>("GameSettingsEndpointSettings");
                if (_instance == null)
                {
                    Debug.LogError("Unable to find GameSettingsEndpointSettings in the resources folder");
                }
            }
            return _instance;
        }
    }

    public string GetConfigPath()
    {
        string serverEnvPathing = GameVersionInfo.instance.GetBaseServerEnv().contentPath;
        // Spaces are stripped from the override, so " 1.2 " becomes "1.2"; if nothing is left, the
        // app display version is used.
        string target = versionOverride.Replace(" ", "").Equals("") ? GameVersionInfo.instance.appDisplayVersion : versionOverride.Replace(" ", "");

        // A non-empty path override replaces both the content path and the rainier/GameSettings/
        // segment.
        if (!string.IsNullOrEmpty(configPathOverride))
        {
            return configPathOverride + target + "/GameSettings.json";
        }

        return serverEnvPathing + "rainier/GameSettings/" + target + "/GameSettings.json";
    }

    public enum PlatformOverride
    {
        NONE,
        iphoneplayer,
        android,
        windowsplayer,
        osxplayer
    };
}
