using UnityEngine;

namespace Rainier.Configurations
{
    /// <summary>A config document asset: its asset name and version make the document id; subclasses hold the entries.</summary>
    public class ConfigData : ScriptableObject
    {
        public string version = "0.0";
    }
}
