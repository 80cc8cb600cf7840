/*
 * Defines a config asset, created from the editor asset menu, that holds archived expansion
 * challenge entries whose content is a plain string for each key.
 */
using System;
using Rainier.Configurations;
using UnityEngine;

[CreateAssetMenu(menuName = "SES/Config Document/Expansion Challenge Archive Config Document", fileName = "Expansion Challenge Archive")]
public class ConfigDocumentExpansionChallengeArchive : ConfigData
{
    public ConfigEntryExpansionChallengeArchive[] values = Array.Empty<ConfigEntryExpansionChallengeArchive>();
}

[Serializable]
public class ConfigEntryExpansionChallengeArchive : ConfigEntry<string> {}
