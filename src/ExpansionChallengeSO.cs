/*
 * Defines an editor-created config asset that holds exactly one expansion challenge entry. The
 * configEntry getter replaces a missing entry or missing content with new empty ones and defaults
 * a blank key to "data". data is a shortcut to that entry's content.
 */
using Newtonsoft.Json;
using Rainier.Configurations;
using UnityEngine;

[CreateAssetMenu(menuName = "SES/Expansion Challenges/New Expansion Challenge", fileName = "Expansion Challenge")]
public class ExpansionChallengeSO : ConfigData
{
    [JsonIgnore]
    public ExpansionChallengeConfigEntry configEntry
    {
        get
        {
            // Replacing the entry here means callers never get a null content object, even from a
            // freshly created asset.
            if (values[0] == null || values[0].content == null)
            {
                values[0] = new ExpansionChallengeConfigEntry();
                values[0].content = new ExpansionChallengeData();
            }
            values[0].keyName = string.IsNullOrEmpty(values[0].keyName) ? "data" : values[0].keyName;
            return values[0];
        }
    }

    [JsonIgnore]
    public ExpansionChallengeData data => configEntry.content;

    public ExpansionChallengeConfigEntry[] values = new ExpansionChallengeConfigEntry[1];
}
