/*
 * Defines a serializable config entry typed to SampleConfig, and an asset, creatable from the
 * asset menu, that holds an array of those entries.
 */
using UnityEngine;

namespace Rainier.Configurations.Examples
{
    [System.Serializable]
    public class SampleConfigImplementation : ConfigEntry<SampleConfig>
    {
    }

    [CreateAssetMenu(fileName = "Sample Config Data", menuName = "SES/Config Document/Test Data", order = 0)]
    public class SampleConfigData : ConfigData
    {
        public const string KEY_DATA = "data";
        [SerializeField] public SampleConfigImplementation[] values;
    }
}
