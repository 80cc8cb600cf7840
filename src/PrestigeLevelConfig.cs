/*
 * Serializable shapes for a prestige config document. PrestigeLevelConfigEntry wraps
 * PrestigeSettings under the key "Primary" with an empty date range. PrestigeLevelConfig holds id,
 * type, name, version and the array of entries.
 */
using Rainier.Configurations;
using SharedLogicUtils.source.DataTypes.Prestige;
using System;
using UnityBridge.Configurations;


[Serializable]
public class PrestigeLevelConfigEntry : ConfigEntry<PrestigeSettings>
{
	public PrestigeLevelConfigEntry()
	{
		keyName = "Primary";
		dates = new DateRange();
		content = new PrestigeSettings();
	}
}


[Serializable]
public class PrestigeLevelConfig
{
    public string id;
    public string type;
    public string documentName;
    public string version;

    public PrestigeLevelConfigEntry[] values;

    public PrestigeLevelConfig()
    {
        id = "";
        type = "configdoc";
    }

    /// <summary>
    /// Joins the name and version with an underscore, so "prestige" and "3" become "prestige_3".
    /// </summary>
    public static string GetDocumentID(string documentName, string version)
    {
        return documentName + "_" + version;
    }
}
