/*
 * Declares a serializable config entry wrapping the global ShopPageData type, and a config
 * document asset that holds an array of those entries.
 */
using System;
using UnityEngine;

namespace Rainier.Configurations {
    [System.Serializable]
    public class ConfigEntryPage : ConfigEntry<global::ShopPageData> { }

    [CreateAssetMenu(fileName = "MyContent Config Document",
                     menuName = "SES/Config Document/MyContent Config Document")]
    public class MyConfig : ConfigData {
        public const string KEY_ENDPOINTS = "myData";

        public ConfigEntryPage[] values;
    }
}
