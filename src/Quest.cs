/*
 * ScriptableObject asset, creatable from the editor menu, that exposes its serialized
 * BaseQuestData as read-only.
 */
using UnityEngine;
using Rainier.Configurations;
using UnityBridge.Configurations;
using SharedLogicUtils.DataTypes.Quest;

[CreateAssetMenu(fileName = "NewQuest", menuName = "SES/Quest/New Quest")]
public class Quest : ScriptableObject
{
	public BaseQuestData baseQuestData
	{
		get
		{
			return _baseQuestData;
		}
	}

	[SerializeField]
	private BaseQuestData _baseQuestData = new BaseQuestData();
}
