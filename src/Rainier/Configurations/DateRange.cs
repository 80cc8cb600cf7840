using System;

namespace Rainier.Configurations
{
    /// <summary>A validity range as the config service writes it: raw date strings, empty for open ends.</summary>
    [Serializable]
    public class DateRange
    {
        public string from = "";
        public string to = "";
    }
}
