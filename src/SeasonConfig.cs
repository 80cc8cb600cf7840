using Rainier.Configurations;
using SharedLogicUtils.source.DataTypes.Season;
using UnityBridge.Configurations;
using UnityEngine;

[CreateAssetMenu(fileName = "SeasonDataConfigDocument", menuName = "SES/Config Document/SeasonData Config Document")]
public class ConfigDocumentSeasonData : ConfigData
{
	public ConfigEntryBaseSeasonData[] values;
}

/// <summary>
/// Like the quest and prestige entries, this entry type carries the [Serializable] attribute.
/// </summary>
[System.Serializable]
public class ConfigEntryBaseSeasonData : ConfigEntry<SeasonConfigContent>
{
	public ConfigEntryBaseSeasonData()
	{
	}
}
