// Replacement for the maker's build library: the version and server-environment settings asset shipped with the game.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LANNOLIX.Build
{
    [Serializable]
    public class ServerEnv
    {
        public string envName = "";
        public string abbreviation = "";
        public string apiPath = "";
        public string contentPath = "";

        public ServerEnv Copy() => (ServerEnv)MemberwiseClone();
    }

    /// <summary>Loaded from Resources/GameVersionInfo. The chosen environment is kept in PlayerPrefs.</summary>
    public class GameVersionInfo : ScriptableObject
    {
        private const string ActiveEnvPrefKey = "LANNOLIX.Build.ActiveServerEnv";
        private const string DeviceIdPrefKey = "LANNOLIX.Build.DeviceIdentifier";
        private static GameVersionInfo _instance;

        public string appDisplayVersion = "0.0.0";
        public string appChangeVersion = "0";
        public string appPatcherVersion = "0";
        public string defaultServerEnv = "";
        public List<ServerEnv> serverEnvs = new List<ServerEnv>();

        [NonSerialized] private ServerEnv overrideEnv;

        public static GameVersionInfo instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = Resources.Load<GameVersionInfo>("GameVersionInfo");
                    if (!_instance)
                    {
                        Debug.LogError("Unable to find GameVersionInfo in the resources folder");
                        _instance = CreateInstance<GameVersionInfo>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>The environment in use: an override set from the game settings, else the chosen one.</summary>
        public ServerEnv activeServerEnv => overrideEnv ?? GetBaseServerEnv();

        /// <summary>The chosen environment (saved choice, else the default, else the first listed). A relative file:// content path is taken from the current (the player's) folder.</summary>
        public ServerEnv GetBaseServerEnv()
        {
            string name = PlayerPrefs.GetString(ActiveEnvPrefKey, defaultServerEnv);
            ServerEnv env = serverEnvs.Find(e => e != null && e.envName == name)
                ?? serverEnvs.Find(e => e != null && e.envName == defaultServerEnv)
                ?? (serverEnvs.Count > 0 ? serverEnvs[0] : new ServerEnv());
            env = env.Copy();
            const string file = "file://";
            if (env.contentPath != null && env.contentPath.StartsWith(file) && !Path.IsPathRooted(env.contentPath.Substring(file.Length)))
            {
                env.contentPath = file + Path.GetFullPath(env.contentPath.Substring(file.Length)).Replace('\\', '/');
                if (!env.contentPath.EndsWith("/")) env.contentPath += "/";
            }
            return env;
        }

        public void SetActiveEnv(ServerEnv env)
        {
            if (env == null)
                return;
            if (!serverEnvs.Exists(e => e != null && e.envName == env.envName))
                serverEnvs.Add(env.Copy());
            PlayerPrefs.SetString(ActiveEnvPrefKey, env.envName);
            PlayerPrefs.Save();
            overrideEnv = null;
        }

        public void OverrideActiveServerEnvValues(string envName, string abbreviation, string apiPath, string contentPath)
        {
            overrideEnv = new ServerEnv { envName = envName, abbreviation = abbreviation, apiPath = apiPath, contentPath = contentPath };
        }

        public void ClearOverrideActiveServer()
        {
            overrideEnv = null;
        }

        public string GetGameVersion()
        {
            return appDisplayVersion + "." + appChangeVersion;
        }

        /// <summary>An id made once per install and kept in PlayerPrefs.</summary>
        public string GetDeviceIdentifier()
        {
            string id = PlayerPrefs.GetString(DeviceIdPrefKey, "");
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(DeviceIdPrefKey, id);
                PlayerPrefs.Save();
            }
            return id;
        }
    }
}
