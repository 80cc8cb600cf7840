/*
 * Daily quest data deserialized from JSON as parallel lists and combined into quest records on
 * first access.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class QuestData
{
	[JsonProperty] private List<string> dailyQuestNames;
	[JsonProperty] private List<string> dailyQuestDescriptionsEN;
	[JsonProperty] private List<int> dailyQuestItemTypes;
	[JsonProperty] private List<int> dailyQuestItemAmounts;
	[JsonProperty] private List<float> dailyQuestProgresses;
	[JsonProperty] private List<string> dailyQuestItemIcons;
	[JsonIgnore] public IEnumerable<DailyQuestInfo> DailyQuests
	{
		get
		{
			// Built once, with one record per quest name. Every other list must be at least as
			// long as the name list. The source lists are then nulled, so later calls return the
			// cached records.
			if ( dailyQuests == null )
			{
				dailyQuests = new List<DailyQuestInfo>();
				for ( int i = 0; i < dailyQuestNames.Count; i++ )
				{
					dailyQuests.Add( new DailyQuestInfo
					{
						questName = dailyQuestNames[i],
						questDescription = dailyQuestDescriptionsEN[i],
						itemType = dailyQuestItemTypes[i],
						itemAmount = dailyQuestItemAmounts[i],
						itemIcon = dailyQuestItemIcons[i],
						questProgress = dailyQuestProgresses[i]
					} );
				}
				dailyQuestNames = null;
				dailyQuestDescriptionsEN = null;
				dailyQuestItemTypes = null;
				dailyQuestItemAmounts = null;
				dailyQuestItemIcons = null;
				dailyQuestProgresses = null;
			}
			return dailyQuests;
		}
	}
	private List<DailyQuestInfo> dailyQuests;

	public class DailyQuestInfo
	{
		public string questName;
		public string questDescription;
		public int itemType;
		public int itemAmount;
		public string itemIcon;
		public float questProgress;
	}
}
