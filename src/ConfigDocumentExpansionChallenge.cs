/*
 * Defines a config asset, created from the editor asset menu, that holds an array of expansion
 * challenge entries, each carrying ExpansionChallengeData. KEY_ENDPOINTS names the key
 * "expChallenges".
 */
using System;
using Rainier.Configurations;
using UnityEngine;

[CreateAssetMenu(menuName = "SES/Config Document/Expansion Challenge Config Document", fileName = "Expansion Challenge Collection")]
public class ConfigDocumentExpansionChallenge : ConfigData
{
    public const string KEY_ENDPOINTS = "expChallenges";

    public ExpansionChallengeConfigEntry[] values = Array.Empty<ExpansionChallengeConfigEntry>();
}

[Serializable]
public class ExpansionChallengeConfigEntry : ConfigEntry<ExpansionChallengeData> {}
