// Stand-in for the shared logic library: player level tiers (prestige), experience per level and level rewards.
using System.Collections.Generic;

namespace SharedLogicUtils.source.DataTypes.Prestige
{
    public class RequiredExperienceData
    {
        public int StartingLevel;
        public int ExperienceRequired;
    }

    public class PrestigeLevelData
    {
        public int PrestigeSettingsBaseLevel;
        public int LevelCap;
        public List<RequiredExperienceData> RequiredExperienceCadence = new List<RequiredExperienceData>();
    }

    public class PrestigeSettings
    {
        public List<PrestigeLevelData> PrestigeLevelData = new List<PrestigeLevelData>();
    }

    public class LevelRewards
    {
        public string ItemSetId;
    }
}
