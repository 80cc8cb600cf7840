/*
 * ScriptableObject config document asset that holds an array of serializable entries, each
 * wrapping a BaseQuestData.
 */
using Rainier.Configurations;
using System;
using UnityBridge.Configurations;
using UnityEngine;

[CreateAssetMenu(fileName = "QuestDataConfigDocument", menuName = "SES/Config Document/QuestData Config Document")]
public class ConfigDocumentQuestData : ConfigData
{
    public ConfigEntryBaseQuestData[] values;
}

[Serializable]
public class ConfigEntryBaseQuestData : ConfigEntry<SharedLogicUtils.DataTypes.Quest.BaseQuestData>
{

}
